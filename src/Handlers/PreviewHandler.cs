using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Handlers.Edge;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GALLANIX.WebServer.Services;
using SkiaSharp;
using CVSearchFilter = DM2ContentIndexingDataContract.CVSearchFilter;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// A document found by a preview filter: its preview and, when asked, its index fields.
    /// </summary>
    public class DocumentPreview
    {
        public string fileId { get; set; }
        public string name { get; set; }
        public string preview { get; set; }
        public List<FieldValue> fields { get; set; }
    }

    /// <summary>
    /// Previews computed from a file's bytes: a text file as its escaped text in an HTML page, an
    /// image as an HTML page that shows it; thumbnails of images; search previews of text.
    /// </summary>
    public class PreviewHandler : CVWebHandlerBase
    {
        #region Members

        private const string HtmlContentType = "text/html; charset=utf-8";
        private const string JsonContentType = "application/json";
        private const int ThumbnailSize = 128;

        public string contentType { get; set; }
        public string contentDisposition { get; set; }
        public Dictionary<string, string> customHeaders { get; set; } = new Dictionary<string, string>();

        private CVWebHandlerDrive Drive
        {
            get { return new CVWebHandlerDrive(); }
        }

        #endregion

        #region Previews

        /// <summary>
        /// A file by id: in the drive, or on contentstore routes in the store subclientId names (0: any).
        /// </summary>
        public Stream PreviewFileOnDrive(string fileId, int subclientId)
        {
            return SendPreview(Drive.FindItem(ItemScope.UserStores, subclientId.ToString(), fileId, null, null));
        }

        /// <summary>
        /// A file by path: in the drive, or on contentstore routes in the store the path's first segment names.
        /// </summary>
        public Stream PreviewFileOnDriveByPath(string path, int subclientId)
        {
            return SendPreview(Drive.FindItem(ItemScope.UserStores, subclientId.ToString(), null, path, null));
        }

        /// <summary>
        /// A file of a share or public share, by path.
        /// </summary>
        public Stream PreviewFileOnDriveShareByPath(int shareId, string path)
        {
            return SendPreview(Drive.FindItem(ItemScope.Share, shareId.ToString(), null, path, null));
        }

        /// <summary>
        /// A file of a share or public share, by id.
        /// </summary>
        public Stream PreviewFileOnDriveShare(int shareId, string fileId)
        {
            return SendPreview(Drive.FindItem(ItemScope.Share, shareId.ToString(), fileId, null, null));
        }

        /// <summary>
        /// One version of a file of the drive or the caller's stores.
        /// </summary>
        public Stream PreviewFileVersionOnDrive(string versionId)
        {
            return SendPreview(Drive.FindItem(ItemScope.UserStores, null, null, null, versionId));
        }

        /// <summary>
        /// One version of a file of a share or public share.
        /// </summary>
        public Stream PreviewFileVersionOnDriveShare(int shareId, string versionId)
        {
            return SendPreview(Drive.FindItem(ItemScope.Share, shareId.ToString(), null, null, versionId));
        }

        /// <summary>
        /// A file of a client's file system (the store appId) or of a share, by path.
        /// </summary>
        public Stream PreviewFileonFileSystemByPath(string path, int appId, int shareId)
        {
            return SendPreview(shareId != 0 ? Drive.FindItem(ItemScope.Share, shareId.ToString(), null, path, null) : Drive.FindItem(ItemScope.Subclient, appId.ToString(), null, path, null));
        }

        /// <summary>
        /// The previews of the documents that the filter finds in the caller's stores.
        /// </summary>
        public List<DocumentPreview> GetVariousPreview(CVSearchFilter req)
        {
            return FindDocuments(req, null).Select(item => ToDocumentPreview(item, false)).ToList();
        }

        /// <summary>
        /// The previews, with their index fields, of the documents that the filter finds in the
        /// caller's stores (docUrl: only the document with that id).
        /// </summary>
        public List<DocumentPreview> processPreviewMessage(CVSearchFilter req, string docUrl)
        {
            return FindDocuments(req, docUrl).Select(item => ToDocumentPreview(item, true)).ToList();
        }

        #endregion

        #region Thumbnails and search previews

        /// <summary>
        /// The image scaled to a thumbnail (whole with getFullImage), encoded as the request's
        /// mime type (PNG, WebP, else JPEG); a file that is not an image is refused with 415.
        /// </summary>
        public byte[] GetDocThumbnail(GetDocThumbnailRequest request, out HttpStatusCode statusCode, out string message)
        {
            EdgeItem found = FindDocument(request.docid, request.shareId, request.subClientId);
            using (SKCodec codec = SKCodec.Create(new MemoryStream(new DownloadHandler().ReadBytes(found.item))))
            using (SKBitmap image = codec == null ? null : SKBitmap.Decode(codec))
            {
                if (image == null)
                {
                    throw new HandlerException(HttpStatusCode.UnsupportedMediaType, "The file is not an image.");
                }
                float scale = request.getFullImage ? 1 : Math.Min(1f, ThumbnailSize / (float)Math.Max(image.Width, image.Height));
                SKImageInfo size = new SKImageInfo(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
                using (SKBitmap scaled = image.Resize(size, new SKSamplingOptions(SKFilterMode.Linear)))
                using (SKData data = SKImage.FromBitmap(scaled).Encode(ImageFormatOf(request.mimeType), 90))
                {
                    contentType = request.mimeType;
                    statusCode = HttpStatusCode.OK;
                    message = string.Empty;
                    return data.ToArray();
                }
            }
        }

        /// <summary>
        /// A text document's text with the keyword marked: as HTML (returnType 1) or as plain text.
        /// </summary>
        public string GetSearchDocPreview(string user, int mode, string docid, int cloudId, string keyword, bool replaceimg, int returnType, string attachmentId, int apId, bool originalAttachment, bool cipreviewonly)
        {
            EdgeItem found = FindDocument(docid, 0, apId);
            if (!DownloadHandler.ContentTypeOf(EdgeIndexHelper.GetField(found.item, EdgeIndexFields.FILE_NAME)).StartsWith("text/"))
            {
                throw new HandlerException(HttpStatusCode.UnsupportedMediaType, "Only text documents have a search preview.");
            }
            string text = Encoding.UTF8.GetString(new DownloadHandler().ReadBytes(found.item));
            bool html = returnType == 1;
            Func<string, string> escape = piece => html ? WebUtility.HtmlEncode(piece) : piece;
            return string.IsNullOrEmpty(keyword) ? escape(text)
                : string.Concat(Regex.Split(text, "(" + Regex.Escape(keyword) + ")", RegexOptions.IgnoreCase)
                    .Select((piece, i) => i % 2 == 0 ? escape(piece) : string.Format(html ? "<mark>{0}</mark>" : "**{0}**", escape(piece))));
        }

        #endregion

        #region Private Method(s)

        private Stream SendPreview(EdgeItem found)
        {
            contentType = HtmlContentType;
            return new MemoryStream(Encoding.UTF8.GetBytes(ToHtml(found.item)));
        }

        /// <summary>
        /// The HTML page that previews the file; 415 for a kind of file with no preview.
        /// </summary>
        private string ToHtml(GResultItem item)
        {
            string name = EdgeIndexHelper.GetField(item, EdgeIndexFields.FILE_NAME);
            string type = DownloadHandler.ContentTypeOf(name);
            string body;
            if (type.StartsWith("text/"))
            {
                body = "<pre>" + WebUtility.HtmlEncode(Encoding.UTF8.GetString(new DownloadHandler().ReadBytes(item))) + "</pre>";
            }
            else if (type.StartsWith("image/"))
            {
                body = $"<img src=\"data:{type};base64,{Convert.ToBase64String(new DownloadHandler().ReadBytes(item))}\" alt=\"{WebUtility.HtmlEncode(name)}\">";
            }
            else
            {
                throw new HandlerException(HttpStatusCode.UnsupportedMediaType, $"There is no preview of [{name}].");
            }
            return $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(name)}</title></head><body>{body}</body></html>";
        }

        /// <summary>
        /// A document of a share, of a store by subclient id (owner or admin), else of the drive.
        /// </summary>
        private EdgeItem FindDocument(string docId, int shareId, int subclientId)
        {
            return shareId != 0 ? Drive.FindItem(ItemScope.Share, shareId.ToString(), docId, null, null)
                : subclientId != 0 ? Drive.FindItem(ItemScope.Subclient, subclientId.ToString(), docId, null, null)
                : Drive.FindItem(ItemScope.UserStores, null, docId, null, null);
        }

        /// <summary>
        /// The latest files that pass the filter, in the caller's stores; answered as JSON.
        /// </summary>
        private List<GResultItem> FindDocuments(CVSearchFilter filter, string fileId)
        {
            int userId = WebSessionInfo.UserId;
            if (userId <= 0)
            {
                throw new HandlerException(HttpStatusCode.Unauthorized, "Sign in to preview documents.");
            }
            CVSearchReq searchReq = new CVSearchReq();
            searchReq.advSearchGrp.commonFilter.Add(new CVSearchGroup { filter = new DM2ContentIndexingMsg.CVSearchFilter { interFilterOP = filter?.interFilterOP ?? IRBooleanOperator.IR_BOOLEAN_AND, filters = filter?.filters ?? new List<FieldValue>() } });
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.SUBCLIENT_ID, CommServe.GetUserStores(userId).Select(s => s.id.ToString()).ToArray()));
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.IS_LATEST, "true"));
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.IS_TRASHED, "false"));
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.IS_FOLDER, "false"));
            if (!string.IsNullOrEmpty(fileId))
            {
                searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.FILE_ID, fileId));
            }
            contentType = JsonContentType;
            HttpContext.Response.ContentType = JsonContentType;
            return new EdgeIndexHelper().Search(searchReq).searchResult.resultItem;
        }

        /// <summary>
        /// The document's preview (none for a kind of file with no preview).
        /// </summary>
        private DocumentPreview ToDocumentPreview(GResultItem item, bool withFields)
        {
            string preview = null;
            try
            {
                preview = ToHtml(item);
            }
            catch (HandlerException ex)
            {
                Logger.Write(Severity.Debug, ex.Message, "ToDocumentPreview");
            }
            return new DocumentPreview { fileId = item.documentId, name = EdgeIndexHelper.GetField(item, EdgeIndexFields.FILE_NAME), preview = preview, fields = withFields ? item.fields : null };
        }

        private static SKEncodedImageFormat ImageFormatOf(string mimeType)
        {
            switch ((mimeType ?? string.Empty).ToLowerInvariant())
            {
                case "image/png":
                    return SKEncodedImageFormat.Png;
                case "image/webp":
                    return SKEncodedImageFormat.Webp;
                default:
                    return SKEncodedImageFormat.Jpeg;
            }
        }

        #endregion
    }
}
