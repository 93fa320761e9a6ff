/*
 * Exposes versioned HTTP endpoints that create and edit users, request and complete password
 * resets, and change a user's status. Every action first rejects missing or whitespace headers and
 * missing input with a 400 holding code 100115 and its message from the ResponseCodes
 * configuration section. All actions except the status update then return model validation errors
 * as a 422. Each action builds a User from the input and passes it to the injected user service.
 * The service result comes back as 200 only when its Code equals the success value that action
 * expects; any other code, or a null result, becomes a 400 with that result as body.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using AuthenticationService.API.Model;
using AuthenticationService.API.Model.Examples;
using Authentication.BusinessService.Interface;
using Authentication.BusinessObjects;
using Authentication.BusinessObjects.Implementation;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Encryption.Standard.BusinessServices;
using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.Filters;
using Authentication.BusinessObjects.Attribute;

namespace AuthenticationService.API.Controllers
{
    /// <summary>
    /// [controller] resolves to User, so every action sits under v{version}/api/User/, and the
    /// API-versioning route constraint fills the version from the path.
    /// </summary>
    [ApiVersion("1.0")]
    [Route("v{version:apiVersion}/api/[controller]/")]
    public class UserController : ControllerBase
    {
        private readonly IUserService _userService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Configuration supplies both the texts for the response codes and the key that decrypts
        /// the token's user data in Put.
        /// </summary>
        private readonly IConfiguration _configuration;

        public UserController(IUserService userService, IMapper mapper, IConfiguration configuration)
        {
            _userService = userService;
            _mapper = mapper;
            _configuration = configuration;
        }

        [AllowAnonymous]
        [HttpPost]
        [SwaggerRequestExample(typeof(UserPostDto), typeof(UserDtoExample))]
        [LogAspect]
        public async Task<IActionResult> Post(
            [FromHeader][Required]string activityBy,
            [FromHeader][Required]string activityFrom,
            [FromBody][Required]UserPostDto userDto)
        {
            // This null check runs before the ModelState check, so a missing body gets a plain 400
            // and not the 422 with its error list.
            if (userDto == null || string.IsNullOrWhiteSpace(activityBy) || string.IsNullOrWhiteSpace(activityFrom))
            {
                return BadRequest(new
                {
                    Code = 100115,
                    Message = _configuration.GetValue<string>("ResponseCodes:100115")
                });

            }

            // Flattens every field's error messages into one list without field names, so two
            // failing properties with one message each give Errors two strings.
            if (!ModelState.IsValid)
            {
                return new UnprocessableEntityObjectResult(
                    new
                    {
                        Code = 100115,
                        Message = _configuration.GetValue<string>("ResponseCodes:100115"),
                        Errors = ModelState.SelectMany(e => e.Value.Errors.Select(ee => ee.ErrorMessage))
                    });
            }

            var user = _mapper.Map<UserPostDto, User>(userDto);
            // The headers are assigned after mapping, so they replace any audit values the mapping
            // put on the User.
            user.ActivityBy = activityBy;
            user.ActivityFrom = activityFrom;
            var addedUser = await _userService.AddUser(user);
            // The null-conditional makes a null service result compare unequal to 100121, so it
            // takes the 400 branch with a null body.
            if (addedUser?.Code != 100121)
            {
                return StatusCode(400, addedUser);
            }
            return Ok(addedUser);
        }

        [Authorize]
        [HttpPut]
        [SwaggerRequestExample(typeof(UserPutDto), typeof(UserDtoExample))]
        [LogAspect]
        public async Task<IActionResult> Put(
            [FromHeader][Required]string activityBy,
            [FromHeader][Required]string activityFrom,
            [FromBody][Required]UserPutDto userDto)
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
                return new UnprocessableEntityObjectResult(
                    new
                    {
                        Code = 100115,
                        Message = _configuration.GetValue<string>("ResponseCodes:100115"),
                        Errors = ModelState.SelectMany(e => e.Value.Errors.Select(ee => ee.ErrorMessage))
                    });
            }

            var user = _mapper.Map<UserPutDto, User>(userDto);
            // Only the contact that the bearer token was issued to may edit its profile.
            var claims = JObject.Parse(AESEncryption.DecryptString(HttpContext.User.FindFirst(ClaimTypes.UserData).Value, _configuration.GetValue<string>("EncryptionSecretKey")));
            // The UserData claim holds AES-encrypted JSON that is decrypted with the
            // EncryptionSecretKey setting and parsed above. Its cid must match the ContactId from
            // the body: a token with cid 42 and a body with ContactId 57 get Forbid, and the
            // service is never called.
            if (claims.Value<int>("cid") != user.ContactId)
                return Forbid();
            user.ActivityBy = activityBy;
            user.ActivityFrom = activityFrom;
            var editedUser = await _userService.EditUser(user);
            // Editing succeeds only on code 100127; any other code or a null result is returned as
            // a 400.
            if (editedUser?.Code != 100127)
            {
                return StatusCode(400, editedUser);
            }
            return Ok(editedUser);
        }

        [AllowAnonymous]
        [HttpPost]
        [Route("Password/Forget")]
        [LogAspect]
        public async Task<IActionResult> ForgetPasswordRequest([FromHeader]string activityBy, [FromHeader]string activityFrom,
            [FromBody]ForgetPasswordDto data)
        {
            if (data == null ||
                string.IsNullOrWhiteSpace(activityBy) ||
                string.IsNullOrWhiteSpace(activityFrom) ||
                !Uri.TryCreate(data.BaseUrl, UriKind.Absolute, out Uri _))
            {
                return BadRequest(new
                {
                    Code = 100115,
                    Message = _configuration.GetValue<string>("ResponseCodes:100115")
                });
            }
            if (!ModelState.IsValid)
            {
                return new UnprocessableEntityObjectResult(
                    new
                    {
                        Code = 100115,
                        Message = _configuration.GetValue<string>("ResponseCodes:100115"),
                        Errors = ModelState.SelectMany(e => e.Value.Errors.Select(ee => ee.ErrorMessage))
                    });
            }

            // Only the e-mail goes into the User, as Login; the service gets BaseUrl and the
            // literal mode "Forget" as separate arguments.
            var user = new User
            {
                ActivityBy = activityBy,
                ActivityFrom = activityFrom,
                Login = data.Email
            };
            var response =
                await _userService.ResetPasswordRequestAddEdit(user, data.BaseUrl, "Forget");
            // Only code 100129 counts as success here.
            return response?.Code == 100129 ? Ok(response) : BadRequest(response);
        }

        [AllowAnonymous]
        [HttpPost]
        [Route("Password/Reset")]
        [LogAspect]
        public async Task<IActionResult> ResetPassword([FromHeader]string activityBy, [FromHeader]string activityFrom,
            [FromBody]ResetPasswordDto data)
        {
            if (data == null ||
                string.IsNullOrWhiteSpace(activityBy) ||
                string.IsNullOrWhiteSpace(activityFrom))
            {
                return BadRequest(new
                {
                    Code = 100115,
                    Message = _configuration.GetValue<string>("ResponseCodes:100115")
                });
            }
            if (!ModelState.IsValid)
            {
                return new UnprocessableEntityObjectResult(
                    new
                    {
                        Code = 100115,
                        Message = _configuration.GetValue<string>("ResponseCodes:100115"),
                        Errors = ModelState.SelectMany(e => e.Value.Errors.Select(ee => ee.ErrorMessage))
                    });
            }

            // No login is set; the service gets only the ResetKey from the request and the new
            // password, along with the audit headers.
            var user = new User
            {
                ActivityBy = activityBy,
                ActivityFrom = activityFrom,
                ResetKey = data.ResetKey,
                NewPassword = data.Password
            };
            var response =
                await _userService.ResetPassword(user);
            // The reset succeeds only on code 100112.
            return response?.Code == 100112 ? Ok(response) : BadRequest(response);
        }

        [HttpPut]
        [Route("{contactReference}/Status", Name = "Update User Status")]
        public async Task<IActionResult> UpdateUserStatus([FromHeader] string activityBy,
            [FromHeader] string activityFrom, [FromRoute] string contactReference, [FromQuery, Required] string status)
        {
            // Parsing ignores case. Because Enum.TryParse also accepts numeric strings, such as
            // "99" when no member has that value, Enum.IsDefined rejects any parsed value that is
            // not a declared Status member.
            if (string.IsNullOrWhiteSpace(contactReference)
                || string.IsNullOrWhiteSpace(status)
                || string.IsNullOrWhiteSpace(activityBy)
                || string.IsNullOrWhiteSpace(activityFrom)
                || !Enum.TryParse(status, true, out Status statusFlag)
                || !Enum.IsDefined(typeof(Status), statusFlag))
            {
                return BadRequest(new
                {
                    Code = 100115,
                    Message = _configuration.GetValue<string>("ResponseCodes:100115")
                });
            }

            // Here activityBy and activityFrom are passed as separate arguments, and the User
            // carries only the parsed status and the route's contact reference.
            var response = await _userService.UpdateUserStatus(new User
            {
                Status = statusFlag,
                ContactReference = contactReference
            }, activityBy, activityFrom);
            // The status change succeeds only on code 100134.
            return response?.Code == 100134 ? Ok(response) : BadRequest(response);
        }
    }
}
