using System;
using System.Net;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// The kinds of handler failure that are not named by an HTTP status.
    /// </summary>
    public enum HandlerError
    {
        InternalError
    }

    /// <summary>
    /// A handler failure; the exception filter answers it with its status and a JSON body
    /// {errorCode, errorMessage}.
    /// </summary>
    public class HandlerException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public int ErrorCode { get; }
        public string MethodName { get; }

        public HandlerException(HttpStatusCode statusCode, string message, int lineNumber = 0)
            : this(statusCode, message, null, null, lineNumber)
        {
        }

        public HandlerException(HttpStatusCode statusCode, string message, Exception innerException, string methodName, int lineNumber = 0)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            ErrorCode = (int)statusCode;
            MethodName = methodName;
        }

        public HandlerException(HandlerError error, int errorCode, string errorMessage, Exception innerException, string methodName, int lineNumber = 0)
            : base(errorMessage, innerException)
        {
            StatusCode = HttpStatusCode.InternalServerError;
            ErrorCode = errorCode;
            MethodName = methodName;
        }
    }
}
