/*
 * Maps shared-folder and share-access endpoints onto a ShareHandler, returning each handler result
 * in a 200 Ok response. Most folder operations are reachable two ways: a route carrying the folder
 * id in the path, which calls a handler overload taking the id and the body, and a POST route
 * taking everything from the body. Ids arrive as uint and are cast to int before most handler
 * calls.
 */
using System;
using AppMsg;
using GALLANIX.WebServer.Handlers.Edge;
using Microsoft.AspNetCore.Mvc;

namespace GALLANIX.WebServer.Controllers
{
    public class ShareController : CVControllerBase
    {
        /// <summary>
        /// Created once per controller instance; GetSharesOnContentStore and GetLongUrl create
        /// their own handler instead.
        /// </summary>
        private ShareHandler shareHandler { get; }

        public ShareController(IServiceProvider provider) : base(provider)
        {
            this.shareHandler = new ShareHandler();
        }

        [HttpPost("GetSharedFolders")]
        public IActionResult GetShares([FromBody]GetSharedFoldersReq req)
        {
            return Ok(this.shareHandler.GetSharedFolders(req));
        }

        [HttpGet("ShareFolder")]
        public IActionResult GetShares([FromQuery]uint shareId, [FromQuery]string shareType, [FromQuery]string propertyLevel)
        {
            // The cast to int is unchecked by default, so an id above int.MaxValue wraps; for
            // example, 4294967295 becomes -1.
            return Ok(this.shareHandler.GetShares((int)shareId, shareType, propertyLevel));
        }

        [HttpGet("ShareFolder/{shareFolderName}")]
        public IActionResult GetShares(string shareFolderName, [FromQuery]uint shareFolderId = 0)
        {
            ListPropertyLevels propertyLevel = ListPropertyLevels.listPropTypeNone;
            try
            {
                //following paratmeter is optional. Hence it should not throw exception if the user does not provide it.
                 propertyLevel = this.GetConvertParameter<ListPropertyLevels>("propertyLevel", nameof(GetShares));
            }
            catch { }
            // shareFolderId defaults to 0 when the query does not supply it and is then cast to
            // int like the other ids.
            return Ok(this.shareHandler.GetShares(shareFolderName, (int)shareFolderId, propertyLevel));
        }

        /// <summary>
        /// The PUT and POST routes bind to one action, so both create a share from the same body
        /// type.
        /// </summary>
        [HttpPut("ShareFolder")]
        [HttpPost("CreateShareFolder")]
        public IActionResult CreateShare([FromBody]CreateShareFolderReq req)
        {
            return Ok(this.shareHandler.CreateShare(req));
        }

        [HttpPut("ShareFolder/{shareFolderId}")]
        public IActionResult UpdateShare(uint shareFolderId, [FromBody]UpdateSharedFolderReq req)
        {
            return Ok(this.shareHandler.UpdateShareProperties((int)shareFolderId, req));
        }

        [HttpPost("UpdateSharedFolder")]
        public IActionResult UpdateSharedFolder([FromBody] UpdateSharedFolderReq req)
        {
            return Ok(this.shareHandler.UpdateShareProperties(req));
        }

        [HttpDelete("ShareFolder/{shareFolderId}")]
        public IActionResult DeleteShare(uint shareFolderId)
        {
            return Ok(this.shareHandler.DeleteShare((int)shareFolderId));
        }

        [HttpPost("DeleteSharedFolder")]
        public IActionResult DeleteShare([FromBody] DeleteSharedFolderReq req)
        {
            return Ok(this.shareHandler.DeleteShare(req));
        }

        [HttpPut("ShareFolder/{shareFolderId}/ExcludeUsers")]
        public IActionResult ExcludeUsersFromShareFolder(uint shareFolderId, [FromBody]ExcludeUsersFromShareFolderReq req)
        {
            return Ok(this.shareHandler.ExcludeUsersFromShareFolder((int)shareFolderId, req));
        }
        
        [HttpPost("ExcludeUsersFromShareFolder")]
        public IActionResult ExcludeUsersFromShareFolder([FromBody] ExcludeUsersFromShareFolderReq req)
        {
            return Ok(this.shareHandler.ExcludeUsersFromShareFolder(req));
        }

