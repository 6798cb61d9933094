/*
 * Exposes tag reading, insertion, deletion, common-tag lookup and search suggestions over HTTP for
 * drive and contentstore files, including share and public-share variants. Each action forwards
 * its route and body values unchanged to one TagsHandler and wraps whatever comes back in a 200
 * OK. Many routes collapse onto the same handler method, so the handler often cannot tell which
 * store or share kind the request used.
 */
using com.obrotro.cv.IMWSDataContract;
using GALLANIX.Web.Business;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Handlers.Edge;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
namespace GALLANIX.WebServer.Controllers
{
    public class TagsController : CVControllerBase
    {
        #region Properties

        /// <summary>
        /// Assigned once in the constructor. Each controller instance gets its own handler, and
        /// ASP.NET Core creates controller instances per request by default.
        /// </summary>
        private TagsHandler tagsHandler { get; }

        #endregion
        public TagsController(IServiceProvider provider) : base(provider)
        {
            // Built directly rather than resolved from the service provider, so it takes no
            // injected dependencies.
            tagsHandler = new TagsHandler();
        }

        #region Get FileTags APIs
        /// <summary>
        /// Success or failure carried inside the handler's result still yields HTTP 200. Only an
        /// exception from the handler changes the status.
        /// </summary>
        [HttpGet("drive/file/{fileId}/tags")]
        public IActionResult GetFileTags(string fileId)
        {
            return Ok(tagsHandler.GetFileTags(fileId));
        }

        [HttpGet("contentstore/file/{fileId}/tags")]
        public IActionResult GetFileTagsOnContentStore(string fileId)
        {
            return Ok(tagsHandler.GetFileTagsOnContentStore(fileId));
        }
        /// <summary>
        /// Both shareId and fileId are bound from route segments by name.
        /// </summary>
        [HttpGet("drive/share/{shareId}/file/{fileId}/tags")]
        public IActionResult GetFileTagsOnDriveShare(string shareId, string fileId)
        {
            return Ok(tagsHandler.GetFileTagsOnDriveShare(shareId, fileId));
        }
        /// <summary>
        /// Public-share routes call their own handler methods, separate from the plain share ones.
        /// </summary>
        [HttpGet("drive/publicshare/{shareId}/file/{fileId}/tags")]
        public IActionResult GetFileTagsOnDrivePublicShare(string shareId, string fileId)
        {
            return Ok(tagsHandler.GetFileTagsOnDrivePublicShare(shareId, fileId));
        }
        [HttpGet("contentstore/share/{shareId}/file/{fileId}/tags")]
        public IActionResult GetFileTagsOnContentStoreShare(string shareId, string fileId)
        {
            return Ok(tagsHandler.GetFileTagsOnContentStoreShare(shareId, fileId));
        }
        [HttpGet("contentstore/publicshare/{shareId}/file/{fileId}/tags")]
        public IActionResult GetFileTagsOnContentStorePublicShare(string shareId, string fileId)
        {
            return Ok(tagsHandler.GetFileTagsOnContentStorePublicShare(shareId, fileId));
        }

        #endregion

        #region Insert Tags APIs

        /// <summary>
        /// With [FromBody] on a string, the whole request body must deserialize to a single string
        /// value, not an object or array.
        /// </summary>
        [HttpPost("drive/file/{fileId}/tags")]
        public IActionResult InsertTagsOnDrive(string fileId, [FromBody] string tags)
        {
            return Ok(tagsHandler.InsertTagsOnDrive(fileId, tags));
        }
        /// <summary>
        /// The parameter order differs from the route order. Binding works by name, so this is
        /// harmless, but the handler receives fileId, tags, shareId in that order.
        /// </summary>
        [HttpPost("drive/share/{shareId}/file/{fileId}/tags")]
        public IActionResult InsertTagsOnDriveShare(string fileId, [FromBody] string tags, string shareId)
        {
            return Ok(tagsHandler.InsertTagsOnDriveShare(fileId, tags, shareId));
        }
        [HttpPost("contentstore/file/{fileId}/tags")]
        public IActionResult InsertTagsOnContentStore(string fileId, [FromBody] string tags)
        {
            return Ok(tagsHandler.InsertTagsOnContentStore(fileId, tags));
        }
        [HttpPost("contentstore/share/{shareId}/file/{fileId}/tags")]
        public IActionResult InsertTagsOnContentStoreShare(string fileId, [FromBody] string tags, string shareId)
        {
            return Ok(tagsHandler.InsertTagsOnContentStoreShare(fileId, tags, shareId));
        }
        /// <summary>
        /// Overloads the earlier InsertTagsOnDrive by parameter type. The distinct routes decide
        /// which one runs, and this one takes a structured TagsReq instead of a plain string.
        /// </summary>
        [HttpPost("drive/tags")]
        public IActionResult InsertTagsOnDrive([FromBody] ApiMsg.TagsReq tagsReq)
        {
            return Ok(tagsHandler.InsertTagsOnDrive(tagsReq));
        }
        [HttpPost("drive/share/{shareId}/tags")]
        public IActionResult InsertTagsOnDriveShare([FromBody] ApiMsg.TagsReq tagsReq, string shareId)
        {
            return Ok(tagsHandler.InsertTagsOnDriveShare(tagsReq, shareId));
        }
        [HttpPost("contentstore/tags")]
        public IActionResult InsertTagsOnContentStore([FromBody] ApiMsg.TagsReq tagsReq)
        {
            return Ok(tagsHandler.InsertTagsOnContentStore(tagsReq));
        }
        [HttpPost("contentstore/share/{shareId}/tags")]
        public IActionResult InsertTagsOnContentStoreShare([FromBody] ApiMsg.TagsReq tagsReq, string shareId)
        {
            return Ok(tagsHandler.InsertTagsOnContentStoreShare(tagsReq, shareId));
        }

