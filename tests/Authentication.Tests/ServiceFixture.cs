/*
 * Starts the API once per test collection, as Program.CreateWebHostBuilder builds it in the Local
 * environment, on a port the OS picks. Beside it run a TDS server on 14330 and a notification
 * server on 5080 that writes mail to an outbox folder. Send adds the activity headers and an
 * optional bearer token to each request and returns the status with a JSON body. Mails and LogText
 * read what the service leaves on disk, and WithoutMail stops mail delivery for one action.
 * Dispose stops the client, the host and both servers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AuthenticationService.API;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Authentication.Tests
{
    /// <summary>
    /// The service as Program builds it, on a free local port, with the SQL Server and notification
    /// service stand-ins on the ports of its settings.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        readonly SqlServerStandIn.TdsServer _database = new SqlServerStandIn.TdsServer(14330);
        /// <summary>
        /// Not readonly, because WithoutMail replaces this server with a new one after stopping it.
        /// </summary>
        NotificationServiceStandIn.NotificationServer _mail = NewMailServer();
        readonly IWebHost _host;

        public HttpClient Client { get; }

        public IServiceProvider Services => _host.Services;

        public ServiceFixture()
        {
            _host = Program.CreateWebHostBuilder(new string[0])
                .UseEnvironment("Local")
                .UseContentRoot(AppContext.BaseDirectory)
                .UseUrls("http://127.0.0.1:0")
                .Build();
            _host.Start();
            // The URL asked for port 0, so after Start the bound address, with the port actually
            // chosen, is read back from the server.
            string address = _host.ServerFeatures.Get<IServerAddressesFeature>().Addresses.First();
            // Redirects are not followed, so tests can see the 302 the root answers with.
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(address) };
        }

        /// <summary>
        /// activityBy defaults to a sample client name and is sent together with a fixed
        /// activityFrom; null leaves out both headers. A null body still sends empty JSON content.
        /// A response that does not start with "{" comes back wrapped as {"text": ...}.
        /// </summary>
        public async Task<(HttpStatusCode Status, JObject Body)> Send(HttpMethod method, string path, object body, string activityBy = "Sample-Mobile", string token = null)
        {
            var request = new HttpRequestMessage(method, path)
            {
                Content = new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            if (activityBy != null)
            {
                request.Headers.Add("activityBy", activityBy);
                request.Headers.Add("activityFrom", "127.0.0.1");
            }
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = await Client.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            return (response.StatusCode, text.StartsWith("{") ? JObject.Parse(text) : new JObject { ["text"] = text });
        }

        static NotificationServiceStandIn.NotificationServer NewMailServer() => new NotificationServiceStandIn.NotificationServer(5080, Path.Combine(AppContext.BaseDirectory, "outbox"));

        /// <summary>
        /// Runs the action with the notification service stand-in stopped, then starts it again.
        /// </summary>
        public async Task WithoutMail(Func<Task> action)
        {
            _mail.Dispose();
            try
            {
                await action();
            }
            finally
            {
                // The new server is created in finally, so mail works again for later tests even
                // when the action throws.
                _mail = NewMailServer();
            }
        }

        public string[] Mails(string receiver)
        {
            // Each outbox file is one mail, and it counts for the receiver when it begins with a
            // To line for that address. Files are never removed, so earlier mails to the same
            // address are counted too.
            return Directory.GetFiles(_mail.Outbox).Select(File.ReadAllText).Where(m => m.StartsWith($"To: {receiver}\n")).ToArray();
        }

        public static string LogText()
        {
            return string.Concat(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "logs")).Select(file =>
            {
                // FileShare.ReadWrite lets the log files be read while the running service still
                // has them open for writing.
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }));
        }

        public void Dispose()
        {
            Client.Dispose();
            _host.Dispose();
            _database.Dispose();
            _mail.Dispose();
        }
    }

    /// <summary>
    /// Binds the name "Service" to ServiceFixture, so xUnit makes one fixture for all classes in
    /// that collection and disposes it after them.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
