/*
 * Holds login credentials, and model validation rejects the model unless both fields are set.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationService.API.Model
{
	public class LoginDto
	{
		[Required]
		public string Login { get; set; }

		[Required]
		public string Password { get; set; }
	}
}
