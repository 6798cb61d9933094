/*
 * Exposes HTTP endpoints that download or recall files from drive, content store, share and
 * filesystem locations, plus the item metadata, download, retrieve and status calls. Each action
 * reads route, query or body values and passes them to one DownloadHandler method. The
 * file-serving actions then send the result through ProcessDownloadResponse, which copies header
 * values that the handler left on its own properties onto the HTTP response. This shared state
 * means the handler call must finish before those properties are read. The POST and status actions
 * return the handler result through Ok and set no headers.
 */
using System;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using GALLANIX.WebServer.Handlers;
using DM2ContentIndexingDataContract;
using CVGuiDataContract;
namespace GALLANIX.WebServer.Controllers
{
    public class DownloadController : CVControllerBase
    {
        /// <summary>
        /// Created once per controller instance in the constructor. Besides returning results, it
        /// holds the content type, length, disposition and download path and size that
        /// ProcessDownloadResponse reads, so those values only mean something right after a handler
        /// call.
        /// </summary>
        private DownloadHandler downloadHandler { get; }

        public DownloadController(IServiceProvider provider) : base(provider)
        {
            this.downloadHandler = new DownloadHandler();
        }

        #region Drive Recall methods
        /// <summary>
        /// The plain route and its stream/ prefixed twin reach the same action, and the same
        /// pairing repeats on the download routes below.
        /// </summary>
        [HttpGet("recall")]
        [HttpGet("stream/recall")]
        public IActionResult Recall()
        {
            // The job id comes from the si parameter, with an empty string given as its fallback
            // value, as is done for preview.
            string jobId = GetConvertParameter<string>("si", "", MethodBase.GetCurrentMethod().Name);
            string preview = GetConvertParameter<string>("preview", "", MethodBase.GetCurrentMethod().Name);

            return ProcessDownloadResponse(this.downloadHandler.Recall(jobId,preview));
         }
        #endregion

        #region Drive Download methods
        [HttpGet("drive/file/{fileId}/action/download")]
        [HttpGet("contentstore/file/{fileId}/action/download")]
        [HttpGet("stream/drive/file/{fileId}/action/download")]
        [HttpGet("stream/contentstore/file/{fileId}/action/download")]
        public IActionResult DownloadFileOnDrive(string fileId)
        {
            // The fileId comes from the path segment, while subclientid is read separately with 0
            // as its fallback.
            int subclientId = GetConvertParameter<int>("subclientid", 0, MethodBase.GetCurrentMethod().Name);

            return ProcessDownloadResponse(this.downloadHandler.DownloadFileOnDrive(fileId, subclientId));         
        }

        [HttpGet("drive/action/download")]
        [HttpGet("contentstore/action/download")]
        [HttpGet("stream/drive/action/download")]
        [HttpGet("stream/contentstore/action/download")]
        public IActionResult DownloadFileOnDriveByPath([FromQuery] string path)
        {
            // Unlike the fileId route, this one passes a fixed 0 as the handler's second argument,
            // and the file is found by the path query value.
            return ProcessDownloadResponse(this.downloadHandler.DownloadFileOnDriveByPath(path, 0));         
        }

        /// <summary>
        /// Share and publicshare URLs reach the same action with identical arguments, so this
        /// controller does not tell them apart.
        /// </summary>
        [HttpGet("drive/share/{shareId}/action/download")]
        [HttpGet("drive/publicshare/{shareId}/action/download")]
        [HttpGet("contentstore/share/{shareId}/action/download")]
        [HttpGet("contentstore/publicshare/{shareId}/action/download")]
        [HttpGet("stream/drive/share/{shareId}/action/download")]
        [HttpGet("stream/drive/publicshare/{shareId}/action/download")]
        [HttpGet("stream/contentstore/share/{shareId}/action/download")]
        [HttpGet("stream/contentstore/publicshare/{shareId}/action/download")]
        public IActionResult DownloadFileOnDriveShareByPath(int shareId, [FromQuery]string path)
        {
            return ProcessDownloadResponse(this.downloadHandler.DownloadFileOnDriveShareByPath(shareId, path));
        }

