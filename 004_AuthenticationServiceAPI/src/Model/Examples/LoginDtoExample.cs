/*
 * Supplies the fixed sample login body that Swagger shows for LoginDto requests.
 */
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.AspNetCore.Filters;

namespace AuthenticationService.API.Model.Examples
{
	[ExcludeFromCodeCoverage]
	public class LoginDtoExample : IExamplesProvider<LoginDto>
	{
		public LoginDto GetExamples()
		{
			return new LoginDto {
				Login = "Test123@test.com",
				Password = "Password1!"
			};
		}
	}
}
