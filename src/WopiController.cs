/*
 * Serves WOPI file endpoints: file info, file contents, and a POST action whose X-WOPI-Override
 * header selects rename, save-as, lock operations, delete or user-info storage. The access_token
 * query parameter is read when the controller is built and handed to a CVWebHandlerWopi that every
 * action then uses. Bodies are buffered fully into memory only for the operations that need them.
 */
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Handlers.Edge;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace GALLANIX.WebServer.Controllers
{
    public class WopiController : CVControllerBase
    {
        #region Properties
        private CVWebHandlerWopi wopiHandler { get; }
        #endregion

        #region Protected and Private Members
        /// <summary>
        /// Set from the access_token query parameter in the constructor. It stays empty when that
        /// parameter is absent.
        /// </summary>
        private string accessToken = string.Empty;
        #endregion

        public WopiController(IServiceProvider provider) : base(provider)
        {
            accessToken = GetConvertParameter("access_token", string.Empty);
            wopiHandler = new CVWebHandlerWopi(accessToken);
        }

        #region Wopi File Actions
        [HttpGet("wopi/files/{fileId}")]
        public IActionResult WOPIGetFileInfo(string fileId)
        {
            return Ok(wopiHandler.WOPIGetFileInfo(fileId));
        }

        [HttpPost("wopi/files/{fileId}")]
        public async Task<IActionResult> WOPIPostFileInfo(string fileId)
        {
            // Runs before the header is examined, so it is called for every override value,
            // including unknown ones that end in an exception.
            wopiHandler.WOPIPostFileInfo(fileId);

            // A missing header yields an empty string. The C# string switch compares exactly and
            // case-sensitively, so a lowercase "lock" falls through to default.
            string wopiOverride = GetConvertHeaderValue<string>("X-WOPI-Override", string.Empty);
            Logger.Write(Services.Severity.LOG_VERBOSE, "WOPI Override [" + wopiOverride + "].", "WOPIPostFileInfo");

            switch (wopiOverride)
            {
                case "RENAME_FILE":
                    return Ok(wopiHandler.WOPIRenameFile());
                // Only PUT_RELATIVE and PUT_USER_INFO read the request body. PUT_RELATIVE passes
                // true to the save call, and the other cases ignore any body sent.
                case "PUT_RELATIVE":
                    {
                        var result = await GetRequestPayloadData();
                        return Ok(wopiHandler.WOPISaveFileInDrive(true, result));
                    }
                case "LOCK":
                    return Ok(wopiHandler.WOPILockFile());
                case "UNLOCK":
                    return Ok(wopiHandler.WOPIUnlockFile());
                case "REFRESH_LOCK":
                    return Ok(wopiHandler.WOPIRefreshFileLock());
                case "GET_LOCK":
                    return Ok(wopiHandler.WOPIGetFileLock());
                case "DELETE":
                    return Ok(wopiHandler.WOPIDeleteFile());
                case "PUT_USER_INFO":
                    {
                        var result = await GetRequestPayloadData();
                        return Ok(wopiHandler.WOPISaveUserInfo(result));
                    }
                // An unrecognized or empty override is logged as an error and thrown as a
                // HandlerException carrying NotImplemented (501).
                default:
                    Logger.Write(Services.Severity.LOG_ERROR, "UNKNOWN WOPI Override [" + wopiOverride + "].", "WOPIPostFileInfo");
                    throw new HandlerException(HttpStatusCode.NotImplemented, "WOPIPostFileInfo");
            }
        }

        [HttpGet("wopi/files/{fileId}/contents")]
        public IActionResult WOPIGetFileContents(string fileId)
        {
            return Ok(wopiHandler.WOPIGetFileContent(fileId));
        }

        [HttpPost("wopi/files/{fileId}/contents")]
        public async Task<IActionResult> WOPIPostFileContents(string fileId)
        {
            var result = await GetRequestPayloadData();
            return Ok(wopiHandler.WOPIPostFileContent(fileId, result));
        }
        #endregion

        #region Wopi User Properties Actions

        [HttpGet("cvwopi/userProperties")]
        public IActionResult WOPIGetUserProperties()
        {
            // Passes an empty string rather than any value from the request.
            return Ok(wopiHandler.WOPIGetUserProperties(""));
        }
        #endregion

        #region Private Methods 
        /// <summary>
        /// Copies the full body into memory, which is the same buffering the upload controller
        /// uses.
        /// </summary>
        private async Task<byte[]> GetRequestPayloadData()
        {
            using (var stream = new MemoryStream())
            {
                await Request.Body.CopyToAsync(stream);
                return stream.ToArray();
            }
        }
        #endregion 
    }
}