        #endregion

        #region Delete Tags APIs

        /// <summary>
        /// Both the DELETE verb and a POST to the /remove path reach this action with the same
        /// TagsReq body binding.
        /// </summary>
        [HttpDelete("drive/tags")]
        [HttpPost("drive/tags/remove")]
        public IActionResult DeleteTagsOnDrive([FromBody] ApiMsg.TagsReq tagsReq)
        {
            return Ok(tagsHandler.DeleteTagsOnDrive(tagsReq));
        }
        [HttpDelete("drive/share/{shareId}/tags")]
        [HttpPost("drive/share/{shareId}/tags/remove")]
        public IActionResult DeleteTagsOnDriveShare([FromBody] ApiMsg.TagsReq tagsReq, string shareId)
        {
            return Ok(tagsHandler.DeleteTagsOnDriveShare(tagsReq, shareId));
        }
        [HttpDelete("contentstore/tags")]
        [HttpPost("contentstore/tags/remove")]
        public IActionResult DeleteTagsOnContentStore([FromBody] ApiMsg.TagsReq tagsReq)
        {
            return Ok(tagsHandler.DeleteTagsOnContentStore(tagsReq));
        }
        [HttpDelete("contentstore/share/{shareId}/tags")]
        [HttpPost("contentstore/share/{shareId}/tags/remove")]
        public IActionResult DeleteTagsOnContentStoreShare([FromBody] ApiMsg.TagsReq tagsReq, string shareId)
        {
            return Ok(tagsHandler.DeleteTagsOnContentStoreShare(tagsReq, shareId));
        }

        #endregion

        #region Get Common Tags APIs
        /// <summary>
        /// The drive and contentstore routes call the same handler method with only the body, so
        /// the store prefix is lost.
        /// </summary>
        [HttpPost("drive/tags/common")]
        [HttpPost("contentstore/tags/common")]
        public IActionResult GetCommonTags([FromBody] ApiMsg.TagsReq tagsReq)
        {
            return Ok(tagsHandler.GetCommonTags(tagsReq));
        }
        /// <summary>
        /// Four routes covering share and public share for both stores end in one call. Only
        /// shareId and the body reach the handler.
        /// </summary>
        [HttpPost("drive/share/{shareId}/tags/common")]
        [HttpPost("drive/publicshare/{shareId}/tags/common")]
        [HttpPost("contentstore/share/{shareId}/tags/common")]
        [HttpPost("contentstore/publicshare/{shareId}/tags/common")]
        public IActionResult GetCommonTagsShare([FromBody] ApiMsg.TagsReq tagsReq, string shareId)
        {
            return Ok(tagsHandler.GetCommonTagsShare(tagsReq, shareId));
        }

        #endregion

        #region Get SearchSuggestion in Tags svc APIs
        /// <summary>
        /// The query comes from a single route segment, so it cannot contain an unencoded '/'. Both
        /// prefixes reach the drive-named handler method.
        /// </summary>
        [HttpGet("drive/tags/searchsuggestion/{query}")]
        [HttpGet("contentstore/tags/searchsuggestion/{query}")]
        public IActionResult GetSearchSuggestionForTagsOnDrive(string query)
        {
            return Ok(tagsHandler.GetSearchSuggestionForTagsOnDrive(query));
        }

        #endregion
    }
}
