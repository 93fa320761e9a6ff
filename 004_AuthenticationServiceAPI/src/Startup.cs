/*
 * Sets up the web API: MVC with Newtonsoft JSON, API versioning with one Swagger document per
 * version, an open CORS policy, JWT bearer validation, and AutoMapper maps from the request models
 * to User. ConfigureServices copies the framework registrations into an Autofac container and adds
 * the business services and the user repository. Their settings are set on public properties by
 * name from configuration. Configure then builds the request pipeline, whose order decides which
 * middleware sees each request and which exceptions reach the error handler.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Autofac;
using Autofac.Core;
using Autofac.Extensions.DependencyInjection;
using AuthenticationService.API.Extensions;
using AutoMapper;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessObjects.Interface;
using Authentication.BusinessService.Implementation;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Implementation;
using Authentication.DataRepository.Interface;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Web;
using NLog.Extensions.Logging;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Rewrite;
using System;
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;

namespace AuthenticationService.API
{
	[ExcludeFromCodeCoverage]
	public class Startup
	{
		public Startup(IConfiguration configuration)
		{
			Configuration = configuration;
		}

		/// <summary>
		/// Every setting read below comes from here. A missing key yields null for strings and 0
		/// for ints rather than failing.
		/// </summary>
		public IConfiguration Configuration { get; }

		/// <summary>
		/// Registers what Configure and the controllers use, then hands the services to Autofac with the
		/// business service and repository components.
		/// </summary>
		public IServiceProvider ConfigureServices(IServiceCollection services)
		{
			// Endpoint routing is turned off because the pipeline ends with UseMvc, which needs
			// the older MVC router.
			services.AddMvc(o => o.EnableEndpointRouting = false).AddNewtonsoftJson();
			// With UseApiBehavior false, versioning applies to every controller, not only those
			// marked as API controllers.
			services.AddApiVersioning(o => o.UseApiBehavior = false);
			services.AddVersionedApiExplorer(o =>
			{
				// The format 'v'V turns version 1.0 into the group name "v1", which becomes the
				// Swagger document name and UI label.
				o.GroupNameFormat = "'v'V";
				// Replaces the version route parameter with the actual version in documented
				// paths.
				o.SubstituteApiVersionInUrl = true;
			});
			services.RegisterSwagger();
			// Allows any origin, method and header. The policy takes effect only when Configure
			// applies it by name.
			services.AddCors(o => o.AddPolicy("AllowAll", p => p.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader()));
			// Bearer tokens are checked against the issuer, audience and key that JWTService signs them with.
			services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o => o.TokenValidationParameters = new TokenValidationParameters
			{
				ValidIssuer = Configuration.GetValue<string>("JWT:Issuer"),
				ValidAudience = Configuration.GetValue<string>("JWT:Audience"),
				IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(Configuration.GetValue<string>("JWT:SecretKey")))
			});
			// Exposes the ResponseCodes section as a name-to-value dictionary through the options
			// system.
			services.ConfigureDictionary<ResponseCodes>(Configuration.GetSection("ResponseCodes"));
			// Builds the mapper once from AutoMapping and shares it as a singleton.
			services.AddSingleton(new MapperConfiguration(AutoMapping).CreateMapper());

			var containerBuilder = new ContainerBuilder();
			// Populate copies every registration made above into Autofac, so those must come
			// first. The calls after it add the Autofac registrations that use property values.
			containerBuilder.Populate(services);
			RegisterBusinessServiceComponents(containerBuilder);
			RegisterRepositoryComponents(containerBuilder);

			// Returning this provider makes the host resolve its services from the Autofac
			// container.
			return new AutofacServiceProvider(containerBuilder.Build());
		}

		public void Configure(IApplicationBuilder app, IHostingEnvironment env, ILoggerFactory loggerFactory, IApiVersionDescriptionProvider provider)
		{
			// Rewrite initial / request to our docs
			var options = new RewriteOptions()
				.AddRedirect("^$", "swagger");

			// Runs first so the root redirect happens before any other middleware. The rewriter
			// matches paths without the leading slash, so "/" matches "^$" and is redirected to
			// swagger.
			app.UseRewriter(options);

			// CORS comes before the Swagger, authentication and MVC middleware, so responses from
			// all of them get the policy headers.
			app.UseCors("AllowAll");

			app.EnableSwagger(env, provider);

			// Sets the request user from a valid bearer token. This step on its own does not
			// reject any request.
			app.UseAuthentication();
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
						var path = new DirectoryInfo(env.ContentRootPath).Name;
						c.SwaggerEndpoint($"/{path}/swagger/{description.GroupName}/swagger.json", description.GroupName.ToUpperInvariant());
					}
				}
			});

			// Only exceptions thrown by middleware added after this point, such as MVC, reach this
			// handler. Earlier middleware such as the rewriter and Swagger is not covered.
			app.UseExceptionHandler(appBuilder => {
				appBuilder.Run(async context =>
				{
					// Clients only ever get this fixed text with status 500. The message and stack
					// trace go only to the log.
					var exceptionMessage = "Unexpected Error";

					var exceptionHandlerFeature = context.Features.Get<IExceptionHandlerFeature>();
					// If the feature is absent, nothing is logged, but the 500 response is still
					// written.
					if (exceptionHandlerFeature != null)
					{
						var logger = loggerFactory.CreateLogger("ErrorLogger");
						logger.LogError($"{exceptionHandlerFeature.Error.Message}{Environment.NewLine}{exceptionHandlerFeature.Error.StackTrace}{Environment.NewLine}");
					}

					context.Response.StatusCode = StatusCodes.Status500InternalServerError;

					await context.Response.WriteAsync(exceptionMessage);
				});
			});

			// Loads NLog settings from nlog.config in the content root and adds NLog as a
			// provider. The error logger above is created per request, so it already includes
			// NLog.
			NLogBuilder.ConfigureNLog(Path.Combine(env.ContentRootPath, "nlog.config"));
			loggerFactory.AddNLog();

			// MVC comes last, so every middleware above runs before the controller actions.
			app.UseMvc();
		}

		/// <summary>
		/// Each parameter array sets the public property with the matching name on every resolved
		/// instance, with values taken from configuration when the container is built.
		/// </summary>
		private void RegisterBusinessServiceComponents(ContainerBuilder containerBuilder)
		{
			var jwtSettingParameters = new[]
			{
				new NamedPropertyParameter("SecretKey", Configuration.GetValue<string>("JWT:SecretKey")),
				new NamedPropertyParameter("SecurityAlgorithm", Configuration.GetValue<string>("JWT:SecurityAlgorithm")),
				new NamedPropertyParameter("ExpireMinutes", Configuration.GetValue<int>("JWT:ExpireMinutes")),
				new NamedPropertyParameter("ValidIssuer", Configuration.GetValue<string>("JWT:Issuer")),
				new NamedPropertyParameter("ValidAudience", Configuration.GetValue<string>("JWT:Audience"))
			};

			var userParameters = new[]
			{
				new NamedPropertyParameter("EncryptionSecretKey", Configuration.GetValue<string>("EncryptionSecretKey")),
				new NamedPropertyParameter("ForgetPasswordEmailTemplatePath", Configuration.GetValue<string>("ForgetPasswordEmailTemplatePath")),
				new NamedPropertyParameter("ResponseCodes", Configuration.GetSection("ResponseCodes").Value),
				new NamedPropertyParameter("ForgetPasswordEmailSubject", Configuration.GetValue<string>("ForgetPasswordEmailSubject")),
				new NamedPropertyParameter("NewUserEmailSubject", Configuration.GetSection("NewUserEmailSubject").Value),
				new NamedPropertyParameter("NewUserEmailTemplatePath", Configuration.GetValue<string>("NewUserEmailTemplatePath"))
			};

			var notificationServiceParameters = new[]
			{
				new NamedPropertyParameter("NotificationServiceUrl", Configuration.GetValue<string>("NotificationServiceUrl")),
				new NamedPropertyParameter("NotificationServiceApiKey", Configuration.GetValue<string>("NotificationServiceApiKey")),
				new NamedPropertyParameter("NotificationServiceMessageType", Configuration.GetValue<string>("NotificationServiceMessageType"))
			};

			containerBuilder.RegisterType<NotificationService>().As<INotificationService>().WithProperties(notificationServiceParameters);
			containerBuilder.RegisterType<UserService>().As<IUserService>().WithProperties(userParameters);
			// JWTContainer receives the JWT settings, while JWTService is registered with no
			// property values.
			containerBuilder.RegisterType<JWTContainer>().As<IAuthContainer>().WithProperties(jwtSettingParameters);
			containerBuilder.RegisterType<JWTService>().As<IAuthService>();
		}

		private void RegisterRepositoryComponents(ContainerBuilder containerBuilder)
		{
			// The connection string is read from the key "valribex.database".
			var databaseConnectionString = Configuration.GetValue<string>("valribex.database");

			// The stored procedure names are set as UserRepository properties from configuration,
			// so renaming a procedure needs only a configuration change.
			var namedParameter = new[] {
				new NamedPropertyParameter("ConnectionString", databaseConnectionString),
				new NamedPropertyParameter("SPNameUserLoginGet", Configuration.GetValue<string>("SPNameUserLoginGet")),
				new NamedPropertyParameter("SpNameUserChangePassword", Configuration.GetValue<string>("SPNameUserChangePassword")),
				new NamedPropertyParameter("SPNameUserAdd", Configuration.GetValue<string>("SPNameUserAdd")),
				new NamedPropertyParameter("SPNameUserEdit", Configuration.GetValue<string>("SPNameUserEdit")),
				new NamedPropertyParameter("SPNameUserStatusUpdate", Configuration.GetValue<string>("SPNameUserStatusUpdate")),
				new NamedPropertyParameter("SpNameResetPasswordRequestAdd", Configuration.GetValue<string>("SpNameResetPasswordRequestAdd"))
			};

			containerBuilder.RegisterType<UserRepository>().As<IUserRepository>().WithProperties(namedParameter);
		}

		/// <summary>
		/// Each request model maps to User by matching member names. DisableCtorValidation skips
		/// checking User's constructor against the source members when the configuration is
		/// validated.
		/// </summary>
		private void AutoMapping(IMapperConfigurationExpression mapperConfigurationExpression)
		{
			mapperConfigurationExpression.CreateMap<Model.LoginDto, User>()
										.DisableCtorValidation();

			mapperConfigurationExpression.CreateMap<Model.UserPostDto, User>()
								 .DisableCtorValidation();

			mapperConfigurationExpression.CreateMap<Model.UserPutDto, User>()
								 .DisableCtorValidation();

			mapperConfigurationExpression.CreateMap<Model.UserPasswordChangeDto, User>()
								.DisableCtorValidation();
		}

	}
}
