using System;
using System.Linq;
using System.Text;
using ApiMsg;
using CommServeStub;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using EvExternalCppSharp;
using GALLANIX.WebServer.Controllers.Impl;

namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
    /// <summary>
    /// Finds items and stores of the drive and checks what a user may do with them.
    /// </summary>
    public class Helper : CVWebHandlerBase
    {
        private const int ForeignKeyViolation = 547;

        #region Items

        /// <summary>
        /// The item with the GUID (without one: at the full path; without both: with the versionId),
        /// not trashed, in the context's store, or
        /// in the shared folder at webPath when the share owner is given; the context falls back
        /// to the caller's drive when it names no store.
        /// </summary>
        public GResultItem GetItemFromEdgeDrive(string fileId, string path, EdgeUserContext edgeContext, ref int httpStatusCode, ref string message, UserEntity shareOwner, string webPath, string versionId, EdgeSearchOptions searchOptions)
        {
            if (edgeContext.subclientId == 0)
            {
                if (!edgeContext.initEdgeDriveInfo())
                {
                    httpStatusCode = 401;
                    message = "The drive of an anonymous user cannot be reached.";
                    return null;
                }
            }
            else
            {
                CommServeSubclient store = CommServe.GetSubclient(edgeContext.subclientId);
                if (store == null)
                {
                    httpStatusCode = 404;
                    message = "The store does not exist.";
                    return null;
                }
                edgeContext.SetStore(store);
            }

            EdgeIndexHelper indexHelper = new EdgeIndexHelper();
            CVSearchGroup itemFilter = !string.IsNullOrEmpty(fileId) ? EdgeIndexHelper.Filter(EdgeIndexFields.FILE_ID, fileId)
                : !string.IsNullOrEmpty(path) ? EdgeIndexHelper.Filter(EdgeIndexFields.FULL_PATH, path) : EdgeIndexHelper.Filter(EdgeIndexFields.VERSION_ID, versionId ?? string.Empty);
            CVSearchGroup notTrashed = EdgeIndexHelper.Filter(EdgeIndexFields.IS_TRASHED, "false");
            GResultItem item = string.IsNullOrEmpty(versionId)
                ? indexHelper.FindLatest(edgeContext.subclientId, itemFilter, notTrashed)
                : indexHelper.Find(edgeContext.subclientId, itemFilter, notTrashed, EdgeIndexHelper.Filter(EdgeIndexFields.VERSION_ID, versionId)).FirstOrDefault();
            if (item != null && shareOwner != null && item.filePath != webPath && !item.filePath.StartsWith(webPath + "\\"))
            {
                item = null;
            }
            if (item == null)
            {
                httpStatusCode = 404;
                message = "The item does not exist.";
            }
            return item;
        }

        /// <summary>
        /// GetItemFromEdgeDrive with the default search options.
        /// </summary>
        public GResultItem GetItemFromEdgeDrive(string fileId, string path, EdgeUserContext edgeContext, out int httpStatusCode, out string message, UserEntity shareOwner = null, string webPath = null, string versionId = "")
        {
            httpStatusCode = 200;
            message = string.Empty;
            return GetItemFromEdgeDrive(fileId, path, edgeContext, ref httpStatusCode, ref message, shareOwner, webPath, versionId, new EdgeSearchOptions());
        }

        #endregion

        #region Stores

        /// <summary>
        /// The subclient id of the user's drive, or 0 when the user has none.
        /// </summary>
        public int getSubclientforUser(int userId)
        {
            CommServeSubclient drive = CommServe.GetUserStores(userId).FirstOrDefault(s => s.storeType == CommServeSubclient.EdgeDrive);
            return drive == null ? 0 : drive.id;
        }

        /// <summary>
        /// True while the user still owns the store: the drive or content store, or the client
        /// whose file system it is.
        /// </summary>
        public bool CanUserEditDrive(int userId, int subclientId, int clientId, int localeId, out int errorCode, out string errorMessage)
        {
            errorCode = EdgeErrorCodeConstants.REST_ERROR_CODES.SUCCESS;
            errorMessage = string.Empty;
            CommServeSubclient store = CommServe.GetSubclient(subclientId);
            CommServeClient client = CommServe.GetClient(clientId);
            bool owns = store != null && (store.storeType == CommServeSubclient.FileSystem ? client != null && client.ownerUserId == userId : store.ownerUserId == userId);
            if (!owns)
            {
                errorCode = EdgeErrorCodeConstants.REST_ERROR_CODES.USER_MISSING_CAPABILITY;
                errorMessage = "The user cannot edit the store.";
            }
            return owns;
        }

        #endregion

        #region Share subscriptions

        /// <summary>
        /// Keeps the caller's notification and alert subscription on a share the caller can see.
        /// An unknown share, or one the caller cannot see, answers the database's foreign key
        /// violation (547).
        /// </summary>
        public void AddUpdateNotificationAndAlertSubscriptionsForShares(AddShareNotificationSubscriptionReq req, ref GenericResp response)
        {
            int userId = WebSessionInfo.UserId;
            using (EvSecurityCheckManagedCppSharp securityCheck = new EvSecurityCheckManagedCppSharp(WebSessionInfo.LocaleId))
            {
                if (req == null || !securityCheck.canViewShare(userId, 0, req.shareId))
                {
                    response.errorCode = ForeignKeyViolation;
                    return;
                }
            }
            lock (CommServe)
            {
                CommServe.shareSubscriptions.RemoveAll(s => s.shareId == req.shareId && s.userId == userId);
                CommServe.shareSubscriptions.Add(new ShareNotificationSubscription { shareId = req.shareId, userId = userId, notification = req.notification, alert = req.alert });
            }
            response.errorCode = 0;
        }

        #endregion

        #region Paths and encoding

        /// <summary>
        /// The full index path of an API path (/a/b.txt, relative to the root): &lt;root&gt;\a\b.txt.
        /// </summary>
        public static string ToIndexPath(int syncWebFolderId, string apiPath)
        {
            return ToIndexPath(syncWebFolderId.ToString(), apiPath);
        }

        /// <summary>
        /// The full index path of an API path relative to the given base path.
        /// </summary>
        public static string ToIndexPath(string basePath, string apiPath)
        {
            string relative = (apiPath ?? string.Empty).Replace('/', '\\').Trim('\\');
            return relative.Length == 0 ? basePath : basePath + "\\" + relative;
        }

        /// <summary>
        /// The full index path of the folder that the full path lies in (empty for a root).
        /// </summary>
        public static string ToParentPath(string fullPath)
        {
            return fullPath.Substring(0, Math.Max(fullPath.LastIndexOf('\\'), 0));
        }

        /// <summary>
        /// The API path (/a/b.txt) of a full index path below the given base path.
        /// </summary>
        public static string ToApiPath(string basePath, string fullPath)
        {
            return "/" + fullPath.Substring(Math.Min(basePath.Length, fullPath.Length)).Trim('\\').Replace('\\', '/');
        }

        public static string EncodeBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string DecodeBase64(string encoded)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
        }

        #endregion
    }
}
