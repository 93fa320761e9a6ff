/*
 * Copies each child key and value of a configuration section into a dictionary-shaped options
 * type, so the section can be injected as options.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace AuthenticationService.API.Extensions
{
	[ExcludeFromCodeCoverage]
	public static class ConfigurationExtensions
	{
		public static IServiceCollection ConfigureDictionary<TOptions>(this IServiceCollection services, IConfigurationSection section) where TOptions : class, IDictionary<string, string>
		{
			var values = section.GetChildren().ToList();

			// Children are read once, at registration time. A child that has its own children has
			// a null Value, and it is added as null.
			services.Configure<TOptions>(x => values.ForEach(v => x.Add(v.Key, v.Value)));

			return services;
		}
	}
}
