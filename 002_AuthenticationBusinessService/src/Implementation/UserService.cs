/*
 * Applies the user account business rules. Each operation checks required fields in a fixed order,
 * returns the first failing code without touching storage, and otherwise delegates to the user
 * repository. Every result passes through BuildResponse, which attaches the message configured for
 * the numeric code. Login also encrypts the client IP and contact id into a token claim. Reset
 * requests e-mail a link built from the repository's reset key, using the template properties set
 * on this instance.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Security.Claims;
using System.Collections.Generic;
using System.Web;
using Encryption.Standard.BusinessServices;
using Microsoft.Extensions.Options;
using Valribex.Utilities.DataAccess.Core;

using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Interface;

namespace Authentication.BusinessService.Implementation
{
    /// <summary>
    /// USer Service
    /// </summary>
    public class UserService : IUserService
    {
        readonly IAuthService _authService;
        readonly IUserRepository _userRepository;
        readonly INotificationService _notificationService;
        /// <summary>
        /// Maps numeric response codes, keyed as strings, to their messages.
        /// </summary>
        readonly IOptions<ResponseCodes> _responseCodes;

        /// <summary>
        /// Encryption Secret Key For User Login
        /// </summary>
        public string EncryptionSecretKey { get; set; }
        /// <summary>
        /// Reset/Forgot Password
        /// </summary>
        public string ForgetPasswordEmailTemplatePath { get; set; }
        public string ForgetPasswordEmailSubject { get; set; }
        /// <summary>
        /// New User Email
        /// </summary>
        public string NewUserEmailTemplatePath { get; set; }
        public string NewUserEmailSubject { get; set; }

        public UserService(IAuthService authService, IUserRepository userRepository, IOptions<ResponseCodes> responseCodes, INotificationService notificationService)
        {
            _authService = authService;
            _userRepository = userRepository;
            _responseCodes = responseCodes;
            _notificationService = notificationService;
        }
        /// <summary>
        /// USer Login, 
        /// </summary>
        /// <param name="user">User</param>
        /// <returns></returns>
        public async Task<ApiResponse> Authenticate(User user)
        {
            if(string.IsNullOrWhiteSpace(user.Login))
                return BuildResponse(100119);

            if(string.IsNullOrWhiteSpace(user.Password))
                return BuildResponse(100116);
            
            if(string.IsNullOrWhiteSpace(user.IPAddress))
                return BuildResponse(100120);

            var loginResult = await _userRepository.Login(user);
            string token = null;
            // A token is issued only when the repository returns a contact id. Otherwise token
            // stays null in the response, while the code and the other fields still come from the
            // login result.
            if(loginResult["ContactID"] != null)
            {
                // The claim value is the AES-encrypted JSON of the IP address and contact id,
                // keyed by EncryptionSecretKey, so anything reading the token needs that key to
                // recover them.
                string claims = AESEncryption.EncryptString(JsonConvert.SerializeObject(JObject.FromObject(new { ip = user.IPAddress, cid = loginResult["ContactID"].ToString() })), EncryptionSecretKey);
                token = _authService.GenerateToken(new Claim[]
                {
                    new Claim(ClaimTypes.UserData,claims)
                });
            }

            // The final code is the repository's Code field, so a failed login still reports the
            // repository's own outcome.
            return BuildResponse(loginResult.GetValue("Code").ToObject<int>(), new {
                token = token,
                status = loginResult.Value<string>("Status"),
                compRef = loginResult.Value<string>("CompanyReference"),
                conRef = loginResult.Value<string>("ContactReference"),
                conId = loginResult.Value<string>("ContactID").ToType<int>()
            });
        }
        /// <summary>
        /// User can change password
        /// </summary>
        /// <param name="user">User with required fields</param>
        /// <returns></returns>
        public async Task<ApiResponse> ChangePassword(User user)
        {
            // Checks run in the order Password, NewPassword, Login, so a request missing all three
            // gets 100116.
            if(string.IsNullOrWhiteSpace(user.Password))
                return BuildResponse(100116);

            if(string.IsNullOrWhiteSpace(user.NewPassword))
                return BuildResponse(100117);

            if(string.IsNullOrWhiteSpace(user.Login))
                return BuildResponse(100119);

            var changePasswordResult = await _userRepository.ChangePassword(user);

            return BuildResponse(changePasswordResult);
        }
        /// <summary>
        /// Generate Reset Key and email user
        /// </summary>
        /// <param name="user">Contain Company Login Email</param>
        /// <param name="baseUrl">UI Server Base Url, to build resetpassword URL in email</param>
        /// <returns>Success/Failure</returns>
        public async Task<ApiResponse> ResetPasswordRequestAddEdit(User user, string baseUrl, string resetType)
        {
            var apiResponse = await _userRepository.ResetPasswordRequestAddEdit(user);
            // Only code 100129 triggers the e-mail. The returned response is rebuilt from the code
            // alone, so the reset key never reaches the caller.
            if(apiResponse.Code == 100129) // Valid Response
            {
                SendResetPasswordEmail(baseUrl, user.Login, apiResponse.Response.GetValue("resetKey").ToObject<string>(), resetType); //Reset Password/New User Email
            }

            return BuildResponse(apiResponse.Code);
        }
        /// <summary>
        /// Reset/forgot password
        /// </summary>
        /// <param name="user">Must contain password/resetkey</param>
        /// <returns>Success/Failure</returns>
        public async Task<ApiResponse> ResetPassword(User user)
        {
            // A missing new password and a missing reset key both return 100115, so the caller
            // cannot tell them apart.
            if (string.IsNullOrWhiteSpace(user.NewPassword))
                return BuildResponse(100115);

            if(string.IsNullOrWhiteSpace(user.ResetKey))
                return BuildResponse(100115);

            // Goes through the same repository method as ChangePassword, with the reset key and
            // new password as the checked fields.
            var apiResponse = await _userRepository.ChangePassword(user);
            return BuildResponse(apiResponse);
        }
        private ApiResponse BuildResponse(int code, object response = null)
        {
            string message;
            // An unknown code leaves message null instead of failing; for example, code 100119 is
            // looked up under the key "100119".
            _responseCodes.Value.TryGetValue(code.ToString(), out message);

            // The anonymous response object is turned into a JObject, so its property names become
            // the JSON field names.
            if(response != null)
                return new ApiResponse
                {
                    Code = code,
                    Message = message,
                    Response = JObject.FromObject(response)
                };

            return new ApiResponse
            {
                Code = code,
                Message = message
            };
        }
        /// <summary>
        /// To Add New User
        /// </summary>
        /// <param name="user">User and IpAddress</param>
        /// <returns>Code </returns>
        public async Task<ApiResponse> AddUser(User user)
        {
            if (string.IsNullOrWhiteSpace(user.Login))
                return BuildResponse(100119);

            if (string.IsNullOrWhiteSpace(user.Password))
                return BuildResponse(100116);
            
            var addUser = await _userRepository.AddUser(user);

            return BuildResponse(addUser);
        }
        public async Task<ApiResponse> EditUser(User user)
        {
            if (string.IsNullOrWhiteSpace(user.Login))
                return BuildResponse(100119);

            // Checks run in the order Login, ContactId, CompanyReference, ContactReference, and a
            // ContactId of 0 counts as missing.
            if (user.ContactId == 0)
                return BuildResponse(100123);
            
            if (string.IsNullOrWhiteSpace(user.CompanyReference))
                return BuildResponse(100124);

            if (string.IsNullOrWhiteSpace(user.ContactReference))
                return BuildResponse(100125);

            var editUser = await _userRepository.EditUser(user);

            return BuildResponse(editUser);
        }
        public async Task<ApiResponse> UpdateUserStatus(User user, string activityBy, string activityFrom)
        {
            // No fields are checked here, and the repository result is used directly as the
            // response code.
            var editUser = await _userRepository.UpdateUserStatus(user, activityBy, activityFrom);
            return BuildResponse(editUser);
        }
        private void SendResetPasswordEmail(string baseUrl, string recipient, string resetKey, string emailType)
        {
            //default
            string emailSubject = ForgetPasswordEmailSubject;
            string emailTemplatePath = ForgetPasswordEmailTemplatePath;
            // baseUrl must be an absolute URI or this constructor throws, and only its host is
            // used as the site name.
            Uri url = new Uri(baseUrl);

            // The reset key is URL-encoded before it goes into the query string; for example,
            // a+b/c becomes a%2bb%2fc.
            var replacements = new Dictionary<string, object>
            {
                { "{[resetLink]}", baseUrl + "/create-password?resetKey=" + HttpUtility.UrlEncode(resetKey) },
                { "{[siteName]}", url.Host },
            };

            // Any type other than NewUser, compared without regard to case, keeps the
            // forgot-password subject and template.
            if(emailType.Equals("NewUser", StringComparison.OrdinalIgnoreCase))
            {
                emailSubject = NewUserEmailSubject;
                emailTemplatePath = NewUserEmailTemplatePath;
            }

            _notificationService.SendNotification(emailSubject, recipient, replacements, emailTemplatePath);
        }
    }
}
