using System;
using CommServeStub;
using EvExternalCppSharp;
using GALLANIX.WebServer.Controllers.Impl;

namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
    /// <summary>
    /// The status flags of a share.
    /// </summary>
    [Flags]
    public enum ShareStatus
    {
        expired = 1,
        allowPublicAccess = 2,
        allowPublicAccessNoLogin = 4
    }

    public static class IndexingAgent
    {
        /// <summary>
        /// The kind of store a shared item lies in: a user's store, or a client's file system
        /// (a DM2 device).
        /// </summary>
        public enum ShareType
        {
            EdgeDrive,
            DMDevice
        }
    }

    /// <summary>
    /// A share, with its owner and the store and path of the shared item.
    /// </summary>
    public class ShareInfo
    {
        public int shareId { get; set; }
        public int userId { get; set; }
        public string userGUID { get; set; }
        public string userName { get; set; }
        public int subclientId { get; set; }
        public int clientId { get; set; }
        /// <summary>The shared item's path, relative to its store's root.</summary>
        public string sharePath { get; set; }
        public int status { get; set; }
        public bool isPswdSet { get; set; }
        /// <summary>The stored form of the password, which is also the share's token.</summary>
        public string password { get; set; }
    }

    /// <summary>
    /// Reads shares and decides who may reach them.
    /// </summary>
    public class ShareHelper : CVWebHandlerBase
    {
        #region Public Method(s)

        /// <summary>
        /// The share with the id; false when there is none. A share whose expiry has passed
        /// carries ShareStatus.expired.
        /// </summary>
        public bool GetShareInfoForShareId(int shareId, out ShareInfo shareInfo)
        {
            shareInfo = null;
            CommServeShare share = CommServe.GetShare(shareId);
            CommServeSubclient store = share == null ? null : CommServe.GetSubclient(share.subclientId);
            if (store == null)
            {
                return false;
            }
            CommServeUser owner = CommServe.GetUser(share.ownerUserId);
            bool expired = share.expiryTime > 0 && share.expiryTime < DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            shareInfo = new ShareInfo
            {
                shareId = share.id,
                userId = share.ownerUserId,
                userGUID = owner?.guid,
                userName = owner?.name,
                subclientId = store.id,
                clientId = store.clientId,
                sharePath = share.path,
                status = share.status | (expired ? (int)ShareStatus.expired : 0),
                isPswdSet = !string.IsNullOrEmpty(share.password),
                password = share.password ?? string.Empty
            };
            return true;
        }

        /// <summary>
        /// The share access rule: the owner always; others not once the share has expired, and
        /// only with the share's token when it has a password. A share route needs a user it is
        /// shared with (with edit permission for changes); a public share route needs the public
        /// flag, an anonymous caller the no-login flag, and changes the public edit permission.
        /// </summary>
        public bool CheckShareAccess(int shareId, bool isPublicShare, bool needsEdit, out ShareInfo shareInfo, out int errorCode, out string errorMessage)
        {
            errorCode = EdgeErrorCodeConstants.REST_ERROR_CODES.SECURITY_CHECK_FAILED;
            errorMessage = "The user does not have access to this share.";
            int userId = WebSessionInfo.UserId;
            if (!GetShareInfoForShareId(shareId, out shareInfo))
            {
                errorCode = EdgeErrorCodeConstants.REST_ERROR_CODES.ITEM_NOT_FOUND;
                errorMessage = "The share does not exist.";
                return false;
            }
            if (userId > 0 && userId == shareInfo.userId)
            {
                return true;
            }
            if ((shareInfo.status & (int)ShareStatus.expired) != 0)
            {
                errorCode = EdgeErrorCodeConstants.REST_ERROR_CODES.SHARE_EXPIRED;
                errorMessage = "The share has expired.";
                return false;
            }
            if (shareInfo.isPswdSet && shareInfo.password != WebSessionInfo.PasswordShareToken)
            {
                errorMessage = "The share token does not match.";
                return false;
            }
            if (isPublicShare)
            {
                ShareStatus needed = userId > 0 ? ShareStatus.allowPublicAccess | ShareStatus.allowPublicAccessNoLogin : ShareStatus.allowPublicAccessNoLogin;
                return (shareInfo.status & (int)needed) != 0 && (!needsEdit || CommServe.GetShare(shareId).publicPermission == CommServeShare.Edit);
            }
            using (EvSecurityCheckManagedCppSharp securityCheck = new EvSecurityCheckManagedCppSharp(WebSessionInfo.LocaleId))
            {
                return needsEdit ? securityCheck.canEditShare(userId, 0, shareId) : securityCheck.canViewShare(userId, 0, shareId);
            }
        }

        #endregion
    }
}
