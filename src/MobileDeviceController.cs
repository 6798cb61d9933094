/*
 * Reads the signed-in user's id, name and locale from the session when constructed, then serves
 * two PUT endpoints that return an empty success response without using those values.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using ApiMsg;

namespace GALLANIX.WebServer.Controllers
{
    public class MobileDeviceController : CVControllerBase
    {
        private int LoggedInUserId;
        private string LoggedInUsername;
        private int CurrentLocaleId;
        public MobileDeviceController(IServiceProvider provider) : base(provider)
        {
            // The first out value is discarded; only the user id and name are kept.
            WebSessionInfo.GetLoggedInUserInfo(out _, out LoggedInUserId, out LoggedInUsername);
            CurrentLocaleId = WebSessionInfo.LocaleId;
        }

        [HttpPut("Mobile/App")]
        public IActionResult UpdateInstalledMobileAppInfo([FromBody] SetMobileInstalledAppPropReq mobileAppReq)
        {
            return Ok();
        }

        /// <summary>
        /// The leading slash makes this route absolute, so any controller-level route prefix is
        /// ignored, unlike the route above.
        /// </summary>
        [HttpPut("/Mobile/User/Notifications")]
        public IActionResult GetUserMobileNotificationsForAppType()
        {
            return Ok();
        }
    }
}
