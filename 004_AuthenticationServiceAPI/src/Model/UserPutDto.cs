/*
 * User update model with a login, a contact id and two references, each marked required.
 */
using System.ComponentModel.DataAnnotations;
using Authentication.BusinessObjects.Implementation;

namespace AuthenticationService.API.Model
{
	public class UserPutDto
	{
		[Required]
		public string Login { get; set; }

		/// <summary>
		/// Required on a non-nullable int does not catch a missing value, because an absent value
		/// binds as 0.
		/// </summary>
		[Required]
		public int ContactId { get; set; }
		
		[Required]
		public string CompanyReference { get; set; }
		
		[Required]
		public string ContactReference { get; set; }
	}
}
