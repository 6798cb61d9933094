using System;
using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using CommServeStub;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GenericResp = ApiMsg.GenericResp;

namespace GALLANIX.WebServer.Handlers.Edge
{
    /// <summary>
    /// Tags on the TAGS field of every version of a file, in the drive, the caller's stores and
    /// shares; the route tells drive from contentstore and share from public share.
    /// </summary>
    public class TagsHandler : CVWebHandlerBase
    {
        #region Read

        /// <summary>
        /// A file's tags, in the drive.
        /// </summary>
        public List<string> GetFileTags(string fileId)
        {
            return Tags(Find(null, fileId, false).item);
        }

        /// <summary>
        /// A file's tags, in the caller's stores.
        /// </summary>
        public List<string> GetFileTagsOnContentStore(string fileId)
        {
            return GetFileTags(fileId);
        }

        /// <summary>
        /// A file's tags, in a share of the drive.
        /// </summary>
        public List<string> GetFileTagsOnDriveShare(string shareId, string fileId)
        {
            return Tags(Find(shareId, fileId, false).item);
        }

        /// <summary>
        /// A file's tags, in a public share of the drive.
        /// </summary>
        public List<string> GetFileTagsOnDrivePublicShare(string shareId, string fileId)
        {
            return GetFileTagsOnDriveShare(shareId, fileId);
        }

        /// <summary>
        /// A file's tags, in a share of a content store.
        /// </summary>
        public List<string> GetFileTagsOnContentStoreShare(string shareId, string fileId)
        {
            return GetFileTagsOnDriveShare(shareId, fileId);
        }

        /// <summary>
        /// A file's tags, in a public share of a content store.
        /// </summary>
        public List<string> GetFileTagsOnContentStorePublicShare(string shareId, string fileId)
        {
            return GetFileTagsOnDriveShare(shareId, fileId);
        }

        /// <summary>
        /// The tags that all the request's files carry.
        /// </summary>
        public List<string> GetCommonTags(TagsReq tagsReq)
        {
            return CommonTags(null, tagsReq);
        }

        /// <summary>
        /// The tags that all the request's files of the share carry.
        /// </summary>
        public List<string> GetCommonTagsShare(TagsReq tagsReq, string shareId)
        {
            return CommonTags(shareId, tagsReq);
        }

