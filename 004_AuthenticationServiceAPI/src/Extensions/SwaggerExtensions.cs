/*
 * Registers Swagger generation with one document for each API version that is discovered, and
 * serves the matching JSON and UI endpoints. RegisterSwagger runs during service setup and needs
 * the versioned API explorer to be registered already. EnableSwagger runs during pipeline setup
 * with the same version provider, so document names and endpoint paths match. The documents
 * include the compiled XML comments, example providers from the Startup assembly and response
 * header filters.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Swashbuckle.AspNetCore.Swagger;
using Microsoft.Extensions.PlatformAbstractions;
using AuthenticationService.API;
using Swashbuckle.AspNetCore.Filters;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.OpenApi.Models;

namespace AuthenticationService.API.Extensions
{
	[ExcludeFromCodeCoverage]
	public static class SwaggerExtensions
	{
		public static void RegisterSwagger(this IServiceCollection services)
		{
			services.AddSwaggerGen(c =>
			{
				// Builds a separate provider from this service collection just to read the API
				// versions. The versioned explorer must already be registered, and Startup
				// registers it before calling this method.
				var provider = services.BuildServiceProvider().GetRequiredService<IApiVersionDescriptionProvider>();

				foreach (var description in provider.ApiVersionDescriptions)
				{
					c.SwaggerDoc(description.GroupName, CreateInfoForApiVersion(description));
				}

				c.IncludeXmlComments(XmlCommentsFilePath);
				c.ExampleFilters();
				c.OperationFilter<AddResponseHeadersFilter>();
			});
			services.AddSwaggerGenNewtonsoftSupport();
			services.AddSwaggerExamplesFromAssemblyOf<Startup>();
		}

		static string XmlCommentsFilePath
		{
			get
			{
				// The XML comments file is expected next to the application and named after the
				// Startup assembly with an .xml extension.
				var basePath = PlatformServices.Default.Application.ApplicationBasePath;
				var fileName = typeof(Startup).GetTypeInfo().Assembly.GetName().Name + ".xml";

				return Path.Combine(basePath, fileName);
			}
		}

		private static OpenApiInfo CreateInfoForApiVersion(ApiVersionDescription description)
		{
			var info = new OpenApiInfo
			{
				Title = $"ValribexAuthenticationApi {description.ApiVersion}",
				Version = description.ApiVersion.ToString(),
			};

			if (description.IsDeprecated)
			{
				// Description starts as null, so appending gives " This API version has been
				// deprecated." with a leading space.
				info.Description += " This API version has been deprecated.";
			}

			return info;
		}

		public static void EnableSwagger(this IApplicationBuilder app, IHostingEnvironment env, IApiVersionDescriptionProvider provider)
		{
			app.UseSwagger();
			app.UseSwaggerUI(c =>
			{
				foreach (var description in provider.ApiVersionDescriptions)
				{
					if (env.IsEnvironment("Local"))
					{
						c.SwaggerEndpoint($"/swagger/{description.GroupName}/swagger.json", description.GroupName.ToUpperInvariant());
					}
					else
					{
						// Outside Local, paths are prefixed with the content root folder name. For
						// example, a content root ending in "auth" with group "v1" gives
						// "/auth/swagger/v1/swagger.json", labelled "V1".
						var path = new DirectoryInfo(env.ContentRootPath).Name;
						c.SwaggerEndpoint($"/{path}/swagger/{description.GroupName}/swagger.json", description.GroupName.ToUpperInvariant());
					}
				}
			});
		}
	}
}
