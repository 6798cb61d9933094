using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using AppMsg;
using CommServeStub;
using CvEntitiesMsg;
using CVWebLibStandard;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GenericResp = ApiMsg.GenericResp;
using ShareInfo = AppMsg.ShareInfo;

namespace GALLANIX.WebServer.Handlers.Edge
{
    /// <summary>
    /// Shares of the users' files and folders, on the CommServe's share records.
    /// </summary>
    public class ShareHandler : CVWebHandlerBase
    {
        #region Members

        private const int PublicFlags = (int)(ShareStatus.allowPublicAccess | ShareStatus.allowPublicAccessNoLogin);
        private const string GrantOperation = "grant";
        private const string DenyOperation = "deny";

        #endregion

        #region Listing

        /// <summary>
        /// The caller's shares, owned and shared with it, filtered by the request's share id, name and type.
        /// </summary>
        public GetSharedFoldersResp GetSharedFolders(GetSharedFoldersReq req)
        {
            return GetShares(req);
        }

        /// <summary>
        /// The caller's shares, owned and shared with it, filtered by the request's share id, name and type.
        /// </summary>
        public GetSharedFoldersResp GetShares(GetSharedFoldersReq req)
        {
            ShareInfo filter = req?.shareInfo ?? new ShareInfo();
            return ListShares(filter.shareFolder?.syncWebFolderId ?? 0, filter.shareFolder?.syncWebFolderName, filter.shareType, req?.propertyLevel ?? ListPropertyLevels.listPropTypeNone, null);
        }

        /// <summary>
        /// The caller's shares, filtered by share id and type, at the property level named.
        /// </summary>
        public GetSharedFoldersResp GetShares(int shareId, string shareType, string propertyLevel)
        {
            ListPropertyLevels level;
            Enum.TryParse(propertyLevel, true, out level);
            return ListShares(shareId, null, shareType, level, null);
        }

        /// <summary>
        /// The caller's shares, filtered by share name and id.
        /// </summary>
        public GetSharedFoldersResp GetShares(string shareFolderName, int shareFolderId, ListPropertyLevels propertyLevel)
        {
            return ListShares(shareFolderId, shareFolderName, null, propertyLevel, null);
        }

        /// <summary>
        /// The shares on the caller's content stores, filtered by share id and the store's type (its name).
        /// </summary>
        public GetSharedFoldersResp GetSharesOnContentStore(int shareId, string contentStoreType)
        {
            int userId = RequireUser();
            return ListShares(shareId, null, CommServeSubclient.ContentStore, ListPropertyLevels.listPropTypeBasic,
                (share, store) => share.ownerUserId == userId && (string.IsNullOrEmpty(contentStoreType) || string.Equals(store.name, contentStoreType, StringComparison.OrdinalIgnoreCase)));
        }

        #endregion

        #region Sharing

        /// <summary>
        /// Shares the folder at the request's path in the caller's store.
        /// </summary>
        public CreateShareFolderResp CreateShare(CreateShareFolderReq req)
        {
            return ShareFileOnDriveByPath(req?.shareInfo);
        }

        /// <summary>
        /// Shares the caller's file or folder with the GUID (drive routes: in the drive; contentstore
        /// routes: in any of the caller's stores), under shareName or, when empty, the item's name.
        /// </summary>
        public CreateShareFolderResp ShareFileOnDrive(ShareInfo shareInfo, string fileId, string shareName)
        {
            EdgeItem found = new CVWebHandlerDrive().FindItem(ItemScope.UserStores, null, fileId, null, null);
            return Share(found.target.store, found.item, shareInfo, shareName);
        }

