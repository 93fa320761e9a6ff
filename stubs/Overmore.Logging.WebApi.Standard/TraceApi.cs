// Stand-in for Overmore.Logging.WebApi.Standard's TraceApi: an action filter that traces the action
// through the application's logging.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Overmore.Logging.WebApi.Standard
{
    /// <summary>
    /// Logs the traced action with its arguments, and its result.
    /// </summary>
    public class TraceApi : ActionFilterAttribute
    {
        /// <summary>
        /// Logs the call and its arguments.
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            Logger(context).LogInformation("Trace {Action} called with {Arguments}", context.ActionDescriptor.DisplayName, JsonConvert.SerializeObject(context.ActionArguments));
        }

        /// <summary>
        /// Logs the result.
        /// </summary>
        public override void OnActionExecuted(ActionExecutedContext context)
        {
            object result = context.Result is ObjectResult objectResult ? objectResult.Value : context.Result;
            Logger(context).LogInformation("Trace {Action} returned {Result}", context.ActionDescriptor.DisplayName, JsonConvert.SerializeObject(result));
        }

        static ILogger Logger(FilterContext context)
        {
            return context.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(TraceApi).FullName);
        }
    }
}
