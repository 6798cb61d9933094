using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Handlers.Edge.Helpers;

namespace GALLANIX.WebServer.Handlers.Edge
{
    /// <summary>
    /// One item of the drive as the metadata routes answer it: the latest (or the asked) version's
    /// document, with its path relative to the route's scope.
    /// </summary>
    public class EdgeItemInfo
    {
        public string fileId { get; set; }
        public string versionId { get; set; }
        public int version { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string parentId { get; set; }
        public bool isFolder { get; set; }
        public long size { get; set; }
        public long modifiedTime { get; set; }
        public List<string> tags { get; set; }
        public Dictionary<string, string> customProperties { get; set; }
    }

    /// <summary>
    /// A folder's listing or a search's answer: the hits, one page of items and the facets asked for.
    /// </summary>
    public class EdgeListResp
    {
        public long totalHits { get; set; }
        public List<EdgeItemInfo> items { get; set; }
        public FacetResults facets { get; set; }
    }

    /// <summary>
    /// Metadata, versions, folder listings and searches of the drive, the user's content stores
    /// and shares; the route tells drive from contentstore and share from public share.
    /// </summary>
    public class MetaDataHandler : CVWebHandlerBase
    {
        #region Metadata

        /// <summary>
        /// An item's metadata by id, in the drive.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnDrive(string fileId)
        {
            return GetMetaData(ItemScope.UserStores, null, fileId, null, null);
        }

        /// <summary>
        /// A version's metadata, in the drive.
        /// </summary>
        public EdgeItemInfo GetFileVersionMetaDataOnDrive(string versionId)
        {
            return GetMetaData(ItemScope.UserStores, null, null, null, versionId);
        }

        /// <summary>
        /// An item's metadata by path, in the drive.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnDriveByPath(string path)
        {
            return GetMetaData(ItemScope.UserStores, null, null, path, null);
        }

        /// <summary>
        /// An item's metadata by id, in the user's content stores.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnContentStore(string fileId)
        {
            return GetMetaData(ItemScope.UserStores, null, fileId, null, null);
        }

        /// <summary>
        /// A version's metadata, in the user's content stores.
        /// </summary>
        public EdgeItemInfo GetFileVersionMetaDataOnContentStore(string versionId)
        {
            return GetMetaData(ItemScope.UserStores, null, null, null, versionId);
        }

        /// <summary>
        /// An item's metadata by path, in the user's content stores.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnContentStoreByPath(string path)
        {
            return GetMetaData(ItemScope.UserStores, null, null, path, null);
        }

        /// <summary>
        /// An item's metadata by id, in a share of the drive.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnDriveShare(string shareId, string fileId)
        {
            return GetMetaData(ItemScope.Share, shareId, fileId, null, null);
        }

        /// <summary>
        /// A version's metadata, in a share of the drive.
        /// </summary>
        public EdgeItemInfo GetFileVersionMetaDataOnDriveShare(string shareId, string versionId)
        {
            return GetMetaData(ItemScope.Share, shareId, null, null, versionId);
        }

        /// <summary>
        /// An item's metadata by id, in a public share of the drive.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnDrivePublicShare(string shareId, string fileId)
        {
            return GetMetaData(ItemScope.Share, shareId, fileId, null, null);
        }

        /// <summary>
        /// A version's metadata, in a public share of the drive.
        /// </summary>
        public EdgeItemInfo GetFileVersionMetaDataOnDrivePublicShare(string shareId, string versionId)
        {
            return GetMetaData(ItemScope.Share, shareId, null, null, versionId);
        }

        /// <summary>
        /// An item's metadata by path, in a share of the drive.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnDriveShareByPath(string shareId, string path)
        {
            return GetMetaData(ItemScope.Share, shareId, null, path, null);
        }

        /// <summary>
        /// An item's metadata by path, in a public share of the drive.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnDrivePublicShareByPath(string shareId, string path)
        {
            return GetMetaData(ItemScope.Share, shareId, null, path, null);
        }

        /// <summary>
        /// An item's metadata by id, in a share of a content store.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnContentStoreShare(string shareId, string fileId)
        {
            return GetMetaData(ItemScope.Share, shareId, fileId, null, null);
        }

        /// <summary>
        /// A version's metadata, in a share of a content store.
        /// </summary>
        public EdgeItemInfo GetFileVersionMetaDataOnContentStoreShare(string shareId, string versionId)
        {
            return GetMetaData(ItemScope.Share, shareId, null, null, versionId);
        }

