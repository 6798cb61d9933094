/*
 * An MVC exception filter, registered for all controllers, that turns the program's two own
 * exception types into a JSON error response. Any other exception is left unhandled and
 * propagates.
 */
using GALLANIX.WebServer.Controllers;
using GALLANIX.WebServer.Handlers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace GALLANIX.WebServer.Middleware
{
    /// <summary>
    /// Answers HandlerException and ParameterException with their HTTP status and a JSON body
    /// {errorCode, errorMessage}.
    /// </summary>
    public class CVExceptionFilter : IExceptionFilter
    {
        #region Public Method(s)

        public void OnException(ExceptionContext context)
        {
            int statusCode;
            int errorCode;
            if (context.Exception is HandlerException handlerException)
            {
                statusCode = (int)handlerException.StatusCode;
                errorCode = handlerException.ErrorCode;
            }
            else if (context.Exception is ParameterException)
            {
                // ParameterException carries no code of its own, so 400 serves as both the HTTP
                // status and the errorCode.
                statusCode = errorCode = StatusCodes.Status400BadRequest;
            }
            else
            {
                return;
            }
            context.Result = new ObjectResult(new { errorCode, errorMessage = context.Exception.Message }) { StatusCode = statusCode, ContentTypes = { "application/json" } };
            // Marking the exception handled stops it from propagating any further, and the
            // ObjectResult above is written in its place.
            context.ExceptionHandled = true;
        }

        #endregion
    }
}
