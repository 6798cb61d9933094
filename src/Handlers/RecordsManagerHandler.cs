/*
 * Keeps custom property definitions and per-user records in lists held on CommServe, locking
 * CommServe around each read or change of those lists. Every public method resolves the signed-in
 * user through RequireUser, which answers 401 when the session has no positive user id;
 * DeleteRecord skips it when handed a context. Definitions are shared by all signed-in users,
 * while records are matched on both id and owner. A record's folders are looked up in the caller's
 * stores and kept as the id and path found there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AppMsg;
using CommServeStub;
using GALLANIX.WebServer.Handlers.Edge;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GenericResp = ApiMsg.GenericResp;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Custom property definitions and records (named sets of folders of the caller's stores),
    /// kept in the CommServe's tables.
    /// </summary>
    public class RecordsManagerHandler : CVWebHandlerBase
    {
        #region Property definitions

        /// <summary>
        /// Adds the definitions; answers their ids.
        /// </summary>
        public List<int> CreateCustomProperty(AddCustomProperties customPropertyInfo)
        {
            RequireUser();
            // A null request or null list yields no definitions, so the answer is an empty id
            // list.
            List<CustomPropertyInfo> definitions = customPropertyInfo?.properties ?? new List<CustomPropertyInfo>();
            // Every name is checked before any id is assigned, so one nameless definition rejects
            // the whole batch and nothing is added.
            if (definitions.Any(d => string.IsNullOrEmpty(d.name)))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "A property definition needs a name.");
            }
            // The ids are written onto the request's own objects, and those same objects are what
            // the list then holds.
            definitions.ForEach(d => d.propertyId = CommServe.NextId());
            lock (CommServe)
            {
                CommServe.customPropertyDefinitions.AddRange(definitions);
            }
            return definitions.Select(d => d.propertyId).ToList();
        }

        /// <summary>
        /// The definition with the id (0: all) that apply to the file extension and file type
        /// when given; a definition with none applies to every file.
        /// </summary>
        public List<CustomPropertyInfo> GetCustomProperties(int propertyId, string fileExtension, string fileType)
        {
            RequireUser();
            // A nonzero id ignores the extension and type filters and answers 404 through
            // GetDefinition when absent.
            if (propertyId != 0)
            {
                return new List<CustomPropertyInfo> { GetDefinition(propertyId) };
            }
            // Leading dots are dropped on both sides, so wanted ".PDF" matches a stored "pdf"; an
            // empty wanted value, or a definition with no values, always applies.
            Func<List<string>, string, bool> applies = (values, wanted) => string.IsNullOrEmpty(wanted) || values.Count == 0
                || values.Any(v => string.Equals(v.TrimStart('.'), wanted.TrimStart('.'), StringComparison.OrdinalIgnoreCase));
            lock (CommServe)
            {
                return CommServe.customPropertyDefinitions.Where(d => applies(d.fileExtensions, fileExtension) && applies(d.fileTypes, fileType)).ToList();
            }
        }

        /// <summary>
        /// Changes the definition; members left null stay.
        /// </summary>
        public CustomPropertyInfo UpdateCustomProperty(int propertyId, UpdateCustomPropertyRequest customPropertyInfo)
        {
            RequireUser();
            CustomPropertyInfo definition = GetDefinition(propertyId);
            lock (CommServe)
            {
                // An empty name keeps the old one, but the other members are replaced whenever
                // non-null, so an empty list clears them.
                definition.name = string.IsNullOrEmpty(customPropertyInfo?.name) ? definition.name : customPropertyInfo.name;
                definition.type = customPropertyInfo?.type ?? definition.type;
                definition.fileExtensions = customPropertyInfo?.fileExtensions ?? definition.fileExtensions;
                definition.fileTypes = customPropertyInfo?.fileTypes ?? definition.fileTypes;
            }
            return definition;
        }

        /// <summary>
        /// Removes the definition.
        /// </summary>
        public GenericResp DeleteCustomProperty(int propertyId)
        {
            RequireUser();
            // GetDefinition takes the lock itself and answers 404, so the removal below only ever
            // runs on a definition that is in the list.
            CustomPropertyInfo definition = GetDefinition(propertyId);
            lock (CommServe)
            {
                CommServe.customPropertyDefinitions.Remove(definition);
            }
            return new GenericResp { errorMessage = string.Empty };
        }

        #endregion

        #region Records

        /// <summary>
        /// Adds a record of the caller on folders of the caller's drive, which must exist.
        /// </summary>
        public RecordInfo CreateRecord(RecordInfo recordInfo)
        {
            // Object initializer members are evaluated in order, so RequireUser runs before
            // ToFolders; a folder lookup that fails throws before the record reaches the list.
            CommServeRecord record = new CommServeRecord
            {
                ownerUserId = RequireUser(),
                info = new RecordInfo { record = new RecordEntity { recordId = CommServe.NextId(), recordName = recordInfo.record.recordName }, folders = ToFolders(recordInfo.folders) }
            };
            lock (CommServe)
            {
                CommServe.records.Add(record);
            }
            return record.info;
        }

        /// <summary>
        /// The caller's record with the id, or all the caller's records for 0.
        /// </summary>
        public List<RecordInfo> GetRecords(int recordId)
        {
            int userId = RequireUser();
            if (recordId != 0)
            {
                return new List<RecordInfo> { GetRecord(recordId, userId).info };
            }
            lock (CommServe)
            {
                return CommServe.records.Where(r => r.ownerUserId == userId).Select(r => r.info).ToList();
            }
        }

        /// <summary>
        /// Renames the caller's record and, when the request names folders, replaces them.
        /// </summary>
        public RecordInfo UpdateRecord(int recordId, RecordInfo recordInfo)
        {
            CommServeRecord record = GetRecord(recordId, RequireUser());
            // Folders are resolved before the lock because ToFolders does lookups and may throw,
            // which leaves the record untouched.
            List<FileResourceInfo> folders = recordInfo.folders == null ? record.info.folders : ToFolders(recordInfo.folders);
            lock (CommServe)
            {
                // A null record entity or empty name keeps the current name.
                record.info.record.recordName = string.IsNullOrEmpty(recordInfo.record?.recordName) ? record.info.record.recordName : recordInfo.record.recordName;
                record.info.folders = folders;
            }
            return record.info;
        }

        /// <summary>
        /// Removes the record of the context's user (a null context: the caller).
        /// </summary>
        public GenericResp DeleteRecord(int recordId, EdgeUserContext edgeContext)
        {
            // With a context, ownership is checked against the context's user id and the session
            // is not consulted.
            CommServeRecord record = GetRecord(recordId, edgeContext == null ? RequireUser() : edgeContext.userId);
            lock (CommServe)
            {
                CommServe.records.Remove(record);
            }
            return new GenericResp { errorMessage = string.Empty };
        }

        #endregion

        #region Private Method(s)

        private int RequireUser()
        {
            return WebSessionInfo.UserId > 0 ? WebSessionInfo.UserId : throw new HandlerException(HttpStatusCode.Unauthorized, "Sign in to reach the records.");
        }

        private CustomPropertyInfo GetDefinition(int propertyId)
        {
            lock (CommServe)
            {
                // An unknown id is a 404 rather than a null result.
                return CommServe.customPropertyDefinitions.FirstOrDefault(d => d.propertyId == propertyId)
                    ?? throw new HandlerException(HttpStatusCode.NotFound, $"Property definition [{propertyId}] does not exist.");
            }
        }

        private CommServeRecord GetRecord(int recordId, int userId)
        {
            lock (CommServe)
            {
                // A record owned by someone else gives the same 404 as one that does not exist.
                return CommServe.records.FirstOrDefault(r => r.info.record.recordId == recordId && r.ownerUserId == userId)
                    ?? throw new HandlerException(HttpStatusCode.NotFound, $"Record [{recordId}] does not exist.");
            }
        }

        /// <summary>
        /// The folders, by fileId or path, as they stand in the caller's drive.
        /// </summary>
        private static List<FileResourceInfo> ToFolders(List<FileResourceInfo> folders)
        {
            return folders.Select(f =>
            {
                // The fileId wins when both are given; the path is used only when fileId is null,
                // e.g. {fileId: null, path: "/a/b"} is found by path.
                EdgeItem found = new CVWebHandlerDrive().FindItem(ItemScope.UserStores, null, f.fileId, f.fileId == null ? f.path : null, null);
                if (!EdgeIndexHelper.IsFolder(found.item))
                {
                    throw new HandlerException(HttpStatusCode.BadRequest, $"[{found.ApiPath}] is not a folder.");
                }
                // The stored id and path come from the lookup, not from the request, so a folder
                // given by path is kept with its real id.
                return new FileResourceInfo { fileId = found.item.documentId, path = found.ApiPath };
            }).ToList();
        }

        #endregion
    }
}
