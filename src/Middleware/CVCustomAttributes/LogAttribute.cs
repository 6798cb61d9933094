/*
 * An action filter that, depending on its two flags, serializes an action's bound arguments to
 * JSON before the action runs and its result value after it runs. Each is written at Debug
 * severity, tagged with the action's display name.
 */
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GALLANIX.WebServer.Middleware.CVCustomAttributes
{
    /// <summary>
    /// Writes an action's request arguments and/or its response through Logger.
    /// </summary>
    public class LogAttribute : ActionFilterAttribute
    {
        #region Members

        /// <summary>
        /// Both flags are fixed at construction from the attribute's arguments; with both false the
        /// filter writes nothing.
        /// </summary>
        private readonly bool logRequest;
        private readonly bool logResponse;

        #endregion

        #region Constructor(s)

        public LogAttribute(bool logRequest, bool logResponse)
        {
            this.logRequest = logRequest;
            this.logResponse = logResponse;
        }

        #endregion

        #region Public Method(s)

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (logRequest)
            {
                GetLogger(context).Write(Severity.Debug, "Request: " + JsonConvert.SerializeObject(context.ActionArguments), context.ActionDescriptor.DisplayName);
            }
        }

        public override void OnActionExecuted(ActionExecutedContext context)
        {
            // Only ObjectResult carries a value to serialize, so other results such as status-only
            // results are never logged, even with logResponse set.
            if (logResponse && context.Result is ObjectResult result)
            {
                GetLogger(context).Write(Severity.Debug, "Response: " + JsonConvert.SerializeObject(result.Value), context.ActionDescriptor.DisplayName);
            }
        }

        #endregion

        #region Private Method(s)

        private static Logger GetLogger(FilterContext context)
        {
            // A new Logger is built for each write. GetRequiredService throws when no
            // ILoggerFactory is registered.
            return new Logger(context.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(LogAttribute).FullName));
        }

        #endregion
    }
}
