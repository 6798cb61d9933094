using System;
using Microsoft.Extensions.Logging;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The severities that the code logs with; each maps to an ASP.NET Core log level.
    /// </summary>
    public enum Severity
    {
        Trace,
        LOG_VERBOSE,
        Debug,
        Information,
        INFORMATION,
        Warning,
        Error,
        ERROR,
        LOG_ERROR,
        Critical
    }

    /// <summary>
    /// Writes the code's log lines through ASP.NET Core logging.
    /// </summary>
    public class Logger
    {
        private readonly ILogger logger;

        public Logger(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Writes a message or an exception, with the method (and line) that logs it.
        /// </summary>
        public void Write(Severity severity, object message, string methodName = null, int lineNumber = 0)
        {
            logger.Log(ToLogLevel(severity), "[{MethodName}:{LineNumber}] {Message}", methodName, lineNumber, message);
        }

        private static LogLevel ToLogLevel(Severity severity)
        {
            switch (severity)
            {
                case Severity.Trace:
                case Severity.LOG_VERBOSE:
                    return LogLevel.Trace;
                case Severity.Debug:
                    return LogLevel.Debug;
                case Severity.Information:
                case Severity.INFORMATION:
                    return LogLevel.Information;
                case Severity.Warning:
                    return LogLevel.Warning;
                case Severity.Critical:
                    return LogLevel.Critical;
                default:
                    return LogLevel.Error;
            }
        }
    }
}