        /// <summary>
        /// Shares the file or folder at the path in the caller's store (contentstore routes: the
        /// store that the path's first segment names).
        /// </summary>
        public CreateShareFolderResp ShareFileOnDriveByPath(ShareInfo shareInfo)
        {
            string path = shareInfo?.browseInfo?.path;
            if (string.IsNullOrEmpty(path))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "The path of the item to share is missing.");
            }
            EdgeItem found = new CVWebHandlerDrive().FindItem(ItemScope.UserStores, null, null, path, null);
            return Share(found.target.store, found.item, shareInfo, null);
        }

        /// <summary>
        /// Changes the share's users, flags, password, expiry and public permission; only the owner.
        /// </summary>
        public GenericResp UpdateShareProperties(int shareId, UpdateSharedFolderReq req)
        {
            CommServeShare share = GetOwnedShare(shareId);
            ShareInfo shareInfo = req?.shareInfo ?? throw new HandlerException(HttpStatusCode.BadRequest, "The share's properties are missing.");
            Dictionary<int, string> permissions = shareInfo.users == null ? null : ToPermissions(shareInfo.users);
            string publicPermission = shareInfo.publicPermission == null ? null : ValidPermission(shareInfo.publicPermission);
            lock (CommServe)
            {
                share.userPermissions = permissions ?? share.userPermissions;
                share.status = shareInfo.status.HasValue ? shareInfo.status.Value & PublicFlags : share.status;
                share.expiryTime = shareInfo.expiryTime ?? share.expiryTime;
                share.password = shareInfo.password == null ? share.password : ToToken(shareId, shareInfo.password);
                share.publicPermission = publicPermission ?? share.publicPermission;
            }
            return new GenericResp();
        }

        /// <summary>
        /// Changes the properties of the share that the request names; only the owner.
        /// </summary>
        public GenericResp UpdateShareProperties(UpdateSharedFolderReq req)
        {
            return UpdateShareProperties(req?.shareInfo?.shareFolder?.syncWebFolderId ?? 0, req);
        }

        /// <summary>
        /// Deletes the share; only the owner.
        /// </summary>
        public GenericResp DeleteShare(int shareId)
        {
            GetOwnedShare(shareId);
            CommServe.DeleteShare(shareId);
            return new GenericResp();
        }

        /// <summary>
        /// Deletes the share that the request names; only the owner.
        /// </summary>
        public GenericResp DeleteShare(DeleteSharedFolderReq req)
        {
            return DeleteShare(req?.shareFolder?.syncWebFolderId ?? 0);
        }

        /// <summary>
        /// Users drop out of the share: the owner may exclude anyone, another user only itself.
        /// </summary>
        public GenericResp ExcludeUsersFromShareFolder(int shareId, ExcludeUsersFromShareFolderReq req)
        {
            int userId = RequireUser();
            CommServeShare share = GetShare(shareId);
            List<int> userIds = (req?.users ?? new List<UserEntity>()).Select(u => ResolveUser(u).id).ToList();
            if (share.ownerUserId != userId && (!share.userPermissions.ContainsKey(userId) || userIds.Any(id => id != userId)))
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "Only the owner may exclude other users from the share.");
            }
            lock (CommServe)
            {
                share.excludedUsers = share.excludedUsers.Union(userIds).ToList();
            }
            return new GenericResp();
        }

        /// <summary>
        /// Users drop out of the share that the request names.
        /// </summary>
        public GenericResp ExcludeUsersFromShareFolder(ExcludeUsersFromShareFolderReq req)
        {
            return ExcludeUsersFromShareFolder(req?.shareFolder?.syncWebFolderId ?? 0, req);
        }

        /// <summary>
        /// A user with edit right shares the share on with further users.
        /// </summary>
        public GenericResp ReShareSharedFolder(int shareId, ReShareSharedFolderReq req)
        {
            CheckAccess(shareId, true);
            CommServeShare share = GetShare(shareId);
            Dictionary<int, string> permissions = ToPermissions(req?.users ?? new List<SharePermissionInfo>());
            lock (CommServe)
            {
                foreach (KeyValuePair<int, string> permission in permissions.Where(p => p.Key != share.ownerUserId))
                {
                    share.userPermissions[permission.Key] = permission.Value;
                    share.excludedUsers.Remove(permission.Key);
                }
            }
            return new GenericResp();
        }

        /// <summary>
        /// Shares the share that the request names on with further users.
        /// </summary>
        public GenericResp ReShareSharedFolder(ReShareSharedFolderReq req)
        {
            return ReShareSharedFolder(req?.shareFolder?.syncWebFolderId ?? 0, req);
        }

        #endregion

        #region Status, token and access requests

        /// <summary>
        /// The share's status flags and expiry, to those who may view it.
        /// </summary>
        public ShareFolderStatusResp GetShareFolderStatus(int shareId)
        {
            Helpers.ShareInfo shareInfo = CheckAccess(shareId, false);
            return new ShareFolderStatusResp
            {
                status = shareInfo.status,
                expired = (shareInfo.status & (int)ShareStatus.expired) != 0,
                allowPublicAccess = (shareInfo.status & (int)ShareStatus.allowPublicAccess) != 0,
                allowPublicAccessNoLogin = (shareInfo.status & (int)ShareStatus.allowPublicAccessNoLogin) != 0,
                isPasswordSet = shareInfo.isPswdSet,
                expiryTime = GetShare(shareId).expiryTime
            };
        }

        /// <summary>
        /// The share's token for the right password, which later requests send in the Sharetoken header.
        /// </summary>
        public ShareTokenResp AuthenticateShare(int shareId, string password)
        {
            CommServeShare share = GetShare(shareId);
            if (string.IsNullOrEmpty(share.password) || share.password != ToToken(shareId, password))
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "The password does not match.");
            }
            return new ShareTokenResp { token = share.password };
        }

        /// <summary>
        /// The caller asks the share's owner for access.
        /// </summary>
        public GenericResp RequestAccessOnShare(int shareId)
        {
            int userId = RequireUser();
            CommServeShare share = GetShare(shareId);
            lock (CommServe)
            {
                if (share.ownerUserId != userId && !share.accessRequests.Contains(userId))
                {
                    share.accessRequests.Add(userId);
                }
            }
            return new GenericResp();
        }

        /// <summary>
        /// The owner grants (with the permission) or denies a user's access request.
        /// </summary>
        public GenericResp UpdateAccessRequestOnShare(uint shareId, uint userId, string operation, string sharePermission)
        {
            CommServeShare share = GetOwnedShare((int)shareId);
            bool grant = string.Equals(operation, GrantOperation, StringComparison.OrdinalIgnoreCase);
            if (!grant && !string.Equals(operation, DenyOperation, StringComparison.OrdinalIgnoreCase))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, $"Unknown operation [{operation}]: grant or deny.");
            }
            string permission = grant ? ValidPermission(sharePermission ?? CommServeShare.View) : null;
            lock (CommServe)
            {
                if (!share.accessRequests.Remove((int)userId))
                {
                    throw new HandlerException(HttpStatusCode.NotFound, $"User [{userId}] has not asked for access.");
                }
                if (grant)
                {
                    share.userPermissions[(int)userId] = permission;
                    share.excludedUsers.Remove((int)userId);
                }
            }
            return new GenericResp();
        }

        /// <summary>
        /// The users waiting for access, to the owner.
        /// </summary>
        public PendingInvitesResp GetPendingInvitesOnShare(uint shareId)
        {
            CommServeShare share = GetOwnedShare((int)shareId);
            return new PendingInvitesResp { users = share.accessRequests.Select(ToUserEntity).ToList() };
        }

        /// <summary>
        /// The long URL of a share link's short form.
        /// </summary>
        public LongUrlResp GetLongUrl(string url)
        {
            string longUrl = CommServe.GetLongUrl(url);
            if (longUrl == null)
            {
                throw new HandlerException(HttpStatusCode.NotFound, $"Short URL [{url}] does not exist.");
            }
            return new LongUrlResp { longUrl = longUrl };
        }

        #endregion

        #region Private Method(s)

        private CreateShareFolderResp Share(CommServeSubclient store, GResultItem item, ShareInfo shareInfo, string shareName)
        {
            shareInfo = shareInfo ?? new ShareInfo();
            CommServeShare share = new CommServeShare
            {
                name = string.IsNullOrEmpty(shareName) ? EdgeIndexHelper.GetField(item, EdgeIndexFields.FILE_NAME) : shareName,
                ownerUserId = RequireUser(),
                subclientId = store.id,
                path = Helper.ToApiPath(store.syncWebFolderId.ToString(), item.filePath),
                status = (shareInfo.status ?? 0) & PublicFlags,
                expiryTime = shareInfo.expiryTime ?? 0,
                publicPermission = ValidPermission(shareInfo.publicPermission ?? CommServeShare.View),
                userPermissions = ToPermissions(shareInfo.users ?? new List<SharePermissionInfo>())
            };
            CommServe.AddShare(share);
            lock (CommServe)
            {
                share.password = string.IsNullOrEmpty(shareInfo.password) ? null : ToToken(share.id, shareInfo.password);
                share.shortUrl = CommServe.AddShortUrl($"{AppConf.getMasterWebserverUrl()}/share/{share.id}");
            }
            return new CreateShareFolderResp { shareInfo = ToMessage(share, store, ListPropertyLevels.listPropTypeAll) };
        }

        private GetSharedFoldersResp ListShares(int shareId, string name, string shareType, ListPropertyLevels level, Func<CommServeShare, CommServeSubclient, bool> filter)
        {
            int userId = RequireUser();
            List<CommServeShare> shares = CommServe.GetShares(s => (s.ownerUserId == userId || (s.userPermissions.ContainsKey(userId) && !s.excludedUsers.Contains(userId)))
                && (shareId == 0 || s.id == shareId)
                && (string.IsNullOrEmpty(name) || string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase)));
            GetSharedFoldersResp resp = new GetSharedFoldersResp();
            foreach (CommServeShare share in shares)
            {
                CommServeSubclient store = CommServe.GetSubclient(share.subclientId);
                if ((string.IsNullOrEmpty(shareType) || string.Equals(store.storeType, shareType, StringComparison.OrdinalIgnoreCase)) && (filter == null || filter(share, store)))
                {
                    resp.shares.Add(ToMessage(share, store, level));
                }
            }
            return resp;
        }

        private ShareInfo ToMessage(CommServeShare share, CommServeSubclient store, ListPropertyLevels level)
        {
            Helpers.ShareInfo shareInfo;
            new ShareHelper().GetShareInfoForShareId(share.id, out shareInfo);
            lock (CommServe)
            {
                return new ShareInfo
                {
                    shareFolder = new SyncWebFolderEntity { syncWebFolderId = share.id, syncWebFolderName = share.name },
                    browseInfo = new ShareBrowseInfo { edgeClient = store.storeType != CommServeSubclient.FileSystem, path = share.path },
                    owner = ToUserEntity(share.ownerUserId),
                    shareType = store.storeType,
                    storeName = store.name,
                    status = shareInfo.status,
                    expiryTime = share.expiryTime,
                    isPasswordSet = shareInfo.isPswdSet,
                    publicPermission = share.publicPermission,
                    shareLink = CommServe.GetLongUrl(share.shortUrl),
                    shortUrl = share.shortUrl,
                    users = level != ListPropertyLevels.listPropTypeAll ? null
                        : share.userPermissions.Select(p => new SharePermissionInfo { user = ToUserEntity(p.Key), permission = p.Value }).ToList(),
                    excludedUsers = level != ListPropertyLevels.listPropTypeAll ? null : share.excludedUsers.Select(ToUserEntity).ToList()
                };
            }
        }

        private Helpers.ShareInfo CheckAccess(int shareId, bool needsEdit)
        {
            Helpers.ShareInfo shareInfo;
            int errorCode;
            string errorMessage;
            if (!new ShareHelper().CheckShareAccess(shareId, false, needsEdit, out shareInfo, out errorCode, out errorMessage))
            {
                throw new HandlerException(shareInfo == null ? HttpStatusCode.NotFound : HttpStatusCode.Forbidden, errorMessage);
            }
            return shareInfo;
        }

        private CommServeShare GetShare(int shareId)
        {
            return CommServe.GetShare(shareId) ?? throw new HandlerException(HttpStatusCode.NotFound, $"Share [{shareId}] does not exist.");
        }

        private CommServeShare GetOwnedShare(int shareId)
        {
            CommServeShare share = GetShare(shareId);
            if (share.ownerUserId != RequireUser())
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "Only the share's owner may do this.");
            }
            return share;
        }

        private int RequireUser()
        {
            if (WebSessionInfo.UserId <= 0)
            {
                throw new HandlerException(HttpStatusCode.Unauthorized, "Sign in to reach the shares.");
            }
            return WebSessionInfo.UserId;
        }

        /// <summary>
        /// The CommServe user that the entity names by id or by name; 400 when there is none.
        /// </summary>
        public CommServeUser ResolveUser(UserEntity user)
        {
            CommServeUser found = user == null ? null : user.userId > 0 ? CommServe.GetUser(user.userId) : CommServe.users.FirstOrDefault(u => u.name == user.userName);
            return found ?? throw new HandlerException(HttpStatusCode.BadRequest, $"User [{user?.userId}{user?.userName}] does not exist.");
        }

        /// <summary>
        /// The entity of the user with the id.
        /// </summary>
        public UserEntity ToUserEntity(int userId)
        {
            CommServeUser user = CommServe.GetUser(userId);
            return new UserEntity { userId = userId, userGUID = user?.guid, userName = user?.name };
        }

        /// <summary>
        /// The users' permissions by user id: view or edit (view when absent); 400 for another.
        /// </summary>
        public Dictionary<int, string> ToPermissions(List<SharePermissionInfo> users)
        {
            return users.ToDictionary(u => ResolveUser(u.user).id, u => ValidPermission(u.permission ?? CommServeShare.View));
        }

        private static string ValidPermission(string permission)
        {
            string valid = new[] { CommServeShare.View, CommServeShare.Edit }.FirstOrDefault(p => string.Equals(p, permission, StringComparison.OrdinalIgnoreCase));
            return valid ?? throw new HandlerException(HttpStatusCode.BadRequest, $"Unknown permission [{permission}]: view or edit.");
        }

        /// <summary>
        /// The stored form of a share's password, which is also the share's token.
        /// </summary>
        private static string ToToken(int shareId, string password)
        {
            return password.Length == 0 ? null : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(shareId + ":" + password)));
        }

        #endregion
    }
}