        /// <summary>
        /// An item's metadata by id, in a public share of a content store.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnContentStorePublicShare(string shareId, string fileId)
        {
            return GetMetaData(ItemScope.Share, shareId, fileId, null, null);
        }

        /// <summary>
        /// A version's metadata, in a public share of a content store.
        /// </summary>
        public EdgeItemInfo GetFileVersionMetaDataOnContentStorePublicShare(string shareId, string versionId)
        {
            return GetMetaData(ItemScope.Share, shareId, null, null, versionId);
        }

        /// <summary>
        /// An item's metadata by path, in a share of a content store.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnContentStoreShareByPath(string shareId, string path)
        {
            return GetMetaData(ItemScope.Share, shareId, null, path, null);
        }

        /// <summary>
        /// An item's metadata by path, in a public share of a content store.
        /// </summary>
        public EdgeItemInfo GetFileMetaDataOnContentStorePublicShareByPath(string shareId, string path)
        {
            return GetMetaData(ItemScope.Share, shareId, null, path, null);
        }

        #endregion

        #region Versions

        /// <summary>
        /// A file's versions, newest first, by id, in the drive.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsByIdOnDrive(string fileId)
        {
            return GetVersions(ItemScope.UserStores, null, fileId, null);
        }

        /// <summary>
        /// A file's versions, newest first, by id, in a share of the drive.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsOnDriveShare(string shareId, string fileId)
        {
            return GetVersions(ItemScope.Share, shareId, fileId, null);
        }

        /// <summary>
        /// A file's versions, newest first, by id, in a public share of the drive.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsOnDrivePublicShare(string shareId, string fileId)
        {
            return GetVersions(ItemScope.Share, shareId, fileId, null);
        }

        /// <summary>
        /// A file's versions, newest first, by path, in the drive.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsByPathOnDrive(string path)
        {
            return GetVersions(ItemScope.UserStores, null, null, path);
        }

        /// <summary>
        /// A file's versions, newest first, by path, in a share of the drive.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsOnDriveShareByPath(string shareId, string path)
        {
            return GetVersions(ItemScope.Share, shareId, null, path);
        }

        /// <summary>
        /// A file's versions, newest first, by path, in a public share of the drive.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsOnDrivePublicShareByPath(string shareId, string path)
        {
            return GetVersions(ItemScope.Share, shareId, null, path);
        }

        /// <summary>
        /// A file's versions, newest first, by id, in the user's content stores.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsByIdOnContentStore(string fileId)
        {
            return GetVersions(ItemScope.UserStores, null, fileId, null);
        }

        /// <summary>
        /// A file's versions, newest first, by id, in a share of a content store.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsOnContentStoreShare(string shareId, string fileId)
        {
            return GetVersions(ItemScope.Share, shareId, fileId, null);
        }

        /// <summary>
        /// A file's versions, newest first, by id, in a public share of a content store.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsOnContentStorePublicShare(string shareId, string fileId)
        {
            return GetVersions(ItemScope.Share, shareId, fileId, null);
        }

        /// <summary>
        /// A file's versions, newest first, by path, in the user's content stores.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsByPathOnContentStore(string path)
        {
            return GetVersions(ItemScope.UserStores, null, null, path);
        }

        /// <summary>
        /// A file's versions, newest first, by path, in a share of a content store.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsOnContentStoreShareByPath(string shareId, string path)
        {
            return GetVersions(ItemScope.Share, shareId, null, path);
        }

        /// <summary>
        /// A file's versions, newest first, by path, in a public share of a content store.
        /// </summary>
        public List<EdgeItemInfo> GetFileVersionsOnContentStorePublicShareByPath(string shareId, string path)
        {
            return GetVersions(ItemScope.Share, shareId, null, path);
        }

        #endregion

        #region Listing

        /// <summary>
        /// A folder's children by id, in the drive.
        /// </summary>
        public EdgeListResp ListFolderContentsOnDrive(string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.UserStores, null, folderId, null, searchReq, false, false);
        }

        /// <summary>
        /// A folder's children by id, in a share of the drive.
        /// </summary>
        public EdgeListResp ListFolderContentsOnDriveShare(string shareId, string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, folderId, null, searchReq, false, false);
        }

