using System;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// A missing or invalid request parameter; answered 400 by the exception filter.
    /// </summary>
    public class ParameterException : Exception
    {
        public string MethodName { get; }

        public ParameterException(string message, string methodName, int lineNumber = 0)
            : base(message)
        {
            MethodName = methodName;
        }
    }
}
