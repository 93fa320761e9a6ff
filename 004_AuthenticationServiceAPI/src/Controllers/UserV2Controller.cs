/*
 * Exposes version 2.0 endpoints under v{version}/api/User/ to create and edit users. Both actions
 * check the required activity headers and body, then answer 422 with the model-state errors if
 * validation fails. They map the DTO to a User, stamp it with the two headers and pass it to
 * IUserService, whose result code chooses between 200 and 400. Creation allows anonymous callers
 * and, on code 100121, asks the service for a password reset link built from the configured base
 * URL. Editing requires authorization and only goes ahead if the contact id in the caller's
 * encrypted claim matches the one in the body.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using AuthenticationService.API.Model;
using AuthenticationService.API.Model.Examples;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Interface;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Encryption.Standard.BusinessServices;
using Newtonsoft.Json.Linq;
using Overmore.Logging.WebApi.Standard;
using Swashbuckle.AspNetCore.Filters;

namespace AuthenticationService.API.Controllers
{
    [ApiVersion("2.0")]
    [Route("v{version:apiVersion}/api/User/")]
    public class UserV2Controller : ControllerBase
    {
        private readonly IUserService _userService;
        private readonly IMapper _mapper;
        private readonly IConfiguration _configuration;
        private readonly string _baseUrl = string.Empty;

        public UserV2Controller(IUserService userService, IMapper mapper, IConfiguration configuration)
        {
            _userService = userService;
            _mapper = mapper;
            _configuration = configuration;
            // Read once per controller instance and used only by ResetPasswordEmail.
            _baseUrl = _configuration.GetValue<string>("JackAppBaseUrl");
        }      

        [TraceApi]
        [AllowAnonymous]
        [HttpPost]
        [SwaggerRequestExample(typeof(UserPostDto), typeof(UserDtoExample))]
        public async Task<IActionResult> Post([FromHeader][Required]string activityBy, [FromHeader][Required]string activityFrom, [FromBody][Required]UserPostDto userDto)
        {
            // This runs before the ModelState check, so a null body or blank header gets 400 with
            // code 100115 rather than 422; the message text comes from configuration key
            // ResponseCodes:100115.
            if (userDto == null || string.IsNullOrWhiteSpace(activityBy) || string.IsNullOrWhiteSpace(activityFrom))
            {
                return BadRequest(new
                {
                    Code = 100115,
                    Message = _configuration.GetValue<string>("ResponseCodes:100115")
                });
             }

            if (!ModelState.IsValid)
            {
                // Details flattens the error messages of every model-state entry into one
                // sequence.
                return new UnprocessableEntityObjectResult(new
                {
                    Code = 100115,
                    Message = _configuration.GetValue<string>("ResponseCodes:100115"),
                    Details = ModelState.SelectMany(e => e.Value.Errors.Select(ee => ee.ErrorMessage))
                });
            }

            var member = _mapper.Map<UserPostDto, User>(userDto);
            // The headers are set after mapping, so they replace whatever the mapper put in these
            // two properties.
            member.ActivityBy = activityBy;
            member.ActivityFrom = activityFrom;

            var result = await _userService.AddUser(member);

            //SEND VERIFICATION EMAIL TO MEMBER                
            if (result?.Code == 100121)
            {
                // The email request is awaited before Ok is built, so an exception from it stops
                // the 200 from being sent.
                await ResetPasswordEmail(member);
                return Ok(result);                
            }
            else
            {
                // A null result or any code other than 100121 lands here, and no email is sent.
                return StatusCode(400, result);
            }
        }

        [TraceApi]
        [Authorize]
        [HttpPut]
        [SwaggerRequestExample(typeof(UserPutDto), typeof(UserDtoExample))]
        public async Task<IActionResult> Put([FromHeader][Required]string activityBy, [FromHeader][Required]string activityFrom, [FromBody][Required]UserPutDto userDto)
        {
            if (userDto == null || string.IsNullOrWhiteSpace(activityBy) || string.IsNullOrWhiteSpace(activityFrom))
            {
                return BadRequest(new
                {
                    Code = 100115,
                    Message = _configuration.GetValue<string>("ResponseCodes:100115")
                });
            }

            if (!ModelState.IsValid)
            {
                return new UnprocessableEntityObjectResult(new
                {
                    Code = 100115,
                    Message = _configuration.GetValue<string>("ResponseCodes:100115"),
                    Details = ModelState.SelectMany(e => e.Value.Errors.Select(ee => ee.ErrorMessage))
                });
            }

            var member = _mapper.Map<UserPutDto, User>(userDto);
            // Only the contact that the bearer token was issued to may edit its profile.
            var claims = JObject.Parse(AESEncryption.DecryptString(HttpContext.User.FindFirst(ClaimTypes.UserData).Value, _configuration.GetValue<string>("EncryptionSecretKey")));
            // The UserData claim is decrypted with EncryptionSecretKey and parsed as JSON. For
            // example, a token with cid 42 and a body with ContactId 43 gets Forbid.
            if (claims.Value<int>("cid") != member.ContactId)
                return Forbid();
            // Stamping happens only after the ownership check has passed.
            member.ActivityBy = activityBy;
            member.ActivityFrom = activityFrom;

            var result = await _userService.EditUser(member);
            // Only 100127 counts as success; a null result or any other code returns 400 with the
            // result as body.
            if (result?.Code == 100127)//USER PROFILE UPDATED
            {
                return Ok(result);
            }
            else
            {
                return StatusCode(400, result);
            }
        }

        /// <summary>
        /// Passes "NewUser" as the request kind together with the stored base URL, and returns the
        /// service task without awaiting it, so Post's await sees its completion or fault.
        /// </summary>
        [TraceApi]
        private Task ResetPasswordEmail(User user)
        {
            //SEND RESET PASSWORD LINK
             return _userService.ResetPasswordRequestAddEdit(user, _baseUrl, "NewUser");
        }
    }
}