        /// <summary>
        /// A folder's children by id, in a public share of the drive.
        /// </summary>
        public EdgeListResp ListFolderContentsOnDrivePublicShare(string shareId, string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, folderId, null, searchReq, false, false);
        }

        /// <summary>
        /// A folder's children by path, in the drive.
        /// </summary>
        public EdgeListResp ListFolderContentsOnDriveByPath(string path, CVSearchReq searchReq)
        {
            return List(ItemScope.UserStores, null, null, path, searchReq, false, false);
        }

        /// <summary>
        /// A folder's children by path, in a share of the drive.
        /// </summary>
        public EdgeListResp ListFolderContentsOnDriveShareByPath(string shareId, string path, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, null, path, searchReq, false, false);
        }

        /// <summary>
        /// A folder's children by path, in a public share of the drive.
        /// </summary>
        public EdgeListResp ListFolderContentsOnDrivePublicShareByPath(string shareId, string path, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, null, path, searchReq, false, false);
        }

        /// <summary>
        /// A folder's children by id, in the user's content stores.
        /// </summary>
        public EdgeListResp ListFolderContentsOnContentStore(string folderId, bool includeOnlyCustomProperty, CVSearchReq searchReq)
        {
            return List(ItemScope.UserStores, null, folderId, null, searchReq, false, includeOnlyCustomProperty);
        }

        /// <summary>
        /// A folder's children by id, in a share of a content store.
        /// </summary>
        public EdgeListResp ListFolderContentsOnContentStoreShare(string shareId, string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, folderId, null, searchReq, false, false);
        }

        /// <summary>
        /// A folder's children by id, in a public share of a content store.
        /// </summary>
        public EdgeListResp ListFolderContentsOnContentStorePublicShare(string shareId, string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, folderId, null, searchReq, false, false);
        }

        /// <summary>
        /// A folder's children by path, in the user's content stores.
        /// </summary>
        public EdgeListResp ListFolderContentsOnContentStoreByPath(string path, bool includeOnlyCustomProperty, CVSearchReq searchReq)
        {
            return List(ItemScope.UserStores, null, null, path, searchReq, false, includeOnlyCustomProperty);
        }

        /// <summary>
        /// A folder's children by path, in a share of a content store.
        /// </summary>
        public EdgeListResp ListFolderContentsOnContentStoreShareByPath(string shareId, string path, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, null, path, searchReq, false, false);
        }

        /// <summary>
        /// A folder's children by path, in a public share of a content store.
        /// </summary>
        public EdgeListResp ListFolderContentsOnContentStorePublicShareByPath(string shareId, string path, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, null, path, searchReq, false, false);
        }

        #endregion

        #region Search

        /// <summary>
        /// A search below a folder by id, in the drive.
        /// </summary>
        public EdgeListResp SearchOnDrive(string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.UserStores, null, folderId, null, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by id, in a share of the drive.
        /// </summary>
        public EdgeListResp SearchOnDriveShare(string shareId, string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, folderId, null, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by id, in a public share of the drive.
        /// </summary>
        public EdgeListResp SearchOnDrivePublicShare(string shareId, string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, folderId, null, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by path, in the drive.
        /// </summary>
        public EdgeListResp SearchOnDriveByPath(string path, CVSearchReq searchReq)
        {
            return List(ItemScope.UserStores, null, null, path, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by path, in a share of the drive.
        /// </summary>
        public EdgeListResp SearchOnDriveShareByPath(string shareId, string path, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, null, path, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by path, in a public share of the drive.
        /// </summary>
        public EdgeListResp SearchOnDrivePublicShareByPath(string shareId, string path, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, null, path, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by id, in the user's content stores.
        /// </summary>
        public EdgeListResp SearchOnContentStore(string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.UserStores, null, folderId, null, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by id, in a share of a content store.
        /// </summary>
        public EdgeListResp SearchOnContentStoreShare(string shareId, string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, folderId, null, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by id, in a public share of a content store.
        /// </summary>
        public EdgeListResp SearchOnContentStorePublicShare(string shareId, string folderId, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, folderId, null, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by path, in the user's content stores.
        /// </summary>
        public EdgeListResp SearchOnContentStoreByPath(string path, CVSearchReq searchReq)
        {
            return List(ItemScope.UserStores, null, null, path, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by path, in a share of a content store.
        /// </summary>
        public EdgeListResp SearchOnContentStoreShareByPath(string shareId, string path, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, null, path, searchReq, true, false);
        }

        /// <summary>
        /// A search below a folder by path, in a public share of a content store.
        /// </summary>
        public EdgeListResp SearchOnContentStorePublicShareByPath(string shareId, string path, CVSearchReq searchReq)
        {
            return List(ItemScope.Share, shareId, null, path, searchReq, true, false);
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// The item view of an index document, its path relative to the base path.
        /// </summary>
        public static EdgeItemInfo ToItemInfo(string basePath, GResultItem item)
        {
            int version;
            long size, modifiedTime;
            int.TryParse(EdgeIndexHelper.GetField(item, EdgeIndexFields.VERSION), out version);
            long.TryParse(EdgeIndexHelper.GetField(item, EdgeIndexFields.SIZE), out size);
            long.TryParse(EdgeIndexHelper.GetField(item, EdgeIndexFields.MODIFIED_TIME), out modifiedTime);
            return new EdgeItemInfo
            {
                fileId = item.documentId,
                versionId = EdgeIndexHelper.GetField(item, EdgeIndexFields.VERSION_ID),
                version = version,
                name = EdgeIndexHelper.GetField(item, EdgeIndexFields.FILE_NAME),
                path = Helper.ToApiPath(basePath, item.filePath),
                parentId = EdgeIndexHelper.GetField(item, EdgeIndexFields.PARENT_GUID),
                isFolder = EdgeIndexHelper.IsFolder(item),
                size = size,
                modifiedTime = modifiedTime,
                tags = EdgeIndexHelper.GetValues(item, EdgeIndexFields.TAGS),
                customProperties = EdgeIndexHelper.GetValues(item, EdgeIndexFields.CUSTOM_PROPERTIES).Select(p => p.Split('=', 2))
                    .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First().Length > 1 ? g.First()[1] : string.Empty)
            };
        }

        #endregion

        #region Private Method(s)

        private EdgeItemInfo GetMetaData(ItemScope scope, string scopeId, string fileId, string path, string versionId)
        {
            EdgeItem found = new CVWebHandlerDrive().FindItem(scope, scopeId, fileId, path, versionId);
            return ToItemInfo(found.target.basePath, found.item);
        }

        /// <summary>
        /// All versions of the file, newest first.
        /// </summary>
        private List<EdgeItemInfo> GetVersions(ItemScope scope, string scopeId, string fileId, string path)
        {
            EdgeItem found = new CVWebHandlerDrive().FindItem(scope, scopeId, fileId, path, null);
            CVSearchReq searchReq = new CVSearchReq();
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.FILE_ID, found.item.documentId));
            searchReq.searchProcessingInfo.sortParams.Add(new SortParam { sortField = EdgeIndexFields.VERSION, ascending = false });
            return Search(found, searchReq).searchResult.resultItem.Select(item => ToItemInfo(found.target.basePath, item)).ToList();
        }

        /// <summary>
        /// The folder's children (or, for a search, all its descendants), latest versions only,
        /// with the request's filters, sort, paging and facets on top.
        /// </summary>
        private EdgeListResp List(ItemScope scope, string scopeId, string folderId, string path, CVSearchReq searchReq, bool descendants, bool includeOnlyCustomProperty)
        {
            EdgeItem folder = new CVWebHandlerDrive().FindItem(scope, scopeId, folderId, path, null);
            searchReq = searchReq ?? new CVSearchReq();
            searchReq.advSearchGrp = searchReq.advSearchGrp ?? new AdvSearchGroup();
            searchReq.advSearchGrp.commonFilter.Add(descendants
                ? EdgeIndexHelper.Filter(EdgeIndexFields.FULL_PATH, folder.item.filePath + "\\*")
                : EdgeIndexHelper.Filter(EdgeIndexFields.PARENT_GUID, folder.item.documentId));
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.IS_LATEST, "true"));
            if (includeOnlyCustomProperty)
            {
                searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.CUSTOM_PROPERTIES, "*"));
            }
            CVSearchResp searchResp = Search(folder, searchReq);
            return new EdgeListResp
            {
                totalHits = searchResp.totalHits,
                items = searchResp.searchResult.resultItem.Select(item => ToItemInfo(folder.target.basePath, item)).ToList(),
                facets = searchResp.facetResults
            };
        }

        /// <summary>
        /// Runs the search in the found item's store, trashed items left out.
        /// </summary>
        private static CVSearchResp Search(EdgeItem found, CVSearchReq searchReq)
        {
            EdgeIndexHelper indexHelper = new EdgeIndexHelper();
            indexHelper.PopulateMandatorySearchParams(found.target.store.id.ToString(), string.Empty, null, ref searchReq);
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.IS_TRASHED, "false"));
            return indexHelper.Search(searchReq);
        }

        #endregion
    }
}
