using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using ApiMsg;
using AppMsg;
using CommonMsg;
using CommServeStub;
using ContentStoreStub;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Handlers.Edge.Constants;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GenericResp = ApiMsg.GenericResp;

namespace GALLANIX.WebServer.Handlers.Edge
{
    /// <summary>
    /// One of the user's stores, with its root folder's GUID.
    /// </summary>
    public class EdgeStoreInfo
    {
        public int subclientId { get; set; }
        public string name { get; set; }
        public string storeType { get; set; }
        public int syncWebFolderId { get; set; }
        public string rootFolderId { get; set; }
    }

    /// <summary>
    /// The drive quota of a user, the bytes used and the bytes free.
    /// </summary>
    public class EdgeDriveQuota
    {
        public long quota { get; set; }
        public long used { get; set; }
        public long free { get; set; }
    }

    /// <summary>
    /// A token bound to a user and a file, until its expiry (Unix seconds).
    /// </summary>
    public class EdgeFileToken
    {
        public string token { get; set; }
        public int userId { get; set; }
        public string fileId { get; set; }
        public long expiryTime { get; set; }
    }

    /// <summary>
    /// An item's permissions: its own, or (inherited) those of its nearest ancestor that has some.
    /// </summary>
    public class EdgePermissions
    {
        public bool inherited { get; set; }
        public string inheritedFromId { get; set; }
        public List<SharePermissionInfo> users { get; set; }
    }

    /// <summary>
    /// One page of activities, and how many there are in all.
    /// </summary>
    public class EdgeActivityListResp
    {
        public long totalCount { get; set; }
        public List<EdgeActivity> activities { get; set; }
    }

    /// <summary>
    /// The index path recorded for an index server.
    /// </summary>
    public class EdgeIndexServerSetting
    {
        public int clientId { get; set; }
        public string indexPath { get; set; }
    }

    /// <summary>
    /// The drive's store, folder and file, trash, permission, activity, token and index operations.
    /// </summary>
    public partial class CVWebHandlerDrive
    {
        #region Members

        /// <summary>The type, and name, of the store the Outlook add-in saves into.</summary>
        public const string OutlookAddinStoreType = "OutlookAddin";
        public const string WopiFileTokenKey = "WopiFileToken_{0}";
        public const string FileTokenKey = "FileToken_{0}";

        private const int FileTokenSeconds = 10 * 60 * 60;
        private const int IndexEnginePackageId = 251;

        #endregion

        #region Stores

        /// <summary>
        /// The caller's drive, created on first use.
        /// </summary>
        public EdgeStoreInfo ConfigureEdgeDrive()
        {
            return ToStoreInfo(CommServe.GetSubclient(RequireDrive().subclientId));
        }

        /// <summary>
        /// The caller's stores: the drive and the content stores.
        /// </summary>
        public List<EdgeStoreInfo> GetFileStoreList()
        {
            return CommServe.GetUserStores(RequireDrive().userId).Select(ToStoreInfo).ToList();
        }

        /// <summary>
        /// The caller's store for the Outlook add-in, created on first use.
        /// </summary>
        public EdgeStoreInfo GetOutlookAddinStoreDetails()
        {
            return ToStoreInfo(CreateEdgeDriveContentStore(OutlookAddinStoreType));
        }

