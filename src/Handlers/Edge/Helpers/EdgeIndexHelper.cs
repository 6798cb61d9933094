using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppMsg;
using CommonMsg;
using CommServeStub;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Controllers.Impl;
using GALLANIX.WebServer.Services;
using IndexServerStub;
using Microsoft.Extensions.DependencyInjection;

namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
    /// <summary>
    /// Options of an item lookup; the default finds the latest version of an item.
    /// </summary>
    public class EdgeSearchOptions
    {
    }

    /// <summary>
    /// Searches and updates the drive's documents at the index server.
    /// </summary>
    public class EdgeIndexHelper : CVWebHandlerBase
    {
        #region Members

        private const string EnableNavigationParam = "ENABLE_NAVIGATION";

        /// <summary>
        /// The last change stamp handed out; starts from the clock, so stamps rise across restarts.
        /// </summary>
        private static long lastChangeStamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        private IndexServer IndexServer
        {
            get { return Services.GetRequiredService<IndexServer>(); }
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// Runs the search; each result carries its item's GUID as documentId and its full path as filePath.
        /// </summary>
        public CVSearchResp Search(CVSearchReq searchReq)
        {
            CVSearchResp searchResp = IndexServer.Search(searchReq);
            foreach (GResultItem item in searchResp.searchResult.resultItem)
            {
                item.documentId = GetField(item, EdgeIndexFields.FILE_ID);
                item.filePath = GetField(item, EdgeIndexFields.FULL_PATH);
            }
            return searchResp;
        }

        /// <summary>
        /// Adds, changes or deletes the store's documents: oldProperties pick the documents,
        /// customProperties are the fields to set (or, for Add, the new document).
        /// </summary>
        public bool UpdateIndexList(List<CVCentralIndexItem> items, int subclientId, OperationType operationType, ref int errorCode, ref string errorMessage)
        {
            try
            {
                foreach (CVCentralIndexItem item in items)
                {
                    Dictionary<string, List<string>> fields = ToFields(item.customProperties);
                    Dictionary<string, string> match = ToFields(item.oldProperties).ToDictionary(f => f.Key, f => f.Value[0]);
                    match[EdgeIndexFields.SUBCLIENT_ID] = subclientId.ToString();
                    if (operationType == OperationType.Add)
                    {
                        fields[EdgeIndexFields.SUBCLIENT_ID] = new List<string> { subclientId.ToString() };
                    }
                    Write(operationType, match, fields);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex, "UpdateIndexList");
                errorCode = EdgeErrorCodeConstants.REST_ERROR_CODES.SYSTEM_EXCEPTION;
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Scopes the search to the store and adds the mandatory query parameters.
        /// </summary>
        public void PopulateMandatorySearchParams(string subclientId, string fields, UserEntity user, ref CVSearchReq searchReq)
        {
            searchReq.advSearchGrp = searchReq.advSearchGrp ?? new AdvSearchGroup();
            searchReq.advSearchGrp.commonFilter.Add(Filter(EdgeIndexFields.SUBCLIENT_ID, subclientId));
            searchReq.searchProcessingInfo = searchReq.searchProcessingInfo ?? new SearchProcessingInfo();
            searchReq.searchProcessingInfo.queryParams.Add(new SearchParameters { param = EnableNavigationParam, value = "false" });
        }

        /// <summary>
        /// Finds the item at the path (relative to the store's root) and answers the full path of
        /// the folder it is or lies in, its GUID and the share type of its store.
        /// </summary>
        public bool GetEdgeItemInfo(int subclientId, string path, int userId, string userName, out string webPath, out string documentId, out int shareType, bool excludeTrashed)
        {
            webPath = documentId = string.Empty;
            shareType = 0;
            CommServeSubclient store = CommServe.GetSubclient(subclientId);
            if (store == null)
            {
                return false;
            }
            GResultItem item = FindLatest(subclientId, Filter(EdgeIndexFields.FULL_PATH, Helper.ToIndexPath(store.syncWebFolderId, path)));
            if (item == null || (excludeTrashed && GetField(item, EdgeIndexFields.IS_TRASHED) == "true"))
            {
                return false;
            }
            webPath = IsFolder(item) ? item.filePath : Helper.ToParentPath(item.filePath);
            documentId = item.documentId;
            shareType = (int)(store.storeType == CommServeSubclient.FileSystem ? IndexingAgent.ShareType.DMDevice : IndexingAgent.ShareType.EdgeDrive);
            return true;
        }

        /// <summary>
        /// Adds the store's root folder document when it is not there yet.
        /// </summary>
        public void EnsureRootFolder(CommServeSubclient store)
        {
            lock (IndexServer)
            {
                string root = store.syncWebFolderId.ToString();
                if (FindLatest(store.id, Filter(EdgeIndexFields.FULL_PATH, root)) == null)
                {
                    AddFolder(store, root, string.Empty, string.Empty);
                }
            }
        }

        /// <summary>
        /// Adds a folder document; answers its GUID.
        /// </summary>
        public string AddFolder(CommServeSubclient store, string fullPath, string name, string parentGuid)
        {
            string folderId = Guid.NewGuid().ToString();
            Write(OperationType.Add, null, new Dictionary<string, List<string>>
            {
                { EdgeIndexFields.FILE_ID, new List<string> { folderId } },
                { EdgeIndexFields.IS_LATEST, new List<string> { "true" } },
                { EdgeIndexFields.IS_FOLDER, new List<string> { "true" } },
                { EdgeIndexFields.FULL_PATH, new List<string> { fullPath } },
                { EdgeIndexFields.FILE_NAME, new List<string> { name } },
                { EdgeIndexFields.PARENT_GUID, new List<string> { parentGuid } },
                { EdgeIndexFields.SUBCLIENT_ID, new List<string> { store.id.ToString() } },
                { EdgeIndexFields.OWNER_ID, new List<string> { store.ownerUserId.ToString() } },
                { EdgeIndexFields.MODIFIED_TIME, new List<string> { DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() } },
                { EdgeIndexFields.IS_TRASHED, new List<string> { "false" } }
            });
            return folderId;
        }

        /// <summary>
        /// The latest version of the store's item that passes the filters, or null.
        /// </summary>
        public GResultItem FindLatest(int subclientId, params CVSearchGroup[] filters)
        {
            return Find(subclientId, filters.Concat(new[] { Filter(EdgeIndexFields.IS_LATEST, "true") }).ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// The latest version of the store's item with the GUID that is not trashed, or null.
        /// </summary>
        public static GResultItem FindLiveById(int subclientId, string fileId)
        {
            return new EdgeIndexHelper().FindLatest(subclientId, Filter(EdgeIndexFields.FILE_ID, fileId ?? string.Empty), Filter(EdgeIndexFields.IS_TRASHED, "false"));
        }

        /// <summary>
        /// The latest version of the store's item at the full path that is not trashed, or null.
        /// </summary>
        public static GResultItem FindLiveByPath(int subclientId, string fullPath)
        {
            return new EdgeIndexHelper().FindLatest(subclientId, Filter(EdgeIndexFields.FULL_PATH, fullPath), Filter(EdgeIndexFields.IS_TRASHED, "false"));
        }

        /// <summary>
        /// The store's documents that pass all the filters.
        /// </summary>
        public List<GResultItem> Find(int subclientId, params CVSearchGroup[] filters)
        {
            CVSearchReq searchReq = new CVSearchReq();
            PopulateMandatorySearchParams(subclientId.ToString(), string.Empty, null, ref searchReq);
            searchReq.advSearchGrp.commonFilter.AddRange(filters);
            return Search(searchReq).searchResult.resultItem;
        }

        /// <summary>
        /// A filter group on one field that matches any of the values.
        /// </summary>
        public static CVSearchGroup Filter(string field, params string[] values)
        {
            return new CVSearchGroup
            {
                filter = new CVSearchFilter
                {
                    filters = new List<FieldValue> { new FieldValue { field = field, fieldValues = new Value { values = values.ToList() } } }
                }
            };
        }

        /// <summary>
        /// The first value of the result's field, or empty.
        /// </summary>
        public static string GetField(GResultItem item, string field)
        {
            FieldValue found = item.fields.FirstOrDefault(f => f.field == field);
            return found == null || found.fieldValues.values.Count == 0 ? string.Empty : found.fieldValues.values[0];
        }

        /// <summary>
        /// True when the document is a folder's.
        /// </summary>
        public static bool IsFolder(GResultItem item)
        {
            return GetField(item, EdgeIndexFields.IS_FOLDER) == "true";
        }

        /// <summary>
        /// All the values of the result's field.
        /// </summary>
        public static List<string> GetValues(GResultItem item, string field)
        {
            return item.fields.Where(f => f.field == field).SelectMany(f => f.fieldValues.values).ToList();
        }

        #endregion

        #region Private Method(s)

        /// <summary>
        /// Sends an add, change or delete to the index server; adds and changes get a new change stamp.
        /// </summary>
        private void Write(OperationType operationType, Dictionary<string, string> match, Dictionary<string, List<string>> fields)
        {
            if (operationType == OperationType.Delete)
            {
                IndexServer.Delete(match);
                return;
            }
            fields[EdgeIndexFields.CHANGE_STAMP] = new List<string> { Interlocked.Increment(ref lastChangeStamp).ToString() };
            if (operationType == OperationType.Add)
            {
                IndexServer.Add(fields);
            }
            else
            {
                IndexServer.Update(match, fields);
            }
        }

        private static Dictionary<string, List<string>> ToFields(NameValueMaps maps)
        {
            Dictionary<string, List<string>> fields = new Dictionary<string, List<string>>();
            foreach (NameValueMap map in maps == null ? new List<NameValueMap>() : maps.nameValues)
            {
                if (!fields.ContainsKey(map.name))
                {
                    fields[map.name] = new List<string>();
                }
                // A null value names the field without a value, which empties it in a change.
                if (map.value != null)
                {
                    fields[map.name].Add(map.value);
                }
            }
            return fields;
        }

        #endregion
    }
}
