/*
 * New-user input model. Only Login is required, so Password and the references may be null and
 * ContactId defaults to 0.
 */
using System.ComponentModel.DataAnnotations;
using Authentication.BusinessObjects.Implementation;

namespace AuthenticationService.API.Model
{
	public class UserPostDto
	{
		[Required]
		public string Login { get; set; }

		public string Password { get; set; }

		public int ContactId { get; set; }

		public string CompanyReference { get; set; }

		public string ContactReference { get; set; }
	}
}