        /// <summary>
        /// The subclient id of the user's drive (0 when none), for the user itself or an admin.
        /// </summary>
        public int GetEdgeDriveSubClientForUser(int userId)
        {
            CommServeUser caller = RequireUser();
            if (caller.id != userId && !caller.isAdmin)
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "Only an admin may read another user's drive.");
            }
            return new Helper().getSubclientforUser(userId);
        }

        /// <summary>
        /// The quota setting, the bytes the caller's stores use and the bytes left.
        /// </summary>
        public EdgeDriveQuota GetEdgeDriveQuota()
        {
            long quota = Services.GetRequiredService<IConfiguration>().GetValue<long>("Drive:QuotaBytes");
            long used = GetUsedBytes(RequireDrive().userId);
            return new EdgeDriveQuota { quota = quota, used = used, free = Math.Max(quota - used, 0) };
        }

        #endregion

        #region Folders and files

        /// <summary>
        /// Creates a folder named as the request says under the folder with the GUID.
        /// </summary>
        public EdgeItemInfo CreateFolderOnDrive(string fileId, FileResourceInfo reqMsg)
        {
            return CreateFolderIn(FindItem(ItemScope.UserStores, null, fileId, null, null), reqMsg?.name);
        }

        /// <summary>
        /// Creates the folders at the paths the request gives.
        /// </summary>
        public List<EdgeItemInfo> CreateFolder(CreateFolderRequest req)
        {
            return (req?.folders ?? new List<FileResourceInfo>()).Select(f => CreateFolderAt(ItemScope.UserStores, null, f.path)).ToList();
        }

        /// <summary>
        /// Creates a folder at the request's path.
        /// </summary>
        public EdgeItemInfo CreateFolderOnDriveByPath(FileResourceInfo reqMsg)
        {
            return CreateFolderAt(ItemScope.UserStores, null, reqMsg?.path);
        }

        /// <summary>
        /// Creates a folder at the request's path inside the share.
        /// </summary>
        public EdgeItemInfo CreateFolderOnDriveShareByPath(int shareId, FileResourceInfo fileResource)
        {
            return CreateFolderAt(ItemScope.Share, shareId.ToString(), fileResource?.path);
        }

        /// <summary>
        /// Creates a folder with the name under the share's folder with the GUID.
        /// </summary>
        public EdgeItemInfo CreateFolderOnDriveShare(int shareId, string parentGUID, string name)
        {
            return CreateFolderIn(FindItem(ItemScope.Share, shareId.ToString(), parentGUID, null, null, true), name);
        }

        /// <summary>
        /// Creates a folder named as the request says under the share's folder with the GUID.
        /// </summary>
        public EdgeItemInfo CreateFolderOnDriveShare(int shareId, string fileId, FileResourceInfo fileResource)
        {
            return CreateFolderOnDriveShare(shareId, fileId, fileResource?.name);
        }

        /// <summary>
        /// Moves the item with the GUID to the trash.
        /// </summary>
        public GenericResp DeleteFileOnDrive(string fileId)
        {
            return Delete(ItemScope.UserStores, null, fileId, null);
        }

        /// <summary>
        /// Moves the item at the request's path to the trash.
        /// </summary>
        public GenericResp DeleteFileOnDriveByPath(FileResourceInfo reqMsg)
        {
            return Delete(ItemScope.UserStores, null, null, reqMsg?.path);
        }

        /// <summary>
        /// Moves the items the request names, by fileId or path, to the trash.
        /// </summary>
        public GenericResp DeleteFilesOnDrive(DeleteFilesReq request)
        {
            (request?.files ?? new List<FileResourceInfo>()).ForEach(f => Delete(ItemScope.UserStores, null, f.fileId, f.path));
            return new GenericResp { errorMessage = string.Empty };
        }

        /// <summary>
        /// Moves the share's items that the request names to the trash.
        /// </summary>
        public GenericResp DeleteFilesOnDriveShare(DeleteFilesOnShareReq request)
        {
            (request?.files ?? new List<FileResourceInfo>()).ForEach(f => Delete(ItemScope.Share, request.shareId.ToString(), f.fileId, f.path));
            return new GenericResp { errorMessage = string.Empty };
        }

        /// <summary>
        /// Moves the share's item with the GUID (without one: at the path) to the trash.
        /// </summary>
        public GenericResp DeleteFileOnDriveShare(int shareId, string fileId, string path)
        {
            return Delete(ItemScope.Share, shareId.ToString(), fileId, path);
        }

        /// <summary>
        /// Moves the share's item at the request's path to the trash.
        /// </summary>
        public GenericResp DeleteFileOnDriveShareByPath(int shareId, FileResourceInfo fileResource)
        {
            return Delete(ItemScope.Share, shareId.ToString(), null, fileResource?.path);
        }

        /// <summary>
        /// Moves the item at the request's path into the folder at its destinationPath.
        /// </summary>
        public EdgeItemInfo MoveFileOnDriveByPath(FileResourceInfo reqMsg)
        {
            return Move(ItemScope.UserStores, null, null, reqMsg);
        }

        /// <summary>
        /// Moves the item with the GUID into the folder at the request's destinationPath.
        /// </summary>
        public EdgeItemInfo MoveFileOnDrive(string fileId, FileResourceInfo resourceInfo)
        {
            return Move(ItemScope.UserStores, null, fileId, resourceInfo);
        }

        /// <summary>
        /// Moves the items the request names into their destination folders.
        /// </summary>
        public List<EdgeItemInfo> MoveFilesOnDrive(RenameFilesReq request)
        {
            return (request?.files ?? new List<FileResourceInfo>()).Select(f => Move(ItemScope.UserStores, null, f.fileId, f)).ToList();
        }

        /// <summary>
        /// Moves the share's item at the request's path within the share.
        /// </summary>
        public EdgeItemInfo MoveFileOnDriveShareByPath(int shareId, FileResourceInfo fileResource)
        {
            return Move(ItemScope.Share, shareId.ToString(), null, fileResource);
        }

        /// <summary>
        /// Moves the share's item with the GUID within the share.
        /// </summary>
        public EdgeItemInfo MoveFileOnDriveShare(int shareId, string fileId, FileResourceInfo fileResource)
        {
            return Move(ItemScope.Share, shareId.ToString(), fileId, fileResource);
        }

        /// <summary>
        /// Moves the share's items that the request names within the share.
        /// </summary>
        public List<EdgeItemInfo> MoveFilesOnDriveShare(MoveFilesOnShareReq request)
        {
            return (request?.files ?? new List<FileResourceInfo>()).Select(f => Move(ItemScope.Share, request.shareId.ToString(), f.fileId, f)).ToList();
        }

        /// <summary>
        /// Renames the item at the request's path to its name.
        /// </summary>
        public EdgeItemInfo RenameFileOnDriveByPath(FileResourceInfo request)
        {
            return Rename(ItemScope.UserStores, null, null, request?.path, request?.name);
        }

        /// <summary>
        /// Renames the item with the GUID to the request's name.
        /// </summary>
        public EdgeItemInfo RenameFileOnDrive(string fileId, FileResourceInfo resourceInfo)
        {
            return Rename(ItemScope.UserStores, null, fileId, null, resourceInfo?.name);
        }

        /// <summary>
        /// Renames the items the request names.
        /// </summary>
        public List<EdgeItemInfo> RenameFileOnDrive(RenameFilesReq request)
        {
            return (request?.files ?? new List<FileResourceInfo>()).Select(f => Rename(ItemScope.UserStores, null, f.fileId, f.path, f.name)).ToList();
        }

        /// <summary>
        /// Renames the share's item at the request's path.
        /// </summary>
        public EdgeItemInfo RenameFileOnDriveShareByPath(int shareId, FileResourceInfo fileResource)
        {
            return Rename(ItemScope.Share, shareId.ToString(), null, fileResource?.path, fileResource?.name);
        }

        /// <summary>
        /// Renames the share's item with the GUID to the request's name.
        /// </summary>
        public EdgeItemInfo RenameFileOnDriveShare(int shareId, string fileId, FileResourceInfo resourceInfo)
        {
            return Rename(ItemScope.Share, shareId.ToString(), fileId, null, resourceInfo?.name);
        }

        /// <summary>
        /// Renames the share's item with the GUID.
        /// </summary>
        public EdgeItemInfo RenameFileOnDriveShare(int shareId, string itemGUID, string newName)
        {
            return Rename(ItemScope.Share, shareId.ToString(), itemGUID, null, newName);
        }

        #endregion

        #region Trash

        /// <summary>
        /// Recovers the trashed items the request names, or removes them for good with their
        /// bytes, or removes every trashed item of the caller's stores.
        /// </summary>
        public GenericResp PerformTrashOperation(TrashOperationReq req, TrashOperation operation)
        {
            EdgeIndexHelper indexHelper = new EdgeIndexHelper();
            CVSearchGroup trashed = EdgeIndexHelper.Filter(EdgeIndexFields.IS_TRASHED, "true");
            List<CommServeSubclient> stores = CommServe.GetUserStores(RequireDrive().userId);
            if (operation == TrashOperation.Empty)
            {
                stores.ForEach(s => RemoveDocuments(s.id, indexHelper.Find(s.id, trashed)));
            }
            foreach (string fileId in operation == TrashOperation.Empty ? new List<string>() : req?.fileIds ?? new List<string>())
            {
                GResultItem item = null;
                CommServeSubclient store = stores.FirstOrDefault(s => (item = indexHelper.FindLatest(s.id, EdgeIndexHelper.Filter(EdgeIndexFields.FILE_ID, fileId), trashed)) != null)
                    ?? throw new HandlerException(HttpStatusCode.NotFound, $"Item [{fileId}] is not in the trash.");
                if (operation == TrashOperation.Delete)
                {
                    RemoveDocuments(store.id, Subtree(store.id, item, trashed));
                    continue;
                }
                if (EdgeIndexHelper.FindLiveByPath(store.id, item.filePath) != null || EdgeIndexHelper.FindLiveByPath(store.id, Helper.ToParentPath(item.filePath)) == null)
                {
                    throw new HandlerException(HttpStatusCode.Conflict, $"Item [{fileId}] cannot be recovered: its path is taken or its folder is not there.");
                }
                UpdateDocuments(store.id, Subtree(store.id, item, trashed), d => new[] { Field(EdgeIndexFields.IS_TRASHED, "false") });
            }
            return new GenericResp { errorMessage = string.Empty };
        }

        #endregion

        #region Item info

        /// <summary>
        /// The item's view, with everything under it when recursive.
        /// </summary>
        public EdgeListResp GetEdgeDriveItemInfo(string itemGUID, int cloudId, bool recursive)
        {
            MetaDataHandler metaData = new MetaDataHandler();
            return WithItem(metaData.GetFileMetaDataOnDrive(itemGUID), recursive ? metaData.SearchOnDrive(itemGUID, null) : null);
        }

        /// <summary>
        /// The share's item's view, with everything under it when recursive.
        /// </summary>
        public EdgeListResp GetEdgeShareItemInfo(string itemGUID, int shareId, int cloudId, bool recursive)
        {
            MetaDataHandler metaData = new MetaDataHandler();
            return WithItem(metaData.GetFileMetaDataOnDriveShare(shareId.ToString(), itemGUID), recursive ? metaData.SearchOnDriveShare(shareId.ToString(), itemGUID, null) : null);
        }

        /// <summary>
        /// The highest change stamp of the folder and everything under it.
        /// </summary>
        public long GetMaxVTagForFolder(string folderGUID, string cloudId)
        {
            EdgeItem folder = FindItem(ItemScope.UserStores, null, folderGUID, null, null);
            return Subtree(folder.target.store.id, folder.item).Max(d =>
            {
                long stamp;
                long.TryParse(EdgeIndexHelper.GetField(d, EdgeIndexFields.CHANGE_STAMP), out stamp);
                return stamp;
            });
        }

        /// <summary>
        /// A document of the store, for its owner or an admin.
        /// </summary>
        public EdgeItemInfo GetEdgeDriveDocumentInfo(int subclientId, string documentId, int cloudId, int syncFolder)
        {
            EdgeItem found = FindItem(ItemScope.Subclient, subclientId.ToString(), documentId, null, null);
            return MetaDataHandler.ToItemInfo(found.target.basePath, found.item);
        }

        #endregion

        #region Permissions

        /// <summary>
        /// Sets the explicit permissions of the caller's item.
        /// </summary>
        public GenericResp AssignPermissionsByIdOnDrive(string fileId, AddPermissionsReq req)
        {
            EdgeItem found = FindItem(ItemScope.UserStores, null, fileId, null, null);
            Dictionary<int, string> permissions = new ShareHandler().ToPermissions(req?.users ?? new List<SharePermissionInfo>());
            lock (CommServe)
            {
                CommServe.itemPermissions[found.item.documentId] = permissions;
            }
            return new GenericResp { errorMessage = string.Empty };
        }

        /// <summary>
        /// Drops the explicit permissions of the caller's item, which then inherits again.
        /// </summary>
        public GenericResp ResumePermissionInheritanceOnDrive(string fileId)
        {
            EdgeItem found = FindItem(ItemScope.UserStores, null, fileId, null, null);
            lock (CommServe)
            {
                CommServe.itemPermissions.Remove(found.item.documentId);
            }
            return new GenericResp { errorMessage = string.Empty };
        }

        /// <summary>
        /// The explicit permissions of the caller's item, or else its nearest ancestor's.
        /// </summary>
        public EdgePermissions GetPermissionsByIdOnDrive(string fileId)
        {
            EdgeItem found = FindItem(ItemScope.UserStores, null, fileId, null, null);
            ShareHandler shareHandler = new ShareHandler();
            for (GResultItem item = found.item; item != null; item = new EdgeIndexHelper().FindLatest(found.target.store.id, EdgeIndexHelper.Filter(EdgeIndexFields.FILE_ID, EdgeIndexHelper.GetField(item, EdgeIndexFields.PARENT_GUID))))
            {
                Dictionary<int, string> permissions;
                lock (CommServe)
                {
                    CommServe.itemPermissions.TryGetValue(item.documentId, out permissions);
                }
                if (permissions != null)
                {
                    bool inherited = item != found.item;
                    return new EdgePermissions
                    {
                        inherited = inherited,
                        inheritedFromId = inherited ? item.documentId : null,
                        users = permissions.Select(p => new SharePermissionInfo { user = shareHandler.ToUserEntity(p.Key), permission = p.Value }).ToList()
                    };
                }
            }
            return new EdgePermissions { users = new List<SharePermissionInfo>() };
        }

        #endregion

        #region Activity

        /// <summary>
        /// Records the caller's activities, each with the owner of the item it is about.
        /// </summary>
        public GenericResp AuditEdgeActivity(EdgeActivityListRequest req)
        {
            CommServeUser user = RequireUser();
            EdgeIndexHelper indexHelper = new EdgeIndexHelper();
            foreach (EdgeActivity activity in req?.activities ?? new List<EdgeActivity>())
            {
                CVSearchReq searchReq = new CVSearchReq();
                searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.FILE_ID, activity.fileId ?? string.Empty));
                GResultItem item = indexHelper.Search(searchReq).searchResult.resultItem.FirstOrDefault();
                activity.userId = user.id;
                activity.userName = user.name;
                activity.timestamp = activity.timestamp > 0 ? activity.timestamp : DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                lock (CommServe)
                {
                    CommServe.activities.Add(new CommServeActivity { activity = activity, itemOwnerId = item == null ? user.id : int.Parse(EdgeIndexHelper.GetField(item, EdgeIndexFields.OWNER_ID)) });
                }
            }
            return new GenericResp { errorMessage = string.Empty };
        }

        /// <summary>
        /// The caller's activities (showAll: with other users' on the caller's items), filtered
        /// by fileId, versionId, shareId and filterString (field:value), sorted by sortString
        /// (field, -field descending; newest first by default) and paged.
        /// </summary>
        public EdgeActivityListResp GetEdgeActivity(string fileId, string versionId, int pageSize, int offset, string sortString, string filterString, int shareId, string showAll)
        {
            int userId = RequireUser().id;
            bool all = string.Equals(showAll, "true", StringComparison.OrdinalIgnoreCase);
            string[] filter = (filterString ?? string.Empty).Split(':', 2);
            List<EdgeActivity> found;
            lock (CommServe)
            {
                found = CommServe.activities.Where(a => a.activity.userId == userId || (all && a.itemOwnerId == userId)).Select(a => a.activity).ToList();
            }
            found = found.Where(a => (string.IsNullOrEmpty(fileId) || a.fileId == fileId) && (string.IsNullOrEmpty(versionId) || a.versionId == versionId)
                && (shareId == 0 || a.shareId == shareId)
                && (filter.Length < 2 || string.Equals(ActivityField(a, filter[0])?.ToString(), filter[1], StringComparison.OrdinalIgnoreCase))).ToList();
            string sort = string.IsNullOrEmpty(sortString) ? "-timestamp" : sortString;
            IEnumerable<EdgeActivity> sorted = sort.StartsWith("-") ? found.OrderByDescending(a => ActivityField(a, sort.Substring(1))) : found.OrderBy(a => ActivityField(a, sort));
            return new EdgeActivityListResp { totalCount = found.Count, activities = sorted.Skip(Math.Max(offset, 0)).Take(pageSize > 0 ? pageSize : found.Count).ToList() };
        }

        #endregion

        #region Tokens

        /// <summary>
        /// A token for editing the caller's file through WOPI.
        /// </summary>
        public EdgeFileToken GetWopiFileToken(string fileId)
        {
            return MintFileToken(fileId, WopiFileTokenKey);
        }

        /// <summary>
        /// A token for reaching the caller's file.
        /// </summary>
        public EdgeFileToken GetFileToken(string fileId)
        {
            return MintFileToken(fileId, FileTokenKey);
        }

        #endregion

        #region Index settings and tags

        /// <summary>
        /// Records where the index server keeps the drive's index; an admin only.
        /// </summary>
        public EdgeIndexServerSetting ConfigureEdgeAnalytics(int id, string indexPath)
        {
            if (!RequireUser().isAdmin)
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "Only an admin may configure the index servers.");
            }
            if (!GetIndexServerNodes().serverList.Any(s => s.client.clientId == id))
            {
                throw new HandlerException(HttpStatusCode.NotFound, $"Client [{id}] is not an index server.");
            }
            if (string.IsNullOrEmpty(indexPath))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "The index path is missing.");
            }
            lock (CommServe)
            {
                CommServe.GetClient(id).indexPath = indexPath;
            }
            return new EdgeIndexServerSetting { clientId = id, indexPath = indexPath };
        }

        /// <summary>
        /// The clients with the index engine package.
        /// </summary>
        public GetServerClientResponse GetIndexServerNodes()
        {
            return Services.GetRequiredService<ICVIDAEntityDbContext>().GetServerClientList(new GetServerClientRequest { packageIds = IndexEnginePackageId.ToString() });
        }

        /// <summary>
        /// The tags on the caller's items, each with how many items carry it.
        /// </summary>
        public List<StringParameter> GetTagsForUser(DM2ContentIndexingDataContract.GetContainersReq containersReq)
        {
            return GetTagCounts(CommServe.GetUserStores(RequireDrive().userId));
        }

        /// <summary>
        /// The tags on the latest versions of the stores' items, each with how many items carry it.
        /// </summary>
        public List<StringParameter> GetTagCounts(IEnumerable<CommServeSubclient> stores)
        {
            CVSearchReq searchReq = new CVSearchReq { facetRequests = new databrowseMsg.FacetRequests() };
            searchReq.facetRequests.facetRequest.Add(new databrowseMsg.FacetInfo { name = EdgeIndexFields.TAGS });
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.SUBCLIENT_ID, stores.Select(s => s.id.ToString()).ToArray()));
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.IS_LATEST, "true"));
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.IS_TRASHED, "false"));
            return new EdgeIndexHelper().Search(searchReq).facetResults.facetResult.Select(f => f.stringParameter[0]).ToList();
        }

        #endregion

        #region Item values

        /// <summary>
        /// Sets the values of a multi-valued field (tags, custom properties) on every version of the item.
        /// </summary>
        public void SetItemValues(EdgeItem found, string field, List<string> values)
        {
            NameValueMap[] fields = values.Count == 0 ? new[] { Field(field, null) } : values.Select(v => Field(field, v)).ToArray();
            WriteDocuments(found.target.store.id, new List<CVCentralIndexItem> { IndexItem(new NameValueMaps { nameValues = { Field(EdgeIndexFields.FILE_ID, found.item.documentId) } }, fields) }, OperationType.Modify);
        }

        #endregion

        #region Mail

        /// <summary>
        /// Puts a mail from the admin in the CommServe's outbox; answers 0, or an error code and message.
        /// </summary>
        public Tuple<int, string> SendMailMessageFromAdmin(string toAddress, string subject, string body, string attachmentPath, bool isHtml, bool highImportance, string ccAddress, string replyToAddress)
        {
            if (string.IsNullOrEmpty(toAddress))
            {
                return Tuple.Create(1, "The mail has no recipient.");
            }
            CommServe.SendMail(new CommServeMail
            {
                to = toAddress, cc = ccAddress, replyTo = replyToAddress, subject = subject, body = body,
                attachmentPath = attachmentPath, isHtml = isHtml, highImportance = highImportance
            });
            return Tuple.Create(0, string.Empty);
        }

        #endregion

        #region Private Method(s)

        private CommServeUser RequireUser()
        {
            return CommServe.GetUser(WebSessionInfo.UserId) ?? throw new HandlerException(HttpStatusCode.Unauthorized, "Sign in to reach the drive.");
        }

        private EdgeUserContext RequireDrive()
        {
            EdgeUserContext edgeContext = new EdgeUserContext();
            return edgeContext.initEdgeDriveInfo() ? edgeContext : throw new HandlerException(HttpStatusCode.Unauthorized, "Sign in to reach the drive.");
        }

        private EdgeStoreInfo ToStoreInfo(CommServeSubclient store)
        {
            EdgeIndexHelper indexHelper = new EdgeIndexHelper();
            indexHelper.EnsureRootFolder(store);
            return new EdgeStoreInfo
            {
                subclientId = store.id,
                name = store.name,
                storeType = store.storeType,
                syncWebFolderId = store.syncWebFolderId,
                rootFolderId = indexHelper.FindLatest(store.id, EdgeIndexHelper.Filter(EdgeIndexFields.FULL_PATH, store.syncWebFolderId.ToString())).documentId
            };
        }

        private EdgeItemInfo CreateFolderAt(ItemScope scope, string scopeId, string path)
        {
            string[] segments = (path ?? string.Empty).Replace('\\', '/').TrimEnd('/').Split('/');
            return CreateFolderIn(FindItem(scope, scopeId, null, string.Join("/", segments.Take(segments.Length - 1)), null, true), segments.Last());
        }

        /// <summary>
        /// Creates a folder with the name in the parent folder; a name already taken is refused.
        /// </summary>
        private EdgeItemInfo CreateFolderIn(EdgeItem parent, string name)
        {
            CheckName(name);
            if (!EdgeIndexHelper.IsFolder(parent.item))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "Folders are created in folders.");
            }
            EdgeIndexHelper indexHelper = new EdgeIndexHelper();
            string fullPath = parent.item.filePath + "\\" + name;
            lock (Services.GetRequiredService<IndexServerStub.IndexServer>())
            {
                if (EdgeIndexHelper.FindLiveByPath(parent.target.store.id, fullPath) != null)
                {
                    throw new HandlerException(HttpStatusCode.Conflict, $"An item named [{name}] is already there.");
                }
                indexHelper.AddFolder(parent.target.store, fullPath, name, parent.item.documentId);
            }
            return MetaDataHandler.ToItemInfo(parent.target.basePath, EdgeIndexHelper.FindLiveByPath(parent.target.store.id, fullPath));
        }

        private GenericResp Delete(ItemScope scope, string scopeId, string fileId, string path)
        {
            return DeleteItem(FindItem(scope, scopeId, fileId, path, null, true));
        }

        /// <summary>
        /// Moves the item, its versions and everything under it to the trash; a root cannot go.
        /// </summary>
        public GenericResp DeleteItem(EdgeItem found)
        {
            if (found.item.filePath == found.target.basePath)
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "The root of a store or of a share cannot be deleted.");
            }
            UpdateDocuments(found.target.store.id, Subtree(found.target.store.id, found.item, EdgeIndexHelper.Filter(EdgeIndexFields.IS_TRASHED, "false")), d => new[] { Field(EdgeIndexFields.IS_TRASHED, "true") });
            return new GenericResp { errorMessage = string.Empty };
        }

        private EdgeItemInfo Move(ItemScope scope, string scopeId, string fileId, FileResourceInfo request)
        {
            if (request?.destinationPath == null)
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "The destination folder's path is missing.");
            }
            EdgeItem found = FindItem(scope, scopeId, fileId, fileId == null ? request.path : null, null, true);
            EdgeItem destination = FindItem(scope, scopeId, null, request.destinationPath, null, true);
            if (destination.target.store.id != found.target.store.id || !EdgeIndexHelper.IsFolder(destination.item))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "Items move into a folder of the same store.");
            }
            return Relocate(found, destination.item.filePath, destination.item.documentId, EdgeIndexHelper.GetField(found.item, EdgeIndexFields.FILE_NAME));
        }

        private EdgeItemInfo Rename(ItemScope scope, string scopeId, string fileId, string path, string newName)
        {
            return RenameItem(FindItem(scope, scopeId, fileId, path, null, true), newName);
        }

        /// <summary>
        /// Gives the item a new name in its folder.
        /// </summary>
        public EdgeItemInfo RenameItem(EdgeItem found, string newName)
        {
            return Relocate(found, Helper.ToParentPath(found.item.filePath), EdgeIndexHelper.GetField(found.item, EdgeIndexFields.PARENT_GUID), newName);
        }

        /// <summary>
        /// Gives the item a new parent folder and name: rewrites the path of the item, of all its
        /// versions and of everything under it, and of the shares at or under it.
        /// </summary>
        private EdgeItemInfo Relocate(EdgeItem found, string parentPath, string parentGuid, string newName)
        {
            CommServeSubclient store = found.target.store;
            string oldPath = found.item.filePath;
            string newPath = parentPath + "\\" + newName;
            CheckName(newName);
            if (oldPath == found.target.basePath)
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "The root of a store or of a share cannot be moved or renamed.");
            }
            if (newPath.StartsWith(oldPath + "\\"))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "A folder cannot be moved into itself.");
            }
            lock (Services.GetRequiredService<IndexServerStub.IndexServer>())
            {
                GResultItem taken = EdgeIndexHelper.FindLiveByPath(store.id, newPath);
                if (taken != null && taken.documentId != found.item.documentId)
                {
                    throw new HandlerException(HttpStatusCode.Conflict, $"An item named [{newName}] is already there.");
                }
                UpdateDocuments(store.id, Subtree(store.id, found.item, EdgeIndexHelper.Filter(EdgeIndexFields.IS_TRASHED, "false")), d => d.documentId == found.item.documentId
                    ? new[] { Field(EdgeIndexFields.FULL_PATH, newPath), Field(EdgeIndexFields.FILE_NAME, newName), Field(EdgeIndexFields.PARENT_GUID, parentGuid) }
                    : new[] { Field(EdgeIndexFields.FULL_PATH, newPath + d.filePath.Substring(oldPath.Length)) });
            }
            string root = store.syncWebFolderId.ToString();
            string oldApiPath = Helper.ToApiPath(root, oldPath);
            lock (CommServe)
            {
                foreach (CommServeShare share in CommServe.shares.Where(s => s.subclientId == store.id && (s.path == oldApiPath || s.path.StartsWith(oldApiPath + "/"))))
                {
                    share.path = Helper.ToApiPath(root, newPath) + share.path.Substring(oldApiPath.Length);
                }
            }
            return MetaDataHandler.ToItemInfo(found.target.basePath, EdgeIndexHelper.FindLiveByPath(store.id, newPath));
        }

        /// <summary>
        /// The item's documents (all versions) and those of what hangs under it through the parent
        /// ids (its children, theirs, ...), that pass the filters.
        /// </summary>
        private static List<GResultItem> Subtree(int subclientId, GResultItem item, params CVSearchGroup[] filters)
        {
            EdgeIndexHelper indexHelper = new EdgeIndexHelper();
            List<GResultItem> documents = new List<GResultItem>();
            string field = EdgeIndexFields.FILE_ID;
            for (string[] ids = { item.documentId }; ids.Length > 0; field = EdgeIndexFields.PARENT_GUID)
            {
                List<GResultItem> level = indexHelper.Find(subclientId, filters.Append(EdgeIndexHelper.Filter(field, ids)).ToArray());
                documents.AddRange(level);
                ids = level.Where(EdgeIndexHelper.IsFolder).Select(d => d.documentId).ToArray();
            }
            return documents;
        }

        /// <summary>
        /// Sets the fields that changes picks on each of the documents.
        /// </summary>
        private static void UpdateDocuments(int subclientId, IEnumerable<GResultItem> documents, Func<GResultItem, NameValueMap[]> changes)
        {
            WriteDocuments(subclientId, documents.Select(d => IndexItem(DocumentKey(d), changes(d))).ToList(), OperationType.Modify);
        }

        /// <summary>
        /// Deletes the documents and the bytes of their versions.
        /// </summary>
        private void RemoveDocuments(int subclientId, List<GResultItem> documents)
        {
            WriteDocuments(subclientId, documents.Select(d => IndexItem(DocumentKey(d))).ToList(), OperationType.Delete);
            documents.Select(d => EdgeIndexHelper.GetField(d, EdgeIndexFields.CONTENT_KEY)).Where(k => k.Length > 0).ToList().ForEach(Services.GetRequiredService<ContentStore>().Delete);
        }

        private static void WriteDocuments(int subclientId, List<CVCentralIndexItem> items, OperationType operationType)
        {
            int errorCode = 0;
            string errorMessage = string.Empty;
            if (!new EdgeIndexHelper().UpdateIndexList(items, subclientId, operationType, ref errorCode, ref errorMessage))
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, errorMessage);
            }
        }

        /// <summary>
        /// The fields that pick one document: the item's GUID and, for a file, the version's.
        /// </summary>
        private static NameValueMaps DocumentKey(GResultItem document)
        {
            NameValueMaps key = new NameValueMaps { nameValues = { Field(EdgeIndexFields.FILE_ID, document.documentId) } };
            string versionId = EdgeIndexHelper.GetField(document, EdgeIndexFields.VERSION_ID);
            if (versionId.Length > 0)
            {
                key.nameValues.Add(Field(EdgeIndexFields.VERSION_ID, versionId));
            }
            return key;
        }

        private static void CheckName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
            {
                throw new HandlerException(HttpStatusCode.BadRequest, $"[{name}] is not a name for an item.");
            }
        }

        private static EdgeListResp WithItem(EdgeItemInfo item, EdgeListResp below)
        {
            List<EdgeItemInfo> items = new List<EdgeItemInfo> { item };
            items.AddRange(below == null ? new List<EdgeItemInfo>() : below.items);
            return new EdgeListResp { totalHits = items.Count, items = items };
        }

        private static object ActivityField(EdgeActivity activity, string field)
        {
            return typeof(EdgeActivity).GetProperty(field, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance)?.GetValue(activity);
        }

        private EdgeFileToken MintFileToken(string fileId, string keyFormat)
        {
            return MintFileToken(WebSessionInfo.UserId, FindItem(ItemScope.UserStores, null, fileId, null, null).item.documentId, keyFormat);
        }

        /// <summary>
        /// A token bound to the user and the file, kept in the application cache until it expires.
        /// </summary>
        public EdgeFileToken MintFileToken(int userId, string fileId, string keyFormat)
        {
            EdgeFileToken token = new EdgeFileToken
            {
                token = Guid.NewGuid().ToString("N"),
                userId = userId,
                fileId = fileId,
                expiryTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + FileTokenSeconds
            };
            Services.GetRequiredService<IApplicationCacheService>().Set(string.Format(keyFormat, token.token), token, FileTokenSeconds);
            return token;
        }

        #endregion
    }
}
