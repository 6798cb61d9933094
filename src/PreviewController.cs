/*
 * Exposes HTTP endpoints that turn preview and thumbnail requests into calls on one PreviewHandler
 * per controller instance, then return that handler's result to the client. Most actions follow
 * the same path: they bind route, query or body values, call the matching handler method, and pass
 * the returned object to ProcessPreviewResponse. That method copies the content type, disposition
 * and extra headers the handler recorded during the call onto the HTTP response. Those values are
 * read from handler state after the call, and the handler call runs first because it is evaluated
 * as the argument. GetVariousPreview and GetSearchDocPreview skip the header-copying step.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using AppMsg;
using GALLANIX.WebServer.Handlers;
using DM2ContentIndexingDataContract;
using CVRequestResponseLogAttribute = GALLANIX.WebServer.Middleware.CVCustomAttributes.LogAttribute;
using Microsoft.AspNetCore.Mvc;

namespace GALLANIX.WebServer.Controllers
{
    public class PreviewController : CVControllerBase
    {
        /// <summary>
        /// Carries the handler's result and also the response metadata it leaves behind
        /// (contentType, contentDisposition, customHeaders), which ProcessPreviewResponse reads
        /// after each call.
        /// </summary>
        private PreviewHandler previewHandler { get; }

        public PreviewController(IServiceProvider provider) : base(provider)
        {
            this.previewHandler = new PreviewHandler();
            // Sets text/html as the default response content type; ProcessPreviewResponse replaces
            // it only when the handler reports a non-empty contentType.
            this.HttpContext.Response.ContentType = "text/html";
        }

        /// <summary>
        /// The drive/ and contentstore/ prefixes bind to the same action, so both reach the same
        /// handler call.
        /// </summary>
        [HttpGet("drive/file/{fileId}/action/preview")]
        [HttpGet("contentstore/file/{fileId}/action/preview")]
        public IActionResult PreviewFileOnDrive(string fileId)
        {
            // The share id comes from the "subclientid" parameter rather than the route, with 0
            // passed as the default; for example, a request without that parameter sends shareId 0
            // to the handler.
            var shareId = this.GetConvertParameter<int>("subclientid", 0, nameof(PreviewFileOnDrive));

            return this.ProcessPreviewResponse(this.previewHandler.PreviewFileOnDrive(fileId, shareId));
        }

        [HttpGet("drive/action/preview")]
        [HttpGet("contentstore/action/preview")]
        public IActionResult PreviewFileOnDriveByPath([FromQuery] string path)
        {
            // Always passes 0 as the second argument, so path-based drive previews never carry a
            // share id from this route.
            return this.ProcessPreviewResponse(this.previewHandler.PreviewFileOnDriveByPath(path, 0));
        }

        /// <summary>
        /// The share and publicshare variants bind to one action and give the handler identical
        /// arguments, so this action does not tell them apart.
        /// </summary>
        [HttpGet("drive/share/{shareId}/action/preview")]
        [HttpGet("drive/publicshare/{shareId}/action/preview")]
        [HttpGet("contentstore/share/{shareId}/action/preview")]
        [HttpGet("contentstore/publicshare/{shareId}/action/preview")]
        public IActionResult PreviewFileOnDriveShareByPath(int shareId, [FromQuery] string path)
        {
            return this.ProcessPreviewResponse(this.previewHandler.PreviewFileOnDriveShareByPath(shareId, path));
        }

        [HttpGet("drive/share/{shareId}/file/{fileId}/action/preview")]
        [HttpGet("drive/publicshare/{shareId}/file/{fileId}/action/preview")]
        [HttpGet("contentstore/share/{shareId}/file/{fileId}/action/preview")]
        [HttpGet("contentstore/publicshare/{shareId}/file/{fileId}/action/preview")]
        public IActionResult PreviewFileOnDriveShare(int shareId, string fileId)
        {
            return this.ProcessPreviewResponse(this.previewHandler.PreviewFileOnDriveShare(shareId, fileId));
        }

        [HttpGet("drive/file/version/{versionId}/action/preview")]
        [HttpGet("contentstore/file/version/{versionId}/action/preview")]
        public IActionResult PreviewFileVersionOnDrive(string versionId)
        {
            return this.ProcessPreviewResponse(this.previewHandler.PreviewFileVersionOnDrive(versionId));
        }

        [HttpGet("drive/share/{shareId}/file/version/{versionId}/action/preview")]
        [HttpGet("drive/publicshare/{shareId}/file/version/{versionId}/action/preview")]
        [HttpGet("contentstore/share/{shareId}/file/version/{versionId}/action/preview")]
        [HttpGet("contentstore/publicshare/{shareId}/file/version/{versionId}/action/preview")]
        public IActionResult PreviewFileVersionOnDriveShare(int shareId, string versionId)
        {
            return this.ProcessPreviewResponse(this.previewHandler.PreviewFileVersionOnDriveShare(shareId, versionId));
        }


        /// <summary>
        /// Reads path, appid and shareId as request parameters, each with an empty or zero default,
        /// so a request missing any of them still reaches the handler.
        /// </summary>
        [HttpGet("action/Preview")]
        public IActionResult PreviewFileonFileSystemByPath()
        {
            var path = this.GetConvertParameter<string>("path", string.Empty, nameof(PreviewFileonFileSystemByPath));
            var appId = this.GetConvertParameter<int>("appid", 0, nameof(PreviewFileonFileSystemByPath));
            var shareId = this.GetConvertParameter<int>("shareId", 0, nameof(PreviewFileonFileSystemByPath));

            return this.ProcessPreviewResponse(this.previewHandler.PreviewFileonFileSystemByPath(path, appId, shareId));
        }

        [HttpGet("publicshare/{shareId}/action/Preview")]
        public IActionResult PreviewFileonFileSystemByPathShare(int shareId, [FromQuery] string path)
        {
           // Reuses the same handler method as the route above, fixing appId at 0 and taking the
           // share id from the route.
           return this.ProcessPreviewResponse(this.previewHandler.PreviewFileonFileSystemByPath(path, 0, shareId));
        }

        [HttpGet("GetDocThumbnail")]
        public IActionResult GetDocThumbnail()
        {
            // Builds the thumbnail request field by field from named parameters; the parameter
            // names differ from the field names in places (apid feeds subClientId, afOffset feeds
            // onDemandAFileOffset, returnMimeType feeds mimeType), and only mimeType has a
            // non-empty default, image/jpeg.
            GetDocThumbnailRequest request = new GetDocThumbnailRequest()
            {
                docid = this.GetConvertParameter<string>("docid", string.Empty, nameof(GetDocThumbnail)),
                cloudId = this.GetConvertParameter<int>("cloudid", 0, nameof(GetDocThumbnail)),
                afid = this.GetConvertParameter<long>("afid", 0, nameof(GetDocThumbnail)),
                shareId = this.GetConvertParameter<int>("shareid", 0, nameof(GetDocThumbnail)), 
                subClientId = this.GetConvertParameter<int>("apid", 0, nameof(GetDocThumbnail)),
                keyword = this.GetConvertParameter<string>("keyword", string.Empty, nameof(GetDocThumbnail)),
                itemSize = this.GetConvertParameter<long>("itemSize", 0, nameof(GetDocThumbnail)),
                mtm = this.GetConvertParameter<int>("mtm", 0, nameof(GetDocThumbnail)),
                docUrl = this.GetConvertParameter<string>("docUrl", string.Empty, nameof(GetDocThumbnail)),
                clientId = this.GetConvertParameter<int>("clientid", 0, nameof(GetDocThumbnail)),
                onDemandAFileOffset = this.GetConvertParameter<long>("afOffset", 0, nameof(GetDocThumbnail)),
                getFullImage = this.GetConvertParameter<bool>("getFullImage", false, nameof(GetDocThumbnail)),
                mimeType = this.GetConvertParameter<string>("returnMimeType", "image/jpeg", nameof(GetDocThumbnail)),
            };

            // The status code and message out-values are received here, but the action goes on to
            // return the response as a file either way.
            var response = this.previewHandler.GetDocThumbnail(request,
                out HttpStatusCode statuscode, 
                out string message);

            // Called only to copy the handler's headers onto the response; buildActionResult false
            // makes it return null, so the file result below is built instead of an Ok result.
            this.ProcessPreviewResponse(response, buildActionResult: false);
            // Returns the handler's result as a file with application/octet-stream as the content
            // type passed to File.
            return this.File(response, "application/octet-stream");
        }

        [HttpPost("GetVariousPreview")]
        public IActionResult GetVariousPreview([FromBody]CVSearchFilter req)
        {
            // Returns the handler result directly, so no content type, disposition or custom
            // headers from the handler are copied for this route.
            return this.Ok(this.previewHandler.GetVariousPreview(req));
        }


        [HttpPost("GetDocPreviewWithFields")]
        [CVRequestResponseLogAttribute(true, false)]
        public IActionResult processPreviewMessage([FromBody]CVSearchFilter req)
        {
            // Besides the body filter, reads docUrl from the request parameters and passes it on,
            // empty when absent.
            string contentAFDataRef = this.GetConvertParameter<string>("docUrl", string.Empty, nameof(processPreviewMessage));

            return this.ProcessPreviewResponse(this.previewHandler.processPreviewMessage(req, contentAFDataRef));
        }

        /// <summary>
        /// Applies the handler's response metadata to the current response and, when
        /// buildActionResult is true, wraps the result in a 200 Ok result.
        /// </summary>
        private IActionResult ProcessPreviewResponse(object response, bool buildActionResult = true)
        {
            // A null or empty handler content type leaves the text/html default set in the
            // constructor.
            if (!string.IsNullOrEmpty(this.previewHandler.contentType))
            {
                this.HttpContext.Response.ContentType = this.previewHandler.contentType;
            }

            // The disposition header is set only when the handler supplied a non-empty value.
            if (!string.IsNullOrEmpty(this.previewHandler.contentDisposition))
            {
                this.HttpContext.Response.Headers["Content-disposition"] = this.previewHandler.contentDisposition;
            }

            // A null or empty header collection is skipped; otherwise each key and value pair is
            // added to the response headers.
            if (this.previewHandler.customHeaders != null && this.previewHandler.customHeaders.Count > 0)
            {
                foreach(KeyValuePair<string,string> customHeader in this.previewHandler.customHeaders)
                {
                    this.HttpContext.Response.Headers.Add(customHeader.Key, customHeader.Value);
                }
            }

            // Lets callers that build their own result, such as GetDocThumbnail, reuse only the
            // header step.
            if (!buildActionResult)
            {
                return null;
            }

            return this.Ok(response);
        }

        [HttpGet("GetSearchDocPreview")]
        public IActionResult GetSearchDocPreview([FromQuery] string user, [FromQuery] int mode, [FromQuery] string docid)
        {
            // All optional values below are read as parameters with defaults, while user, mode and
            // docid are bound from the query.
            string keyword = this.GetConvertParameter<string>("keyword", string.Empty, nameof(GetSearchDocPreview));
            bool replaceimg = this.GetConvertParameter<bool>("replaceimg", false, nameof(GetSearchDocPreview));
            int returnType = this.GetConvertParameter<int>("returnType", 0, nameof(GetSearchDocPreview));
            string attachmentId = this.GetConvertParameter<string>("attachmentId", string.Empty, nameof(GetSearchDocPreview));
            int apId = this.GetConvertParameter<int>("apid", 0, nameof(GetSearchDocPreview));
            bool originalAttachment = this.GetConvertParameter<bool>("originalAttachment", false, nameof(GetSearchDocPreview));
            bool cipreviewonly = this.GetConvertParameter<bool>("cipreviewonly", false, nameof(GetSearchDocPreview));
            int cloudId = this.GetConvertParameter<int>("cloudId", 0, nameof(GetSearchDocPreview));

            string response = previewHandler.GetSearchDocPreview(user, mode, docid, cloudId, keyword, replaceimg, returnType, attachmentId, apId, originalAttachment, cipreviewonly);
            // Only returnType 1 is sent as text/html; with the default 0, or any other value, the
            // same string goes out as text/plain, both encoded as UTF-8.
            if (returnType == 1)
            {
                return this.Content(response, "text/html", Encoding.UTF8);
            }

            return this.Content(response, "text/plain", Encoding.UTF8);
        }
    }

    public class ProcessSync
    {
    }
}