        [HttpPost("ShareFolder/{shareFolderId}/ReShare")]
        public IActionResult ReShareSharedFolder(uint shareFolderId, [FromBody]ReShareSharedFolderReq req)
        {
            return Ok(this.shareHandler.ReShareSharedFolder((int)shareFolderId, req));
        }

        [HttpPost("ReShareSharedFolder")]
        public IActionResult ReShareSharedFolder([FromBody] ReShareSharedFolderReq req)
        {
            return Ok(this.shareHandler.ReShareSharedFolder(req));
        }

        [HttpGet("ShareFolder/{shareFolderId}/Status")]
        [HttpGet("ShareFolderStatus/{shareFolderId}")]
        public IActionResult GetShareFolderStatus(uint shareFolderId)
        {
            return Ok(this.shareHandler.GetShareFolderStatus((int)shareFolderId));
        }

        [HttpPost("ShareFolder/{shareFolderId}/Token")]
        public IActionResult AuthenticateShare(uint shareFolderId, [FromBody]string password)
        {
            // The password is bound from the body as a plain string; null, empty or
            // whitespace-only values throw a ParameterException before the handler is called.
            if(string.IsNullOrWhiteSpace(password))
            {
                throw new ParameterException("Password not provided in the request body.", nameof(AuthenticateShare), 157);
            }
            return Ok(this.shareHandler.AuthenticateShare((int)shareFolderId, password));
        }

        [HttpPost("share/{shareId}/invite")]
        public IActionResult RequestAccessOnShare(uint shareId)
        {
           // Takes only the share id; nothing else from the request is passed on.
           return Ok(shareHandler.RequestAccessOnShare((int) shareId));
        }

        [HttpPost("share/{shareId}/invite/user/{userId}")]
        public IActionResult UpdateAccessRequestOnShare(uint shareId, uint userId, [FromQuery]string operation, [FromQuery]string sharePermission)
        {
            // Passes the uint ids through without the int cast used elsewhere, along with the
            // operation and permission strings from the query.
            return Ok(shareHandler.UpdateAccessRequestOnShare(shareId, userId, operation, sharePermission));
        }

        [HttpGet("share/{shareId}/invites")]
        public IActionResult GetPendingInvitesOnShare(uint shareId)
        {
            return Ok(shareHandler.GetPendingInvitesOnShare(shareId));
        }

        //no missing input verification is done at webServer level
        //let CS handle this scenario
        [HttpPost("drive/file/{fileId}/action/share")]
        [HttpPost("contentstore/file/{fileId}/action/share")]
        public IActionResult ShareFileOnDrive(string fileId, [FromBody]ShareInfo shareInfo)
        {
            // Passes an empty string as the third handler argument, with the file id taken from
            // the route.
            return Ok(this.shareHandler.ShareFileOnDrive(shareInfo, fileId, ""));
        }

        [HttpPost("drive/action/share")]
        [HttpPost("contentstore/action/share")]
        public IActionResult ShareFileOnDriveByPath([FromBody]ShareInfo shareInfo)
        {
            return Ok(this.shareHandler.ShareFileOnDriveByPath(shareInfo));
        }

        [HttpGet("contentstore/share")]
        public IActionResult GetSharesOnContentStore()
        {
            // Both values are read as optional parameters; a request without them sends shareId 0
            // and an empty content store type.
            int shareId = this.GetConvertParameter<int>("shareId", 0, nameof(GetSharesOnContentStore));
            string contentStoreType = this.GetConvertParameter<string>("contentStoreType", string.Empty, nameof(GetSharesOnContentStore));
            return this.Ok(new ShareHandler().GetSharesOnContentStore(shareId, contentStoreType));
        }

        [HttpGet("CommServ/LongUrl/{url}")]
        public IActionResult GetLongUrl(string url)
        {
            // The url value is taken from a single route segment and passed to the handler as is.
            return Ok(new ShareHandler().GetLongUrl(url));
        }

    }
}
