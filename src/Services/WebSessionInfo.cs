using CommServeStub;
using Microsoft.AspNetCore.Http;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The signed-in user of a request (user id 0 when anonymous), kept in HttpContext.Items by
    /// the sign-in middleware.
    /// </summary>
    public class WebSessionInfo
    {
        /// <summary>
        /// The request header that carries a password-protected share's token.
        /// </summary>
        public const string ShareTokenHeader = "Sharetoken";

        public string UserGuid { get; }
        public int UserId { get; }
        public string UserName { get; }
        public int LocaleId { get; }

        /// <summary>
        /// The share token that a client sends back after POST ShareFolder/{id}/Token.
        /// </summary>
        public string PasswordShareToken { get; }

        public WebSessionInfo(CommServeUser user, string passwordShareToken)
        {
            UserGuid = user == null ? string.Empty : user.guid;
            UserId = user == null ? 0 : user.id;
            UserName = user == null ? string.Empty : user.name;
            LocaleId = user == null ? 0 : user.locale;
            PasswordShareToken = passwordShareToken ?? string.Empty;
        }

        /// <summary>
        /// The session of the given request; anonymous when the middleware has not set one.
        /// </summary>
        public static WebSessionInfo FromContext(HttpContext context)
        {
            object session = null;
            context?.Items.TryGetValue(typeof(WebSessionInfo), out session);
            return session as WebSessionInfo ?? new WebSessionInfo(null, null);
        }

        public void GetLoggedInUserInfo(out string userGuid, out int userId, out string userName)
        {
            userGuid = UserGuid;
            userId = UserId;
            userName = UserName;
        }
    }
}
