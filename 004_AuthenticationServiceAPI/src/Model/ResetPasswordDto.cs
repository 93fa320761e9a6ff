/*
 * Pairs a reset key with a new password, and model validation requires both values.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationService.API.Model
{
	public class ResetPasswordDto
	{
		[Required]
		public string ResetKey { get; set; }

		[Required]
		public string Password { get; set; }
	}
}
