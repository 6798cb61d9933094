/*
 * Middleware that runs ahead of the controllers, resolves the caller from the Authtoken header,
 * and stores a WebSessionInfo in HttpContext.Items, keyed by its type, for later code.
 */
using System.Threading.Tasks;
using CommServeStub;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Http;

namespace GALLANIX.WebServer.Middleware
{
    /// <summary>
    /// Signs the request in: the Authtoken header is looked up at the CommServe; no header is
    /// anonymous (user id 0), an unknown token is answered 401.
    /// </summary>
    public class SignInMiddleware
    {
        #region Members

        public const string AuthTokenHeader = "Authtoken";

        private readonly RequestDelegate next;

        #endregion

        #region Constructor(s)

        public SignInMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        #endregion

        #region Public Method(s)

        public async Task InvokeAsync(HttpContext context, CommServe commServe)
        {
            CommServeUser user = null;
            // A missing header yields an empty string, so an absent header and an empty one both
            // take the anonymous path with a null user.
            string token = context.Request.Headers[AuthTokenHeader].ToString();
            if (!string.IsNullOrEmpty(token))
            {
                user = commServe.SignIn(token);
                if (user == null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    // Returning without calling next ends the pipeline here, so no controller runs
                    // and the 401 goes out with an empty body.
                    return;
                }
            }
            context.Items[typeof(WebSessionInfo)] = new WebSessionInfo(user, context.Request.Headers[WebSessionInfo.ShareTokenHeader].ToString());
            await next(context);
        }

        #endregion
    }
}
