/*
 * Drives the running service over HTTP through the shared ServiceFixture and checks what happens
 * in front of the user store. It covers the root redirect and the two Swagger documents. It covers
 * the answers controllers give to a missing body, an invalid model, missing activity headers and
 * an unknown enum value. It also checks the 500 answer and the log lines that an unhandled
 * exception leaves. Tests in the "Service" collection share one host and do not run in parallel,
 * and the log checks read files that every test in the collection may append to.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Authentication.Tests
{
    /// <summary>
    /// Joins the collection that ServiceCollection defines, so xUnit hands every test class in it
    /// the same ServiceFixture instance.
    /// </summary>
    [Collection("Service")]
    public class ApiTests
    {
        readonly ServiceFixture _service;

        public ApiTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task RootRedirectsToSwaggerAndBothDocumentsListTheirOperationsWithExamples()
        {
            var root = await _service.Client.GetAsync("/");
            Assert.Equal(HttpStatusCode.Redirect, root.StatusCode);
            // The client does not follow redirects, so the 302 and its Location header are visible
            // here; trimming slashes accepts both "swagger" and "/swagger/".
            Assert.Equal("swagger", root.Headers.Location.ToString().Trim('/'));

            var v1 = JObject.Parse(await _service.Client.GetStringAsync("/swagger/v1/swagger.json"));
            // Paths are sorted ordinally before comparing, so the order in the document does not
            // matter. The list must match exactly, so any added or removed v1 route fails here.
            Assert.Equal(new[] { "/v1/api/Authenticate", "/v1/api/Authenticate/Password", "/v1/api/User", "/v1/api/User/Password/Forget", "/v1/api/User/Password/Reset", "/v1/api/User/{contactReference}/Status" },
                ((JObject)v1["paths"]).Properties().Select(p => p.Name).OrderBy(p => p, StringComparer.Ordinal));
            Assert.Equal("Password1!", (string)v1.SelectToken("paths./v1/api/Authenticate.post.requestBody.content.application/json.example.password"));
            Assert.NotNull(v1.SelectToken("components.schemas.UserPasswordChangeDto.properties.oldPassword"));

            var v2 = JObject.Parse(await _service.Client.GetStringAsync("/swagger/v2/swagger.json"));
            // The v2 document must hold only the User path, so routes are split between the
            // documents by version.
            Assert.Equal(new[] { "/v2/api/User" }, ((JObject)v2["paths"]).Properties().Select(p => p.Name));
            Assert.Equal("Test123@test.com", (string)v2.SelectToken("paths./v2/api/User.post.requestBody.content.application/json.example.login"));

            // The UI's index.js must mention the v2 document, so the UI offers both versions.
            Assert.Contains("/swagger/v2/swagger.json", await _service.Client.GetStringAsync("/swagger/index.js"));
        }

        [Fact]
        public async Task ControllersAnswerBadInputBeforeReachingTheService()
        {
            // An empty body sent as JSON gives 400 with code 100115 and the shown message, not a
            // validation answer.
            var noBody = await _service.Send(HttpMethod.Post, "/v1/api/Authenticate/", null);
            Assert.Equal(HttpStatusCode.BadRequest, noBody.Status);
            Assert.Equal(100115, (int)noBody.Body["code"]);
            Assert.Equal("Missing or invalid request input", (string)noBody.Body["message"]);

            var invalid = await _service.Send(HttpMethod.Post, "/v1/api/Authenticate/", new { login = "", password = "x" });
            // A body that binds but breaks validation gives 422 with its messages in an errors
            // array; the empty login trips the required rule.
            Assert.Equal((HttpStatusCode)422, invalid.Status);
            Assert.Equal("The Login field is required.", (string)invalid.Body["errors"][0]);

            // With activityBy null, Send leaves out both activity headers, and the endpoint
            // refuses the call with 400 and 100115.
            var noHeader = await _service.Send(HttpMethod.Put, "/v1/api/Authenticate/Password", new { login = "a", oldPassword = "b", newPassword = "c" }, activityBy: null);
            Assert.Equal(HttpStatusCode.BadRequest, noHeader.Status);
            Assert.Equal(100115, (int)noHeader.Body["code"]);

            // A status name that does not parse to the enum is refused with 400 and 100115 before
            // any user lookup, so a random contact reference is enough.
            var unknownStatus = await _service.Send(HttpMethod.Put, "/v1/api/User/" + Guid.NewGuid() + "/Status?status=Sleeping", null);
            Assert.Equal(HttpStatusCode.BadRequest, unknownStatus.Status);
            Assert.Equal(100115, (int)unknownStatus.Body["code"]);
        }

        [Fact]
        public async Task UnexpectedExceptionAnswers500AndFiltersAndErrorHandlerWriteTheLog()
        {
            string login = Guid.NewGuid().ToString();
            // A companyReference that is not a GUID throws past the controller. The answer is a
            // 500 whose plain-text body Send wraps under "text".
            var thrown = await _service.Send(HttpMethod.Post, "/v1/api/User/", new { login, password = "Secret1!", companyReference = "not-a-guid" });
            Assert.Equal(HttpStatusCode.InternalServerError, thrown.Status);
            Assert.Equal("Unexpected Error", (string)thrown.Body["text"]);

            // A v2 add with no activity headers is refused with 400 but is still traced with its
            // login.
            var traced = await _service.Send(HttpMethod.Post, "/v2/api/User/", new { login }, activityBy: null);
            Assert.Equal(HttpStatusCode.BadRequest, traced.Status);

            // LogText joins every file under logs, so lines from earlier tests in the collection
            // are there too.
            string log = ServiceFixture.LogText();
            // Removing the Authentication.BusinessObjects.Attribute. prefix lets the line match
            // whether or not the logger name carries that namespace.
            Assert.Contains("|LogAspect|Entering AuthenticationService.API.Controllers.UserController.Post", log.Replace("Authentication.BusinessObjects.Attribute.", ""));
            Assert.Contains("|ErrorLogger|Unrecognized Guid format.", log);
            // Single demands exactly one TraceApi line for UserV2Controller.Post holding this
            // login; the GUID login keeps lines from other calls from matching.
            Assert.Contains(login, log.Split('\n').Single(l => l.Contains("TraceApi|") && l.Contains("UserV2Controller.Post") && l.Contains(login)));
        }
    }
}
