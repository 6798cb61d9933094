using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using AppMsg;
using CommonMsg;
using CommServeStub;
using CvEntitiesMsg;
using ContentStoreStub;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Controllers;
using GALLANIX.WebServer.Controllers.Impl;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALLANIX.WebServer.Handlers.Edge
{
    /// <summary>
    /// The answer to an upload: the stored item's fileId, versionId and path, the requestId of
    /// a chunked upload that is still open, or the error that refused it.
    /// </summary>
    public class SimpleUploadResponse
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
        public string requestId { get; set; }
        public string fileId { get; set; }
        public string versionId { get; set; }
        public int version { get; set; }
        public string path { get; set; }
    }

    /// <summary>
    /// Where an upload lands: a store, and the full index path of the folder that its paths are relative to.
    /// </summary>
    public class UploadTarget
    {
        public CommServeSubclient store { get; set; }
        public string basePath { get; set; }
    }

    /// <summary>
    /// Where the item lookup looks: the caller's stores (the drive, or on contentstore routes the
    /// caller's content stores), a share's folder, or one store by subclient id (a client's
    /// backed-up file system, say), for its owner or an admin.
    /// </summary>
    public enum ItemScope
    {
        UserStores,
        Share,
        Subclient
    }

    /// <summary>
    /// An item that the item lookup found, with the store and base path of its scope.
    /// </summary>
    public class EdgeItem
    {
        public UploadTarget target { get; set; }
        public GResultItem item { get; set; }

        /// <summary>
        /// The item's API path, relative to its scope's base path.
        /// </summary>
        public string ApiPath
        {
            get { return Helper.ToApiPath(target.basePath, item.filePath); }
        }
    }

    /// <summary>
    /// The drive's operations on the user's stores, shares and clients' file systems.
    /// </summary>
    public partial class CVWebHandlerDrive : CVWebHandlerBase
    {
        #region Members

        public const string FileNameHeader = "FileName";
        public const string ParentFolderPathHeader = "ParentFolderPath";
        public const string FileSizeHeader = "FileSize";
        public const string FileModifiedTimeHeader = "FileModifiedtime";
        public const string ChunkHashHeader = "ChunkHash";
        public const string FullFileUpload = "fullFile";
        public const string ChunkedFileUpload = "chunkedFile";

        private const int PendingUploadSeconds = 60 * 60;

        /// <summary>
        /// Resolves where an upload lands; may take the store's part off the parent path.
        /// </summary>
        private delegate UploadTarget TargetResolver(ref string parentPath);

        /// <summary>
        /// A chunked upload that is still open, kept in the application cache under its requestId.
        /// </summary>
        private class PendingUpload
        {
            public int userId;
            public UploadTarget target;
            public string name;
            public string parentPath;
            public long size;
            public long modifiedTime;
        }

        #endregion

        #region Stores

        /// <summary>
        /// True on contentstore (and stream/contentstore) routes, which reach all the user's stores
        /// rather than the drive.
        /// </summary>
        public bool IsContentStoreRequest
        {
            get
            {
                PathString path = HttpContext.Request.Path;
                return path.StartsWithSegments("/contentstore", StringComparison.OrdinalIgnoreCase) || path.StartsWithSegments("/stream/contentstore", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The signed-in user's content store of the given type, created when it does not exist.
        /// </summary>
        public CommServeSubclient CreateEdgeDriveContentStore(string storeType)
        {
            if (WebSessionInfo.UserId <= 0)
            {
                throw new HandlerException(HttpStatusCode.Unauthorized, "Sign in to reach the content stores.");
            }
            CommServeSubclient store = CommServe.FindOrCreateUserStore(WebSessionInfo.UserId, CommServeSubclient.ContentStore, storeType);
            new EdgeIndexHelper().EnsureRootFolder(store);
            return store;
        }

        #endregion

        #region Item lookup

        /// <summary>
        /// The item lookup that the drive's routes go through: finds the item by fileId, else by
        /// versionId, else by API path (empty: the scope's root) in the scope. scopeId names the
        /// share, the subclient, or on contentstore routes one of the caller's
        /// stores (empty or 0: any of them; by path the path's first segment names the store).
        /// Trashed items are not found, and the item must lie at or under the scope's base path.
        /// </summary>
        public EdgeItem FindItem(ItemScope scope, string scopeId, string fileId, string path, string versionId, bool needsEdit = false)
        {
            int id;
            int.TryParse(scopeId, out id);
            bool byPath = string.IsNullOrEmpty(fileId) && string.IsNullOrEmpty(versionId);
            List<UploadTarget> targets = new List<UploadTarget>();
            if (scope == ItemScope.Share)
            {
                targets.Add(GetShareTarget(id, needsEdit));
            }
            else if (scope == ItemScope.Subclient)
            {
                targets.Add(GetSubclientTarget(CommServe.GetSubclient(id)));
            }
            else if (IsContentStoreRequest && !byPath)
            {
                if (WebSessionInfo.UserId <= 0)
                {
                    throw new HandlerException(HttpStatusCode.Unauthorized, "Sign in to reach the content stores.");
                }
                targets.AddRange(CommServe.GetUserStores(WebSessionInfo.UserId).Where(s => id == 0 || s.id == id)
                    .Select(s => new UploadTarget { store = s, basePath = s.syncWebFolderId.ToString() }));
            }
            else
            {
                targets.Add(GetUserStoreTarget(ref path));
            }

            Helper helper = new Helper();
            foreach (UploadTarget target in targets)
            {
                int httpStatusCode;
                string message;
                GResultItem item = helper.GetItemFromEdgeDrive(fileId, byPath ? Helper.ToIndexPath(target.basePath, path) : null, new EdgeUserContext { subclientId = target.store.id },
                    out httpStatusCode, out message, new UserEntity { userId = target.store.ownerUserId }, target.basePath, versionId);
                if (item != null)
                {
                    return new EdgeItem { target = target, item = item };
                }
            }
            throw new HandlerException(HttpStatusCode.NotFound, "The item does not exist.");
        }

        #endregion

        #region Uploads

        /// <summary>
        /// Uploads a file into the caller's drive (contentstore routes: into the store that the
        /// parent path's first segment names), or into a share's folder.
        /// </summary>
        public SimpleUploadResponse SimpleUploadFileToDrive(string uploadType, string requestId, bool forceRestart, bool verifyBlockLevelFileIntegrity, byte[] data, int shareId = 0)
        {
            return SimpleUpload(uploadType, requestId, forceRestart, verifyBlockLevelFileIntegrity, data, (ref string parentPath) => shareId == 0 ? GetUserStoreTarget(ref parentPath) : GetShareTarget(shareId));
        }

        /// <summary>
        /// Uploads a file into a client's backed-up file system, or into a share's folder.
        /// </summary>
        public SimpleUploadResponse SimpleUploadFileToFS(string uploadType, string requestId, bool forceRestart, bool verifyBlockLevelFileIntegrity, byte[] data, int shareId = 0, int clientId = 0)
        {
            return SimpleUpload(uploadType, requestId, forceRestart, verifyBlockLevelFileIntegrity, data, (ref string parentPath) => shareId == 0 ? GetClientTarget(clientId) : GetShareTarget(shareId));
        }

        /// <summary>
        /// Stores the bytes as a file at parentPath/name below the target: missing folders are
        /// created, a file already there gets a new version. Excluded extensions and uploads past
        /// the owner's quota are refused in the answer.
        /// </summary>
        public SimpleUploadResponse CommitUpload(UploadTarget target, string name, string parentPath, byte[] bytes, long modifiedTime)
        {
            CommServeSubclient store = target.store;
            bool isEdgeDrive = store.storeType != CommServeSubclient.FileSystem;
            int errorCode = 0;
            string errorMessage = string.Empty;
            if (!new ConfigurationController(Services).IsExtensionAllowedForUpload(Path.GetExtension(name).TrimStart('.'), ref errorCode, ref errorMessage, isEdgeDrive))
            {
                return new SimpleUploadResponse { errorCode = errorCode, errorMessage = errorMessage };
            }
            if (isEdgeDrive && GetUsedBytes(store.ownerUserId) + bytes.Length > Services.GetRequiredService<IConfiguration>().GetValue<long>("Drive:QuotaBytes"))
            {
                return new SimpleUploadResponse { errorCode = EdgeErrorCodeConstants.EdgeDriveErrorCodes.EdgeDriveQuotaExceeded, errorMessage = "The upload would exceed the drive's quota." };
            }

            EdgeIndexHelper indexHelper = new EdgeIndexHelper();
            string folderPath = target.basePath;
            string parentGuid;
            // One commit at a time, so that folders and versions are not made twice.
            lock (Services.GetRequiredService<IndexServerStub.IndexServer>())
            {
                parentGuid = EdgeIndexHelper.FindLiveByPath(store.id, folderPath)?.documentId;
                if (parentGuid == null)
                {
                    return new SimpleUploadResponse { errorCode = EdgeErrorCodeConstants.EdgeDriveErrorCodes.InvalidUploadPath, errorMessage = "The upload folder does not exist." };
                }
                foreach (string segment in (parentPath ?? string.Empty).Split('/', '\\').Where(s => s.Length > 0))
                {
                    folderPath += "\\" + segment;
                    GResultItem folder = EdgeIndexHelper.FindLiveByPath(store.id, folderPath);
                    if (folder != null && !EdgeIndexHelper.IsFolder(folder))
                    {
                        return new SimpleUploadResponse { errorCode = EdgeErrorCodeConstants.EdgeDriveErrorCodes.ExistingItemFound, errorMessage = "A file stands where a folder of the path should be." };
                    }
                    parentGuid = folder != null ? folder.documentId : indexHelper.AddFolder(store, folderPath, segment, parentGuid);
                }

                string fullPath = folderPath + "\\" + name;
                GResultItem existing = EdgeIndexHelper.FindLiveByPath(store.id, fullPath);
                if (existing != null && EdgeIndexHelper.IsFolder(existing))
                {
                    return new SimpleUploadResponse { errorCode = EdgeErrorCodeConstants.EdgeDriveErrorCodes.ExistingItemFound, errorMessage = "A folder stands at the file's path." };
                }
                string fileId = existing == null ? Guid.NewGuid().ToString() : existing.documentId;
                int version = existing == null ? 1 : int.Parse(EdgeIndexHelper.GetField(existing, EdgeIndexFields.VERSION)) + 1;
                string versionId = Guid.NewGuid().ToString();
                Services.GetRequiredService<ContentStore>().Put(versionId, bytes);

                List<CVCentralIndexItem> items = new List<CVCentralIndexItem>();
                if (existing != null)
                {
                    items.Add(IndexItem(new NameValueMaps { nameValues = { Field(EdgeIndexFields.FILE_ID, fileId), Field(EdgeIndexFields.IS_LATEST, "true") } }, Field(EdgeIndexFields.IS_LATEST, "false")));
                }
                errorCode = 0;
                bool updated = indexHelper.UpdateIndexList(items, store.id, OperationType.Modify, ref errorCode, ref errorMessage)
                    && indexHelper.UpdateIndexList(new List<CVCentralIndexItem>
                    {
                        IndexItem(null, new[] {
                            Field(EdgeIndexFields.FILE_ID, fileId), Field(EdgeIndexFields.VERSION_ID, versionId), Field(EdgeIndexFields.VERSION, version.ToString()),
                            Field(EdgeIndexFields.IS_LATEST, "true"), Field(EdgeIndexFields.FULL_PATH, fullPath), Field(EdgeIndexFields.FILE_NAME, name),
                            Field(EdgeIndexFields.PARENT_GUID, parentGuid), Field(EdgeIndexFields.IS_FOLDER, "false"), Field(EdgeIndexFields.SIZE, bytes.Length.ToString()),
                            Field(EdgeIndexFields.MODIFIED_TIME, modifiedTime.ToString()), Field(EdgeIndexFields.OWNER_ID, store.ownerUserId.ToString()),
                            Field(EdgeIndexFields.CONTENT_KEY, versionId), Field(EdgeIndexFields.IS_TRASHED, "false"),
                            Field(EdgeIndexFields.TRANS_CLIENT_ID, "0"), Field(EdgeIndexFields.BLACKLISTED, "false") }
                            .Concat(KeptValues(existing)).ToArray())
                    }, store.id, OperationType.Add, ref errorCode, ref errorMessage);
                if (!updated)
                {
                    return new SimpleUploadResponse { errorCode = errorCode, errorMessage = errorMessage };
                }
                return new SimpleUploadResponse { fileId = fileId, versionId = versionId, version = version, path = Helper.ToApiPath(target.basePath, fullPath) };
            }
        }

        /// <summary>
        /// The caller's drive, or for contentstore routes the caller's store that the path's first
        /// segment names (the segment is taken off the path).
        /// </summary>
        public UploadTarget GetUserStoreTarget(ref string path)
        {
            EdgeUserContext edgeContext = new EdgeUserContext();
            if (!edgeContext.initEdgeDriveInfo())
            {
                throw new HandlerException(HttpStatusCode.Unauthorized, "Sign in to reach the drive and the content stores.");
            }
            CommServeSubclient store = CommServe.GetSubclient(edgeContext.subclientId);
            if (IsContentStoreRequest)
            {
                string[] segments = (path ?? string.Empty).Split(new[] { '/', '\\' }, 2, StringSplitOptions.RemoveEmptyEntries);
                store = CommServe.GetUserStores(edgeContext.userId).FirstOrDefault(s => segments.Length > 0 && s.name == segments[0]);
                if (store == null)
                {
                    throw new HandlerException(HttpStatusCode.NotFound, "The path does not begin with the name of one of the user's stores.");
                }
                edgeContext.SetStore(store);
                path = segments.Length > 1 ? segments[1] : string.Empty;
            }
            return new UploadTarget { store = store, basePath = store.syncWebFolderId.ToString() };
        }

        /// <summary>
        /// A share's folder, for a caller with edit (or view) access under the share rule (public
        /// share routes: under the public share rule). An anonymous caller where the share needs a
        /// user is refused with 401.
        /// </summary>
        public UploadTarget GetShareTarget(int shareId, bool needsEdit = true)
        {
            Helpers.ShareInfo shareInfo;
            int errorCode;
            string errorMessage;
            bool isPublicShare = HttpContext.Request.Path.Value.IndexOf("/publicshare/", StringComparison.OrdinalIgnoreCase) >= 0;
            if (!new ShareHelper().CheckShareAccess(shareId, isPublicShare, needsEdit, out shareInfo, out errorCode, out errorMessage))
            {
                bool needsUser = WebSessionInfo.UserId <= 0 && (!isPublicShare || shareInfo == null || (shareInfo.status & (int)ShareStatus.allowPublicAccessNoLogin) == 0);
                throw new HandlerException(errorCode == EdgeErrorCodeConstants.REST_ERROR_CODES.ITEM_NOT_FOUND ? HttpStatusCode.NotFound
                    : needsUser ? HttpStatusCode.Unauthorized : HttpStatusCode.Forbidden, errorMessage);
            }
            CommServeSubclient store = CommServe.GetSubclient(shareInfo.subclientId);
            new EdgeIndexHelper().EnsureRootFolder(store);
            return new UploadTarget { store = store, basePath = Helper.ToIndexPath(store.syncWebFolderId, shareInfo.sharePath) };
        }

        /// <summary>
        /// A client's backed-up file system, for the client's owner or an admin.
        /// </summary>
        public UploadTarget GetClientTarget(int clientId)
        {
            return GetSubclientTarget(CommServe.GetFileSystemSubclient(clientId));
        }

        /// <summary>
        /// A store (null: not found), for its owner or an admin.
        /// </summary>
        public UploadTarget GetSubclientTarget(CommServeSubclient store)
        {
            CommServeUser user = CommServe.GetUser(WebSessionInfo.UserId);
            if (store == null)
            {
                throw new HandlerException(HttpStatusCode.NotFound, "The store does not exist.");
            }
            if (user == null)
            {
                throw new HandlerException(HttpStatusCode.Unauthorized, "Sign in to reach a store.");
            }
            if (store.ownerUserId != user.id && !user.isAdmin)
            {
                throw new HandlerException(HttpStatusCode.Forbidden, $"The user cannot reach store [{store.id}].");
            }
            new EdgeIndexHelper().EnsureRootFolder(store);
            return new UploadTarget { store = store, basePath = store.syncWebFolderId.ToString() };
        }

        #endregion

        #region Private Method(s)

        private SimpleUploadResponse SimpleUpload(string uploadType, string requestId, bool forceRestart, bool verifyBlockLevelFileIntegrity, byte[] data, TargetResolver getTarget)
        {
            IApplicationCacheService cache = Services.GetRequiredService<IApplicationCacheService>();
            ContentStore contentStore = Services.GetRequiredService<ContentStore>();
            object cached = null;
            PendingUpload pending;
            if (string.IsNullOrEmpty(requestId))
            {
                string encodedName = HttpContext.Request.Headers[FileNameHeader].ToString();
                if (string.IsNullOrEmpty(encodedName))
                {
                    throw new ParameterException($"The [{FileNameHeader}] header is missing.", "SimpleUpload");
                }
                string parentPath = Helper.DecodeBase64(HttpContext.Request.Headers[ParentFolderPathHeader].ToString());
                pending = new PendingUpload
                {
                    userId = WebSessionInfo.UserId,
                    name = Helper.DecodeBase64(encodedName),
                    size = ReadHeader(FileSizeHeader, data.LongLength),
                    modifiedTime = ReadHeader(FileModifiedTimeHeader, DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                };
                pending.target = getTarget(ref parentPath);
                pending.parentPath = parentPath;
                VerifyChunk(verifyBlockLevelFileIntegrity, data);
                if (string.IsNullOrEmpty(uploadType) || uploadType == FullFileUpload)
                {
                    return CommitUpload(pending.target, pending.name, pending.parentPath, data, pending.modifiedTime);
                }
                if (uploadType != ChunkedFileUpload)
                {
                    throw new ParameterException($"Unknown upload type [{uploadType}].", "SimpleUpload");
                }
                requestId = Guid.NewGuid().ToString();
                contentStore.Put(requestId, new byte[0]);
                cache.Set(requestId, pending, PendingUploadSeconds);
                if (data.Length == 0)
                {
                    return new SimpleUploadResponse { requestId = requestId };
                }
            }
            else if (!cache.TryGet(requestId, out cached) || (pending = cached as PendingUpload) == null || pending.userId != WebSessionInfo.UserId)
            {
                throw new HandlerException(HttpStatusCode.NotFound, $"Upload request [{requestId}] does not exist.");
            }
            else
            {
                VerifyChunk(verifyBlockLevelFileIntegrity, data);
            }

            lock (pending)
            {
                if (forceRestart)
                {
                    contentStore.Put(requestId, new byte[0]);
                }
                if (contentStore.Append(requestId, data) < pending.size)
                {
                    return new SimpleUploadResponse { requestId = requestId };
                }
                byte[] bytes = contentStore.Get(requestId);
                contentStore.Delete(requestId);
                cache.Set(requestId, null, 1);
                return CommitUpload(pending.target, pending.name, pending.parentPath, bytes, pending.modifiedTime);
            }
        }

        private void VerifyChunk(bool verifyBlockLevelFileIntegrity, byte[] data)
        {
            if (verifyBlockLevelFileIntegrity && !string.Equals(HttpContext.Request.Headers[ChunkHashHeader].ToString(), Convert.ToHexString(SHA256.HashData(data)), StringComparison.OrdinalIgnoreCase))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "The chunk does not match its hash.");
            }
        }

        private long ReadHeader(string name, long defaultValue)
        {
            long value;
            return long.TryParse(HttpContext.Request.Headers[name].ToString(), out value) ? value : defaultValue;
        }

        private long GetUsedBytes(int userId)
        {
            EdgeIndexHelper indexHelper = new EdgeIndexHelper();
            return CommServe.GetUserStores(userId)
                .SelectMany(s => indexHelper.Find(s.id, EdgeIndexHelper.Filter(EdgeIndexFields.IS_FOLDER, "false")))
                .Sum(item => long.Parse(EdgeIndexHelper.GetField(item, EdgeIndexFields.SIZE)));
        }

        /// <summary>
        /// The tags and custom properties of the item's latest version, which a new version keeps.
        /// </summary>
        private static IEnumerable<NameValueMap> KeptValues(GResultItem existing)
        {
            return existing == null ? Enumerable.Empty<NameValueMap>()
                : new[] { EdgeIndexFields.TAGS, EdgeIndexFields.CUSTOM_PROPERTIES }.SelectMany(f => EdgeIndexHelper.GetValues(existing, f).Select(v => Field(f, v)));
        }

        private static NameValueMap Field(string name, string value)
        {
            return new NameValueMap { name = name, value = value };
        }

        private static CVCentralIndexItem IndexItem(NameValueMaps oldProperties, params NameValueMap[] fields)
        {
            return new CVCentralIndexItem { oldProperties = oldProperties, customProperties = new NameValueMaps { nameValues = fields.ToList() } };
        }

        #endregion
    }
}
