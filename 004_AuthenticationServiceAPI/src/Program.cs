/*
 * Entry point that builds and runs the web host with default configuration and logging, and passes
 * service and pipeline setup to Startup.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;

namespace AuthenticationService.API
{
	public class Program
	{
		public static void Main(string[] args)
		{
			CreateWebHostBuilder(args).Build().Run();
		}

		public static IWebHostBuilder CreateWebHostBuilder(string[] args)
		{
			return WebHost.CreateDefaultBuilder(args)
				.UseStartup<Startup>();
		}
	}
}
