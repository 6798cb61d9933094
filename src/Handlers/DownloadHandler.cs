using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using CommServeStub;
using ContentStoreStub;
using CVGuiDataContract;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Controllers;
using GALLANIX.WebServer.Handlers.Edge;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// A zip of download items, and whether it is ready.
    /// </summary>
    public class DownloadStatus
    {
        public string downloadId { get; set; }
        public bool isComplete { get; set; }
    }

    /// <summary>
    /// A recorded set of items to retrieve, and the job that retrieves it.
    /// </summary>
    public class RetrieveStatus
    {
        public string retrieveId { get; set; }
        public int jobId { get; set; }
    }

    /// <summary>
    /// Downloads of files, zips of many items, retrieves and their recall, and the web package.
    /// A file goes out as a Stream, with the headers that the controller copies onto the response.
    /// </summary>
    public class DownloadHandler : CVWebHandlerBase
    {
        #region Members

        public const string Attachment = "attachment";
        public const string Inline = "inline";

        private const string DownloadKey = "Download_{0}";
        private const string RetrieveKey = "RetrieveSet_{0}";
        private const int RecordSeconds = 60 * 60;

        public string contentType { get; set; }
        public long contentLength { get; set; } = -1;
        public string contentDisposition { get; set; }
        /// <summary>The file's API path, base64 as the upload headers are.</summary>
        public string downloadFilePath { get; set; }
        public long downloadFileSize { get; set; } = -1;

        /// <summary>
        /// Who recorded a set of items, and which.
        /// </summary>
        private class ItemSet
        {
            public int userId;
            public int shareId;
            public List<string> fileIds;
            public string path;
        }

        private CVWebHandlerDrive Drive
        {
            get { return new CVWebHandlerDrive(); }
        }

        #endregion

        #region Files

        /// <summary>
        /// A file by id: in the drive, or on contentstore routes in the store subclientId names (0: any).
        /// </summary>
        public Stream DownloadFileOnDrive(string fileId, int subclientId)
        {
            return Send(Drive.FindItem(ItemScope.UserStores, subclientId.ToString(), fileId, null, null));
        }

        /// <summary>
        /// A file by path: in the drive, or on contentstore routes in the store the path's first segment names.
        /// </summary>
        public Stream DownloadFileOnDriveByPath(string path, int subclientId)
        {
            return Send(Drive.FindItem(ItemScope.UserStores, subclientId.ToString(), null, path, null));
        }

        /// <summary>
        /// A file of a share or public share, by path.
        /// </summary>
        public Stream DownloadFileOnDriveShareByPath(int shareId, string path)
        {
            return Send(Drive.FindItem(ItemScope.Share, shareId.ToString(), null, path, null));
        }

        /// <summary>
        /// A file of a share or public share, by id.
        /// </summary>
        public Stream DownloadFileOnDriveShare(int shareId, string fileId)
        {
            return Send(Drive.FindItem(ItemScope.Share, shareId.ToString(), fileId, null, null));
        }

        /// <summary>
        /// One version of a file of the drive or the caller's stores.
        /// </summary>
        public Stream DownloadFileVersionOnDrive(string versionId)
        {
            return Send(Drive.FindItem(ItemScope.UserStores, null, null, null, versionId));
        }

        /// <summary>
        /// One version of a file of a share or public share.
        /// </summary>
        public Stream DownloadFileVersionOnDriveShare(int shareId, string versionId)
        {
            return Send(Drive.FindItem(ItemScope.Share, shareId.ToString(), null, null, versionId));
        }

        /// <summary>
        /// A search result: document cid of the store aid, for its owner or an admin.
        /// </summary>
        public Stream DownloadItem(int aid, string cid)
        {
            return Send(Drive.FindItem(ItemScope.Subclient, aid.ToString(), cid, null, null));
        }

        /// <summary>
        /// A search result that the request names.
        /// </summary>
        public Stream GetDownloadFile(OpenFileReq req)
        {
            return DownloadItem(req?.appId ?? 0, req?.docId);
        }

        /// <summary>
        /// A file of a client's file system (the store appid) or of a share, by path: its latest
        /// version modified within fromTime..toTime (0: no bound).
        /// </summary>
        public Stream DownloadFileonFileSystemByPath(string path, int appId, int shareId, int fromTime, int toTime)
        {
            EdgeItem found = shareId != 0 ? Drive.FindItem(ItemScope.Share, shareId.ToString(), null, path, null) : Drive.FindItem(ItemScope.Subclient, appId.ToString(), null, path, null);
            GResultItem version = new EdgeIndexHelper().Find(found.target.store.id, EdgeIndexHelper.Filter(EdgeIndexFields.FILE_ID, found.item.documentId), EdgeIndexHelper.Filter(EdgeIndexFields.IS_TRASHED, "false"))
                .Where(d => InWindow(long.Parse(EdgeIndexHelper.GetField(d, EdgeIndexFields.MODIFIED_TIME)), fromTime, toTime))
                .OrderByDescending(d => int.Parse(EdgeIndexHelper.GetField(d, EdgeIndexFields.VERSION))).FirstOrDefault();
            return Send(new EdgeItem { target = found.target, item = version ?? throw new HandlerException(HttpStatusCode.NotFound, "No version of the file was modified in that time.") });
        }

        /// <summary>
        /// The index fields of the documents asked for, in the stores the caller may reach.
        /// </summary>
        public List<GResultItem> GetResultItemsMetaData(GetResultItemsMetaDataReq req)
        {
            List<GResultItem> found = new List<GResultItem>();
            foreach (OpenFileReq item in req?.items ?? new List<OpenFileReq>())
            {
                try
                {
                    found.Add(Drive.FindItem(ItemScope.Subclient, item.appId.ToString(), item.docId, null, null).item);
                }
                catch (HandlerException ex)
                {
                    Logger.Write(Severity.Debug, $"Result item [{item.appId}:{item.docId}] left out: {ex.Message}", "GetResultItemsMetaData");
                }
            }
            return found;
        }

        /// <summary>
        /// The web package file that the ServiceCommcell:WebPackageFile setting names.
        /// </summary>
        public Stream GetServiceCommcellWebPackage()
        {
            string path = Services.GetRequiredService<IConfiguration>()["ServiceCommcell:WebPackageFile"];
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new HandlerException(HttpStatusCode.NotFound, "No web package is set.");
            }
            return SendBytes(File.ReadAllBytes(path), Path.GetFileName(path), Attachment);
        }

        #endregion

        #region Many items

        /// <summary>
        /// Zips the items (folders with all the files under them) into the restore folder.
        /// </summary>
        public DownloadStatus AddDownLoadItems(DownLoadReq req)
        {
            string downloadId = Guid.NewGuid().ToString("N");
            string zipPath = Path.Combine(RestoreFolder, downloadId + ".zip");
            WriteZip(FindItems(req?.shareId ?? 0, req?.fileIds), zipPath);
            Services.GetRequiredService<IApplicationCacheService>().Set(string.Format(DownloadKey, downloadId), new ItemSet { userId = WebSessionInfo.UserId, path = zipPath }, RecordSeconds);
            return IsDownloadComplete(downloadId);
        }

        /// <summary>
        /// Zips the item at the path (on contentstore routes the path's first segment names the
        /// store) into the restore folder, as AddDownLoadItems does.
        /// </summary>
        public DownloadStatus DownloadFileToCacheByPath(string path)
        {
            return AddDownLoadItems(new DownLoadReq { fileIds = new List<string> { Drive.FindItem(ItemScope.UserStores, "0", null, path, null).item.documentId } });
        }

        /// <summary>
        /// Whether the caller's zip is ready; an unknown id is 404.
        /// </summary>
        public DownloadStatus IsDownloadComplete(string downloadId)
        {
            return new DownloadStatus { downloadId = downloadId, isComplete = File.Exists(GetItemSet(DownloadKey, downloadId).path) };
        }

        /// <summary>
        /// The caller's zip.
        /// </summary>
        public Stream GetDownloadFile(string downloadId, string type)
        {
            return SendBytes(File.ReadAllBytes(GetItemSet(DownloadKey, downloadId).path), downloadId + ".zip", Attachment);
        }

        /// <summary>
        /// Records a set of items to retrieve.
        /// </summary>
        public RetrieveStatus AddRetrieveItems(AddRetrieveItemsReq req)
        {
            FindItems(req?.shareId ?? 0, req?.fileIds);
            string retrieveId = Guid.NewGuid().ToString("N");
            Services.GetRequiredService<IApplicationCacheService>().Set(string.Format(RetrieveKey, retrieveId), new ItemSet { userId = WebSessionInfo.UserId, shareId = req.shareId, fileIds = req.fileIds }, RecordSeconds);
            return new RetrieveStatus { retrieveId = retrieveId };
        }

        /// <summary>
        /// Runs a CommServe job that copies the set into the restore folder: the one file, or a
        /// zip of several.
        /// </summary>
        public RetrieveStatus StartRetrieveProcess(StartPowerRestoreReq req)
        {
            ItemSet set = GetItemSet(RetrieveKey, req?.retrieveId);
            List<EdgeItem> items = FindItems(set.shareId, set.fileIds);
            CommServeJob job = CommServe.AddJob(new CommServeJob { ownerUserId = set.userId, status = CommServeJob.Running });
            string folder = Path.Combine(RestoreFolder, job.id.ToString());
            Directory.CreateDirectory(folder);
            if (items.Count == 1 && !EdgeIndexHelper.IsFolder(items[0].item))
            {
                job.outputPath = Path.Combine(folder, EdgeIndexHelper.GetField(items[0].item, EdgeIndexFields.FILE_NAME));
                File.WriteAllBytes(job.outputPath, ReadBytes(items[0].item));
            }
            else
            {
                job.outputPath = Path.Combine(folder, job.id + ".zip");
                WriteZip(items, job.outputPath);
            }
            job.status = CommServeJob.Completed;
            return new RetrieveStatus { retrieveId = req.retrieveId, jobId = job.id };
        }

        /// <summary>
        /// The output of the caller's retrieve job; preview (1 or true) answers it inline.
        /// </summary>
        public Stream Recall(string jobId, string preview)
        {
            CommServeJob job;
            lock (CommServe)
            {
                job = CommServe.jobs.FirstOrDefault(j => j.id.ToString() == jobId && j.ownerUserId == WebSessionInfo.UserId && j.outputPath != null);
            }
            if (job == null)
            {
                throw new HandlerException(HttpStatusCode.NotFound, $"Retrieve job [{jobId}] does not exist.");
            }
            bool inline = preview == "1" || string.Equals(preview, "true", StringComparison.OrdinalIgnoreCase);
            return SendBytes(File.ReadAllBytes(job.outputPath), Path.GetFileName(job.outputPath), inline ? Inline : Attachment);
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// The bytes of the document's version; 404 when the content store has none.
        /// </summary>
        public byte[] ReadBytes(GResultItem item)
        {
            return Services.GetRequiredService<ContentStore>().Get(EdgeIndexHelper.GetField(item, EdgeIndexFields.CONTENT_KEY))
                ?? throw new HandlerException(HttpStatusCode.NotFound, "The content store does not hold the file's bytes.");
        }

        /// <summary>
        /// The content type of a file name's extension.
        /// </summary>
        public static string ContentTypeOf(string name)
        {
            string type;
            return new FileExtensionContentTypeProvider().TryGetContentType(name, out type) ? type : "application/octet-stream";
        }

        #endregion

        #region Private Method(s)

        private Stream Send(EdgeItem found)
        {
            if (EdgeIndexHelper.IsFolder(found.item))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "A folder downloads through addDownLoadItems.");
            }
            downloadFilePath = Helper.EncodeBase64(found.ApiPath);
            return SendBytes(ReadBytes(found.item), EdgeIndexHelper.GetField(found.item, EdgeIndexFields.FILE_NAME), Attachment);
        }

        /// <summary>
        /// Sets the headers of the file (also on the response, for the routes that answer the
        /// Stream without copying them) and answers its bytes as a Stream.
        /// </summary>
        private Stream SendBytes(byte[] bytes, string name, string dispositionType)
        {
            ContentDispositionHeaderValue disposition = new ContentDispositionHeaderValue(dispositionType);
            disposition.SetHttpFileName(name);
            contentType = ContentTypeOf(name);
            contentLength = downloadFileSize = bytes.Length;
            contentDisposition = disposition.ToString();
            HttpContext.Response.ContentType = contentType;
            HttpContext.Response.Headers.ContentDisposition = contentDisposition;
            return new MemoryStream(bytes);
        }

        private List<EdgeItem> FindItems(int shareId, List<string> fileIds)
        {
            if (fileIds == null || fileIds.Count == 0)
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "No items are named.");
            }
            return fileIds.Select(id => Drive.FindItem(shareId != 0 ? ItemScope.Share : ItemScope.UserStores, shareId.ToString(), id, null, null)).ToList();
        }

        /// <summary>
        /// Zips the files, and the files under the folders, with paths relative to each item's folder.
        /// </summary>
        private void WriteZip(List<EdgeItem> items, string zipPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            EdgeIndexHelper indexHelper = new EdgeIndexHelper();
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (EdgeItem found in items)
                {
                    string parentPath = found.item.filePath.Substring(0, found.item.filePath.LastIndexOf('\\') + 1);
                    IEnumerable<GResultItem> files = !EdgeIndexHelper.IsFolder(found.item) ? new[] { found.item }
                        : indexHelper.Find(found.target.store.id, EdgeIndexHelper.Filter(EdgeIndexFields.FULL_PATH, found.item.filePath + "\\*"), EdgeIndexHelper.Filter(EdgeIndexFields.IS_LATEST, "true"),
                            EdgeIndexHelper.Filter(EdgeIndexFields.IS_TRASHED, "false"), EdgeIndexHelper.Filter(EdgeIndexFields.IS_FOLDER, "false"));
                    foreach (GResultItem file in files)
                    {
                        using (Stream entry = zip.CreateEntry(file.filePath.Substring(parentPath.Length).Replace('\\', '/')).Open())
                        {
                            entry.Write(ReadBytes(file));
                        }
                    }
                }
            }
        }

        private ItemSet GetItemSet(string keyFormat, string id)
        {
            object cached;
            ItemSet set = Services.GetRequiredService<IApplicationCacheService>().TryGet(string.Format(keyFormat, id), out cached) ? cached as ItemSet : null;
            return set != null && set.userId == WebSessionInfo.UserId ? set : throw new HandlerException(HttpStatusCode.NotFound, $"[{id}] does not exist.");
        }

        private static bool InWindow(long modifiedTime, int fromTime, int toTime)
        {
            return (fromTime == 0 || modifiedTime >= fromTime) && (toTime == 0 || modifiedTime <= toTime);
        }

        private static string RestoreFolder
        {
            get { return ConfigurationController.GetRestoreFolderPath(); }
        }

        #endregion
    }
}
