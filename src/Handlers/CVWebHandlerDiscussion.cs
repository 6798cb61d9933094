using System;
using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using AppMsg;
using CommServeStub;
using DM2ContentIndexingMsg;
using EvExternalCppSharp;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using Microsoft.Extensions.Primitives;
using GenericResp = ApiMsg.GenericResp;

namespace GALLANIX.WebServer.Handlers.Common
{
    /// <summary>
    /// Shared constants and answers of the handlers.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The kinds of entity that a security check names.
        /// </summary>
        public enum CV_ATYPE
        {
            SHARE = 7987
        }

        /// <summary>
        /// An answer that carries the error code and message.
        /// </summary>
        public static GenericResp GetGenericErrorMessage(int errorCode, string errorMessage)
        {
            return new GenericResp { errorCode = errorCode, errorMessage = errorMessage };
        }
    }
}

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Who may reach a store and its client.
    /// </summary>
    public class CVClient : CVWebHandlerBase
    {
        /// <summary>
        /// True for the store's owner, its client's owner and an admin.
        /// </summary>
        public bool IsSubclientAccessible(int subclientId)
        {
            CommServeSubclient store = CommServe.GetSubclient(subclientId);
            CommServeUser user = CommServe.GetUser(WebSessionInfo.UserId);
            return store != null && user != null && (user.isAdmin || store.ownerUserId == user.id || IsOwnerOfClient(store.clientId));
        }

        /// <summary>
        /// The client of the store, or 0.
        /// </summary>
        public int GetClientIdForSubclient(int subclientId)
        {
            return CommServe.GetSubclient(subclientId)?.clientId ?? 0;
        }

        /// <summary>
        /// True when the caller owns the client.
        /// </summary>
        public bool IsOwnerOfClient(int clientId)
        {
            return WebSessionInfo.UserId > 0 && CommServe.GetClient(clientId)?.ownerUserId == WebSessionInfo.UserId;
        }
    }

    /// <summary>
    /// Discussions of files (entity type 136, by fileId) and shares (7987) and their comments,
    /// kept in the CommServe's tables. Failures go into the answer's error.
    /// </summary>
    public class CVWebHandlerDiscussion : CVWebHandlerBase
    {
        #region Members

        public const int FileEntityType = 136;
        public const int ShareEntityType = (int)Common.Util.CV_ATYPE.SHARE;

        /// <summary>The request headers that page, filter and sort comments.</summary>
        public const string CommentStatusHeader = "CommentStatus";
        public const string CurrentPageHeader = "CurrentPage";
        public const string DepthHeader = "Depth";
        public const string SortDirectionHeader = "SortDirection";

        private const string DiscussionEnabledParam = "DiscussionEnabled";
        private const int CommentsPageSize = 10;

        #endregion

        #region Access

        /// <summary>
        /// True when the file is one of the caller's.
        /// </summary>
        public bool CanAccessEdgeFile(string fileGuid)
        {
            return WebSessionInfo.UserId > 0 && CommServe.GetUserStores(WebSessionInfo.UserId).Any(s => EdgeIndexHelper.FindLiveById(s.id, fileGuid) != null);
        }

        /// <summary>
        /// True when the caller owns the share.
        /// </summary>
        public bool IsOwnerOfShare(int shareId)
        {
            return WebSessionInfo.UserId > 0 && CommServe.GetShare(shareId)?.ownerUserId == WebSessionInfo.UserId;
        }

        /// <summary>
        /// True when the caller may change the shared item by itself (its owner), so that share
        /// view is enough; resp carries 404 when the share or the item in it is missing.
        /// </summary>
        public bool CheckEditAccessOnSharedItem(int shareId, string fileGuid, out GenericResp resp)
        {
            resp = new GenericResp { errorCode = 0, errorMessage = string.Empty };
            Edge.Helpers.ShareInfo shareInfo;
            int code;
            string message;
            GResultItem item = new ShareHelper().GetShareInfoForShareId(shareId, out shareInfo)
                ? new Helper().GetItemFromEdgeDrive(fileGuid, null, new EdgeUserContext { subclientId = shareInfo.subclientId }, out code, out message,
                    new CvEntitiesMsg.UserEntity { userId = shareInfo.userId }, Helper.ToIndexPath(CommServe.GetSubclient(shareInfo.subclientId).syncWebFolderId, shareInfo.sharePath))
                : null;
            if (item == null)
            {
                resp = Common.Util.GetGenericErrorMessage(404, "The share or the item in it does not exist.");
                return false;
            }
            return EdgeIndexHelper.GetField(item, EdgeIndexFields.OWNER_ID) == WebSessionInfo.UserId.ToString();
        }

        /// <summary>
        /// The GUID of the share's discussion, or empty while it has none.
        /// </summary>
        public string GetDiscussionGuidForShare(int shareId)
        {
            lock (CommServe)
            {
                return CommServe.discussions.FirstOrDefault(d => d.entityType == ShareEntityType && d.shareId == shareId)?.entityGuid ?? string.Empty;
            }
        }

        /// <summary>
        /// Whether the CommServe's global parameter turns discussions on.
        /// </summary>
        public bool IsDiscussionEnabled()
        {
            string value = GetGlobalParam(DiscussionEnabledParam, string.Empty, "IsDiscussionEnabled");
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the comment status, current page, wantReply or depth and sort direction from the
        /// request's headers; an absent header keeps the caller's value.
        /// </summary>
        public void GetCommentAPIHeaders(ref int commentStatus, ref int currentPage, ref int depth, ref SortDirection sortDirection)
        {
            int.TryParse(Header(CommentStatusHeader) ?? commentStatus.ToString(), out commentStatus);
            int.TryParse(Header(CurrentPageHeader) ?? currentPage.ToString(), out currentPage);
            int.TryParse(Header(DepthHeader) ?? depth.ToString(), out depth);
            SortDirection requested;
            sortDirection = Enum.TryParse(Header(SortDirectionHeader), true, out requested) ? requested : sortDirection;
        }

        #endregion

        #region Discussions

        /// <summary>
        /// The entity's discussion with a page of its comments (replies to depth levels; all
        /// levels with wantReply); 404 while it has none.
        /// </summary>
        public DiscussionOperationResp GetDiscussionByEntity(int entityType, string entityGuid, int depth, int commentStatus, int wantReply, int currentPage, SortDirection sortDirection)
        {
            CommServeDiscussion discussion = FindDiscussion(d => d.entityType == entityType && d.entityGuid == entityGuid);
            return discussion == null ? Fail(new DiscussionOperationResp(), 404, "The entity has no discussion.")
                : RetrieveDiscussion(discussion.id, depth, commentStatus, wantReply, currentPage, sortDirection);
        }

        /// <summary>
        /// The discussion with a page of its comments.
        /// </summary>
        public DiscussionOperationResp RetrieveDiscussion(int discussionId, int depth, int commentStatus, int wantReply, int currentPage, SortDirection sortDirection)
        {
            CommServeDiscussion discussion = FindDiscussion(d => d.id == discussionId);
            if (discussion == null)
            {
                return Fail(new DiscussionOperationResp(), 404, $"Discussion [{discussionId}] does not exist.");
            }
            List<Comment> comments = TopComments(discussionId, commentStatus, currentPage, sortDirection == SortDirection.DESCENDING, wantReply != 0 ? int.MaxValue : depth);
            return new DiscussionOperationResp { error = Success(), discussion = ToDiscussion(discussion, comments) };
        }

        /// <summary>
        /// Starts the discussion of a file; a file that has one answers it.
        /// </summary>
        public DiscussionOperationResp CreateDiscussion(string fileGuid, Discussion discussion)
        {
            return Create(FileEntityType, fileGuid, 0);
        }

        /// <summary>
        /// Starts the discussion of a shared file; a file that has one answers it.
        /// </summary>
        public DiscussionOperationResp CreateDiscussion_ShareFile(string fileGuid, Discussion discussion)
        {
            return Create(FileEntityType, fileGuid, 0);
        }

        /// <summary>
        /// Starts the discussion of a share, under a new GUID; a share that has one answers it.
        /// </summary>
        public DiscussionOperationResp CreateDiscussion_Share(int shareId, Discussion discussion)
        {
            string guid = GetDiscussionGuidForShare(shareId);
            return Create(ShareEntityType, guid.Length > 0 ? guid : Guid.NewGuid().ToString(), shareId);
        }

        /// <summary>
        /// Deletes the discussion with its comments.
        /// </summary>
        public DiscussionOperationResp DeleteDiscussion(int discussionId)
        {
            lock (CommServe)
            {
                if (CommServe.discussions.RemoveAll(d => d.id == discussionId) == 0)
                {
                    return Fail(new DiscussionOperationResp(), 404, $"Discussion [{discussionId}] does not exist.");
                }
                CommServe.comments.RemoveAll(c => c.discussionId == discussionId);
            }
            return new DiscussionOperationResp { error = Success() };
        }

        #endregion

        #region Comments

        /// <summary>
        /// Adds the caller's comment, or a reply to the comment parentCommentId names.
        /// </summary>
        public CommentOperationResp InsertComment(int discussionId, Comment comment)
        {
            if (string.IsNullOrWhiteSpace(comment?.content))
            {
                return Fail(new CommentOperationResp(), 400, "The comment has no content.");
            }
            if (FindDiscussion(d => d.id == discussionId) == null || (comment.parentCommentId != 0 && FindComment(discussionId, comment.parentCommentId) == null))
            {
                return Fail(new CommentOperationResp(), 404, "The discussion or the comment replied to does not exist.");
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            CommServeComment added = new CommServeComment
            {
                id = CommServe.NextId(), discussionId = discussionId, parentCommentId = comment.parentCommentId, authorUserId = WebSessionInfo.UserId,
                content = comment.content, status = comment.status, createdTime = now, modifiedTime = now
            };
            lock (CommServe)
            {
                CommServe.comments.Add(added);
            }
            return new CommentOperationResp { error = Success(), comment = ToComment(added, null, 0) };
        }

        /// <summary>
        /// Changes the content of the caller's own comment.
        /// </summary>
        public CommentOperationResp UpdateComment(int discussionId, int commentId, string content)
        {
            CommServeComment comment = FindComment(discussionId, commentId);
            if (comment == null || comment.authorUserId != WebSessionInfo.UserId || string.IsNullOrWhiteSpace(content))
            {
                return Fail(new CommentOperationResp(), comment == null ? 404 : comment.authorUserId != WebSessionInfo.UserId ? 403 : 400, "The comment does not exist, is another user's, or the content is empty.");
            }
            lock (CommServe)
            {
                comment.content = content;
                comment.modifiedTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            return RetrieveComment(discussionId, commentId);
        }

        /// <summary>
        /// The comment of the discussion, without its replies.
        /// </summary>
        public CommentOperationResp RetrieveComment(int discussionId, int commentId)
        {
            CommServeComment comment = FindComment(discussionId, commentId);
            return comment == null ? Fail(new CommentOperationResp(), 404, $"Comment [{commentId}] does not exist.")
                : new CommentOperationResp { error = Success(), comment = ToComment(comment, null, 0) };
        }

        /// <summary>
        /// Deletes a comment with its replies: its author, or the owner of the file or share.
        /// </summary>
        public CommentOperationResp DeleteComment(int discussionId, int commentId)
        {
            CommServeComment comment = FindComment(discussionId, commentId);
            if (comment == null)
            {
                return Fail(new CommentOperationResp(), 404, $"Comment [{commentId}] does not exist.");
            }
            if (comment.authorUserId != WebSessionInfo.UserId && !IsEntityOwner(FindDiscussion(d => d.id == discussionId)))
            {
                return Fail(new CommentOperationResp(), 403, "Only the comment's author or the owner may delete it.");
            }
            lock (CommServe)
            {
                List<int> removed = new List<int> { commentId };
                for (int i = 0; i < removed.Count; i++)
                {
                    removed.AddRange(CommServe.comments.Where(c => c.parentCommentId == removed[i]).Select(c => c.id));
                }
                CommServe.comments.RemoveAll(c => removed.Contains(c.id));
            }
            return new CommentOperationResp { error = Success() };
        }

        /// <summary>
        /// Deletes a comment of the share's discussion.
        /// </summary>
        public CommentOperationResp DeleteComment_Share(int shareId, int discussionId, int commentId)
        {
            return DeleteComment(discussionId, commentId);
        }

        /// <summary>
        /// Deletes a comment of the discussion of a file in the share.
        /// </summary>
        public CommentOperationResp DeleteComment_ShareFile(int shareId, int discussionId, int commentId)
        {
            return DeleteComment(discussionId, commentId);
        }

        /// <summary>
        /// Deletes a comment of the discussion of a file in the store.
        /// </summary>
        public CommentOperationResp DeleteComment_SubClient(int subclientId, int discussionId, int commentId)
        {
            return DeleteComment(discussionId, commentId);
        }

        /// <summary>
        /// The comment's replies as a tree, depth levels down.
        /// </summary>
        public CommentsOperationResp RetrieveCommentTree(int discussionId, int commentId, int depth)
        {
            CommServeComment comment = FindComment(discussionId, commentId);
            return comment == null ? Fail(new CommentsOperationResp(), 404, $"Comment [{commentId}] does not exist.")
                : new CommentsOperationResp { error = Success(), comments = ToComment(comment, Comments(discussionId), depth + 1).replies };
        }

        /// <summary>
        /// The comment's replies, depth levels down, as one flat list: filtered by status, sorted and paged.
        /// </summary>
        public CommentsOperationResp RetrieveReplies(int discussionId, int commentId, int depth, int commentStatus, int currentPage, SortDirection sortDirection)
        {
            if (FindComment(discussionId, commentId) == null)
            {
                return Fail(new CommentsOperationResp(), 404, $"Comment [{commentId}] does not exist.");
            }
            List<CommServeComment> all = Comments(discussionId);
            List<CommServeComment> replies = all.Where(c => c.parentCommentId == commentId).ToList();
            for (int level = 0, start = 0; level < depth; level++)
            {
                List<CommServeComment> next = replies.Skip(start).SelectMany(r => all.Where(c => c.parentCommentId == r.id)).ToList();
                start = replies.Count;
                replies.AddRange(next);
            }
            return new CommentsOperationResp { error = Success(), comments = Page(replies, commentStatus, currentPage, sortDirection == SortDirection.DESCENDING).Select(c => ToComment(c, null, 0)).ToList() };
        }

        /// <summary>
        /// A page of the discussion's comments, with their replies depth levels down.
        /// </summary>
        public CommentsOperationResp RetrieveComments(int discussionId, bool descending, int depth, int commentStatus, int currentPage)
        {
            return FindDiscussion(d => d.id == discussionId) == null ? Fail(new CommentsOperationResp(), 404, $"Discussion [{discussionId}] does not exist.")
                : new CommentsOperationResp { error = Success(), comments = TopComments(discussionId, commentStatus, currentPage, descending, depth) };
        }

        #endregion

        #region Comments API

        /// <summary>
        /// The entity's discussion: a file the caller may reach (136) or a share the caller may view (7987).
        /// </summary>
        public DiscussionOperationResp GetDiscussionByEntity_CommentsAPI(string entityType, string entityGUID, string depth)
        {
            int type, levels = 0, status = 0, page = 0, wantReply = 0;
            SortDirection sort = SortDirection.DESCENDING;
            int refused = int.TryParse(entityType, out type) && int.TryParse(depth, out levels) ? EntityAccess(type, entityGUID, false) : 400;
            if (refused != 0)
            {
                return Fail(new DiscussionOperationResp(), refused, "The entity cannot be reached.");
            }
            GetCommentAPIHeaders(ref status, ref page, ref wantReply, ref sort);
            return GetDiscussionByEntity(type, entityGUID, levels, status, wantReply, page, sort);
        }

        /// <summary>
        /// Starts a discussion of a file (136), or of a share (7987, whose id entityGUID carries).
        /// </summary>
        public DiscussionOperationResp CreateDiscussion_CommentsAPI(Discussion request)
        {
            int shareId = 0;
            int refused = 400;
            if (request != null && request.entityType != ShareEntityType)
            {
                refused = EntityAccess(request.entityType, request.entityGUID, true);
            }
            else if (request != null && int.TryParse(request.entityGUID, out shareId))
            {
                refused = CanReachShare(shareId, true) ? 0 : 403;
            }
            if (refused != 0)
            {
                return Fail(new DiscussionOperationResp(), refused, "The entity cannot be reached.");
            }
            if (request.entityType == ShareEntityType)
            {
                return CreateDiscussion_Share(shareId, request);
            }
            return Create(FileEntityType, request.entityGUID, 0);
        }

        /// <summary>
        /// The discussion, with its comments depth levels down, for a caller who may view its entity.
        /// </summary>
        public DiscussionOperationResp GetDiscussion_CommentsAPI(string discussionId, string depth)
        {
            int levels, status = 0, page = 0, wantReply = 0;
            SortDirection sort = SortDirection.DESCENDING;
            int id = DiscussionAccess(discussionId, false, out int refused);
            if (refused != 0 || !int.TryParse(depth, out levels))
            {
                return Fail(new DiscussionOperationResp(), refused != 0 ? refused : 400, "The discussion cannot be reached.");
            }
            GetCommentAPIHeaders(ref status, ref page, ref wantReply, ref sort);
            return RetrieveDiscussion(id, levels, status, wantReply, page, sort);
        }

        /// <summary>
        /// Deletes the discussion, for a caller who may change its entity.
        /// </summary>
        public DiscussionOperationResp DeleteDiscussion_CommentsAPI(string discussionId)
        {
            int id = DiscussionAccess(discussionId, true, out int refused);
            return refused != 0 ? Fail(new DiscussionOperationResp(), refused, "The discussion cannot be reached.") : DeleteDiscussion(id);
        }

        /// <summary>
        /// Adds a comment to the discussion, for a caller who may change its entity.
        /// </summary>
        public CommentOperationResp AddComment_CommentsAPI(string discussionId, Comment comment)
        {
            int id = DiscussionAccess(discussionId, true, out int refused);
            return refused != 0 ? Fail(new CommentOperationResp(), refused, "The discussion cannot be reached.") : InsertComment(id, comment);
        }

        /// <summary>
        /// Changes the comment's content, for a caller who may change the discussion's entity.
        /// </summary>
        public CommentOperationResp EditComment_CommentsAPI(string discussionId, string commentId, Comment comment)
        {
            int id = DiscussionAccess(discussionId, true, out int refused), comment_id;
            if (!int.TryParse(commentId, out comment_id) && refused == 0)
            {
                refused = 400;
            }
            if (refused != 0)
            {
                return Fail(new CommentOperationResp(), refused, "The comment cannot be reached.");
            }
            return UpdateComment(id, comment_id, comment?.content);
        }

        /// <summary>
        /// The comment, for a caller who may view the discussion's entity.
        /// </summary>
        public CommentOperationResp GetComment_CommentsAPI(string discussionId, string commentId)
        {
            int id = DiscussionAccess(discussionId, false, out int refused), comment_id;
            if (!int.TryParse(commentId, out comment_id) && refused == 0)
            {
                refused = 400;
            }
            if (refused != 0)
            {
                return Fail(new CommentOperationResp(), refused, "The comment cannot be reached.");
            }
            return RetrieveComment(id, comment_id);
        }

        /// <summary>
        /// Deletes the comment with its replies, for a caller who may change the discussion's entity.
        /// </summary>
        public CommentOperationResp DeleteComment_CommentsAPI(string discussionId, string commentId)
        {
            int id = DiscussionAccess(discussionId, true, out int refused), comment_id;
            if (!int.TryParse(commentId, out comment_id) && refused == 0)
            {
                refused = 400;
            }
            if (refused != 0)
            {
                return Fail(new CommentOperationResp(), refused, "The comment cannot be reached.");
            }
            return DeleteComment(id, comment_id);
        }

        /// <summary>
        /// The comment's replies as a tree, depth levels down, for a caller who may view the discussion's entity.
        /// </summary>
        public CommentsOperationResp GetCommentTree_CommentsAPI(string discussionId, string commentId, string depth)
        {
            int id = DiscussionAccess(discussionId, false, out int refused), comment_id, levels;
            if ((!int.TryParse(commentId, out comment_id) | !int.TryParse(depth, out levels)) && refused == 0)
            {
                refused = 400;
            }
            if (refused != 0)
            {
                return Fail(new CommentsOperationResp(), refused, "The comment cannot be reached.");
            }
            return RetrieveCommentTree(id, comment_id, levels);
        }

        /// <summary>
        /// The comment's replies as one flat list, as the request headers page, filter and sort them.
        /// </summary>
        public CommentsOperationResp GetReplies_CommentsAPI(string discussionId, string commentId)
        {
            int status = 0, page = 0, depth = 0;
            SortDirection sort = SortDirection.DESCENDING;
            int id = DiscussionAccess(discussionId, false, out int refused), comment_id;
            if (refused != 0 || !int.TryParse(commentId, out comment_id))
            {
                return Fail(new CommentsOperationResp(), refused != 0 ? refused : 400, "The comment cannot be reached.");
            }
            GetCommentAPIHeaders(ref status, ref page, ref depth, ref sort);
            return RetrieveReplies(id, comment_id, depth, status, page, sort);
        }

        /// <summary>
        /// A page of the discussion's comments, as the request headers page, filter and sort them.
        /// </summary>
        public CommentsOperationResp GetComments_CommentsAPI(string discussionId)
        {
            int status = 0, page = 0, depth = 0;
            SortDirection sort = SortDirection.DESCENDING;
            int id = DiscussionAccess(discussionId, false, out int refused);
            if (refused != 0)
            {
                return Fail(new CommentsOperationResp(), refused, "The discussion cannot be reached.");
            }
            GetCommentAPIHeaders(ref status, ref page, ref depth, ref sort);
            return RetrieveComments(id, sort == SortDirection.DESCENDING, depth, status, page);
        }

        #endregion

        #region Private Method(s)

        private DiscussionOperationResp Create(int entityType, string entityGuid, int shareId)
        {
            CommServeDiscussion discussion;
            lock (CommServe)
            {
                discussion = CommServe.discussions.FirstOrDefault(d => d.entityType == entityType && d.entityGuid == entityGuid);
                if (discussion == null)
                {
                    discussion = new CommServeDiscussion
                    {
                        id = CommServe.NextId(), entityType = entityType, entityGuid = entityGuid, shareId = shareId,
                        creatorUserId = WebSessionInfo.UserId, createdTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                    };
                    CommServe.discussions.Add(discussion);
                }
            }
            return new DiscussionOperationResp { error = Success(), discussion = ToDiscussion(discussion, new List<Comment>()) };
        }

        /// <summary>
        /// 0 when the caller may reach the entity (to change: edit access), else 400, 403 or 404.
        /// </summary>
        private int EntityAccess(int entityType, string entityGuid, bool change)
        {
            if (entityType == ShareEntityType)
            {
                CommServeDiscussion discussion = FindDiscussion(d => d.entityType == ShareEntityType && d.entityGuid == entityGuid);
                return discussion == null ? 404 : CanReachShare(discussion.shareId, change) ? 0 : 403;
            }
            return entityType != FileEntityType ? 400 : CanAccessEdgeFile(entityGuid) || SharesReaching(entityGuid).Any(s => CanReachShare(s, change)) ? 0 : 403;
        }

        /// <summary>
        /// The id of the discussion, and in refused 0 when the caller may reach its entity.
        /// </summary>
        private int DiscussionAccess(string discussionId, bool change, out int refused)
        {
            int id;
            CommServeDiscussion discussion = int.TryParse(discussionId, out id) ? FindDiscussion(d => d.id == id) : null;
            refused = !int.TryParse(discussionId, out id) ? 400 : discussion == null ? 404 : EntityAccess(discussion.entityType, discussion.entityGuid, change);
            return id;
        }

        private bool CanReachShare(int shareId, bool change)
        {
            using (EvSecurityCheckManagedCppSharp securityCheck = new EvSecurityCheckManagedCppSharp(WebSessionInfo.LocaleId))
            {
                return change ? securityCheck.canEditShare(WebSessionInfo.UserId, ShareEntityType, shareId) : securityCheck.canViewShare(WebSessionInfo.UserId, ShareEntityType, shareId);
            }
        }

        /// <summary>
        /// The shares whose folder holds the file.
        /// </summary>
        private IEnumerable<int> SharesReaching(string fileGuid)
        {
            CVSearchReq searchReq = new CVSearchReq();
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.FILE_ID, fileGuid ?? string.Empty));
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.IS_LATEST, "true"));
            searchReq.advSearchGrp.commonFilter.Add(EdgeIndexHelper.Filter(EdgeIndexFields.IS_TRASHED, "false"));
            GResultItem item = new EdgeIndexHelper().Search(searchReq).searchResult.resultItem.FirstOrDefault();
            CommServeSubclient store = item == null ? null : CommServe.GetSubclient(int.Parse(EdgeIndexHelper.GetField(item, EdgeIndexFields.SUBCLIENT_ID)));
            return store == null ? Enumerable.Empty<int>() : CommServe.GetShares(s => s.subclientId == store.id).Where(s =>
            {
                string sharePath = Helper.ToIndexPath(store.syncWebFolderId, s.path);
                return item.filePath == sharePath || item.filePath.StartsWith(sharePath + "\\");
            }).Select(s => s.id);
        }

        /// <summary>
        /// True for the owner of the discussion's file or share.
        /// </summary>
        private bool IsEntityOwner(CommServeDiscussion discussion)
        {
            return discussion.entityType == ShareEntityType ? IsOwnerOfShare(discussion.shareId) : CanAccessEdgeFile(discussion.entityGuid);
        }

        private CommServeDiscussion FindDiscussion(Func<CommServeDiscussion, bool> filter)
        {
            lock (CommServe)
            {
                return CommServe.discussions.FirstOrDefault(filter);
            }
        }

        private CommServeComment FindComment(int discussionId, int commentId)
        {
            return Comments(discussionId).FirstOrDefault(c => c.id == commentId);
        }

        private List<CommServeComment> Comments(int discussionId)
        {
            lock (CommServe)
            {
                return CommServe.comments.Where(c => c.discussionId == discussionId).ToList();
            }
        }

        /// <summary>
        /// The discussion's top comments: filtered by status, sorted by time, paged, with their
        /// replies depth levels down.
        /// </summary>
        private List<Comment> TopComments(int discussionId, int commentStatus, int currentPage, bool descending, int depth)
        {
            List<CommServeComment> all = Comments(discussionId);
            return Page(all.Where(c => c.parentCommentId == 0), commentStatus, currentPage, descending).Select(c => ToComment(c, all, depth)).ToList();
        }

        /// <summary>
        /// The comments of the status (0: all), sorted by time, and the page asked for (0: all).
        /// </summary>
        private static IEnumerable<CommServeComment> Page(IEnumerable<CommServeComment> comments, int commentStatus, int currentPage, bool descending)
        {
            IEnumerable<CommServeComment> found = comments.Where(c => commentStatus == 0 || c.status == commentStatus);
            found = descending ? found.OrderByDescending(c => c.createdTime).ThenByDescending(c => c.id) : found.OrderBy(c => c.createdTime).ThenBy(c => c.id);
            return currentPage > 0 ? found.Skip((currentPage - 1) * CommentsPageSize).Take(CommentsPageSize) : found;
        }

        private Comment ToComment(CommServeComment comment, List<CommServeComment> all, int depth)
        {
            return new Comment
            {
                commentId = comment.id, parentCommentId = comment.parentCommentId, user = new Edge.ShareHandler().ToUserEntity(comment.authorUserId),
                content = comment.content, status = comment.status, createdTime = comment.createdTime, modifiedTime = comment.modifiedTime,
                replies = depth <= 0 || all == null ? null : all.Where(c => c.parentCommentId == comment.id).OrderBy(c => c.createdTime).ThenBy(c => c.id).Select(c => ToComment(c, all, depth - 1)).ToList()
            };
        }

        private Discussion ToDiscussion(CommServeDiscussion discussion, List<Comment> comments)
        {
            return new Discussion
            {
                discussionId = discussion.id, entityType = discussion.entityType, entityGUID = discussion.entityGuid,
                creator = new Edge.ShareHandler().ToUserEntity(discussion.creatorUserId), createdTime = discussion.createdTime, comments = comments
            };
        }

        private string Header(string name)
        {
            StringValues value;
            return HttpContext.Request.Headers.TryGetValue(name, out value) ? value.ToString() : null;
        }

        private static GenericResp Success()
        {
            return new GenericResp { errorCode = 0, errorMessage = string.Empty };
        }

        private static T Fail<T>(T response, int errorCode, string errorMessage) where T : OperationResp
        {
            response.error = Common.Util.GetGenericErrorMessage(errorCode, errorMessage);
            return response;
        }

        #endregion
    }
}
