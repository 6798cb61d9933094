using System;
using System.Globalization;
using AppMgrCppSharp;
using CommServeStub;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Base of the handlers and helpers, which the controllers create with new: reaches the
    /// request, its session and the registered services through IHttpContextAccessor.
    /// </summary>
    public class CVWebHandlerBase
    {
        #region Properties

        protected HttpContext HttpContext
        {
            get { return new HttpContextAccessor().HttpContext; }
        }

        protected WebSessionInfo WebSessionInfo
        {
            get { return WebSessionInfo.FromContext(HttpContext); }
        }

        protected IServiceProvider Services
        {
            get { return HttpContext.RequestServices; }
        }

        protected CommServe CommServe
        {
            get { return Services.GetRequiredService<CommServe>(); }
        }

        protected Logger Logger
        {
            get { return new Logger(Services.GetRequiredService<ILoggerFactory>().CreateLogger(GetType().FullName)); }
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// The CommServe's global parameter converted to T, or the default when it is empty or
        /// does not convert.
        /// </summary>
        public T GetGlobalParam<T>(string name, T defaultValue, string methodName)
        {
            string value = string.Empty;
            new CVGlobalParamCppSharp().get(name, ref value);
            try
            {
                return string.IsNullOrEmpty(value) ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                Logger.Write(Severity.Warning, $"Global parameter [{name}] is not a {typeof(T).Name}.", methodName);
                return defaultValue;
            }
        }

        #endregion
    }
}
