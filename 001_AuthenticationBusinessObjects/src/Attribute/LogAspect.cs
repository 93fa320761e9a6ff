using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Newtonsoft.Json;
using NLog;

namespace Authentication.BusinessObjects.Attribute
{
    /// <summary>
    /// Writes the entry (name, arguments) and exit (result) of an action to NLog.
    /// </summary>
    public class LogAspect : ActionFilterAttribute
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Logs the entry with the arguments.
        /// </summary>
        /// <param name="context">The action executing context.</param>
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            Logger.Info("Entering {0} with {1}", context.ActionDescriptor.DisplayName, JsonConvert.SerializeObject(context.ActionArguments));
        }

        /// <summary>
        /// Logs the exit with the result.
        /// </summary>
        /// <param name="context">The action executed context.</param>
        public override void OnActionExecuted(ActionExecutedContext context)
        {
            var result = context.Result as ObjectResult;
            Logger.Info("Leaving {0} with {1}", context.ActionDescriptor.DisplayName, JsonConvert.SerializeObject(result?.Value ?? context.Result));
        }
    }
}
