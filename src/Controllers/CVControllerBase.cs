using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// Base of every controller: wires the request's HttpContext in the constructor, so that
    /// controllers can read the request, the session and the parameters in theirs.
    /// </summary>
    public class CVControllerBase : ControllerBase
    {
        #region Members

        /// <summary>
        /// The query parameters that filter a cached entity list (GetEntityCacheFilterParams).
        /// </summary>
        private static readonly string[] EntityCacheFilterParamNames = { "fq", "sort", "start", "limit" };

        #endregion

        #region Properties

        /// <summary>
        /// The signed-in user of this request, set by the sign-in middleware.
        /// </summary>
        protected WebSessionInfo WebSessionInfo { get; }

        protected Logger Logger { get; }

        #endregion

        #region Constructor(s)

        public CVControllerBase(IServiceProvider provider)
        {
            ControllerContext.HttpContext = provider.GetRequiredService<IHttpContextAccessor>().HttpContext;
            WebSessionInfo = WebSessionInfo.FromContext(ControllerContext.HttpContext);
            Logger = new Logger(provider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType().FullName));
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Reads a route value or query parameter, or returns the default when it is absent.
        /// </summary>
        protected T GetConvertParameter<T>(string name, T defaultValue)
        {
            return GetConvertParameter(name, defaultValue, null);
        }

        /// <summary>
        /// Reads a route value or query parameter, or returns the default when it is absent.
        /// </summary>
        protected T GetConvertParameter<T>(string name, T defaultValue, string methodName)
        {
            string value = GetParameterValue(name);
            return value == null ? defaultValue : ConvertValue<T>(name, value, methodName);
        }

        /// <summary>
        /// Reads a required route value or query parameter; throws ParameterException when it is absent.
        /// </summary>
        protected T GetConvertParameter<T>(string name, string methodName)
        {
            string value = GetParameterValue(name);
            if (value == null)
            {
                throw new ParameterException($"Required parameter [{name}] is missing in the request.", methodName);
            }
            return ConvertValue<T>(name, value, methodName);
        }

        /// <summary>
        /// Reads a request header, or returns the default when it is absent.
        /// </summary>
        protected T GetConvertHeaderValue<T>(string name, T defaultValue, string methodName = null)
        {
            StringValues values;
            if (!Request.Headers.TryGetValue(name, out values) || StringValues.IsNullOrEmpty(values))
            {
                return defaultValue;
            }
            return ConvertValue<T>(name, values.ToString(), methodName);
        }

        /// <summary>
        /// Fills the dictionary with the request's cache filter parameters; returns false when there are some.
        /// </summary>
        protected bool GetEntityCacheFilterParams(ref Dictionary<string, object> filterParams)
        {
            filterParams = filterParams ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in EntityCacheFilterParamNames)
            {
                StringValues values;
                if (Request.Query.TryGetValue(name, out values))
                {
                    filterParams[name] = values.Count > 1 ? (object)values.ToArray() : values.ToString();
                }
            }
            return filterParams.Count == 0;
        }

        private string GetParameterValue(string name)
        {
            object routeValue;
            if (Request.RouteValues.TryGetValue(name, out routeValue) && routeValue != null)
            {
                return routeValue.ToString();
            }
            StringValues values;
            return Request.Query.TryGetValue(name, out values) ? values.ToString() : null;
        }

        private T ConvertValue<T>(string name, string value, string methodName)
        {
            try
            {
                Type type = typeof(T);
                if (type.IsEnum)
                {
                    return (T)Enum.Parse(type, value, true);
                }
                return (T)TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, value);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex, methodName);
                throw new ParameterException($"Invalid value [{value}] for parameter [{name}].", methodName);
            }
        }

        #endregion
    }
}
