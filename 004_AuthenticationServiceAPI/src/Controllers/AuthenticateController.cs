using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Authentication.BusinessService.Interface;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Authentication.BusinessObjects.Implementation;
using AuthenticationService.API.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Swashbuckle.AspNetCore.Filters;
using System.Linq;
using System.Threading.Tasks;

namespace AuthenticationService.API.Controllers
{
    /// <summary>
    /// Authenicator Rest Controller
    /// </summary>
    [ApiVersion("1.0")]
    [Route("v{version:apiVersion}/api/[controller]/")]
    public class AuthenticateController : ControllerBase
    {
        private readonly IUserService _userService;
        private readonly IMapper _mapper;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Default Constructor using Dependency Injection
        /// </summary>
        public AuthenticateController(IUserService userService, IMapper mapper, IConfiguration configuration)
        {
            _userService = userService;
            _mapper = mapper;
            _configuration = configuration;
        }

        /// <summary>
        /// Authenticate API endpoint. 
        /// </summary>
        /// <remarks>
        /// Sample request:
        ///
        ///     POST {
        ///        "ProductID":"BADFA1F3-FA73-4D9C-AE10-27F0697B0900",
        ///        "Password":"Temp123!"
        ///     }
        /// </remarks>
        /// <param name="loginDto"></param>
        /// <response code="200">Returns valid token</response>
        /// <response code="400">Missing required request input</response> 
        /// <response code="422">Unable to process request with fields in error</response>       
        [AllowAnonymous]
        [HttpPost]
        [SwaggerRequestExample(typeof(LoginDto), typeof(Model.Examples.LoginDtoExample))]
        public async Task<IActionResult> Authenticate([FromBody, Required] LoginDto loginDto)
        {
            // A missing or unreadable body binds to null; this check returns 400 ahead of the
            // model-state check, which would otherwise report 422.
            if (loginDto == null)
                return BadRequest(new { Code = 100115, Message = _configuration.GetValue<string>("ResponseCodes:100115") });

            if (ModelState.IsValid)
            {
                var user = _mapper.Map<LoginDto, User>(loginDto);
                // RemoteIpAddress can be null, for example on some test hosts, so the address is
                // left null rather than throwing.
                user.IPAddress = HttpContext.Connection.RemoteIpAddress?.ToString();

                // The service result is returned as 200 whatever its outcome; no failure codes are
                // mapped here.
                return Ok(await _userService.Authenticate(user));
            }
            // Both 400 and 422 share code 100115; only the status and the flattened list of
            // validation messages tell them apart.
            return new UnprocessableEntityObjectResult(new { Code = 100115, Message = _configuration.GetValue<string>("ResponseCodes:100115"), Errors = ModelState.SelectMany(e => e.Value.Errors.Select(ee => ee.ErrorMessage)) });
        }

        /// <summary>
        /// Change password API endpoint. 
        /// </summary>
        /// <remarks>
        /// Sample request:
        ///
        ///     POST {
        ///        "ActivityBy":"Sample-Mobile",
        ///        "CurrentPassword":"Temp123!",
        ///        "NewPassword":"Temp321!"
        ///     }
        /// </remarks>
        /// <param name="activityBy">the application making the request</param>
        /// <param name="activityFrom">the originating ip address of the request</param>
        /// <param name="userDto">The User Password Change Dto being passed to API</param>
        /// <response code="200">Returns OK</response>
        /// <response code="400">Missing required request input</response> 
        /// <response code="422">Unable to process request with fields in error</response>       
        [AllowAnonymous]
        [HttpPut]
        [Route("Password")]
        public async Task<IActionResult> ChangePassword([FromHeader]string activityBy, [FromHeader]string activityFrom, [FromBody]UserPasswordChangeDto userDto)
        {
            // All three inputs are required; a missing or blank header is treated like a missing
            // body and answered with code 100115 before validation runs.
            if (userDto == null || string.IsNullOrWhiteSpace(activityBy)|| string.IsNullOrWhiteSpace(activityFrom))
                return BadRequest(new { Code = 100115, Message = _configuration.GetValue<string>("ResponseCodes:100115") });

            if (ModelState.IsValid)
            {
                var user = _mapper.Map<UserPasswordChangeDto, User>(userDto);

                // Header values are copied after mapping so they overwrite anything the mapper set
                // on these fields.
                user.ActivityBy = activityBy;
                user.ActivityFrom = activityFrom;

                var response = await _userService.ChangePassword(user);

                // If the "ErrorCodes" section is absent this yields null and the Contains call
                // below throws, so the section must be configured.
                var errorCodes = _configuration.GetSection("ErrorCodes").Get<List<int>>();

                // A response code found in the configured "ErrorCodes" list becomes a 400 carrying
                // the service response; any other code returns 200 with the same body. The section
                // is read on every call, so edits to the list apply without a code change.
                if(errorCodes.Contains(response.Code))
                    return BadRequest(response);

                return Ok(response);
            }
            return new UnprocessableEntityObjectResult(new { Code = 100115, Message = _configuration.GetValue<string>("ResponseCodes:100115"), Errors = ModelState.SelectMany(e => e.Value.Errors.Select(ee => ee.ErrorMessage)) });
        }
    }
}
