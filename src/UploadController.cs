/*
 * Accepts file uploads by reading the entire request body into a byte array and passing it, with
 * options from the query string, to a handler chosen by route. The query options are read once in
 * the constructor and held in fields for every action. Drive and contentstore routes, share and
 * public-share routes, and client file-system routes each collapse onto a few handler methods
 * distinguished only by shareId or clientId.
 */
using GALLANIX.Web.Business;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Handlers.Edge;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALLANIX.WebServer.Controllers
{
    public class UploadController : CVControllerBase
    {
        #region Members

        /// <summary>
        /// When a query parameter is absent, these keep the empty-string or false defaults that
        /// ReadQueryParams supplies.
        /// </summary>
        private string uploadType = String.Empty;
        private string requestId = String.Empty;
        private bool verifyBlockLevelFileIntegrity = false;
        private bool forceRestart = false;

        #endregion

        #region Properties

        /// <summary>
        /// A single drive handler serves all four simple-upload actions, while the other upload
        /// actions create their own handler per call.
        /// </summary>
        private CVWebHandlerDrive driveHandler { get;  }

        #endregion

        public UploadController(IServiceProvider provider) : base(provider)
        {
            ReadQueryParams();

            driveHandler = new CVWebHandlerDrive();
        }

        private void ReadQueryParams()
        {
            uploadType = GetConvertParameter("uploadType", String.Empty);
            requestId = GetConvertParameter("requestId", String.Empty);
            verifyBlockLevelFileIntegrity = GetConvertParameter<bool>("verifyBlockLevelFileIntegrity", false);
            forceRestart = GetConvertParameter<bool>("forceRestart", false);
        }

        #region HTTP Methods
         
        [HttpPost("UploadFile")]
        public async Task<IActionResult> UploadFile()
        {
            // The payload is read before the handler is chosen because IsLMUpload inspects the
            // bytes. When it returns false, the same bytes go to UploadHandlerBase instead.
            var result = await GetRequestPayloadData();

            CVUploadHandler handler = new CVUploadHandler();
            if (handler.IsLMUpload(result))
            {
                return Ok(handler.UploadFile(result));
            }
            return Ok((new UploadHandlerBase()).UploadFile(result));
        }

        [HttpPost("drive/file")]
        public async Task<IActionResult> UploadFileToDrive()
        {
            UploadHandler handler = new UploadHandler();
            var result = await GetRequestPayloadData();
            return Ok(handler.UploadFile(result));
        }

        [HttpPost("drive/share/file")]
        public async Task<IActionResult> UploadFileToDriveShare()
        {
            ShareUploadHandler handler = new ShareUploadHandler();
            var result = await GetRequestPayloadData();
            return Ok(handler.UploadFile(result));
        }
          
        [HttpPost("drive/file/action/upload")]
        [HttpPost("contentstore/file/action/upload")]
        public async Task<IActionResult> SimpleUploadFileToDrive()
        {
            var result = await GetRequestPayloadData();
            // No share id is passed here, unlike the share overload below.
            return Ok(driveHandler.SimpleUploadFileToDrive(uploadType, requestId, forceRestart, verifyBlockLevelFileIntegrity, result));
        }

        [HttpPost("drive/share/{shareId}/file/action/upload")]
        [HttpPost("drive/publicshare/{shareId}/file/action/upload")]
        [HttpPost("contentstore/share/{shareId}/file/action/upload")]
        [HttpPost("contentstore/publicshare/{shareId}/file/action/upload")]
        public async Task<IActionResult> SimpleUploadFileToDriveShare(int shareId)
        {
            var result = await GetRequestPayloadData();
            return Ok(driveHandler.SimpleUploadFileToDrive(uploadType, requestId, forceRestart, verifyBlockLevelFileIntegrity, result, shareId));
        }

        [HttpPost("client/{clientId}/file/action/upload")]
        public async Task<IActionResult> SimpleUploadFileToFS(int clientId)
        {
            var result = await GetRequestPayloadData();
            // Zero sits in the argument position that SimpleUploadFileToFSShare fills with
            // shareId, followed by clientId.
            return Ok(driveHandler.SimpleUploadFileToFS(uploadType, requestId, forceRestart, verifyBlockLevelFileIntegrity, result, 0, clientId));
        }

        [HttpPost("share/{shareId}/file/action/upload")]
        [HttpPost("publicshare/{shareId}/file/action/upload")]
        public async Task<IActionResult> SimpleUploadFileToFSShare(int shareId)
        {
            var result = await GetRequestPayloadData();
            // clientId is not supplied here, so only shareId identifies the target.
            return Ok(driveHandler.SimpleUploadFileToFS(uploadType, requestId, forceRestart, verifyBlockLevelFileIntegrity, result, shareId));
        }

        #endregion

        #region Private Methods 

        /// <summary>
        /// Buffers the whole body in memory. ToArray copies the stream's contents, so a large
        /// upload is held twice until the stream is disposed.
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
