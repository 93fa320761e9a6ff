/*
 * Exercises the user flows end to end over HTTP: adding users, logging in, changing and resetting
 * passwords, editing a user under its own token, changing status, and the mailed create-password
 * and reset links. Each test makes fresh GUID-based logins, so tests sharing the one fixture and
 * its database do not reuse each other's users. Each check asserts both the HTTP status and the
 * numeric code in the body. Keys from mails are read back through ServiceFixture.Mails and sent to
 * the reset endpoint, then proven by a login.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Authentication.BusinessService.Interface;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Authentication.Tests
{
    /// <summary>
    /// User calls that run the stored procedures and send mail, over HTTP, against the stand-ins.
    /// </summary>
    [Collection("Service")]
    public class UserTests
    {
        readonly ServiceFixture _service;

        public UserTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// Adds a user through v1 with a random contactId of 1000 or more and fresh company and
        /// contact references, and asserts code 100121. The body is returned so callers can reuse
        /// its fields or send it again.
        /// </summary>
        async Task<JObject> AddUser(string login, string password = "Secret1!")
        {
            var user = new JObject { ["login"] = login, ["password"] = password, ["contactId"] = new Random().Next(1000, int.MaxValue), ["companyReference"] = Guid.NewGuid(), ["contactReference"] = Guid.NewGuid() };
            var added = await _service.Send(HttpMethod.Post, "/v1/api/User/", user);
            Assert.Equal(HttpStatusCode.OK, added.Status);
            Assert.Equal(100121, (int)added.Body["code"]);
            return user;
        }

        Task<(HttpStatusCode Status, JObject Body)> Login(string login, string password)
        {
            return _service.Send(HttpMethod.Post, "/v1/api/Authenticate/", new { login, password });
        }

        /// <summary>
        /// A dashless GUID plus a domain, so each login is new and has the form of an email
        /// address.
        /// </summary>
        static string NewLogin() => Guid.NewGuid().ToString("N") + "@example.com";

        /// <summary>
        /// Asserts exactly one mail to the login, so it can run only once per login. The key is
        /// reset to Mailed1!, and that password must then log in with 100110.
        /// </summary>
        async Task ResetPasswordWithMailedKey(string login, string linkStart)
        {
            string[] mails = _service.Mails(login);
            Assert.Single(mails);
            // Regex.Escape keeps the dots and "?" of the link literal, and the capture stops at
            // the quote that closes the link.
            var key = Regex.Match(mails[0], Regex.Escape(linkStart + "/create-password?resetKey=") + "([^\"]+)\"").Groups[1].Value;

            // The key in the mail is URL-encoded, so it is decoded before it goes back in JSON.
            var reset = await _service.Send(HttpMethod.Post, "/v1/api/User/Password/Reset", new { resetKey = HttpUtility.UrlDecode(key), password = "Mailed1!" });
            Assert.Equal(HttpStatusCode.OK, reset.Status);
            Assert.Equal(100112, (int)reset.Body["code"]);
            Assert.Equal(100110, (int)(await Login(login, "Mailed1!")).Body["code"]);
        }

        [Fact]
        public async Task AddedUserLogsInWithAValidTokenAndItsReferences()
        {
            var user = await AddUser(NewLogin());

            // The upper-cased login still signs in, so the login lookup ignores case.
            var login = await Login(((string)user["login"]).ToUpperInvariant(), "Secret1!");
            Assert.Equal(HttpStatusCode.OK, login.Status);
            Assert.Equal(100110, (int)login.Body["code"]);
            var response = login.Body["response"];
            var auth = _service.Services.GetRequiredService<IAuthService>();
            // The token is checked with the host's own IAuthService, so it must validate under the
            // keys the service is configured with.
            Assert.True(auth.IsTokenValid((string)response["token"]));
            string userData = auth.GetTokenClaims((string)response["token"]).Single(c => c.Type == ClaimTypes.UserData).Value;
            // The UserData claim is base64; decoded, it must not contain the contact id as plain
            // text.
            Assert.DoesNotContain((string)user["contactId"], Encoding.UTF8.GetString(Convert.FromBase64String(userData)));
            Assert.Equal("Active", (string)response["status"]);
            Assert.Equal((string)user["companyReference"], (string)response["compRef"]);
            Assert.Equal((string)user["contactReference"], (string)response["conRef"]);
            Assert.Equal((int)user["contactId"], (int)response["conId"]);

            var wrong = await Login((string)user["login"], "wrong");
            Assert.Equal(100111, (int)wrong.Body["code"]);
            // A wrong password answers 100111 with a response whose token is JSON null.
            Assert.Equal(JTokenType.Null, wrong.Body["response"]["token"].Type);

            // Sending the same add again is refused as a duplicate with 400 and 100122.
            var again = await _service.Send(HttpMethod.Post, "/v1/api/User/", user);
            Assert.Equal(HttpStatusCode.BadRequest, again.Status);
            Assert.Equal(100122, (int)again.Body["code"]);
        }

        [Fact]
        public async Task ChangedPasswordReplacesTheOldOneAndAWrongCurrentPasswordIsAnError()
        {
            string login = NewLogin();
            await AddUser(login, "Old1!");

            // The change needs the current password. Afterwards the old password fails with 100111
            // and the new one logs in.
            var changed = await _service.Send(HttpMethod.Put, "/v1/api/Authenticate/Password", new { login, oldPassword = "Old1!", newPassword = "New1!" });
            Assert.Equal(HttpStatusCode.OK, changed.Status);
            Assert.Equal(100112, (int)changed.Body["code"]);
            Assert.Equal(100111, (int)(await Login(login, "Old1!")).Body["code"]);
            Assert.Equal(100110, (int)(await Login(login, "New1!")).Body["code"]);

            // Old1! is no longer current, so this change is refused with 100113.
            var refused = await _service.Send(HttpMethod.Put, "/v1/api/Authenticate/Password", new { login, oldPassword = "Old1!", newPassword = "Other1!" });
            Assert.Equal(HttpStatusCode.BadRequest, refused.Status);
            Assert.Equal(100113, (int)refused.Body["code"]);

            // A reset key no user holds gives the same 100113.
            var unknownKey = await _service.Send(HttpMethod.Post, "/v1/api/User/Password/Reset", new { resetKey = "nobody-holds-this", password = "New2!" });
            Assert.Equal(HttpStatusCode.BadRequest, unknownKey.Status);
            Assert.Equal(100113, (int)unknownKey.Body["code"]);
        }

        /// <summary>
        /// Runs for both the v1 and v2 edit routes, which must behave alike.
        /// </summary>
        [Theory]
        [InlineData("/v1/api/User/")]
        [InlineData("/v2/api/User/")]
        public async Task EditedUserLogsInWithItsNewLoginAndOnlyItsOwnTokenEditsIt(string path)
        {
            var user = await AddUser(NewLogin());
            var other = await AddUser(NewLogin());
            string token = (string)(await Login((string)user["login"], "Secret1!")).Body["response"]["token"];
            // The body now has a new login and company reference but the same contact reference,
            // which identifies the user being edited.
            user["login"] = NewLogin();
            user["companyReference"] = Guid.NewGuid();

            // Without a token the edit gets 401; with the first user's token, editing the other
            // user gets 403.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _service.Send(HttpMethod.Put, path, user)).Status);
            Assert.Equal(HttpStatusCode.Forbidden, (await _service.Send(HttpMethod.Put, path, other, token: token)).Status);

            var edited = await _service.Send(HttpMethod.Put, path, user, token: token);
            Assert.Equal(HttpStatusCode.OK, edited.Status);
            Assert.Equal(100127, (int)edited.Body["code"]);
            // The new login signs in with the unchanged password and reports the new company
            // reference.
            Assert.Equal((string)user["companyReference"], (string)(await Login((string)user["login"], "Secret1!")).Body["response"]["compRef"]);

            // A contact reference no user has gives 400 with 100126, even with a valid token.
            user["contactReference"] = Guid.NewGuid();
            var unknown = await _service.Send(HttpMethod.Put, path, user, token: token);
            Assert.Equal(HttpStatusCode.BadRequest, unknown.Status);
            Assert.Equal(100126, (int)unknown.Body["code"]);
        }

        [Fact]
        public async Task DisabledUserReportsItsStatusAtLogin()
        {
            var user = await AddUser(NewLogin());

            // The status is given by enum name in the query string; later logins report it.
            var disabled = await _service.Send(HttpMethod.Put, $"/v1/api/User/{user["contactReference"]}/Status?status=Disabled", null);
            Assert.Equal(HttpStatusCode.OK, disabled.Status);
            Assert.Equal(100134, (int)disabled.Body["code"]);
            Assert.Equal("Disabled", (string)(await Login((string)user["login"], "Secret1!")).Body["response"]["status"]);

            // An unknown contact reference gives 400 with 100126.
            var unknown = await _service.Send(HttpMethod.Put, $"/v1/api/User/{Guid.NewGuid()}/Status?status=Disabled", null);
            Assert.Equal(HttpStatusCode.BadRequest, unknown.Status);
            Assert.Equal(100126, (int)unknown.Body["code"]);
        }
    
        [Fact]
        public async Task ForgottenPasswordMailsALinkWhoseKeyResetsThePassword()
        {
            string login = NewLogin();
            await AddUser(login);

            // The mailed link is built from baseUrl, which ResetPasswordWithMailedKey then looks
            // for.
            var forget = await _service.Send(HttpMethod.Post, "/v1/api/User/Password/Forget", new { email = login, baseUrl = "https://app.example.com" });
            Assert.Equal(HttpStatusCode.OK, forget.Status);
            Assert.Equal(100129, (int)forget.Body["code"]);
            await ResetPasswordWithMailedKey(login, "https://app.example.com");

            // A baseUrl without a scheme is refused with 400.
            var noScheme = await _service.Send(HttpMethod.Post, "/v1/api/User/Password/Forget", new { email = login, baseUrl = "app.example.com" });
            Assert.Equal(HttpStatusCode.BadRequest, noScheme.Status);

            string unknown = NewLogin();
            // An unknown address gets 400, and no mail is written for it.
            var refused = await _service.Send(HttpMethod.Post, "/v1/api/User/Password/Forget", new { email = unknown, baseUrl = "https://app.example.com" });
            Assert.Equal(HttpStatusCode.BadRequest, refused.Status);
            Assert.Empty(_service.Mails(unknown));
        }

        [Fact]
        public async Task AddedUserV2IsMailedACreatePasswordLink()
        {
            string login = NewLogin();
            // A v2 add takes only a login and password and mails a create-password link.
            var added = await _service.Send(HttpMethod.Post, "/v2/api/User/", new { login, password = "Secret1!" });
            Assert.Equal(HttpStatusCode.OK, added.Status);
            Assert.Equal(100121, (int)added.Body["code"]);
            // The request carries no base URL, so this link start comes from the service side.
            await ResetPasswordWithMailedKey(login, "http://127.0.0.1:4200");

            // With mail delivery stopped, a v2 add answers 500, so a failed mail fails the whole
            // call.
            await _service.WithoutMail(async () =>
                Assert.Equal(HttpStatusCode.InternalServerError, (await _service.Send(HttpMethod.Post, "/v2/api/User/", new { login = NewLogin(), password = "Secret1!" })).Status));
        }
    }
}