        [HttpGet("drive/share/{shareId}/file/{fileId}/action/download")]
        [HttpGet("drive/publicshare/{shareId}/file/{fileId}/action/download")]
        [HttpGet("contentstore/share/{shareId}/file/{fileId}/action/download")]
        [HttpGet("contentstore/publicshare/{shareId}/file/{fileId}/action/download")]
        [HttpGet("stream/drive/share/{shareId}/file/{fileId}/action/download")]
        [HttpGet("stream/drive/publicshare/{shareId}/file/{fileId}/action/download")]
        [HttpGet("stream/contentstore/share/{shareId}/file/{fileId}/action/download")]
        [HttpGet("stream/contentstore/publicshare/{shareId}/file/{fileId}/action/download")]
        public IActionResult DownloadFileOnDriveShare(int shareId, string fileId)
        {
            return ProcessDownloadResponse(this.downloadHandler.DownloadFileOnDriveShare(shareId, fileId));
        }
        [HttpGet("drive/file/version/{versionId}/action/download")]
        [HttpGet("contentstore/file/version/{versionId}/action/download")]
        [HttpGet("stream/drive/file/version/{versionId}/action/download")]
        [HttpGet("stream/contentstore/file/version/{versionId}/action/download")]
        public IActionResult DownloadFileVersionOnDrive(string versionId)
        {
            return ProcessDownloadResponse(this.downloadHandler.DownloadFileVersionOnDrive(versionId));
        }

        [HttpGet("drive/share/{shareId}/file/version/{versionId}/action/download")]
        [HttpGet("drive/publicshare/{shareId}/file/version/{versionId}/action/download")]
        [HttpGet("contentstore/share/{shareId}/file/version/{versionId}/action/download")]
        [HttpGet("contentstore/publicshare/{shareId}/file/version/{versionId}/action/download")]
        [HttpGet("stream/drive/share/{shareId}/file/version/{versionId}/action/download")]
        [HttpGet("stream/drive/publicshare/{shareId}/file/version/{versionId}/action/download")]
        [HttpGet("stream/contentstore/share/{shareId}/file/version/{versionId}/action/download")]
        [HttpGet("stream/contentstore/publicshare/{shareId}/file/version/{versionId}/action/download")]
        public IActionResult DownloadFileVersionOnDriveShare(int shareId, string versionId)
        {
            return ProcessDownloadResponse(this.downloadHandler.DownloadFileVersionOnDriveShare(shareId, versionId));
        }

        /// <summary>
        /// aid and cid bind from the query string, and this action has only the root route, with no
        /// stream/ variant.
        /// </summary>
        [HttpGet("downloadItem")]
        public IActionResult DownloadItem([FromQuery]int aid, [FromQuery] string cid)
        {
            return ProcessDownloadResponse(this.downloadHandler.DownloadItem(aid, cid));
        }

        /// <summary>
        /// Only the contentstore cache route exists for this action, and it has no drive or stream/
        /// form.
        /// </summary>
        [HttpGet("contentstore/action/download/cache")]
        public IActionResult DownloadFileToCacheByPath([FromQuery] string path)
        {
            return ProcessDownloadResponse(this.downloadHandler.DownloadFileToCacheByPath(path));
        }
        #endregion

        #region Filesystem Download methods
         [HttpGet("action/download")]
        [HttpGet("stream/action/download")]
        public IActionResult DownloadFileonFileSystemByPath()
        {
            string path = GetConvertParameter<string>("path", string.Empty, MethodBase.GetCurrentMethod().Name);
            int appId = GetConvertParameter<int>("appid", 0, MethodBase.GetCurrentMethod().Name);

            // for simple link
            int shareId = GetConvertParameter<int>("shareId", 0, MethodBase.GetCurrentMethod().Name);
            // fromTime and toTime use 0 as their fallback, like shareId, and all three are passed
            // to the handler as read.
            int fromTime = GetConvertParameter<int>("fromTime", 0, MethodBase.GetCurrentMethod().Name);
            int toTime = GetConvertParameter<int>("toTime", 0, MethodBase.GetCurrentMethod().Name);

            return ProcessDownloadResponse(this.downloadHandler.DownloadFileonFileSystemByPath(path, appId, shareId, fromTime, toTime));
        }

        [HttpGet("publicshare/{shareId}/action/download")]
        [HttpGet("stream/publicshare/{shareId}/action/download")]
        public IActionResult DownloadFileonFileSystemPublicShareByPath(int shareId,[FromQuery] string path)
        {
            // Reuses the filesystem path handler, taking shareId from the route and passing 0 in
            // the appId, fromTime and toTime positions that the query-based action fills from
            // parameters.
            return ProcessDownloadResponse(this.downloadHandler.DownloadFileonFileSystemByPath(path, 0, shareId,0,0));
        }

