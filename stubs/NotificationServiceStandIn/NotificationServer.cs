// Stand-in for the notification (e-mail) service behind INotificationSenderService: answers the SOAP 1.1
// SendNotification call that the WCF client sends over basic HTTP. Each message is written as one file
// to the outbox folder and as one line to the console; a request it cannot read answers a SOAP fault.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace NotificationServiceStandIn
{
    /// <summary>
    /// Listens on 127.0.0.1 and sends each notification to the outbox.
    /// </summary>
    public sealed class NotificationServer : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Instance = "http://www.w3.org/2001/XMLSchema-instance";

        readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Starts listening on the port, writing messages to the outbox folder.
        /// </summary>
        public NotificationServer(int port, string outbox)
        {
            Port = port;
            Outbox = Directory.CreateDirectory(outbox).FullName;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _ = AcceptAsync();
        }

        /// <summary>
        /// Gets the port listened on.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Gets the outbox folder's full path.
        /// </summary>
        public string Outbox { get; }

        async Task AcceptAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            XElement reply;
            try
            {
                XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                if (call.Name.LocalName != "SendNotification")
                    throw new InvalidDataException($"The operation {call.Name.LocalName} is not supported.");
                Send(call);
                reply = new XElement(call.Name.Namespace + "SendNotificationResponse");
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                reply = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", e.Message));
            }
            byte[] body = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", reply)).ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        void Send(XElement call)
        {
            string Argument(string name)
            {
                XElement element = call.Elements().FirstOrDefault(e => e.Name.LocalName == name)
                    ?? throw new InvalidDataException($"The argument {name} is missing.");
                return (string)element.Attribute(Instance + "nil") == "true" ? null : element.Value;
            }

            string receiver = Argument("receiver");
            string subject = Argument("subject");
            string messageType = Argument("messageType");
            var message = new StringBuilder()
                .AppendLine($"To: {receiver}")
                .AppendLine($"Bcc: {Argument("bcc")}")
                .AppendLine($"Subject: {subject}")
                .AppendLine($"Html: {Argument("isHtml")}")
                .AppendLine($"Message-Type: {messageType}")
                .AppendLine($"Environment: {Argument("environment")}")
                .AppendLine()
                .Append(Argument("body"));
            File.WriteAllText(Path.Combine(Outbox, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.txt"), message.ToString());
            Console.WriteLine($"Sent {messageType} to {receiver}: {subject}");
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            _listener.Close();
        }
    }
}
