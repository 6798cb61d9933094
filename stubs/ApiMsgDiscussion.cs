// Stand-in for the maker's API messages (ApiMsg) of discussions and comments, and the sort
// direction of AppMsg.
using System.Collections.Generic;
using CvEntitiesMsg;
using Newtonsoft.Json;

namespace ApiMsg
{
    /// <summary>
    /// A comment, with its replies when they are asked for.
    /// </summary>
    public class Comment
    {
        public int commentId { get; set; }
        public int parentCommentId { get; set; }
        public UserEntity user { get; set; }
        public string content { get; set; }
        public int status { get; set; }
        public long createdTime { get; set; }
        public long modifiedTime { get; set; }
        public List<Comment> replies { get; set; }
    }

    /// <summary>
    /// A discussion of an entity (136: a file, by its fileId; 7987: a share), with a page of its comments.
    /// </summary>
    public class Discussion
    {
        public int discussionId { get; set; }
        public int entityType { get; set; }
        public string entityGUID { get; set; }
        public UserEntity creator { get; set; }
        public long createdTime { get; set; }
        public List<Comment> comments { get; set; }
    }

    /// <summary>
    /// An answer with an error; iserrorSet follows error and stays out of the JSON.
    /// </summary>
    public class OperationResp
    {
        private GenericResp errorValue;

        public GenericResp error
        {
            get { return errorValue; }
            set { errorValue = value; iserrorSet = value != null; }
        }

        [JsonIgnore]
        public bool iserrorSet { get; private set; }
    }

    public class DiscussionOperationResp : OperationResp
    {
        public Discussion discussion { get; set; }
    }

    public class CommentOperationResp : OperationResp
    {
        public Comment comment { get; set; }
    }

    public class CommentsOperationResp : OperationResp
    {
        public List<Comment> comments { get; set; }
    }
}

namespace AppMsg
{
    public enum SortDirection
    {
        ASCENDING,
        DESCENDING
    }
}
