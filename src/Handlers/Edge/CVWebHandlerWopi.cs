/*
 * Serves WOPI requests for one drive file and one editor, all keyed by the access token passed to
 * the constructor. CheckToken looks the token up in the application cache and sets `token`.
 * WOPIPostFileInfo also requires the token's file id to match, and sets `file` to the live item
 * found in the user's stores. The rename, delete, lock, unlock, refresh and get-lock methods read
 * `file`, and the user-info save reads `token`, without setting them, so those fields must already
 * be filled on the instance. Locks live in the same cache under the file's documentId. Writes go
 * through CVWebHandlerDrive, and user info is kept in CommServe.wopiUserInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using CommServeStub;
using CVWebLibStandard;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using GenericResp = ApiMsg.GenericResp;

namespace GALLANIX.WebServer.Handlers.Edge
{
    /// <summary>
    /// The WOPI CheckFileInfo answer, with the protocol's property names.
    /// </summary>
    public class WopiFileInfo
    {
        [JsonProperty("BaseFileName")] public string BaseFileName { get; set; }
        [JsonProperty("OwnerId")] public string OwnerId { get; set; }
        [JsonProperty("Size")] public long Size { get; set; }
        [JsonProperty("UserId")] public string UserId { get; set; }
        [JsonProperty("Version")] public string Version { get; set; }
        [JsonProperty("UserFriendlyName")] public string UserFriendlyName { get; set; }
        [JsonProperty("UserCanWrite")] public bool UserCanWrite { get; set; }
        [JsonProperty("UserCanRename")] public bool UserCanRename { get; set; }
        [JsonProperty("SupportsLocks")] public bool SupportsLocks { get; set; }
        [JsonProperty("SupportsGetLock")] public bool SupportsGetLock { get; set; }
        [JsonProperty("SupportsUpdate")] public bool SupportsUpdate { get; set; }
        [JsonProperty("SupportsRename")] public bool SupportsRename { get; set; }
        [JsonProperty("SupportsDeleteFile")] public bool SupportsDeleteFile { get; set; }
        [JsonProperty("SupportsUserInfo")] public bool SupportsUserInfo { get; set; }
        /// <summary>
        /// The text last stored by WOPISaveUserInfo for this user, or empty.
        /// </summary>
        [JsonProperty("UserInfo")] public string UserInfo { get; set; }
        [JsonProperty("LastModifiedTime")] public string LastModifiedTime { get; set; }
    }

    /// <summary>
    /// The WOPI user's properties.
    /// </summary>
    public class WopiUserProperties
    {
        [JsonProperty("UserId")] public string UserId { get; set; }
        [JsonProperty("UserFriendlyName")] public string UserFriendlyName { get; set; }
        [JsonProperty("UserInfo")] public string UserInfo { get; set; }
    }

    /// <summary>
    /// The answer to PUT_RELATIVE and RENAME_FILE: the file's name and (new files) its WOPI URL.
    /// </summary>
    public class WopiFileName
    {
        [JsonProperty("Name")] public string Name { get; set; }
        /// <summary>
        /// Left out of the JSON when null, so rename answers carry only Name.
        /// </summary>
        [JsonProperty("Url", NullValueHandling = NullValueHandling.Ignore)] public string Url { get; set; }
    }

    /// <summary>
    /// The WOPI host of the drive: an editor reaches a file with the access token that
    /// drive/file/{id}/wopiFileToken minted for a user and that file. Changes go through the
    /// drive operations; a lock per file lasts 30 minutes.
    /// </summary>
    public class CVWebHandlerWopi : CVWebHandlerBase
    {
        #region Members

        public const string LockHeader = "X-WOPI-Lock";
        public const string OldLockHeader = "X-WOPI-OldLock";
        public const string SuggestedTargetHeader = "X-WOPI-SuggestedTarget";
        public const string RelativeTargetHeader = "X-WOPI-RelativeTarget";
        public const string OverwriteRelativeTargetHeader = "X-WOPI-OverwriteRelativeTarget";
        public const string RequestedNameHeader = "X-WOPI-RequestedName";

        /// <summary>
        /// Filled with the file's documentId, so every token for one file shares one lock.
        /// </summary>
        private const string LockKey = "WopiLock_{0}";
        /// <summary>
        /// 1800 seconds; each lock or refresh starts the period again.
        /// </summary>
        private const int LockSeconds = 30 * 60;

        private readonly string accessToken;
        /// <summary>
        /// Set by CheckToken; supplies the user id for every operation.
        /// </summary>
        private EdgeFileToken token;
        /// <summary>
        /// Set by WOPIPostFileInfo; Field, ParentPath, CurrentLock and SetLock all read it.
        /// </summary>
        private EdgeItem file;

        #endregion

        public CVWebHandlerWopi(string accessToken)
        {
            this.accessToken = accessToken;
        }

        #region Files

        /// <summary>
        /// CheckFileInfo.
        /// </summary>
        public WopiFileInfo WOPIGetFileInfo(string fileId)
        {
            // Validates the token and loads `file`, so each Field call below reads the found
            // item's index fields.
            WOPIPostFileInfo(fileId);
            CommServeUser user = CommServe.GetUser(token.userId);
            return new WopiFileInfo
            {
                BaseFileName = Field(EdgeIndexFields.FILE_NAME),
                OwnerId = Field(EdgeIndexFields.OWNER_ID),
                Size = long.Parse(Field(EdgeIndexFields.SIZE)),
                UserId = user.id.ToString(),
                Version = Field(EdgeIndexFields.VERSION_ID),
                UserFriendlyName = user.name,
                UserCanWrite = true,
                UserCanRename = true,
                SupportsLocks = true,
                SupportsGetLock = true,
                SupportsUpdate = true,
                SupportsRename = true,
                SupportsDeleteFile = true,
                SupportsUserInfo = true,
                UserInfo = UserInfo(user.id),
                LastModifiedTime = DateTimeOffset.FromUnixTimeSeconds(long.Parse(Field(EdgeIndexFields.MODIFIED_TIME))).ToString("o")
            };
        }

        /// <summary>
        /// Checks the access token and finds the file for the operations that follow; 401 for a
        /// missing, unknown or expired token, or one for another file.
        /// </summary>
        public void WOPIPostFileInfo(string fileId)
        {
            CheckToken();
            // A valid token for a different file gets 401, not 404, so one token never opens
            // another file.
            if (token.fileId != fileId)
            {
                throw new HandlerException(HttpStatusCode.Unauthorized, "The access token is for another file.");
            }
            GResultItem item = null;
            // The lambda assigns `item` on every probe, so once a store matches, `item` holds that
            // store's hit; stores are tried in order and the first match wins.
            CommServeSubclient store = CommServe.GetUserStores(token.userId).FirstOrDefault(s => (item = EdgeIndexHelper.FindLiveById(s.id, fileId)) != null)
                ?? throw new HandlerException(HttpStatusCode.NotFound, $"File [{fileId}] does not exist.");
            // The base path is the store's syncWebFolderId, the same root that starts FULL_PATH.
            file = new EdgeItem { target = new UploadTarget { store = store, basePath = store.syncWebFolderId.ToString() }, item = item };
        }

        /// <summary>
        /// GetFile: the latest version's bytes.
        /// </summary>
        public Stream WOPIGetFileContent(string fileId)
        {
            WOPIPostFileInfo(fileId);
            HttpContext.Response.ContentType = "application/octet-stream";
            // The whole content is read into memory before being returned as a stream.
            return new MemoryStream(new DownloadHandler().ReadBytes(file.item));
        }

        /// <summary>
        /// PutFile: the bytes as a new version, under the editor's lock (or, for an empty file, none).
        /// </summary>
        public GenericResp WOPIPostFileContent(string fileId, byte[] data)
        {
            WOPIPostFileInfo(fileId);
            string current = CurrentLock();
            // With a lock held, the request's X-WOPI-Lock must equal it; with none, only a file
            // whose SIZE is "0" may be written. Example: no lock and SIZE "1024" gives 409 with an
            // empty lock header; lock "A" with header "A" commits.
            if (current.Length > 0 ? current != RequestHeader(LockHeader) : Field(EdgeIndexFields.SIZE) != "0")
            {
                throw Conflict(current, "The file is locked by another editor, or not locked.");
            }
            // Commits under the same name and folder, so the bytes become a new version of this
            // file.
            return Commit(Field(EdgeIndexFields.FILE_NAME), data);
        }

        /// <summary>
        /// PUT_RELATIVE: the bytes as a new file beside the edited one, named by the suggested
        /// target (an extension or a name, changed until free) or the relative target (exact).
        /// </summary>
        public WopiFileName WOPISaveFileInDrive(bool isRelative, byte[] data)
        {
            string suggested = Utf7(RequestHeader(SuggestedTargetHeader));
            string relative = Utf7(RequestHeader(RelativeTargetHeader));
            // Neither header gives 400, and both headers give 501.
            if (string.IsNullOrEmpty(suggested) == string.IsNullOrEmpty(relative))
            {
                throw new HandlerException(string.IsNullOrEmpty(suggested) ? HttpStatusCode.BadRequest : HttpStatusCode.NotImplemented, "Name the new file by exactly one of the suggested and the relative target.");
            }
            string name = relative;
            if (!string.IsNullOrEmpty(suggested))
            {
                // A suggested target that starts with "." is an extension: "Report.docx" with
                // ".pdf" becomes "Report.pdf".
                string baseName = suggested.StartsWith(".") ? Path.GetFileNameWithoutExtension(Field(EdgeIndexFields.FILE_NAME)) + suggested : suggested;
                name = baseName;
                // Each try is built from baseName, so names go "Report (1).pdf", "Report (2).pdf"
                // and so on, never "Report (1) (2).pdf".
                for (int i = 1; EdgeIndexHelper.FindLiveByPath(file.target.store.id, ParentPath() + "\\" + name) != null; i++)
                {
                    name = Path.GetFileNameWithoutExtension(baseName) + " (" + i + ")" + Path.GetExtension(baseName);
                }
            }
            else if (EdgeIndexHelper.FindLiveByPath(file.target.store.id, ParentPath() + "\\" + name) != null && !string.Equals(RequestHeader(OverwriteRelativeTargetHeader), "true", StringComparison.OrdinalIgnoreCase))
            {
                throw Conflict(string.Empty, $"[{name}] is taken.");
            }
            // Commit throws on failure, so a successful return means the file exists; it is looked
            // up again by path only to learn its documentId.
            Commit(name, data);
            GResultItem saved = EdgeIndexHelper.FindLiveByPath(file.target.store.id, ParentPath() + "\\" + name);
            // The new file gets its own token for the same user, since tokens are bound to one
            // file id.
            EdgeFileToken newToken = new CVWebHandlerDrive().MintFileToken(token.userId, saved.documentId, CVWebHandlerDrive.WopiFileTokenKey);
            return new WopiFileName { Name = name, Url = $"{AppConf.getMasterWebserverUrl()}/wopi/files/{saved.documentId}?access_token={newToken.token}" };
        }

        /// <summary>
        /// RENAME_FILE: the requested name, with the file's extension; refused while another lock holds it.
        /// </summary>
        public WopiFileName WOPIRenameFile()
        {
            // Passes when no lock is held or when the request carries the current lock.
            CheckOtherLock();
            // The editor sends the name without an extension, so the current one is kept: "Draft"
            // plus ".docx".
            string name = Utf7(RequestHeader(RequestedNameHeader)) + Path.GetExtension(Field(EdgeIndexFields.FILE_NAME));
            // Answers the name RenameItem actually used, without its extension.
            return new WopiFileName { Name = Path.GetFileNameWithoutExtension(new CVWebHandlerDrive().RenameItem(file, name).name) };
        }

        /// <summary>
        /// DELETE: the file goes to the trash; refused while a lock holds it.
        /// </summary>
        public GenericResp WOPIDeleteFile()
        {
            string current = CurrentLock();
            // Any lock blocks deletion, even one the request itself holds.
            if (current.Length > 0)
            {
                throw Conflict(current, "The file is locked.");
            }
            return new CVWebHandlerDrive().DeleteItem(file);
        }

        #endregion

        #region Locks

        /// <summary>
        /// LOCK, or with X-WOPI-OldLock unlock and relock; 409 with the current lock on a conflict.
        /// </summary>
        public GenericResp WOPILockFile()
        {
            string current = CurrentLock();
            string oldLock = RequestHeader(OldLockHeader);
            string wanted = RequestHeader(LockHeader);
            // With X-WOPI-OldLock, the current lock must equal it, so an unlocked file ("") fails
            // unless the old lock is empty. Without it, only a different held lock conflicts.
            // Example: lock "A" and a request for "B" gives 409 with "A"; with OldLock "A" the
            // lock becomes "B". Re-locking with "A" acts as a refresh.
            if (oldLock != null ? current != oldLock : current.Length > 0 && current != wanted)
            {
                throw Conflict(current, "The file is locked by another editor.");
            }
            return SetLock(wanted);
        }

        public GenericResp WOPIUnlockFile()
        {
            // A missing lock or a mismatched one answers 409 before the lock is cleared.
            CheckLock();
            return SetLock(null);
        }

        public GenericResp WOPIRefreshFileLock()
        {
            CheckLock();
            // Storing the same value again restarts the 30-minute lifetime.
            return SetLock(RequestHeader(LockHeader));
        }

        /// <summary>
        /// GET_LOCK: the current lock in X-WOPI-Lock, empty when there is none.
        /// </summary>
        public GenericResp WOPIGetFileLock()
        {
            // CurrentLock answers "" when there is none, so the header is always set.
            HttpContext.Response.Headers[LockHeader] = CurrentLock();
            return Success();
        }

        #endregion

        #region Users

        /// <summary>
        /// PUT_USER_INFO: keeps the body as the token user's user info.
        /// </summary>
        public GenericResp WOPISaveUserInfo(byte[] data)
        {
            // CommServe is the lock object shared with UserInfo and EdgeWebEditHandler, which
            // guards the shared collections.
            lock (CommServe)
            {
                // The body, decoded as UTF-8, replaces any earlier info for the user.
                CommServe.wopiUserInfo[token.userId] = Encoding.UTF8.GetString(data);
            }
            return Success();
        }

        /// <summary>
        /// The token user's properties, the user info among them.
        /// </summary>
        public WopiUserProperties WOPIGetUserProperties(string id)
        {
            // Only the token is checked; the properties come from the token's user.
            CheckToken();
            CommServeUser user = CommServe.GetUser(token.userId);
            return new WopiUserProperties { UserId = user.id.ToString(), UserFriendlyName = user.name, UserInfo = UserInfo(user.id) };
        }

        #endregion

        #region Private Method(s)

        private void CheckToken()
        {
            object cached = null;
            // An empty token skips the cache lookup; the key is the drive's token key formatted
            // with the token.
            bool found = !string.IsNullOrEmpty(accessToken) && Services.GetRequiredService<IApplicationCacheService>().TryGet(string.Format(CVWebHandlerDrive.WopiFileTokenKey, accessToken), out cached);
            token = cached as EdgeFileToken;
            // expiryTime is in Unix seconds; a token is still valid in the second it expires.
            if (!found || token == null || token.expiryTime < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                throw new HandlerException(HttpStatusCode.Unauthorized, "The access token is missing, unknown or expired.");
            }
        }

        private GenericResp Commit(string name, byte[] data)
        {
            string folder = ParentPath();
            // The upload goes into the edited file's parent folder, stamped with the current time.
            SimpleUploadResponse saved = new CVWebHandlerDrive().CommitUpload(file.target, name, Helper.ToApiPath(file.target.basePath, folder), data, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            // A nonzero errorCode becomes a 500 carrying the drive's message.
            if (saved.errorCode != 0)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, saved.errorMessage);
            }
            // Reports the version created so the editor can track it.
            HttpContext.Response.Headers["X-WOPI-ItemVersion"] = saved.versionId;
            return Success();
        }

        private string ParentPath()
        {
            return Helper.ToParentPath(file.item.filePath);
        }

        private string CurrentLock()
        {
            object current;
            Services.GetRequiredService<IApplicationCacheService>().TryGet(string.Format(LockKey, file.item.documentId), out current);
            // A missing or non-string entry reads as "", which all callers treat as unlocked.
            return current as string ?? string.Empty;
        }

        /// <summary>
        /// 409 unless the request's lock is the file's.
        /// </summary>
        private void CheckLock()
        {
            string current = CurrentLock();
            // With no lock held, the 409 carries an empty X-WOPI-Lock.
            if (current.Length == 0 || current != RequestHeader(LockHeader))
            {
                throw Conflict(current, "The file is not locked with that lock.");
            }
        }

        /// <summary>
        /// 409 while a lock other than the request's holds the file.
        /// </summary>
        private void CheckOtherLock()
        {
            string current = CurrentLock();
            if (current.Length > 0 && current != RequestHeader(LockHeader))
            {
                throw Conflict(current, "The file is locked by another editor.");
            }
        }

        private GenericResp SetLock(string value)
        {
            // An unlock stores null with 1 in place of LockSeconds; CurrentLock reads null as no
            // lock either way.
            Services.GetRequiredService<IApplicationCacheService>().Set(string.Format(LockKey, file.item.documentId), value, value == null ? 1 : LockSeconds);
            return Success();
        }

        private HandlerException Conflict(string currentLock, string message)
        {
            // The header is set before the exception is built, so the 409 reports the current
            // lock; callers throw the returned exception.
            HttpContext.Response.Headers[LockHeader] = currentLock;
            return new HandlerException(HttpStatusCode.Conflict, message);
        }

        private string Field(string field)
        {
            // Reads the field from `file.item`, so WOPIPostFileInfo must have run.
            return EdgeIndexHelper.GetField(file.item, field);
        }

        private string UserInfo(int userId)
        {
            string userInfo;
            lock (CommServe)
            {
                CommServe.wopiUserInfo.TryGetValue(userId, out userInfo);
            }
            // A user with no saved info gets "".
            return userInfo ?? string.Empty;
        }

        private string RequestHeader(string name)
        {
            // An absent header is null, not "", which is how WOPILockFile tells a missing OldLock
            // from an empty one; repeated values are joined by StringValues.ToString.
            return HttpContext.Request.Headers.TryGetValue(name, out Microsoft.Extensions.Primitives.StringValues value) ? value.ToString() : null;
        }

        /// <summary>
        /// The name that a UTF-7 header carries, as the WOPI protocol sends names.
        /// </summary>
        private static string Utf7(string value)
        {
#pragma warning disable SYSLIB0001
            return value == null ? null : Encoding.UTF7.GetString(Encoding.ASCII.GetBytes(value));
#pragma warning restore SYSLIB0001
        }

        private static GenericResp Success()
        {
            // errorCode 0 with an empty message is the success answer every operation shares.
            return new GenericResp { errorCode = 0, errorMessage = string.Empty };
        }

        #endregion
    }
}
