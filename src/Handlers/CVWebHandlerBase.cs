using System;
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
    }
}
