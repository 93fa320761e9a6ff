using System.Diagnostics.CodeAnalysis;
using Swashbuckle.AspNetCore.Examples;

namespace AuthenticationService.API.Model.Examples
{
	/// <summary>
	/// This sample body is shown in the documentation for the login call.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class LoginDtoExample : IExamplesProvider
	{
		public object GetExamples()
		{
			return new LoginDto {
				Login = "Test123@test.com",
				Password = "Password1!"
			};
		}
	}
}