        /// <summary>
        /// The caller's tags that start with the query: in the drive, or on contentstore routes in
        /// all the caller's stores.
        /// </summary>
        public List<string> GetSearchSuggestionForTagsOnDrive(string query)
        {
            CVWebHandlerDrive drive = new CVWebHandlerDrive();
            EdgeUserContext edgeContext = new EdgeUserContext();
            if (!edgeContext.initEdgeDriveInfo())
            {
                throw new HandlerException(System.Net.HttpStatusCode.Unauthorized, "Sign in to reach the drive's tags.");
            }
            IEnumerable<CommServeSubclient> stores = drive.IsContentStoreRequest ? CommServe.GetUserStores(edgeContext.userId) : new[] { CommServe.GetSubclient(edgeContext.subclientId) };
            return drive.GetTagCounts(stores).Select(t => t.name).Where(t => t.StartsWith(query, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        #endregion

        #region Insert

        /// <summary>
        /// Adds the comma-separated tags to a file of the drive; answers its tags.
        /// </summary>
        public List<string> InsertTagsOnDrive(string fileId, string tags)
        {
            return Change(null, fileId, Split(tags), true);
        }

        /// <summary>
        /// Adds the comma-separated tags to a file of a share (edit); answers its tags.
        /// </summary>
        public List<string> InsertTagsOnDriveShare(string fileId, string tags, string shareId)
        {
            return Change(shareId, fileId, Split(tags), true);
        }

        /// <summary>
        /// Adds the comma-separated tags to a file of the caller's stores; answers its tags.
        /// </summary>
        public List<string> InsertTagsOnContentStore(string fileId, string tags)
        {
            return InsertTagsOnDrive(fileId, tags);
        }

        /// <summary>
        /// Adds the comma-separated tags to a file of a content store's share (edit); answers its tags.
        /// </summary>
        public List<string> InsertTagsOnContentStoreShare(string fileId, string tags, string shareId)
        {
            return InsertTagsOnDriveShare(fileId, tags, shareId);
        }

        /// <summary>
        /// Adds the request's tags to each of its files of the drive.
        /// </summary>
        public GenericResp InsertTagsOnDrive(TagsReq tagsReq)
        {
            return ChangeAll(null, tagsReq, true);
        }

        /// <summary>
        /// Adds the request's tags to each of its files of a share (edit).
        /// </summary>
        public GenericResp InsertTagsOnDriveShare(TagsReq tagsReq, string shareId)
        {
            return ChangeAll(shareId, tagsReq, true);
        }

        /// <summary>
        /// Adds the request's tags to each of its files of the caller's stores.
        /// </summary>
        public GenericResp InsertTagsOnContentStore(TagsReq tagsReq)
        {
            return ChangeAll(null, tagsReq, true);
        }

        /// <summary>
        /// Adds the request's tags to each of its files of a content store's share (edit).
        /// </summary>
        public GenericResp InsertTagsOnContentStoreShare(TagsReq tagsReq, string shareId)
        {
            return ChangeAll(shareId, tagsReq, true);
        }

        #endregion

        #region Delete

        /// <summary>
        /// Removes the request's tags from each of its files of the drive.
        /// </summary>
        public GenericResp DeleteTagsOnDrive(TagsReq tagsReq)
        {
            return ChangeAll(null, tagsReq, false);
        }

        /// <summary>
        /// Removes the request's tags from each of its files of a share (edit).
        /// </summary>
        public GenericResp DeleteTagsOnDriveShare(TagsReq tagsReq, string shareId)
        {
            return ChangeAll(shareId, tagsReq, false);
        }

        /// <summary>
        /// Removes the request's tags from each of its files of the caller's stores.
        /// </summary>
        public GenericResp DeleteTagsOnContentStore(TagsReq tagsReq)
        {
            return ChangeAll(null, tagsReq, false);
        }

        /// <summary>
        /// Removes the request's tags from each of its files of a content store's share (edit).
        /// </summary>
        public GenericResp DeleteTagsOnContentStoreShare(TagsReq tagsReq, string shareId)
        {
            return ChangeAll(shareId, tagsReq, false);
        }

        #endregion

        #region Private Method(s)

        private static EdgeItem Find(string shareId, string fileId, bool needsEdit)
        {
            return new CVWebHandlerDrive().FindItem(shareId == null ? ItemScope.UserStores : ItemScope.Share, shareId, fileId, null, null, needsEdit);
        }

        private static List<string> Tags(DM2ContentIndexingMsg.GResultItem item)
        {
            return EdgeIndexHelper.GetValues(item, EdgeIndexFields.TAGS);
        }

        private static List<string> Split(string tags)
        {
            return (tags ?? string.Empty).Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
        }

        /// <summary>
        /// Adds the tags to the file, or removes them; answers its tags.
        /// </summary>
        private static List<string> Change(string shareId, string fileId, List<string> tags, bool add)
        {
            EdgeItem found = Find(shareId, fileId, true);
            List<string> current = Tags(found.item);
            List<string> changed = add ? current.Union(tags, StringComparer.OrdinalIgnoreCase).ToList()
                : current.Where(t => !tags.Contains(t, StringComparer.OrdinalIgnoreCase)).ToList();
            new CVWebHandlerDrive().SetItemValues(found, EdgeIndexFields.TAGS, changed);
            return changed;
        }

        private static GenericResp ChangeAll(string shareId, TagsReq tagsReq, bool add)
        {
            (tagsReq?.fileIds ?? new List<string>()).ForEach(fileId => Change(shareId, fileId, tagsReq.tags ?? new List<string>(), add));
            return new GenericResp { errorMessage = string.Empty };
        }

        private static List<string> CommonTags(string shareId, TagsReq tagsReq)
        {
            List<List<string>> tags = (tagsReq?.fileIds ?? new List<string>()).Select(fileId => Tags(Find(shareId, fileId, false).item)).ToList();
            return tags.Count == 0 ? new List<string>() : tags.Aggregate((common, next) => common.Intersect(next, StringComparer.OrdinalIgnoreCase).ToList());
        }

        #endregion
    }
}