        /// <summary>
        /// Callers pass a handler call as the argument. C# evaluates that call before this body
        /// runs, so the header properties read here come from that same call. Each header is set
        /// only when its value is present, so an empty string or -1 leaves the response default
        /// alone.
        /// </summary>
        private IActionResult ProcessDownloadResponse(Object response)
        {
            if (!String.IsNullOrEmpty(this.downloadHandler.contentType))
            {
                HttpContext.Response.ContentType = this.downloadHandler.contentType;
            }

            //
            // default size is -1 , where content-legth header not added at all. 
            //It would work for stream classes also..
            //
            if (this.downloadHandler.contentLength != -1)
            {
                // A length of 0 passes the -1 check, so an empty file still gets Content-Length:
                // 0.
                HttpContext.Response.ContentLength = this.downloadHandler.contentLength;
            }

            if (!String.IsNullOrEmpty(this.downloadHandler.contentDisposition))
            {
                // HTTP header names are case-insensitive, so clients treat this mixed casing as
                // the standard Content-Disposition header.
                HttpContext.Response.Headers["Content-disposition"] = this.downloadHandler.contentDisposition;
            }

            if (!String.IsNullOrEmpty(this.downloadHandler.downloadFilePath))
            {
                // Custom DownloadFilePath and DownloadFileSize headers go alongside the body, and
                // the size uses the same -1 sentinel as contentLength, so a size of 0 is still
                // sent.
                HttpContext.Response.Headers["DownloadFilePath"] = this.downloadHandler.downloadFilePath;
            }

            if (this.downloadHandler.downloadFileSize != -1)
            {
                HttpContext.Response.Headers["DownloadFileSize"] = this.downloadHandler.downloadFileSize.ToString();
            }

            // The headers set above are already on the response when the result executes, and the
            // handler's return value becomes the body.
            return Ok(response);
        }
        /// <summary>
        /// The POST actions from here return the handler result directly and do not pass through
        /// ProcessDownloadResponse, so none of the handler's header properties are applied to these
        /// responses.
        /// </summary>
        [HttpPost("ResultItemsMetaData")]
        public IActionResult GetResultItemsMetaData([FromBody]DM2ContentIndexingDataContract.GetResultItemsMetaDataReq req)
        {
            return Ok(this.downloadHandler.GetResultItemsMetaData(req));
        }
        [HttpPost("addDownLoadItems")]
        public IActionResult AddDownLoadItems([FromBody] DM2ContentIndexingDataContract.DownLoadReq req)
        {
            return Ok(this.downloadHandler.AddDownLoadItems(req));
        }
        [HttpPost("addRetrieveItems")]
        public IActionResult AddRetrieveItems([FromBody] DM2ContentIndexingDataContract.AddRetrieveItemsReq req)
        {
            return Ok(this.downloadHandler.AddRetrieveItems(req));
        }
        [HttpPost("startRetrieveProcess")]
        public IActionResult StartRetrieveProcess([FromBody]CVGuiDataContract.StartPowerRestoreReq req)
        {
            return Ok(this.downloadHandler.StartRetrieveProcess(req));
        }
        /// <summary>
        /// A GET URL and a POST URL both report completion for the same downloadId.
        /// </summary>
        [HttpGet("Download/{downloadId}/CompleteStatus")]
        [HttpPost("isDownloadComplete/{downloadId}")]
        public IActionResult IsDownloadComplete(string downloadId)
        {
            return Ok(this.downloadHandler.IsDownloadComplete(downloadId));
        }
        [HttpPost("DownloadFile")]
        public IActionResult DownloadFile([FromBody]DM2ContentIndexingDataContract.OpenFileReq req)
        {
            return Ok(this.downloadHandler.GetDownloadFile(req));
        }
        /// <summary>
        /// Routed separately from the body-based DownloadFile. It takes downloadId from the path
        /// and Type through the GetConvertParameter overload that has no fallback value, then calls
        /// the other GetDownloadFile overload.
        /// </summary>
        [HttpPost("Download/{downloadId}")]
        public IActionResult DownloadFile(string downloadId)
        {
            var type = GetConvertParameter<string>("Type", MethodBase.GetCurrentMethod().Name);
            return Ok(this.downloadHandler.GetDownloadFile(downloadId,type));
        }
        #endregion
        /// <summary>
        /// HEAD and GET share this action, so both run the handler and go through
        /// ProcessDownloadResponse to set the same headers.
        /// </summary>
        [HttpHead("ServiceCommcell/WebPackage")]
        [HttpGet("ServiceCommcell/WebPackage")]
        public IActionResult GetServiceCommcellWebPackage()
        {
            return ProcessDownloadResponse(this.downloadHandler.GetServiceCommcellWebPackage());
        }
    }
}
