/*
 * Supplies a sample UserPostDto for Swagger. The password and both references are new GUID
 * strings, so the example differs on every call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Swashbuckle.AspNetCore.Filters;

namespace AuthenticationService.API.Model.Examples
{
	[ExcludeFromCodeCoverage]
	public class UserDtoExample : IExamplesProvider<UserPostDto>
	{
		public UserPostDto GetExamples()
		{
			return new UserPostDto()
			{
				Login = "Test123@test.com",
				Password = Guid.NewGuid().ToString(),
				ContactId = 1,
				CompanyReference = Guid.NewGuid().ToString(),
				ContactReference = Guid.NewGuid().ToString()
			};
		}
	}
}
