/*
 * Exposes HTTP endpoints that read, create, edit and delete discussions and their comments,
 * grouped by what a discussion is attached to: a drive file, a shared folder or a file inside it,
 * a subclient file, and a plain discussion-id route. The grouped endpoints follow one path. They
 * parse the route strings into integers, check access for the user whose id the constructor
 * captured from the session, and only then call a CVWebHandlerDiscussion method, whose response
 * object replaces the one built locally. Failures are written into that response's error: 400 for
 * bad input, 403 for denied access, 500 for caught exceptions, and 204 when a share has no
 * discussion. A shared tail turns a non-zero code into a logged status-code result and returns 200
 * otherwise. The plain discussion-id routes pass raw strings to handler methods and return
 * whatever comes back through Ok.
 */
using System;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Mvc;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Handlers.Edge;
using GALLANIX.WebServer.Handlers.Edge.Helpers;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// The constructor fills the user and locale fields once, and every action reads those fields
    /// rather than the session. Every grouped endpoint's access test also requires LoggedInUserId
    /// to be positive, so a session without a positive user id is refused there no matter what the
    /// resource checks answer.
    /// </summary>
    public class DiscussionController : CVControllerBase
    {
        #region Global Variables
        /// <summary>
        /// Session user id, written by GetLoggedInUserInfo in the constructor. A value of 0 or
        /// below makes the access checks below fail, because each one ANDs in LoggedInUserId &gt;
        /// 0. The share security checks also receive it as the user to test.
        /// </summary>
        private int LoggedInUserId;

        /// <summary>
        /// Session locale, passed to every EvSecurityCheckManagedCppSharp that the share endpoints
        /// create, so all share checks in one instance use the same locale.
        /// </summary>
        private int CurrentLocaleId;

        /// <summary>
        /// Read only by the diagnostic log lines in DeleteDiscussion_SubClient. No endpoint returns
        /// it.
        /// </summary>
        private string LoggedInUserName;

        /// <summary>
        /// The service provider given to the constructor, kept here besides being handed to the
        /// base class.
        /// </summary>
        private IServiceProvider provider;

        /// <summary>
        /// Body text paired with status 400 when a required route value or the depth value is
        /// empty, blank or not an Int32. The trailing space is part of the string as sent.
        /// </summary>
        private const string INCORRECT_INPUT_ERROR_MSG = "The supplied parameters are invalid. ";

        /// <summary>
        /// Body text paired with status 403 in most denial branches. Several share and subclient
        /// endpoints use their own wording instead, so clients should rely on the code rather than
        /// the text.
        /// </summary>
        private const string USER_PERMISSION_ERROR_MSG = "The user is not authorized to perform this operation.";
        #endregion

        #region Constructor
        /// <summary>
        /// Runs before any action. The first out value of GetLoggedInUserInfo is discarded, and the
        /// id and name go straight into the fields, so they stay fixed for the lifetime of this
        /// controller instance.
        /// </summary>
        public DiscussionController(IServiceProvider provider)
                : base(provider)
        {
            WebSessionInfo.GetLoggedInUserInfo(out _, out LoggedInUserId, out LoggedInUserName);
            // Read once here, so every share check made by this instance uses the same locale even
            // if the session value changes later.
            CurrentLocaleId = WebSessionInfo.LocaleId;
            this.provider = provider;
        }
        #endregion

        #region Edge


        /// <summary>
        /// Returns the discussion attached to a drive file. It needs a fileGuid and a numeric depth
        /// query value: depth "2" becomes 2 and is passed on, while a request without depth reads
        /// as the empty default and gets 400. CanAccessEdgeFile must accept the guid. Status
        /// filter, page, reply flag and sort order are then gathered by GetCommentAPIHeaders before
        /// the lookup by FileEntityType.
        /// </summary>
        [HttpGet("drive/file/{fileGuid}/Discussion")]
        public IActionResult GetDiscussionByEntity_EdgeDrive (string fileGuid)
        {
            // A fresh handler per request serves both the access check and the data call, so no
            // handler state carries over between requests.
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            // The error object is created up front so the 400, 403 and 500 branches can write into
            // it directly. A successful handler call replaces the whole response, including this
            // error object.
            operationResponse.error = new ApiMsg.GenericResp();
            // The empty-string default means a missing depth fails the validation below instead of
            // throwing.
            string depth = GetConvertParameter("depth", String.Empty);
            
            try
            {
                int iDepth = 0;
                // Int32.TryParse with its default integer style accepts surrounding spaces and a
                // leading sign. So " 3 " gives 3 and "-1" gives -1, while "3.5" or "2147483648"
                // (one past Int32.MaxValue) return false and lead to 400. The && chain stops at
                // the first failing test.
                if (!String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(depth) && Int32.TryParse(depth, out iDepth))
                {
                    // CanAccessEdgeFile is evaluated first, so the file lookup happens even when
                    // LoggedInUserId is 0. Both tests must pass to reach the handler.
                    if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                    {
                        // These locals need values before being passed by ref.
                        // GetCommentAPIHeaders may overwrite any of them; whatever it leaves is
                        // sent, so with no change the handler sees status 0, page 0, reply flag 0
                        // and descending order.
                        int comment_status = 0;
                        int wantreply = 0;
                        int nCurrentPage = 0;
                        AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                        // The argument order is status, page, third value, sort. The third slot is
                        // the value that travels to GetDiscussionByEntity as wantreply.
                        objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref wantreply, ref objSortDir);
                        // The handler's result becomes the response, so an error it reports goes
                        // through the same tail check as the locally set 400 and 403 codes.
                        operationResponse = objHandlerDiscussion.GetDiscussionByEntity(CVWebHandlerDiscussion.FileEntityType, fileGuid, iDepth, comment_status, wantreply, nCurrentPage, objSortDir);
                    }
                    else
                    {
                        // Denial keeps the response body shape; the tail below turns this code
                        // into the HTTP status.
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
                else
                {
                    // Reached when fileGuid is blank or depth is missing or unparseable. The
                    // access check is never run for malformed input.
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {

                // The exception is logged with the method name as tag, then converted into a 500
                // response body so it does not propagate to the framework.
                Logger.Write(Severity.ERROR, ex, "GetDiscussionByEntity_EdgeDrive");
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving discussion by entity";
            }

            // Shared tail. A response counts as failed only if it is non-null, reports both its
            // error and its error code as set, and the code is non-zero. For example, the 403
            // branch above is logged with USER_PERMISSION_ERROR_MSG and returned as
            // StatusCode(403, response). A handler result whose code is 0 falls through to Ok.
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode!=0)
            {
                // The message is logged when present. The fallback line records just the numeric
                // code so the log still shows which failure happened.
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetDiscussionByEntity_EdgeDrive");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetDiscussionByEntity_EdgeDrive");
                }

                // The whole response object, not only its error part, becomes the body of the
                // non-2xx result.
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            // Reached on success. It is also reached when the handler returned null, because the
            // null test above then skips the error branch.
            return Ok(operationResponse);
        }

        /// <summary>
        /// Returns one discussion of a drive file by numeric discussion id and depth. The
        /// conditions short-circuit left to right, so a non-numeric discussionId is rejected before
        /// depth is parsed. fileGuid serves only the access check, and the discussion is looked up
        /// by its id alone.
        /// </summary>
        [HttpGet("drive/file/{fileGuid}/Discussion/{discussionId}")]
        public IActionResult GetDiscussion_EdgeDrive(string fileGuid, string discussionId)
        {
            string depth = GetConvertParameter("depth", String.Empty);
            
            // Created before the try, so the catch block can still write its 500 error into the
            // same response.
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            
            try
            {
                int iDiscussionId = 0, depthval = 0;
                // Order of checks: discussionId present and numeric, depth present and numeric,
                // fileGuid present. For example, discussionId "12", depth "0" and a non-blank guid
                // pass with iDiscussionId 12 and depthval 0.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(depth) && Int32.TryParse(depth, out depthval) && !String.IsNullOrWhiteSpace(fileGuid))
                {
                    // Access is judged on the file named in the route, not on the discussion id,
                    // and it needs a positive user id as well.
                    if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                    {
                        int comment_status = 0;
                        int wantreply = 0;
                        int nCurrentPage = 0;
                        AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                        // Same header gathering as the entity lookup. The third value again
                        // travels as wantreply.
                        objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref wantreply, ref objSortDir);
                        // Only the parsed id, the depth and the header-derived settings reach the
                        // handler.
                        operationResponse = objHandlerDiscussion.RetrieveDiscussion(iDiscussionId, depthval, comment_status, wantreply, nCurrentPage, objSortDir);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {

                // Logged with this method's tag before the response is marked 500; the tail logs
                // the 500 message a second time.
                Logger.Write(Severity.ERROR, ex, "GetDiscussion_EdgeDrive");
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving discussion by discussion id";
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetDiscussion_EdgeDrive");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetDiscussion_EdgeDrive");
                }

                return StatusCode(operationResponse.error.errorCode,operationResponse);
            }

            return Ok(operationResponse);
        }
        
        /// <summary>
        /// Fetches a single comment by discussion id and comment id after the drive-file access
        /// check. No depth or header values are involved, unlike the discussion reads.
        /// </summary>
        [HttpGet("drive/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult GetComment_EdgeDrive(string fileGuid, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            // Pre-created so the 400, 403 and 500 branches have an error object to fill.
            operationResponse.error = new ApiMsg.GenericResp();
            
            try
            {
                int iDiscussionId = 0, iCommentId = 0;
                // All three route values must be present and both ids must parse as Int32. For
                // example, commentId "7a" stops here with 400 before CanAccessEdgeFile is called.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid))
                {
                    if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                    {
                        // Both ids are passed in the route's order, discussion first; fileGuid is
                        // not passed.
                        operationResponse = objHandlerDiscussion.RetrieveComment(iDiscussionId, iCommentId);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.ERROR, ex, "GetComment_EdgeDrive");
                // Any exception from the access check or the handler call ends here as 500, with
                // the exception logged above.
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving comment";
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetComment_EdgeDrive");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetComment_EdgeDrive");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }
            
            return Ok(operationResponse);
        }
        /// <summary>
        /// Replaces a comment's content. Input and permission failures are logged and returned
        /// immediately with a body from Util.GetGenericErrorMessage rather than through the
        /// response object. So only the handler's own result reaches the shared tail at the end.
        /// </summary>
        [HttpPut("drive/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult EditComment_EdgeDrive(string fileGuid, string discussionId, string commentId, [FromBody] ApiMsg.Comment comment)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            int iDiscussionId = 0, iCommentId = 0;
            // The same id checks as the read endpoint. For example, discussionId "4" and commentId
            // "9" pass, while an empty commentId fails here.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid))
            {
                if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                {
                    // Only the content field of the request body is forwarded; the other Comment
                    // fields are not passed to UpdateComment.
                    operationResponse = objHandlerDiscussion.UpdateComment( iDiscussionId, iCommentId, comment.content);
                }
                else
                {
                    // The denial is logged here because this path returns before the tail that
                    // does the logging elsewhere.
                    Logger.Write(Severity.ERROR, USER_PERMISSION_ERROR_MSG, "EditComment_EdgeDrive");
                    // GetGenericErrorMessage builds the 403 body from the code and
                    // USER_PERMISSION_ERROR_MSG.
                    return StatusCode(403, GALLANIX.WebServer.Handlers.Common.Util.GetGenericErrorMessage(403, USER_PERMISSION_ERROR_MSG));
                }
            }
            else
            {
                // The log uses its own wording, while the client still receives
                // INCORRECT_INPUT_ERROR_MSG with status 400.
                Logger.Write(Severity.ERROR, "Calling arguments are incorrect", "EditComment_EdgeDrive");
                return StatusCode(400, GALLANIX.WebServer.Handlers.Common.Util.GetGenericErrorMessage(400, INCORRECT_INPUT_ERROR_MSG));
            }
                        
            // Only a failing UpdateComment result can reach this test, since both local failures
            // already returned.
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "EditComment_EdgeDrive");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "EditComment_EdgeDrive");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Deletes one comment of a drive-file discussion. It validates both ids and the guid,
        /// checks file access, then asks the handler to delete by discussion id and comment id.
        /// </summary>
        [HttpDelete("drive/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult DeleteComment_EdgeDrive(string fileGuid, string discussionId, string commentId)
        {
            int iDiscussionId = 0, iCommentId = 0;
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            // The guid is checked last. A valid pair of ids with a blank fileGuid still yields
            // 400.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid))
            {
                if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                {
                    // On success the handler's response replaces the pre-built one and goes to Ok
                    // unless it carries a non-zero error code.
                    operationResponse = objHandlerDiscussion.DeleteComment(iDiscussionId, iCommentId);
                }
                else
                {
                    operationResponse.error.errorCode = 403;
                    operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "DeleteComment_EdgeDrive");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "DeleteComment_EdgeDrive");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Serves the Replies route in two modes, chosen by the depth query value. With no depth
        /// (empty or blank) it delegates to GetReplies_EdgeDrive, which runs its own validation,
        /// access check and error capture. With depth given, the value must parse: depth "1" calls
        /// RetrieveCommentTree with 1, while depth "x" gives 400 rather than falling back to
        /// replies.
        /// </summary>
        [HttpGet("drive/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}/Replies")]
        public IActionResult GetCommentTree_EdgeDrive(string fileGuid, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            // Either branch fills or replaces this response, so the shared tail below handles
            // errors from both modes the same way.
            operationResponse.error = new ApiMsg.GenericResp();
            string depth = GetConvertParameter("depth", String.Empty);
            // Whitespace-only depth counts as absent, so "  " takes the replies path.
            if (String.IsNullOrWhiteSpace(depth))
            {
                // The returned response already carries any 400, 403 or 500 from the replies path.
                // Only the logging and the HTTP status are left to the tail.
                operationResponse = GetReplies_EdgeDrive(fileGuid, discussionId, commentId);
            }
            else
            {
                try
                {
                    int iDiscussionId = 0, iCommentId = 0, iDepth = 0;
                    // In tree mode all of discussionId, commentId, depth and fileGuid are
                    // required; a parse failure on any of them yields 400.
                    if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(depth) && Int32.TryParse(depth, out iDepth) && !String.IsNullOrWhiteSpace(fileGuid))
                    {
                        if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                        {
                            // Depth comes from the query here rather than from
                            // GetCommentAPIHeaders, and no page, status or sort values are passed.
                            operationResponse = objHandlerDiscussion.RetrieveCommentTree(iDiscussionId, iCommentId, iDepth);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                        }
                    }
                    else
                    {
                        operationResponse.error.errorCode = 400;
                        operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                    }
                }
                catch (Exception ex)
                {

                    // Only exceptions from tree mode are caught here; the replies helper catches
                    // its own.
                    Logger.Write(Severity.ERROR, ex, "GetCommentTree_EdgeDrive");
                    operationResponse.error.errorCode = 500;
                    operationResponse.error.errorMessage = "Error in getting hierarchy of comment";
                }
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetCommentTree_EdgeDrive");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetCommentTree_EdgeDrive");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        
        /// <summary>
        /// Creates a discussion on a drive file from the request body. Only fileGuid is validated,
        /// and the body goes to CreateDiscussion unchanged, together with the guid.
        /// </summary>
        [HttpPost("drive/file/{fileGuid}/Discussion")]
        public IActionResult CreateDiscussion_EdgeDrive(string fileGuid, [FromBody] ApiMsg.Discussion discussion) {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            // The only input test. There is no numeric id in this route.
            if (!String.IsNullOrWhiteSpace(fileGuid))
            {
                if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                {
                    // The guid identifies the file the new discussion belongs to, and the file
                    // access check above gates the creation.
                    operationResponse = objHandlerDiscussion.CreateDiscussion(fileGuid, discussion);
                }
                else
                {
                    operationResponse.error.errorCode = 403;
                    operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }


            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "CreateDiscussion_EdgeDrive");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "CreateDiscussion_EdgeDrive");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Deletes a discussion by numeric id once the drive file is accessible. The guid gates
        /// access, and DeleteDiscussion receives only the id.
        /// </summary>
        [HttpDelete("drive/file/{fileGuid}/Discussion/{discussionId}")]
        public IActionResult DeleteDiscussion_EdgeDrive(string fileGuid, string discussionId)
        {
            int iDiscussionId = 0;
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            // discussionId must parse as Int32 and fileGuid must be present; for example, "15" and
            // a non-blank guid pass with iDiscussionId 15.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(fileGuid))
            {
                if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                {
                    // Whatever the handler reports, including its own error codes, goes through
                    // the tail below.
                    operationResponse = objHandlerDiscussion.DeleteDiscussion(iDiscussionId);
                }
                else
                {
                    operationResponse.error.errorCode = 403;
                    operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "DeleteDiscussion_EdgeDrive");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "DeleteDiscussion_EdgeDrive");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
       
        /// <summary>
        /// Adds a comment to a drive-file discussion. After file access passes, the whole Comment
        /// body goes to InsertComment with the parsed discussion id.
        /// </summary>
        [HttpPost("drive/file/{fileGuid}/Discussion/{discussionId}/Comment")]
        public IActionResult AddComment_EdgeDrive(string fileGuid, string discussionId, [FromBody] ApiMsg.Comment comment)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            int iDiscussionId = 0;
            // The body is not checked here; only the route values are validated.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(fileGuid))
            {
                if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                {
                    // Unlike the edit endpoint, which forwards only content, the full Comment
                    // object is passed.
                    operationResponse = objHandlerDiscussion.InsertComment(iDiscussionId, comment);
                }
                else
                {
                    operationResponse.error.errorCode = 403;
                    operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "AddComment_EdgeDrive");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "AddComment_EdgeDrive");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Helper for the no-depth mode of GetCommentTree_EdgeDrive. It returns the response object
        /// instead of an IActionResult, so it neither logs the error text nor chooses a status
        /// code; the caller's tail does both. Exceptions are caught here and become a 500 entry in
        /// the response.
        /// </summary>
        public ApiMsg.CommentsOperationResp GetReplies_EdgeDrive(string fileGuid, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                // nDepth starts at 0 and receives the third value written by GetCommentAPIHeaders,
                // the slot that other endpoints name wantreply.
                int iDiscussionId = 0, iCommentId = 0, nDepth = 0;
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid))
                {
                    if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                    {
                        int comment_status = 0;
                        int nCurrentPage = 0;
                        AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                        // The header call fills status, page, the third slot and sort order before
                        // RetrieveReplies runs.
                        objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref nDepth, ref objSortDir);
                        // The third header value is passed as RetrieveReplies' third argument, the
                        // same position where the share and subclient helpers pass their wantReply
                        // variable.
                        operationResponse = objHandlerDiscussion.RetrieveReplies(iDiscussionId, iCommentId, nDepth, comment_status, nCurrentPage, objSortDir);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {

                Logger.Write(Severity.ERROR, ex, "GetReplies_EdgeDrive");
                operationResponse.error.errorCode = 500;
                // The caller's tail logs this message and returns status 500.
                operationResponse.error.errorMessage = "Error in getting replies for comment";
            }

            // Returned even on failure; the caller tests the error code to decide between an error
            // status and Ok.
            return operationResponse;
        }

       
        /// <summary>
        /// Lists a discussion's comments. The sort direction from the headers is reduced to a bool
        /// for RetrieveComments: true when it stays DESCENDING, false for any other value.
        /// </summary>
        [HttpGet("drive/file/{fileGuid}/Discussion/{discussionId}/Comments")]
        public IActionResult GetComments_EdgeDrive(string fileGuid, string discussionId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                // The route has no depth value of its own. nDepth is filled only through
                // GetCommentAPIHeaders' third slot and stays 0 if that slot is not written.
                int iDiscussionId = 0, nDepth = 0;
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(fileGuid))
                {
                    if (objHandlerDiscussion.CanAccessEdgeFile(fileGuid) && LoggedInUserId > 0)
                    {
                        int comment_status = 0;
                        int nCurrentPage = 0;
                        AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                        objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref nDepth, ref objSortDir);
                        // The second argument is computed from the sort direction, so an unchanged
                        // header default sends true.
                        operationResponse = objHandlerDiscussion.RetrieveComments(iDiscussionId, objSortDir == AppMsg.SortDirection.DESCENDING, nDepth, comment_status, nCurrentPage);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.ERROR, ex, "GetComments_EdgeDrive");
                operationResponse.error.errorCode = 500;
                // The exception was logged above; the tail then logs this text with status 500.
                operationResponse.error.errorMessage = "Error in getting comments for discussion";
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetComments_EdgeDrive");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetComments_EdgeDrive");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        #endregion

        #region Share 

        /// <summary>
        /// Returns the discussion tied to a share rather than to a file. The share id must parse
        /// and canViewShare must allow the user. GetDiscussionGuidForShare then maps the share to a
        /// guid, and an empty result is reported as 204 with no body instead of as an error.
        /// </summary>
        [HttpGet("ShareFolder/{shareId}/Discussion")]
        public IActionResult GetDiscussionByEntity_Share(string shareId)
        {
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                // Both the share id and depth must be present and parse as Int32; for example
                // shareId "30" and depth "1".
                int iShareId = 0, iDepth = 0;
                // Read inside the try, so even a failure reading the parameter becomes 500 rather
                // than escaping.
                string strDepth = GetConvertParameter("depth", String.Empty);
                CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
                if (!String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(strDepth) && Int32.TryParse(strDepth, out iDepth))
                {
                    // The security checker is built with the session locale and disposed when this
                    // block ends, after the handler call has finished.
                    using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                    {
                        // canViewShare is asked about an object of type CV_ATYPE.SHARE with the
                        // parsed share id, for the session user.
                        if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                        {
                            int iCommentStatus = 0;
                            int nCurrentPage = 0;
                            int wantReply = 0;
                            AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                            // The share is translated to a guid before any header or discussion
                            // work. A blank guid means there is nothing to look up.
                            string strFileGuid = objHandlerDiscussion.GetDiscussionGuidForShare(iShareId);
                            if (!String.IsNullOrWhiteSpace(strFileGuid))
                            {
                                objHandlerDiscussion.GetCommentAPIHeaders(ref iCommentStatus, ref nCurrentPage, ref wantReply, ref objSortDir);
                                // ShareEntityType, not FileEntityType, tells the handler that the
                                // guid belongs to a share.
                                operationResponse = objHandlerDiscussion.GetDiscussionByEntity(CVWebHandlerDiscussion.ShareEntityType, strFileGuid, iDepth, iCommentStatus, wantReply, nCurrentPage, objSortDir);
                            }
                            else
                            {
                                // 204 is stored as an error code so the tail notices it. The tail
                                // logs it like an error and then answers with NoContent.
                                operationResponse.error.errorCode = 204;
                                operationResponse.error.errorMessage = "No discussion found for the share";
                            }
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                        }
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {

                Logger.Write(Severity.ERROR, ex, "GetDiscussionByEntity_Share");
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving discussion by discussion id";
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetDiscussionByEntity_Share");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetDiscussionByEntity_Share");
                }

                // For 204, NoContent() sends no body, so the "No discussion found" text stays in
                // the log. Every other non-zero code returns the response as the body.
                return operationResponse.error.errorCode == 204 ? NoContent() : StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Deletes a share's discussion. Three conditions must hold together: canEditShare for the
        /// user, IsOwnerOfShare for the share, and a positive user id. Failing any of them gives
        /// the same 403.
        /// </summary>
        [HttpDelete("ShareFolder/{shareId}/Discussion/{discussionId}")]
        public IActionResult DeleteDiscussion_Share(string shareId, string discussionId)
        {
            int iDiscussionId = 0, iShareId = 0;
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            // Both ids must parse. The discussion id is checked first, so a bad discussionId
            // yields 400 without the share id being examined.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId))
            {
                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    // The tests are ANDed left to right, so IsOwnerOfShare is skipped once
                    // canEditShare returns false.
                    if (objSecurity.canEditShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && objHandlerDiscussion.IsOwnerOfShare(iShareId) && LoggedInUserId > 0)
                    {
                        // Only the discussion id reaches the handler; the share id served only the
                        // permission tests.
                        operationResponse = objHandlerDiscussion.DeleteDiscussion(iDiscussionId);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "DeleteDiscussion_Share");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "DeleteDiscussion_Share");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Reads one comment under a share. View rights (canViewShare) are enough here, while
        /// editing, adding and deleting require canEditShare.
        /// </summary>
        [HttpGet("ShareFolder/{shareId}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult GetComment_Share(string shareId, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                int iDiscussionId = 0, iCommentId = 0, iShareId = 0;
                // Three numeric route values are required: discussion, comment and share ids. Any
                // blank or non-numeric one yields 400.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId))
                {
                    using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                    {
                        if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                        {

                            // The comment is looked up by discussion id and comment id alone.
                            operationResponse = objHandlerDiscussion.RetrieveComment(iDiscussionId, iCommentId);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                        }
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.ERROR, ex, "GetComment_Share");
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving comment";
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetComment_Share");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetComment_Share");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Edits a comment under a share. Unlike reading, this needs canEditShare, and only
        /// comment.content is passed to UpdateComment.
        /// </summary>
        [HttpPut("ShareFolder/{shareId}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult EditComment_Share(string shareId, string discussionId, string commentId, [FromBody] ApiMsg.Comment comment)
        {
            int iDiscussionId = 0, iCommentId = 0, iShareId = 0;
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            // Same parsing as the share read endpoint; the share id is parsed last.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId))
            {
                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    if (objSecurity.canEditShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                    {
                        // The handler receives the two ids and the new content, not the share id.
                        operationResponse = objHandlerDiscussion.UpdateComment(iDiscussionId, iCommentId, comment.content);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }

                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "EditComment_Share");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "EditComment_Share");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Two-mode Replies route for a share. A blank depth hands the request to GetReplies_Share.
        /// Otherwise the share id, both ids and depth are parsed, and canViewShare gates
        /// RetrieveCommentTree.
        /// </summary>
        [HttpGet("ShareFolder/{shareId}/Discussion/{discussionId}/Comment/{commentId}/Replies")]
        public IActionResult GetCommentTree_Share(string shareId, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            string strDepth = GetConvertParameter("depth", String.Empty);
            if (String.IsNullOrWhiteSpace(strDepth))
            {
                // The helper applies its own share check and header gathering; its response is
                // finished by the tail below.
                operationResponse = GetReplies_Share(shareId, discussionId, commentId);
            }
            else
            {
                try
                {
                    int iDiscussionId = 0, iCommentId = 0, iDepth = 0, iShareId = 0;
                    // In tree mode, depth "abc" fails here with 400 rather than falling back to
                    // the replies path.
                    if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(strDepth) && Int32.TryParse(strDepth, out iDepth))
                    {
                        using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                        {
                            if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                            {
                                // The share id only gates access; the tree lookup uses the
                                // discussion, comment and depth values.
                                operationResponse = objHandlerDiscussion.RetrieveCommentTree(iDiscussionId, iCommentId, iDepth);
                            }
                            else
                            {
                                operationResponse.error.errorCode = 403;
                                operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                            }
                        }
                    }
                    else
                    {
                        operationResponse.error.errorCode = 400;
                        operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                    }
                }
                catch (Exception ex)
                {

                    Logger.Write(Severity.ERROR, ex, "GetCommentTree_Share");
                    operationResponse.error.errorCode = 500;
                    operationResponse.error.errorMessage = "Error in getting hierarchy of comment";
                }
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetCommentTree_Share");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetCommentTree_Share");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Returns the discussion of a file reached through a share. Access is judged only on the
        /// share, with canViewShare; the fileGuid is then looked up with FileEntityType exactly as
        /// in the drive-file variant.
        /// </summary>
        [HttpGet("ShareFolder/{shareId}/file/{fileGuid}/Discussion")]
        public IActionResult GetDiscussionByEntity_ShareFile(string shareId,string fileGuid)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                string strDepth = GetConvertParameter("depth", String.Empty);
                int iShareId = 0, iDepth = 0;
                // Requires a numeric share id, a numeric depth and a non-blank guid. For example,
                // shareId "5", depth "2" and a guid pass with iShareId 5 and iDepth 2.
                if (!String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(strDepth) && Int32.TryParse(strDepth, out iDepth) && !String.IsNullOrWhiteSpace(fileGuid))
                {
                    using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                    {
                        if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                        {
                            int comment_status = 0;
                            int wantReply = 0;
                            int nCurrentPage = 0;
                            AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                            // The header values are gathered only after the share check passes, so
                            // a denied request never reads them.
                            objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage,ref  wantReply, ref objSortDir);
                            // The entity type is FileEntityType here, unlike
                            // GetDiscussionByEntity_Share, because the guid names a file.
                            operationResponse = objHandlerDiscussion.GetDiscussionByEntity(CVWebHandlerDiscussion.FileEntityType, fileGuid, iDepth, comment_status, wantReply, nCurrentPage, objSortDir);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                        }
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {

                Logger.Write(Severity.ERROR, ex, "GetDiscussionByEntity_ShareFile");
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving discussion by entity";
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetDiscussionByEntity_ShareFile");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetDiscussionByEntity_ShareFile");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Deletes a file discussion under a share through three gates. First
        /// CheckEditAccessOnSharedItem can end the request with its own error. Its boolean result
        /// then picks which share right is needed. Finally, the user recorded on the share must be
        /// the logged-in user.
        /// </summary>
        [HttpDelete("ShareFolder/{shareId}/file/{fileGuid}/Discussion/{discussionId}")]
        public IActionResult DeleteDiscussion_ShareFile(string shareId,string fileGuid, string discussionId)
        {
            int iDiscussionId = 0, iShareId = 0;
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            // All of discussion id, share id and fileGuid must be valid before any access work
            // begins.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(fileGuid))
            {                
                ApiMsg.GenericResp objResponse;
                // The bool reports edit access on the shared item itself: true means view rights
                // on the share are enough, false means the share must be editable.
                bool bHasEditAccessWithoutView = objHandlerDiscussion.CheckEditAccessOnSharedItem(iShareId, fileGuid, out objResponse);
                // A non-zero code from the item check returns at once with that status and a
                // response carrying objResponse, skipping both the share checks and the logging
                // tail.
                if (objResponse.errorCode != 0)
                {
                    operationResponse.error = objResponse;
                    return StatusCode(operationResponse.error.errorCode, operationResponse);
                }

                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    // Worked cases: item edit access true and the share viewable passes; item edit
                    // access false with a share that is only viewable fails canEditShare and gives
                    // 403.
                    bool haspermissionforShareAccess = bHasEditAccessWithoutView ? objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) : objSecurity.canEditShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId);
                    if (haspermissionforShareAccess && LoggedInUserId > 0)
                    {
                        // The pre-built ShareInfo is replaced through the out argument of
                        // GetShareInfoForShareId. A null result there is treated the same as a
                        // different owner.
                        ShareInfo objShareInfo = new ShareInfo();
                        ShareHelper objShareHelper = new ShareHelper();
                        objShareHelper.GetShareInfoForShareId(iShareId, out objShareInfo);
                        // Owner test: even when the share permissions above pass, only the user
                        // recorded on the share may delete, and anyone else gets 403.
                        if (objShareInfo == null || objShareInfo.userId != LoggedInUserId)
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                        }
                        else
                        {
                            // Deletion uses only the discussion id, after all three gates have
                            // passed.
                            operationResponse = objHandlerDiscussion.DeleteDiscussion(iDiscussionId);
                        }
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "DeleteDiscussion_ShareFile");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "DeleteDiscussion_ShareFile");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Two-mode Replies route for a file inside a share. A blank depth delegates to
        /// GetReplies_ShareFile. Otherwise fileGuid must also be present, but the tree lookup uses
        /// only the discussion id, comment id and depth.
        /// </summary>
        [HttpGet("ShareFolder/{shareId}/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}/Replies")]
        public IActionResult GetCommentTree_ShareFile(string shareId, string fileGuid, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            string strDepth = GetConvertParameter("depth", String.Empty);
            if (String.IsNullOrWhiteSpace(strDepth))
            {
                operationResponse = GetReplies_ShareFile(shareId, fileGuid, discussionId, commentId);
            }
            else
            {
                try
                {
                    int iDiscussionId = 0, iCommentId = 0, iDepth = 0, iShareId = 0;
                    // Tree mode needs five values. For example, discussion "3", share "8", comment
                    // "21", depth "1" and a non-blank guid pass.
                    if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(strDepth) && Int32.TryParse(strDepth, out iDepth) && !String.IsNullOrWhiteSpace(fileGuid))
                    {
                        using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                        {
                            // Access is judged on the share with view rights; the guid itself is
                            // not checked against the share here.
                            if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                            {
                                operationResponse = objHandlerDiscussion.RetrieveCommentTree(iDiscussionId, iCommentId, iDepth);
                            }
                            else
                            {
                                operationResponse.error.errorCode = 403;
                                operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                            }
                        }
                    }
                    else
                    {
                        operationResponse.error.errorCode = 400;
                        operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                    }
                }
                catch (Exception ex)
                {

                    Logger.Write(Severity.ERROR, ex, "GetCommentTree_ShareFile");
                    operationResponse.error.errorCode = 500;
                    operationResponse.error.errorMessage = "Error in getting hierarchy of comment";
                }
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetCommentTree_ShareFile");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetCommentTree_ShareFile");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Reads one comment of a shared file. canViewShare is required and fileGuid is only
        /// checked for presence.
        /// </summary>
        [HttpGet("ShareFolder/{shareId}/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult GetComment_ShareFile(string shareId, string fileGuid, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                int iDiscussionId = 0, iCommentId = 0, iShareId = 0;
                // A blank fileGuid yields 400 even though the comment lookup does not use it.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(fileGuid))
                {
                    using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                    {
                        if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                        {
                            // Same lookup as the drive and share variants: by discussion id and
                            // comment id.
                            operationResponse = objHandlerDiscussion.RetrieveComment(iDiscussionId, iCommentId);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                        }
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.ERROR, ex, "GetComment_ShareFile");
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving comment";
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetComment_ShareFile");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetComment_ShareFile");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Edits a comment in a shared file. It uses the same item-then-share permission choice as
        /// DeleteDiscussion_ShareFile, but without the owner check, so any user who passes the
        /// share test may edit.
        /// </summary>
        [HttpPut("ShareFolder/{shareId}/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult EditComment_ShareFile(string shareId, string fileGuid, string discussionId, string commentId, [FromBody] ApiMsg.Comment comment)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            int iDiscussionId = 0, iCommentId = 0, iShareId = 0;
            // Parsing order here is discussion id, share id, comment id, then guid; the first
            // failure decides the 400.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid))
            {                
                ApiMsg.GenericResp objResponse;
                // The item check runs before any share check, and its error code, when non-zero,
                // becomes the HTTP status directly.
                bool bHasEditAccessWithoutView = objHandlerDiscussion.CheckEditAccessOnSharedItem(iShareId, fileGuid, out objResponse);
                if (objResponse.errorCode != 0)
                {
                    operationResponse.error = objResponse;
                    return StatusCode(operationResponse.error.errorCode, operationResponse);
                }

                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    // With item edit access, view rights on the share suffice; without it, the
                    // share must be editable.
                    bool haspermissionforShareAccess = bHasEditAccessWithoutView ? objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) : objSecurity.canEditShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId);
                    if (haspermissionforShareAccess && LoggedInUserId > 0)
                    {
                        // Only the content field of the body is forwarded, as in the other edit
                        // endpoints.
                        operationResponse = objHandlerDiscussion.UpdateComment(iDiscussionId, iCommentId, comment.content);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "EditComment_ShareFile");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "EditComment_ShareFile");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Deletes a comment in a shared file. Permissions are chosen as in EditComment_ShareFile,
        /// and the handler receives the share id rather than the guid.
        /// </summary>
        [HttpDelete("ShareFolder/{shareId}/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult DeleteComment_ShareFile(string shareId, string fileGuid, string discussionId, string commentId)
        {
            int iDiscussionId = 0, iCommentId = 0, iShareId = 0;
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid))
            {                
                ApiMsg.GenericResp objResponse;
                // An error from this check ends the request with the check's own status and error,
                // before any share security object is created.
                bool bHasEditAccessWithoutView = objHandlerDiscussion.CheckEditAccessOnSharedItem(iShareId, fileGuid, out objResponse);
                if (objResponse.errorCode != 0)
                {
                    operationResponse.error = objResponse;
                    return StatusCode(operationResponse.error.errorCode, operationResponse);
                }
                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    bool haspermissionforShareAccess = bHasEditAccessWithoutView ? objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) : objSecurity.canEditShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId);
                    if (haspermissionforShareAccess && LoggedInUserId > 0)
                    {
                        // DeleteComment_ShareFile receives the share id first, then the discussion
                        // and comment ids.
                        operationResponse = objHandlerDiscussion.DeleteComment_ShareFile(iShareId, iDiscussionId, iCommentId);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "DeleteComment_ShareFile");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "DeleteComment_ShareFile");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Creates a discussion attached to the share itself. It needs canEditShare and passes the
        /// share id together with the body to CreateDiscussion_Share.
        /// </summary>
        [HttpPost("ShareFolder/{shareId}/Discussion")]
        public IActionResult CreateDiscussion_Share(string shareId, [FromBody] ApiMsg.Discussion discussion)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            int iShareId = 0;
            // The share id is the only route value; it must be non-blank and parse as Int32.
            if (!String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId))
            {
                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    if (objSecurity.canEditShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                    {
                        // The share-specific creation method is used because the discussion
                        // belongs to the share, not to a file guid.
                        operationResponse = objHandlerDiscussion.CreateDiscussion_Share(iShareId, discussion);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }


            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "CreateDiscussion_Share");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "CreateDiscussion_Share");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Returns one discussion under a share, with depth and header settings. A denied view uses
        /// its own 403 wording instead of USER_PERMISSION_ERROR_MSG.
        /// </summary>
        [HttpGet("ShareFolder/{shareId}/Discussion/{discussionId}")]
        public IActionResult GetDiscussion_Share(string shareId, string discussionId)
        {
            string strDepth = GetConvertParameter("depth", String.Empty);
           
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            
            try
            {
                int iShareId = 0, iDiscussionId = 0, iDepth = 0;
                // Share id, discussion id and depth must all parse. For example, depth "" (the
                // default when missing) fails with 400.
                if (!String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(strDepth) && Int32.TryParse(strDepth, out iDepth))
                {
                    using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                    {
                        if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                        {
                            int comment_status = 0;
                            int wantreply = 0;
                            int nCurrentPage = 0;
                            AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                            // Headers are read only after the share view check passes.
                            objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage,ref wantreply, ref objSortDir);
                            // The share id gates access only; the discussion is retrieved by its
                            // id with the parsed depth.
                            operationResponse = objHandlerDiscussion.RetrieveDiscussion(iDiscussionId, iDepth, comment_status,  wantreply, nCurrentPage, objSortDir);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = "The user is not authorized to view this discussion";
                        }
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception e)
            {
                // The full exception text is logged here, and the tail then logs the 500 message
                // as well.
                Logger.Write(Severity.ERROR, e.ToString(), "GetDiscussion_Share");
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving discussion by discussion id";
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetDiscussion_Share");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetDiscussion_Share");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Adds a comment to a share discussion. This needs canEditShare, not just view rights.
        /// </summary>
        [HttpPost("ShareFolder/{shareId}/Discussion/{discussionId}/Comment")]
        public IActionResult AddComment_Share(string shareId, string discussionId, [FromBody] ApiMsg.Comment comment)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();

            int iDiscussionId = 0, iShareId = 0;
            // The body is not inspected; only the discussion and share ids are validated.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId))
            {
                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    if (objSecurity.canEditShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                    {
                        // The full Comment object is inserted under the parsed discussion id.
                        operationResponse = objHandlerDiscussion.InsertComment(iDiscussionId, comment);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "AddComment_Share");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "AddComment_Share");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Deletes a comment in a share discussion. canEditShare gates the deletion, and the
        /// handler receives the share id along with both ids.
        /// </summary>
        [HttpDelete("ShareFolder/{shareId}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult DeleteComment_Share(string shareId, string discussionId, string commentId)
        {
            int iDiscussionId = 0, iCommentId = 0, iShareId = 0;
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            // The comment id is parsed last; a blank commentId still yields 400 after both other
            // ids have parsed.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId))
            {
                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    if (objSecurity.canEditShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                    {
                        // The share id is passed through so the handler can relate the deletion to
                        // the share.
                        operationResponse = objHandlerDiscussion.DeleteComment_Share(iShareId, iDiscussionId, iCommentId);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "DeleteComment_Share");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "DeleteComment_Share");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Helper for the no-depth mode of GetCommentTree_Share. It returns the response object so
        /// the caller applies logging and the HTTP status. The header's third value goes into
        /// RetrieveReplies as wantReply.
        /// </summary>
        public ApiMsg.CommentsOperationResp GetReplies_Share(string shareId, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                int iDiscussionId = 0, iShareId = 0, iCommentId = 0;
                // No depth is involved here, since this path runs only when depth is absent.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId))
                {
                    using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                    {
                        // Only view rights are needed to list replies.
                        if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                        {
                            int comment_status = 0;
                            int wantReply = 0;
                            int nCurrentPage = 0;
                            AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                            objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref wantReply, ref objSortDir);
                            // The reply flag from the headers sits in the third argument, followed
                            // by status, page and sort order.
                            operationResponse = objHandlerDiscussion.RetrieveReplies(iDiscussionId, iCommentId, wantReply, comment_status, nCurrentPage, objSortDir);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = "The user is not authorized to view these comments";
                        }
                    }
                }
                else
                {
                    // This path uses its own 400 wording rather than INCORRECT_INPUT_ERROR_MSG.
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = "The suppied parameters are invalid";
                }
            }
            catch (Exception ex)
            {
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in getting replies for comment";
                // Logged after the error fields are set; the caller's tail logs the message again.
                Logger.Write(Severity.ERROR, ex.ToString(), "GetReplies_Share");
            }
            return operationResponse;
        }

        /// <summary>
        /// Lists the comments of a share discussion. As in the drive version, DESCENDING maps to
        /// true for RetrieveComments, and the header's third slot feeds nDepth.
        /// </summary>
        [HttpGet("ShareFolder/{shareId}/Discussion/{discussionId}/Comments")]
        public IActionResult GetComments_Share(string shareId, string discussionId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                int iDiscussionId = 0, iShareId = 0, nDepth = 0;
                // Only the discussion and share ids come from the route; no depth query value is
                // read.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId))
                {
                    using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                    {
                        if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                        {
                            int comment_status = 0;
                            int nCurrentPage = 0;
                            AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                            objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref nDepth, ref objSortDir);
                            // The bool argument is true when the header leaves sort order at
                            // DESCENDING, and false otherwise.
                            operationResponse = objHandlerDiscussion.RetrieveComments(iDiscussionId, objSortDir == AppMsg.SortDirection.DESCENDING, nDepth, comment_status,nCurrentPage);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = "The user is not authorized to view these comments";
                        }
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = "The suppied parameters are invalid";
                }
            }
            catch (Exception ex)
            {
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in getting comments for discussion";
                Logger.Write(Severity.ERROR, ex.ToString(), "GetComments_Share");
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetComments_Share");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetComments_Share");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Creates a discussion on a file inside a share. Permission follows the item-then-share
        /// rule of the other share-file writes. The handler is given only the guid and the body,
        /// not the share id.
        /// </summary>
        [HttpPost("ShareFolder/{shareId}/file/{fileGuid}/Discussion")]
        public IActionResult CreateDiscussion_ShareFile(string shareId,string fileGuid, [FromBody] ApiMsg.Discussion discussion)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            int iShareId = 0;
            if (!String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(fileGuid))
            {
                ApiMsg.GenericResp objResponse;
                // A non-zero code here returns immediately with the item check's own status and
                // error.
                bool bHasEditAccessWithoutView = objHandlerDiscussion.CheckEditAccessOnSharedItem(iShareId, fileGuid, out objResponse);
                if (objResponse.errorCode != 0)
                {
                    operationResponse.error = objResponse;
                    return StatusCode(operationResponse.error.errorCode, operationResponse);
                }

                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    // Item edit access lowers the share requirement to view rights; otherwise
                    // canEditShare must pass.
                    bool haspermissionforShareAccess = bHasEditAccessWithoutView ? objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) : objSecurity.canEditShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId);
                    if (haspermissionforShareAccess && LoggedInUserId > 0)
                    {
                        // The share id gated access but is not passed to the creation call.
                        operationResponse = objHandlerDiscussion.CreateDiscussion_ShareFile(fileGuid, discussion);
                    }
                    else
                    {
                        // Denied access reuses the creation failure text, paired with status 403.
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = "Error in creating discussion";
                    }
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                // This endpoint uses its own 400 wording rather than INCORRECT_INPUT_ERROR_MSG.
                operationResponse.error.errorMessage = "Calling arguments are incorrect";
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "CreateDiscussion_ShareFile");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "CreateDiscussion_ShareFile");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Returns one discussion of a file inside a share. canViewShare on the share is the only
        /// access test, and the guid must be present but is not passed on.
        /// </summary>
        [HttpGet("ShareFolder/{shareId}/file/{fileGuid}/Discussion/{discussionId}")]
        public IActionResult GetDiscussion_ShareFile(string shareId, string fileGuid, string discussionId)
        {
            string strDepth = GetConvertParameter("depth", String.Empty);

            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();

            try
            {
                int iDiscussionId = 0, iShareId = 0, iDepth = 0;
                // Share id, discussion id and depth must parse, and fileGuid must be non-blank;
                // the first failure yields 400.
                if (!String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(strDepth) && Int32.TryParse(strDepth, out iDepth) && !String.IsNullOrWhiteSpace(fileGuid))
                {
                    using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                    {
                        if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                        {
                            int comment_status = 0;
                            int wantReply = 0;
                            int nCurrentPage = 0;
                            AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                            objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref wantReply, ref objSortDir);
                            // Same retrieval as the share variant: discussion id, depth and the
                            // four header-derived values.
                            operationResponse = objHandlerDiscussion.RetrieveDiscussion(iDiscussionId, iDepth, comment_status,wantReply, nCurrentPage, objSortDir);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = "The user is not authorized to view this discussion";
                        }
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception e)
            {
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving discussion by discussion id";
                // Logged after the error fields are set; the tail logs the 500 message as well.
                Logger.Write(Severity.ERROR, e.ToString(), "GetDiscussion_ShareFile");
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetDiscussion_ShareFile");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetDiscussion_ShareFile");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Adds a comment to a discussion of a shared file, using the item-then-share permission
        /// choice before InsertComment.
        /// </summary>
        [HttpPost("ShareFolder/{shareId}/file/{fileGuid}/Discussion/{discussionId}/Comment")]
        public IActionResult AddComment_ShareFile(string shareId, string fileGuid, string discussionId, [FromBody] ApiMsg.Comment comment)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();

            int iDiscussionId = 0, iShareId = 0;
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(fileGuid))
            {
                ApiMsg.GenericResp objResponse;
                // The item check can end the request with its own error before any share right is
                // tested.
                bool bHasEditAccessWithoutView = objHandlerDiscussion.CheckEditAccessOnSharedItem(iShareId, fileGuid, out objResponse);
                if (objResponse.errorCode != 0)
                {
                    operationResponse.error = objResponse;
                    return StatusCode(operationResponse.error.errorCode, operationResponse);
                }

                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    // When item edit access is true, view rights on the share are enough to add a
                    // comment.
                    bool haspermissionforShareAccess = bHasEditAccessWithoutView ? objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) : objSecurity.canEditShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId);
                    if (haspermissionforShareAccess && LoggedInUserId > 0)
                    {
                        // The full Comment body is inserted under the discussion id; the share id
                        // and guid gate access only.
                        operationResponse = objHandlerDiscussion.InsertComment(iDiscussionId, comment);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                    }
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "AddComment_ShareFile");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "AddComment_ShareFile");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Helper for the no-depth mode of GetCommentTree_ShareFile. It requires a non-blank
        /// fileGuid and view rights on the share, then lists replies with the header settings.
        /// </summary>
        public ApiMsg.CommentsOperationResp GetReplies_ShareFile(string shareId,string fileGuid, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                int iDiscussionId = 0, iShareId = 0, iCommentId = 0;
                // The guid is checked for presence in addition to the three numeric ids.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid))
                {
                    using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                    {
                        if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                        {
                            int comment_status = 0;
                            int wantReply = 0;
                            int nCurrentPage = 0;
                            AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                            objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref wantReply, ref objSortDir);
                            // Same argument layout as GetReplies_Share: reply flag, status, page,
                            // sort order.
                            operationResponse = objHandlerDiscussion.RetrieveReplies(iDiscussionId, iCommentId, wantReply, comment_status, nCurrentPage, objSortDir);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = "The user is not authorized to view these comments";
                        }
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = "The suppied parameters are invalid";
                }
            }
            catch (Exception ex)
            {
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in getting replies for comment";
                Logger.Write(Severity.ERROR, ex.ToString(), "GetReplies_ShareFile");
            }
            return operationResponse;
        }

        /// <summary>
        /// Lists the comments of a shared file's discussion. canViewShare gates the call, and the
        /// header-derived sort order becomes the bool argument of RetrieveComments.
        /// </summary>
        [HttpGet("ShareFolder/{shareId}/file/{fileGuid}/Discussion/{discussionId}/Comments")]
        public IActionResult GetComments_ShareFile(string shareId,string fileGuid, string discussionId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                int iDiscussionId = 0, iShareId = 0, nDepth = 0;
                // The guid must be present even though only the discussion id reaches the handler.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(shareId) && Int32.TryParse(shareId, out iShareId) && !String.IsNullOrWhiteSpace(fileGuid))
                {
                    using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                    {
                        if (objSecurity.canViewShare(LoggedInUserId, (int)GALLANIX.WebServer.Handlers.Common.Util.CV_ATYPE.SHARE, iShareId) && LoggedInUserId > 0)
                        {
                            int comment_status = 0;
                            int nCurrentPage = 0;
                            AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                            objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref nDepth, ref objSortDir);
                            // The third header value arrives as nDepth and is passed as the depth
                            // argument.
                            operationResponse = objHandlerDiscussion.RetrieveComments(iDiscussionId, objSortDir == AppMsg.SortDirection.DESCENDING, nDepth, comment_status, nCurrentPage);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = "The user is not authorized to view these comments";
                        }
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = "The suppied parameters are invalid";
                }
            }
            catch (Exception)
            {
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in getting comments for discussion";
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetComments_ShareFile");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetComments_ShareFile");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        #endregion

        #region Subclient Library
        /// <summary>
        /// Returns a subclient file's discussion. Access is judged by
        /// CVClient.IsSubclientAccessible on the parsed subclient id, and the guid lookup then
        /// matches the drive-file version.
        /// </summary>
        [HttpGet("SubClient/{subclientId}/file/{fileGuid}/Discussion")]
        public IActionResult GetDiscussionByEntity_SubClient(string subclientId, string fileGuid)
        {
            string depth = GetConvertParameter("depth", String.Empty);
            
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                int iDepth = 0, iSubclientId = 0;
                // Here depth is checked first, then the guid, then the subclient id. For example,
                // subclientId "x1" fails with 400 after depth and guid have passed.
                if (!String.IsNullOrWhiteSpace(depth) && Int32.TryParse(depth, out iDepth) && !String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
                {
                    // A new CVClient per request supplies the subclient access check.
                    var cvClient = new CVClient();
                    if (cvClient.IsSubclientAccessible(iSubclientId) && LoggedInUserId > 0)
                    {
                        int comment_status = 0;
                        int wantReply = 0;
                        int nCurrentPage = 0;
                        AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                        objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref wantReply, ref objSortDir);
                        // FileEntityType is used because the guid names a file within the
                        // subclient.
                        operationResponse = objHandlerDiscussion.GetDiscussionByEntity(CVWebHandlerDiscussion.FileEntityType, fileGuid, iDepth, comment_status, wantReply, nCurrentPage, objSortDir);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = "The user is not authorized to view this discussion";
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {

                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving discussion by entity";
                // The exception text is logged after the 500 fields are set; the tail logs the 500
                // message again.
                Logger.Write(Severity.ERROR, ex.ToString(), "GetDiscussionByEntity_SubClient");
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetDiscussionByEntity_SubClient");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetDiscussionByEntity_SubClient");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Deletes a subclient file's discussion only when the subclient is accessible, the user
        /// owns the subclient's client, and the user id is positive.
        /// </summary>
        [HttpDelete("SubClient/{subclientId}/file/{fileGuid}/Discussion/{discussionId}")]
        public IActionResult DeleteDiscussion_SubClient(string subclientId, string fileGuid, string discussionId)
        {
            int iDiscussionId = 0, iSubclientId = 0;
            var cvClient = new CVClient();
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            // All of discussion id, guid and subclient id must be valid before any CVClient call
            // is made.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
            {
                // All three facts are computed before the test instead of short-circuiting, so the
                // denial branch can log which one failed. For example, an accessible subclient
                // whose client has a different owner logs the client id.
                bool hasSubclientAccess = cvClient.IsSubclientAccessible(iSubclientId);
                // The client id comes from the subclient and serves both the ownership test and
                // the log line.
                int clientId = cvClient.GetClientIdForSubclient(iSubclientId);
                bool IsOwnerOfClient = cvClient.IsOwnerOfClient(clientId);
                bool isSysUser = LoggedInUserId > 0;
                if (hasSubclientAccess && IsOwnerOfClient && isSysUser)
                {
                    // Only the discussion id reaches the handler; the subclient and client values
                    // served the access decision.
                    operationResponse = objHandlerDiscussion.DeleteDiscussion(iDiscussionId);                   
                }
                else
                {
                    //log what's wrong for diagnose
                    if (hasSubclientAccess == false)
                    {
                        // Only the first failed condition is logged, checked in the order access,
                        // ownership, user id.
                        Logger.Write(Severity.ERROR, string.Format("User:[{0}]  Can't delete discussion because the user does not have rights to access subclient:[{1}].", LoggedInUserName, iSubclientId), "DeleteDiscussion_SubClient");
                    }
                    else if (IsOwnerOfClient == false)
                    {
                        Logger.Write(Severity.ERROR, string.Format("User:[{0}]  Can't delete discussion because the user is not owner of client: [{1}].", LoggedInUserName,  clientId), "DeleteDiscussion_SubClient");
                    }
                    else //shouldn't happen,just in case internal error
                    {
                        // Reached when access and ownership both hold but LoggedInUserId is 0 or
                        // below.
                        Logger.Write(Severity.ERROR, ("User:[" + LoggedInUserName + "]  Can't delete discussion because the user is a system user."), "DeleteDiscussion_SubClient");
                    }

                    // All three failures share the same 403 body; the distinction exists only in
                    // the log.
                    operationResponse.error.errorCode = 403;
                    operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "DeleteDiscussion_SubClient");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "DeleteDiscussion_SubClient");
                }
                return StatusCode(operationResponse.error.errorCode,operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Reads one comment of a subclient file. Subclient access is the only resource check, and
        /// the denial uses its own wording.
        /// </summary>
        [HttpGet("SubClient/{subclientId}/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult GetComment_SubClient(string subclientId, string fileGuid, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            
            try
            {
                int iDiscussionId = 0, iCommentId = 0, iSubclientId = 0;
                // The ids and subclient id must parse and the guid must be present; for example,
                // discussion "2", comment "5" and subclient "40".
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
                {
                    var cvClient = new CVClient();
                    if (cvClient.IsSubclientAccessible(iSubclientId) && LoggedInUserId > 0)
                    {
                        // The comment is fetched by discussion id and comment id; the subclient
                        // gated access only.
                        operationResponse = objHandlerDiscussion.RetrieveComment(iDiscussionId, iCommentId);                       
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = "The user is not authorized to view this comment";
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving comment";

                Logger.Write(Severity.ERROR, ex.ToString(), "GetComment_SubClient");
            }
            
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetComment_SubClient");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetComment_SubClient");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }
            return Ok(operationResponse);
        }
        /// <summary>
        /// Deletes a comment of a subclient file after the subclient access check. The handler
        /// receives the subclient id with both ids.
        /// </summary>
        [HttpDelete("SubClient/{subclientId}/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult DeleteComment_SubClient(string subclientId, string fileGuid, string discussionId, string commentId)
        {
            int iDiscussionId = 0, iCommentId = 0, iSubclientId = 0;
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            
            // Validation runs outside any try block, so only the handler's result and the local
            // codes reach the tail.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
            {
                var cvClient = new CVClient();
                if (cvClient.IsSubclientAccessible(iSubclientId) && LoggedInUserId > 0)
                {
                    // DeleteComment_SubClient takes the subclient id first, then the discussion
                    // and comment ids.
                    operationResponse = objHandlerDiscussion.DeleteComment_SubClient(iSubclientId, iDiscussionId, iCommentId);
                }
                else
                {
                    operationResponse.error.errorCode = 403;
                    operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "DeleteComment_SubClient");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "DeleteComment_SubClient");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        
        /// <summary>
        /// Two-mode Replies route for a subclient file. A blank depth hands off to
        /// GetReplies_SubClient. Otherwise every value, including depth and the subclient id, must
        /// parse before RetrieveCommentTree runs.
        /// </summary>
        [HttpGet("SubClient/{subclientId}/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}/Replies")]
        public IActionResult GetCommentTree_SubClient(string subclientId,string fileGuid, string discussionId, string commentId)
        {
            string strDepth = GetConvertParameter("depth", String.Empty);
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            if (String.IsNullOrWhiteSpace(strDepth))
            {
                // The helper performs its own validation and subclient check; its response is
                // finished by the tail below.
                operationResponse = GetReplies_SubClient(subclientId, fileGuid, discussionId, commentId);
            }
            else
            {
                try
                {
                    int iDiscussionId = 0, iCommentId = 0, iDepth = 0, iSubclientId = 0;
                    // Tree mode requires discussion, comment, depth and subclient to parse and the
                    // guid to be present.
                    if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(strDepth) && Int32.TryParse(strDepth, out iDepth) && !String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
                    {
                        var cvClient = new CVClient();
                        if (cvClient.IsSubclientAccessible(iSubclientId) && LoggedInUserId > 0)
                        {
                            // The tree is fetched by discussion id, comment id and depth; header
                            // values play no part here.
                            operationResponse = objHandlerDiscussion.RetrieveCommentTree(iDiscussionId, iCommentId, iDepth);
                        }
                        else
                        {
                            operationResponse.error.errorCode = 403;
                            operationResponse.error.errorMessage = "The user is not authorized to view these comments";
                        }
                    }
                    else
                    {
                        operationResponse.error.errorCode = 400;
                        operationResponse.error.errorMessage = "The suppied parameters are invalid";
                    }
                }
                catch (Exception ex)
                {
                    operationResponse.error.errorCode = 500;
                    operationResponse.error.errorMessage = "Error in getting hierarchy of comment";
                    Logger.Write(Severity.ERROR, ex.ToString(), "GetCommentTree_SubClient");
                }
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetCommentTree_SubClient");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetCommentTree_SubClient");
                }
                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        

        /// <summary>
        /// Creates a discussion on a subclient file. The subclient id only gates access;
        /// CreateDiscussion receives the guid and the body, as in the drive-file route.
        /// </summary>
        [HttpPost("SubClient/{subclientId}/file/{fileGuid}/Discussion")]
        public IActionResult CreateDiscussion_SubClient(string subclientId, string fileGuid, [FromBody] ApiMsg.Discussion discussion)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            int iSubclientId = 0;
            // The guid is checked before the subclient id; both must be valid.
            if (!String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
            {
                var cvClient = new CVClient();
                if (cvClient.IsSubclientAccessible(iSubclientId) && LoggedInUserId > 0)
                {
                    operationResponse = objHandlerDiscussion.CreateDiscussion(fileGuid, discussion);
                }
                else
                {
                    operationResponse.error.errorCode = 403;
                    // Denied access reuses the creation failure text, paired with status 403.
                    operationResponse.error.errorMessage = "Error in creating discussion";
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "CreateDiscussion_SubClient");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "CreateDiscussion_SubClient");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }
        /// <summary>
        /// Returns one subclient-file discussion by id and depth after the subclient access check,
        /// using the header-derived status, reply flag, page and sort order.
        /// </summary>
        [HttpGet("SubClient/{subclientId}/file/{fileGuid}/Discussion/{discussionId}")]
        public IActionResult GetDiscussion_SubClient(string subclientId, string fileGuid, string discussionId)
        {
            string strDepth = GetConvertParameter("depth", String.Empty);
            
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp operationResponse = new ApiMsg.DiscussionOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            
            try
            {
                int iDiscussionId = 0, iDepth = 0, iSubclientId = 0;
                // Checks run in the order discussion id, depth, guid, subclient id, stopping at
                // the first failure.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(strDepth) && Int32.TryParse(strDepth, out iDepth) && !String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
                {
                    var cvClient = new CVClient();
                    if (cvClient.IsSubclientAccessible(iSubclientId) && LoggedInUserId > 0)
                    {
                        int comment_status = 0;
                        int wantReply = 0;
                        int nCurrentPage = 0;
                        AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                        objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref wantReply, ref objSortDir);
                        // Same retrieval as the other GetDiscussion variants; the guid is not
                        // passed.
                        operationResponse = objHandlerDiscussion.RetrieveDiscussion(iDiscussionId, iDepth, comment_status, wantReply, nCurrentPage, objSortDir);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = "The user is not authorized to view this discussion";
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
                }
            }
            catch (Exception ex)
            {
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in retrieving discussion by discussion id";
                Logger.Write(Severity.ERROR, ex.ToString(), "GetDiscussion_SubClient");
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetDiscussion_SubClient");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetDiscussion_SubClient");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Adds a comment to a subclient-file discussion. After the subclient check, the whole
        /// Comment body is inserted under the discussion id.
        /// </summary>
        [HttpPost("SubClient/{subclientId}/file/{fileGuid}/Discussion/{discussionId}/Comment")]
        public IActionResult AddComment_SubClient(string subclientId, string fileGuid, string discussionId, [FromBody] ApiMsg.Comment comment)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();

            int iDiscussionId = 0, iSubclientId = 0;
            // Only route values are validated; the body reaches the handler as received.
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
            {
                var cvClient = new CVClient();
                if (cvClient.IsSubclientAccessible(iSubclientId) && LoggedInUserId > 0)
                {
                    operationResponse = objHandlerDiscussion.InsertComment(iDiscussionId, comment);
                }
                else
                {
                    operationResponse.error.errorCode = 403;
                    operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "AddComment_SubClient");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "AddComment_SubClient");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Edits a comment in a subclient-file discussion. Subclient access is required, and only
        /// comment.content is forwarded to UpdateComment.
        /// </summary>
        [HttpPut("SubClient/{subclientId}/file/{fileGuid}/Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult EditComment_SubClient(string subclientId, string fileGuid, string discussionId, string commentId, [FromBody] ApiMsg.Comment comment)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp operationResponse = new ApiMsg.CommentOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            int iDiscussionId = 0, iCommentId = 0, iSubclientId = 0;
            if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
            {
                var cvClient = new CVClient();
                if (cvClient.IsSubclientAccessible(iSubclientId) && LoggedInUserId > 0)
                {
                    // The handler gets the two ids and the new text; the subclient id and guid are
                    // not passed.
                    operationResponse = objHandlerDiscussion.UpdateComment(iDiscussionId, iCommentId, comment.content);
                }
                else
                {
                    operationResponse.error.errorCode = 403;
                    operationResponse.error.errorMessage = USER_PERMISSION_ERROR_MSG;
                }
            }
            else
            {
                operationResponse.error.errorCode = 400;
                operationResponse.error.errorMessage = INCORRECT_INPUT_ERROR_MSG;
            }

            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "EditComment_SubClient");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "EditComment_SubClient");
                }

                return StatusCode(operationResponse.error.errorCode, operationResponse);
            }

            return Ok(operationResponse);
        }

        /// <summary>
        /// Helper for the no-depth mode of GetCommentTree_SubClient. It returns the response object
        /// so the caller's tail logs and chooses the status. Errors from validation, access or
        /// exceptions are recorded as 400, 403 or 500.
        /// </summary>
        public ApiMsg.CommentsOperationResp GetReplies_SubClient(string subclientId,string fileGuid, string discussionId, string commentId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            try
            {
                int iDiscussionId = 0, iSubclientId = 0, iCommentId = 0;
                // Requires discussion, comment and subclient ids to parse and the guid to be
                // present.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(commentId) && Int32.TryParse(commentId, out iCommentId) && !String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
                {
                    var cvClient = new CVClient();
                    if (cvClient.IsSubclientAccessible(iSubclientId) && LoggedInUserId > 0)
                    {
                        int comment_status = 0;
                        int wantReply = 0;
                        int nCurrentPage = 0;
                        AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                        objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref wantReply, ref objSortDir);
                        // Same argument layout as the share helpers: reply flag, status, page,
                        // sort order.
                        operationResponse = objHandlerDiscussion.RetrieveReplies(iDiscussionId, iCommentId, wantReply, comment_status, nCurrentPage, objSortDir);                        
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = "The user is not authorized to view these comments";
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = "The suppied parameters are invalid";
                }
            }
            catch (Exception ex)
            {
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in getting replies for comment";
                Logger.Write(Severity.ERROR, ex.ToString(),"GetReplies_SubClient");
            }
            return operationResponse;
        }

        /// <summary>
        /// Lists comments of a subclient-file discussion. Subclient access gates it, and the
        /// header-derived sort order becomes the bool argument of RetrieveComments.
        /// </summary>
        [HttpGet("SubClient/{subclientId}/file/{fileGuid}/Discussion/{discussionId}/Comments")]
        public IActionResult GetComments_SubClient(string subclientId,string fileGuid, string discussionId)
        {
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentsOperationResp operationResponse = new ApiMsg.CommentsOperationResp();
            operationResponse.error = new ApiMsg.GenericResp();
            
            try
            {
                int iDiscussionId = 0, iSubclientId = 0, nDepth = 0;
                // Only the discussion and subclient ids are parsed; the guid must be present but
                // is not passed on.
                if (!String.IsNullOrWhiteSpace(discussionId) && Int32.TryParse(discussionId, out iDiscussionId) && !String.IsNullOrWhiteSpace(fileGuid) && !String.IsNullOrWhiteSpace(subclientId) && Int32.TryParse(subclientId, out iSubclientId))
                {
                    var cvClient = new CVClient();
                    if (cvClient.IsSubclientAccessible(iSubclientId) && LoggedInUserId > 0)
                    {
                        int comment_status = 0;
                        int nCurrentPage = 0;
                        AppMsg.SortDirection objSortDir = AppMsg.SortDirection.DESCENDING;
                        objHandlerDiscussion.GetCommentAPIHeaders(ref comment_status, ref nCurrentPage, ref nDepth, ref objSortDir);                        
                        // true is sent when sort order stays DESCENDING; the third header slot
                        // arrives as nDepth.
                        operationResponse = objHandlerDiscussion.RetrieveComments(iDiscussionId, objSortDir == AppMsg.SortDirection.DESCENDING, nDepth, comment_status, nCurrentPage);
                    }
                    else
                    {
                        operationResponse.error.errorCode = 403;
                        operationResponse.error.errorMessage = "The user is not authorized to view these comments";
                    }
                }
                else
                {
                    operationResponse.error.errorCode = 400;
                    operationResponse.error.errorMessage = "The suppied parameters are invalid";
                }
            }
            catch (Exception ex)
            {
                operationResponse.error.errorCode = 500;
                operationResponse.error.errorMessage = "Error in getting comments for discussion";
                Logger.Write(Severity.ERROR, ex.ToString(),"GetComments_SubClient");
            }
            if (operationResponse != null && operationResponse.iserrorSet && operationResponse.error.iserrorCodeSet && operationResponse.error.errorCode != 0)
            {
                if (!String.IsNullOrEmpty(operationResponse.error.errorMessage))
                {
                    Logger.Write(Severity.ERROR, operationResponse.error.errorMessage, "GetComments_SubClient");
                }
                else
                {
                    Logger.Write(Severity.ERROR, string.Format("Exception occured with error code :: {0}", operationResponse.error.errorCode), "GetComments_SubClient");
                }
                return StatusCode(operationResponse.error.errorCode,operationResponse);
            }

            return Ok(operationResponse);
        }
        #endregion

        #region Comments Native API

        /// <summary>
        /// Answers 200 with the handler's boolean as the body. There is no input or user check in
        /// this method.
        /// </summary>
        [HttpGet("Discussion/Enabled")]
        public IActionResult IsDiscussionEnabled()
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for GET IsDiscussionEnabled","IsDiscussionEnabled");
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            bool bIsDiscussionEnabled = objHandlerDiscussion.IsDiscussionEnabled();

            return Ok(bIsDiscussionEnabled);
        }

        /// <summary>
        /// Reads entityType, entityGUID and depth with the generic GetConvertParameter overload,
        /// whose second argument is this method's name. All three strings go to the handler
        /// unparsed. The result is returned through Ok, so any error travels only inside the body
        /// with status 200.
        /// </summary>
        [HttpGet("Discussion")]
        public IActionResult GetDiscussionByEntity()
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for GET IsDiscussionEnabled", "GetDiscussionByEntity");
            string strEntityType = GetConvertParameter<string>("entityType", "GetDiscussionByEntity");
            string strEntityGUID = GetConvertParameter<string>("entityGUID", "GetDiscussionByEntity");
            string strDepth = GetConvertParameter<string>("depth", "GetDiscussionByEntity");
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            // Parsing, validation and access decisions for this route happen inside
            // GetDiscussionByEntity_CommentsAPI rather than in the controller.
            ApiMsg.DiscussionOperationResp objResp = objHandlerDiscussion.GetDiscussionByEntity_CommentsAPI(strEntityType, strEntityGUID, strDepth);
            return Ok(objResp);
        }

        /// <summary>
        /// Hands the request body to CreateDiscussion_CommentsAPI and returns its response through
        /// Ok, whatever its error content.
        /// </summary>
        [HttpPost("Discussion")]
        public IActionResult CreateDiscussion([FromBody]ApiMsg.Discussion request)
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for POST CreateDiscussion", "CreateDiscussion");
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp objResp = objHandlerDiscussion.CreateDiscussion_CommentsAPI(request);
            return Ok(objResp);
        }

        /// <summary>
        /// Passes the raw discussionId and depth strings to GetDiscussion_CommentsAPI; any
        /// validation is left to the handler.
        /// </summary>
        [HttpGet("Discussion/{discussionId}")]
        public IActionResult GetDiscussion(string discussionId)
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for GET Discussion", "GetDiscussion");
            string depth = GetConvertParameter<string>("depth", "GetDiscussion");
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp objResponse = objHandlerDiscussion.GetDiscussion_CommentsAPI(discussionId, depth);
            return Ok(objResponse);
        }

        /// <summary>
        /// Deletes through DeleteDiscussion_CommentsAPI with the unparsed route id and returns the
        /// handler's response through Ok.
        /// </summary>
        [HttpDelete("Discussion/{discussionId}")]
        public IActionResult DeleteDiscussion(string discussionId)
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for DELETE Discussion", "DeleteDiscussion");
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.DiscussionOperationResp objResponse = objHandlerDiscussion.DeleteDiscussion_CommentsAPI(discussionId);
            return Ok(objResponse);
        }

        /// <summary>
        /// Adds a comment through AddComment_CommentsAPI. Both the raw discussion id and the full
        /// body are passed, and the result goes back through Ok.
        /// </summary>
        [HttpPost("Discussion/{discussionId}/Comment")]
        public IActionResult AddComment(string discussionId, [FromBody] ApiMsg.Comment comment)
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for POST Discussion", "AddComment");
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp objResponse = objHandlerDiscussion.AddComment_CommentsAPI(discussionId,comment);
            return Ok(objResponse);
        }

        /// <summary>
        /// Edits through EditComment_CommentsAPI, which receives both raw ids and the whole Comment
        /// body, not only its content.
        /// </summary>
        [HttpPut("Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult EditComment(string discussionId,string commentId, [FromBody] ApiMsg.Comment comment)
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for PUT Discussion", "EditComment");
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp objResponse = objHandlerDiscussion.EditComment_CommentsAPI(discussionId,commentId ,comment);
            return Ok(objResponse);
        }

        /// <summary>
        /// Reads one comment through GetComment_CommentsAPI with both ids still as strings.
        /// </summary>
        [HttpGet("Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult GetComment(string discussionId, string commentId)
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for GET Comment", "GetComment");
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp objResponse = objHandlerDiscussion.GetComment_CommentsAPI(discussionId, commentId);
            return Ok(objResponse);
        }

        /// <summary>
        /// Deletes one comment through DeleteComment_CommentsAPI and returns its response through
        /// Ok.
        /// </summary>
        [HttpDelete("Discussion/{discussionId}/Comment/{commentId}")]
        public IActionResult DeleteComment(string discussionId, string commentId)
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for GET Comment", "DeleteComment");
            CVWebHandlerDiscussion objHandlerDiscussion = new CVWebHandlerDiscussion();
            ApiMsg.CommentOperationResp objResponse = objHandlerDiscussion.DeleteComment_CommentsAPI(discussionId, commentId);
            return Ok(objResponse);
        }

        /// <summary>
        /// Chooses between a comment tree and a replies listing. If reading depth throws
        /// ParameterException, the catch switches to GetReplies_CommentsAPI. The catch also wraps
        /// the tree call, so a ParameterException raised there ends up on the replies path too.
        /// </summary>
        [HttpGet("Discussion/{discussionId}/Comment/{commentId}/Replies")]
        public IActionResult GetCommentTree(string discussionId, string commentId)
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for GET CommentTree", "GetCommentTree");
            try
            {
                string depth = GetConvertParameter<string>("depth", "GetCommentTree");
                // Logged only after depth was read without an exception; the tree call follows.
                Logger.Write(Severity.INFORMATION, "Hidden parameter depth is present, hence getting CommentTree", "GetCommentTree");
                return Ok(new CVWebHandlerDiscussion().GetCommentTree_CommentsAPI(discussionId, commentId, depth));
            }
            catch (ParameterException)
            {
                // This path is taken on ParameterException; the replies call receives no depth.
                Logger.Write(Severity.INFORMATION, "Hidden parameter depth is not present, hence getting Replies", "GetCommentTree");
                return Ok(new CVWebHandlerDiscussion().GetReplies_CommentsAPI(discussionId, commentId));
            }
        }

        /// <summary>
        /// Lists a discussion's comments through GetComments_CommentsAPI with the raw id and
        /// returns the result through Ok.
        /// </summary>
        [HttpGet("Discussion/{discussionId}/Comments")]
        public IActionResult GetComments(string discussionId)
        {
            Logger.Write(Severity.INFORMATION, "Processing input request for GET CommentTree", "GetComments");
            return Ok(new CVWebHandlerDiscussion().GetComments_CommentsAPI(discussionId));
        }

        #endregion
    }
}
