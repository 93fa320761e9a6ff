/*
 * Holds a login, an old password and a new password, all three required.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace AuthenticationService.API.Model
{
	public class UserPasswordChangeDto
	{
		[Required]
		public string Login { get; set; }

		/// <summary>
		/// Bound from the JSON name "oldPassword" instead of "password".
		/// </summary>
		[Required]
		[JsonProperty(PropertyName = "oldPassword")]
		public string Password { get; set; }

		[Required]
		public string NewPassword { get; set; }
	}
}
