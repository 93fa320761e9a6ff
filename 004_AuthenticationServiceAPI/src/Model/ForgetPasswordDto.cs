/*
 * Carries an email and a base URL, and model validation requires both.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationService.API.Model
{
	public class ForgetPasswordDto
	{
		[Required]
		public string Email { get; set; }

		[Required]
		public string BaseUrl { get; set; }
	}
}
