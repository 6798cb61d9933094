using System;
using DM2ContentCommon;
using DM2ContentIndexingMsg;
using ApiMsg;
using GALLANIX.WebServer.Handlers.Edge;
using Microsoft.AspNetCore.Mvc;
using IMWSDataContract;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// Each action forwards its route and query values unchanged to one MetaDataHandler method and
    /// wraps the result in a 200 response; no action in this class checks ids, paths or bodies
    /// itself, so validation, not-found and access rules all come from the handler.
    /// </summary>
    public class MetaDataController : CVControllerBase
    {
        /// <summary>
        /// Gets the Metadata Handler for this controller.
        /// </summary>
        /// <value>The metaDataHandler.</value>
        private MetaDataHandler metaDataHandler
        {
            // Get-only auto property, so it can be assigned only in the constructor; every action
            // then uses the same handler instance for the life of this controller.
            get;
        }

        /// <summary>
        /// The provider is passed to the base class only; the handler is created directly here
        /// instead of being resolved from the provider, so replacing it means changing this
        /// constructor.
        /// </summary>
        public MetaDataController(IServiceProvider provider) : base(provider)
        {
            // Assigned before any action can run, so actions never see a null handler.
            this.metaDataHandler = new MetaDataHandler();
        }

        #region File Ids
        /// <summary>
        /// Gets the file meta data on the drive.
        /// </summary>
        /// <returns>The file meta data on drive.</returns>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("drive/file/{fileId}")]
        public IActionResult GetFileMetaDataOnDrive(string fileId)
        {
            // Whatever the handler returns, including null, is sent with status 200, because Ok
            // wraps the value without inspecting it.
            return Ok(metaDataHandler.GetFileMetaDataOnDrive(fileId));
        }

        /// <summary>
        /// Gets the file version meta data on the drive.
        /// </summary>
        /// <returns>The file version meta data on drive.</returns>
        /// <param name="versionId">Syseng file version identifier.</param>
        [HttpGet("drive/file/version/{versionId}")]
        public IActionResult GetFileVersionMetaDataOnDrive(string versionId)
        {
            // The version id is a separate route segment after "version/", so the literal
            // "version" segment keeps this route apart from drive/file/{fileId}.
            return Ok(metaDataHandler.GetFileVersionMetaDataOnDrive(versionId));
        }

        /// <summary>
        /// Gets the file meta data on the drive by path.
        /// </summary>
        /// <returns>The file meta data on drive.</returns>
        /// <param name="path">File path.</param>
        [HttpGet("drive/action/metadata")]
        public IActionResult GetFileMetaDataOnDriveByPath([FromQuery] string path)

        {
            // The path comes from the query string; when the parameter is absent it binds as null,
            // and the handler decides what a null or empty path means.
            return Ok(metaDataHandler.GetFileMetaDataOnDriveByPath(path));
        }

        /// <summary>
        /// Gets the file meta data on content store.
        /// </summary>
        /// <returns>The file meta data on content store.</returns>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("contentstore/file/{fileId}")]
        public IActionResult GetFileMetaDataOnContentStore(string fileId)
        {
            // Same shape as the drive lookup by id, with the content store as the source.
            return Ok(metaDataHandler.GetFileMetaDataOnContentStore(fileId));
        }

        /// <summary>
        /// Gets the file version meta data on the content store.
        /// </summary>
        /// <returns>The file version meta data on content store.</returns>
        /// <param name="versionId">Syseng file version identifier.</param>
        [HttpGet("contentstore/file/version/{versionId}")]
        public IActionResult GetFileVersionMetaDataOnContentStore(string versionId)
        {
            // Mirrors the drive version route; keep the two in step when the route pattern
            // changes.
            return Ok(metaDataHandler.GetFileVersionMetaDataOnContentStore(versionId));
        }

        /// <summary>
        /// Gets the file meta data on content store by path.
        /// </summary>
        /// <returns>The file meta data on content store.</returns>
        /// <param name="path">File path.</param>
        [HttpGet("contentstore/action/metadata")]
        public IActionResult GetFileMetaDataOnContentStoreByPath([FromQuery] string path)

        {
            // Path is read from the query string; a missing parameter reaches the handler as null.
            return Ok(metaDataHandler.GetFileMetaDataOnContentStoreByPath(path));
        }


        /// <summary>
        /// Gets the file meta data on the drive share.
        /// </summary>
        /// <returns>The file meta data on drive share.</returns>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("drive/share/{shareId}/file/{fileId}")]
        public IActionResult GetFileMetaDataOnDriveShare(string shareId, string fileId)
        {
            // Both shareId and fileId are route segments, so neither can be empty when this action
            // is reached.
            return Ok(metaDataHandler.GetFileMetaDataOnDriveShare(shareId, fileId));
        }

        /// <summary>
        /// Gets the file version meta data on the drive share.
        /// </summary>
        /// <returns>The file version meta data on drive share.</returns>
        /// <param name="versionId">Syseng file version identifier.</param>
        [HttpGet("drive/share/{shareId}/file/version/{versionId}")]
        public IActionResult GetFileVersionMetaDataOnDriveShare(string shareId, string versionId)
        {
            // Route order matters only to the reader here: the literal "version" segment separates
            // this from the share file route by id.
            return Ok(metaDataHandler.GetFileVersionMetaDataOnDriveShare(shareId, versionId));
        }


        /// <summary>
        /// Gets the file meta data on the drive public share.
        /// </summary>
        /// <returns>The file meta data on drive public share.</returns>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("drive/publicshare/{shareId}/file/{fileId}")]
        public IActionResult GetFileMetaDataOnDrivePublicShare(string shareId, string fileId)
        {
            // Public share variant; same argument order as the private share call, shareId first.
            return Ok(metaDataHandler.GetFileMetaDataOnDrivePublicShare(shareId, fileId));
        }

        /// <summary>
        /// Gets the file version meta data on the drive public share.
        /// </summary>
        /// <returns>The file version meta data on drive public share.</returns>
        /// <param name="versionId">Syseng file version identifier.</param>
        [HttpGet("drive/publicshare/{shareId}/file/version/{versionId}")]
        public IActionResult GetFileVersionMetaDataOnDrivePublicShare(string shareId, string versionId)
        {
            // Public share version lookup; shareId is passed first, then versionId, matching the
            // other share calls.
            return Ok(metaDataHandler.GetFileVersionMetaDataOnDrivePublicShare(shareId, versionId));
        }

        /// <summary>
        /// Gets the file meta data on the drive share by path.
        /// </summary>
        /// <returns>The file meta data on drive share.</returns>
        /// <param name="shareId">Share identifier.</param>
        /// <param name="path">File path.</param>
        [HttpGet("drive/share/{shareId}/action/metadata")]
        public IActionResult GetFileMetaDataOnDriveShareByPath(string shareId, [FromQuery] string path)

        {
            // shareId comes from the route and path from the query string.
            return Ok(metaDataHandler.GetFileMetaDataOnDriveShareByPath(shareId, path));
        }

        /// <summary>
        /// Gets the file meta data on the drive public share by path.
        /// </summary>
        /// <returns>The file meta data on drive public share.</returns>
        /// <param name="shareId">Public Share identifier.</param>
        /// <param name="path">File path.</param>
        [HttpGet("drive/publicshare/{shareId}/action/metadata")]
        public IActionResult GetFileMetaDataOnDrivePublicShareByPath(string shareId, [FromQuery] string path)

        {
            // Public share lookup by path; shareId from the route, path from the query string.
            return Ok(metaDataHandler.GetFileMetaDataOnDrivePublicShareByPath(shareId, path));
        }



        /// <summary>
        /// Gets the file meta data on content store share.
        /// </summary>
        /// <returns>The file meta data on content store share.</returns>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("contentstore/share/{shareId}/file/{fileId}")]
        public IActionResult GetFileMetaDataOnContentStoreShare(string shareId, string fileId)
        {
            // Content store share lookup by id; both values come from the route.
            return Ok(metaDataHandler.GetFileMetaDataOnContentStoreShare(shareId, fileId));
        }

        /// <summary>
        /// Gets the file version meta data on the content store share.
        /// </summary>
        /// <returns>The file version meta data on content store share.</returns>
        /// <param name="versionId">Syseng file version identifier.</param>
        [HttpGet("contentstore/share/{shareId}/file/version/{versionId}")]
        public IActionResult GetFileVersionMetaDataOnContentStoreShare(string shareId, string versionId)
        {
            // Content store share version lookup; shareId first, then versionId.
            return Ok(metaDataHandler.GetFileVersionMetaDataOnContentStoreShare(shareId, versionId));
        }



        /// <summary>
        /// Gets the file meta data on content store public share.
        /// </summary>
        /// <returns>The file meta data on content store public share.</returns>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("contentstore/publicshare/{shareId}/file/{fileId}")]
        public IActionResult GetFileMetaDataOnContentStorePublicShare(string shareId, string fileId)
        {
            // Content store public share lookup by id.
            return Ok(metaDataHandler.GetFileMetaDataOnContentStorePublicShare(shareId, fileId));
        }

        /// <summary>
        /// Gets the file version meta data on the content store pubic share.
        /// </summary>
        /// <returns>The file version meta data on content store pubic share.</returns>
        /// <param name="versionId">Syseng file version identifier.</param>
        [HttpGet("contentstore/publicshare/{shareId}/file/version/{versionId}")]
        public IActionResult GetFileVersionMetaDataOnContentStorePublicShare(string shareId, string versionId)
        {
            // Content store public share version lookup; shareId first, then versionId.
            return Ok(metaDataHandler.GetFileVersionMetaDataOnContentStorePublicShare(shareId, versionId));
        }


        /// <summary>
        /// Gets the file meta data on content store share by path.
        /// </summary>
        /// <returns>The file meta data on content store share.</returns>
        /// <param name="path">File path.</param>
        [HttpGet("contentstore/share/{shareId}/action/metadata")]
        public IActionResult GetFileMetaDataOnContentStoreShareByPath(string shareId, string path)

        {
            // path has no [FromQuery] here, unlike its siblings; as a simple string not in the
            // route template, MVC still binds it from the query string by default.
            return Ok(metaDataHandler.GetFileMetaDataOnContentStoreShareByPath(shareId, path));
        }

        /// <summary>
        /// Gets the file meta data on content store public share by path.
        /// </summary>
        /// <returns>The file meta data on content store public share.</returns>
        /// <param name="path">File path.</param>
        [HttpGet("contentstore/publicshare/{shareId}/action/metadata")]
        public IActionResult GetFileMetaDataOnContentStorePublicShareByPath(string shareId, [FromQuery] string path)

        {
            // Public share content store lookup by path; path is read from the query string.
            return Ok(metaDataHandler.GetFileMetaDataOnContentStorePublicShareByPath(shareId, path));
        }


        /// <summary>
        /// Gets the File version details for a given File identifier on drive.
        /// </summary>
        /// <returns>The file versions information.</returns>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("drive/file/{fileId}/versions")]
        public IActionResult GetFileVersionsByIdOnDrive(string fileId)
        {
            // The "versions" suffix after the file id separates this list route from the single
            // file lookup on drive/file/{fileId}.
            return Ok(metaDataHandler.GetFileVersionsByIdOnDrive(fileId));
        }

        /// <summary>
        /// Gets the File version details for a given file on Share.
        /// </summary>
        /// <returns>The file versions information.</returns>
        /// <param name="shareId">Syseng Share identifier.</param>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("drive/share/{shareId}/file/{fileId}/versions")]
        public IActionResult GetFileVersionsOnDriveShare(string shareId, string fileId)
        {
            // Lists versions of a file in a drive share; shareId first, then fileId.
            return Ok(metaDataHandler.GetFileVersionsOnDriveShare(shareId, fileId));
        }

        /// <summary>
        /// Gets the File version details for a given file on Public Share.
        /// </summary>
        /// <returns>The file versions information.</returns>
        /// <param name="shareId">Syseng Share identifier.</param>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("drive/publicshare/{shareId}/file/{fileId}/versions")]
        public IActionResult GetFileVersionsOnDrivePublicShare(string shareId, string fileId)
        {
            // Lists versions of a file in a drive public share.
            return Ok(metaDataHandler.GetFileVersionsOnDrivePublicShare(shareId, fileId));
        }

        /// <summary>
        /// Gets the file versions for a given file path on the drive.
        /// </summary>
        /// <returns>The list of  file  versions.</returns>
        /// <param name="path">Path. Path must be in the format "/cabint1/path1/path3/filename.ext". This path must be a valid existing files path (url path encoded)</param>
        [HttpGet("drive/file/versions")]
        public IActionResult GetFileVersionsByPathOnDrive([FromQuery] string path)
        {
            // drive/file/versions has no id segment, so only the literal "versions" separates it
            // from drive/file/{fileId}; attribute routing ranks the literal segment ahead of the
            // parameter, so a file id of "versions" cannot reach the by-id action.
            return Ok(metaDataHandler.GetFileVersionsByPathOnDrive(path));
        }


        /// <summary>
        /// Gets the File version details for a given file path share on Drive. Please specifiy the FCS path appended to a .. (parent folder), cabinet name, and the full path to 
        /// to the folder or document. To search the full content store on Share use an empty "" path name.
        /// </summary>
        /// <param name="shareId">Syseng Share identifier</param>
        /// <param name="path">Path must be in the format "/cabint1/path1/path3/filename.ext". This path must be a valid existing folder path (url path encoded)</param>
        [HttpGet("drive/share/{shareId}/file/versions")]
        public IActionResult GetFileVersionsOnDriveShareByPath(string shareId, [FromQuery] string path)
        {
            // Path is read from the query string; per the summary above, an empty path searches
            // the whole share content, and that handling is left to the handler.
            return Ok(metaDataHandler.GetFileVersionsOnDriveShareByPath(shareId, path));
        }


        /// <summary>
        /// Gets the File version details for a given file path share on Public Share. Use the file path
        /// </summary>
        /// <param name="shareId">Syseng Share identifier</param>
        /// <param name="path">Path must be in the format "/cabint1/path1/path3/filename.ext" (URL escaped string) This path must be a valid existing file path (url path encoded)</param>
        [HttpGet("drive/publicshare/{shareId}/file/versions")]
        public IActionResult GetFileVersionsOnDrivePublicShareByPath(string shareId, [FromQuery] string path)
        {
            // Public share versions by path; shareId from the route, path from the query string.
            return Ok(metaDataHandler.GetFileVersionsOnDrivePublicShareByPath(shareId, path));
        }


        /// <summary>
        /// Gets the File version details for a given file on Content Store.
        /// </summary>
        /// <returns>The list file file versions.</returns>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("contentstore/file/{fileId}/versions")]
        public IActionResult GetFileVersionsByIdOnContentStore(string fileId)
        {
            // Content store versions by file id.
            return Ok(metaDataHandler.GetFileVersionsByIdOnContentStore(fileId));
        }



        /// <summary>
        /// Gets the File version details for a given file share on Content Store.
        /// </summary>
        /// <returns>The file versions information.</returns>
        /// <param name="shareId">Syseng Share identifier.</param>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("contentstore/share/{shareId}/file/{fileId}/versions")]
        public IActionResult GetFileVersionsOnContentStoreShare(string shareId, string fileId)
        {
            // Content store share versions by file id; shareId first, then fileId.
            return Ok(metaDataHandler.GetFileVersionsOnContentStoreShare(shareId, fileId));
        }

        /// <summary>
        /// Gets the File version details for a given file on Public Share Content Store.
        /// </summary>
        /// <returns>The file versions information.</returns>
        /// <param name="shareId">Syseng Share identifier.</param>
        /// <param name="fileId">Syseng file identifier.</param>
        [HttpGet("contentstore/publicshare/{shareId}/file/{fileId}/versions")]
        public IActionResult GetFileVersionsOnContentStorePublicShare(string shareId, string fileId)
        {
            // Content store public share versions by file id.
            return Ok(metaDataHandler.GetFileVersionsOnContentStorePublicShare(shareId, fileId));
        }


        /// <summary>
        /// Gets the File version details for a given file path on Content Store.
        /// </summary>
        /// <returns>The file versions information.</returns>
        /// <param name="path">Path. Path must be in the format "/cabint1/path1/path3/filename.ext". This path must be a valid existing folder path (url path encoded)</param>
        [HttpGet("contentstore/file/versions")]
        public IActionResult GetFileVersionsByPathOnContentStore([FromQuery] string path)
        {
            // Content store versions by path; the literal "versions" segment keeps this apart from
            // contentstore/file/{fileId}.
            return Ok(metaDataHandler.GetFileVersionsByPathOnContentStore(path));
        }


        /// <summary>
        /// Gets the File version details for a given file path on Share Content Store.Please specifiy the FCS path appended to a .. (parent folder), 
        /// cabinet name, and the full path to the folder or document. To search the full content store on Share use an empty "" path name.
        /// </summary>
        /// <param name="shareId">Syseng Share identifier</param>
        /// <param name="path">Path must be in the format "/cabint1/path1/path3/filename.ext". This path must be a valid existing folder path (url path encoded)</param>
        [HttpGet("contentstore/share/{shareId}/file/versions")]
        public IActionResult GetFileVersionsOnContentStoreShareByPath(string shareId, [FromQuery] string path)
        {
            // Content store share versions by path; an empty path is passed through as is.
            return Ok(metaDataHandler.GetFileVersionsOnContentStoreShareByPath(shareId, path));
        }


        /// <summary>
        /// Gets the File version details for a given file path on Public Share Content Store.Please specifiy the FCS path appended to a .. (parent folder), 
        /// cabinet name, and the full path to the folder or document. To search the full content store on Share use an empty "" path name.
        /// </summary>
        /// <param name="shareId">Syseng Share identifier</param>
        /// <param name="path">Path must be in the format "/cabint1/path1/path3/filename.ext". This path must be a valid existing folder path (url path encoded)</param>
        [HttpGet("contentstore/publicshare/{shareId}/file/versions")]
        public IActionResult GetFileVersionsOnContentStorePublicShareByPath(string shareId, [FromQuery] string path)
        {
            // Content store public share versions by path; an empty path is passed through as is.
            return Ok(metaDataHandler.GetFileVersionsOnContentStorePublicShareByPath(shareId, path));
        }

        /// <summary>
        /// Gets the list of contents (Folders, Collections and Documents) on the Drive.
        /// </summary>
        /// <param name="folderId">Syseng folder identifier.</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("drive/folder/{folderId}/action/list")]
        public IActionResult ListFolderContentsOnDrive(string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // POST carries the optional search body; [AllowNull] lets the body be missing, so
            // searchReq may be null and the handler has to treat null as a plain listing.
            return Ok(metaDataHandler.ListFolderContentsOnDrive(folderId, searchReq));
        }

        /// <summary>
        /// Gets the list of contents of the particular Share Location (Folders and Assets).
        /// </summary>
        /// <param name="shareId">Syseng Share identifier.</param>
        /// <param name="folderId">Syseng document folder identifier.</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("drive/share/{shareId}/folder/{folderId}/action/list")]
        public IActionResult ListFolderContentsOnDriveShare(string shareId, string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // searchReq may be null; shareId and folderId come from the route.
            return Ok(metaDataHandler.ListFolderContentsOnDriveShare(shareId, folderId, searchReq));
        }



        /// <summary>
        /// Gets the list of contents of the particular Public Share Location (Folders and Assets).
        /// </summary>
        /// <param name="shareId">Syseng Share identifier.</param>
        /// <param name="folderId">Syseng document folder identifier.</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("drive/publicshare/{shareId}/folder/{folderId}/action/list")]
        public IActionResult ListFolderContentsOnDrivePublicShare(string shareId, string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Public share listing; searchReq may be null.
            return Ok(metaDataHandler.ListFolderContentsOnDrivePublicShare(shareId, folderId, searchReq));
        }


        /// <summary>
        /// Searchs the content on Drive.
        /// </summary>
        /// <param name="folderId">Syseng folder identifier.</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("drive/folder/{folderId}/action/search")]
        public IActionResult SearchOnDrive(string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Search uses the same optional body as listing, so searchReq can still arrive null
            // here despite the summary above.
            return Ok(metaDataHandler.SearchOnDrive(folderId, searchReq));
        }

        /// <summary>
        /// Searchs the content on a particular Share.
        /// </summary>
        /// <param name="shareId">Syseng Share identifier.</param>
        /// <param name="folderId">Syseng document folder identifier.</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("drive/share/{shareId}/folder/{folderId}/action/search")]
        public IActionResult SearchOnDriveShare(string shareId, string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Share search; searchReq may be null.
            return Ok(metaDataHandler.SearchOnDriveShare(shareId, folderId, searchReq));
        }


        /// <summary>
        /// Searchs the content on a particular Public Share.
        /// </summary>
        /// <param name="shareId">Syseng Share identifier.</param>
        /// <param name="folderId">Syseng document folder identifier.</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("drive/publicshare/{shareId}/folder/{folderId}/action/search")]
        public IActionResult SearchOnDrivePublicShare(string shareId, string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Public share search; searchReq may be null.
            return Ok(metaDataHandler.SearchOnDrivePublicShare(shareId, folderId, searchReq));
        }


        /// <summary>
        /// Gets the list of contents on Drive for a particular path.
        /// </summary>
        /// <param name="path">Path. Path must be in the format "/cabint1/path1/path3/foldername"x. For bookmarks use an empty "" path name. This path must be a valid existing folder path. </param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("drive/action/list")]
        public IActionResult ListFolderContentsOnDriveByPath([FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // path from the query string, search body optional; per the summary above, an empty
            // path lists bookmarks.
            return Ok(metaDataHandler.ListFolderContentsOnDriveByPath(path, searchReq));
        }

        /// <summary>
        /// Gets the list of contents of the particular Share Location (Folders and Assets) for a particular path.
        /// </summary>
        /// <param name="shareId">Syseng Share id.</param>
        /// <param name="path">Path. Please specifiy the FCS path appended to a .. (parent folder), cabinet name, and the full path to 
        /// to the folder or document ex: ../cabinet/path1/path2 .. To search an entire cabinet use an empty path "" with a searchRequest</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("drive/share/{shareId}/action/list")]
        public IActionResult ListFolderContentsOnDriveShareByPath(string shareId, [FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Share listing by path; an empty path with a search body covers a whole cabinet, per
            // the summary above.
            return Ok(metaDataHandler.ListFolderContentsOnDriveShareByPath(shareId, path, searchReq));
        }


        /// <summary>
        /// Gets the list of contents of the particular Public  Share Location (Folders and Assets) for a particular path.
        /// </summary>
        /// <param name="shareId">Syseng Share id.</param>
        /// <param name="path">Path. Please specifiy the FCS path appended to a .. (parent folder), cabinet name, and the full path to 
        /// to the folder or document ex: ../cabinet/path1/path2. To search an entire cabinet use an empty path "" with a searchRequest</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("drive/publicshare/{shareId}/action/list")]
        public IActionResult ListFolderContentsOnDrivePublicShareByPath(string shareId, [FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Public share listing by path; same empty path rule as the share variant.
            return Ok(metaDataHandler.ListFolderContentsOnDrivePublicShareByPath(shareId, path, searchReq));
        }


        /// <summary>
        /// Searchs the content on Drive by path.
        /// </summary>
        /// <param name="path">Path. Path must be in the format "/cabint1/path1/path3/foldername"x. For bookmarks use an empty "" path name. This path must be a valid existing folder path (url path encoded)</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("drive/action/search")]
        public IActionResult SearchOnDriveByPath([FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Search by path on the drive; the body may be null.
            return Ok(metaDataHandler.SearchOnDriveByPath(path, searchReq));
        }

        /// <summary>
        /// Searchs the content on a particular Share by path.
        /// </summary>
        /// <param name="path">Path. Please specifiy the FCS path appended to a .. (parent folder), cabinet name, and the full path to 
        /// to the folder or document ex: ../cabinet/path1/path2.. To search an entire cabinet use an empty "" path with a searchRequest</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("drive/share/{shareId}/action/search")]
        public IActionResult SearchOnDriveShareByPath(string shareId, [FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Share search by path; the body may be null.
            return Ok(metaDataHandler.SearchOnDriveShareByPath(shareId, path, searchReq));
        }

        /// <summary>
        /// Searchs the content on a particular Public Share by path.
        /// </summary>
        /// <param name="path">Path. Please specifiy the FCS path appended to a .. (parent folder), cabinet name, and the full path to 
        /// to the folder or document ex: ../cabinet/path1/path2 .. To search an entire cabinet use an empty path "" with a searchRequest.</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("drive/publicshare/{shareId}/action/search")]
        public IActionResult SearchOnDrivePublicShareByPath(string shareId, [FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Public share search by path; the body may be null.
            return Ok(metaDataHandler.SearchOnDrivePublicShareByPath(shareId, path, searchReq));
        }


        /// <summary>
        /// Gets the list of contents on Content Store.
        /// </summary>
        /// <param name="folderId">Syseng folder identifier.</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("contentstore/folder/{folderId}/action/list")]
        public IActionResult ListFolderContentsOnContentStore(string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Read from the request outside normal model binding and defaults to false when
            // absent; the last argument names this action, matching the method name.
            bool includeOnlyCustomProperty = GetConvertParameter<bool>("includeOnlyCustomProperty", false, "ListFolderContentsOnContentStore");
            // Only the content store list actions read and pass this flag; the share and public
            // share variants do not take it.
            return Ok(metaDataHandler.ListFolderContentsOnContentStore(folderId, includeOnlyCustomProperty, searchReq));
        }

        /// <summary>
        /// Gets the list of contents of the Share Content Store.
        /// </summary>
        /// <param name="shareId">Syseng Share identifier.</param>
        /// <param name="folderId">Syseng document folder identifier.</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("contentstore/share/{shareId}/folder/{folderId}/action/list")]
        public IActionResult ListFolderContentsOnContentStoreShare(string shareId, string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Content store share listing by id; no custom property flag is read here.
            return Ok(metaDataHandler.ListFolderContentsOnContentStoreShare(shareId, folderId, searchReq));
        }


        /// <summary>
        /// Gets the list of contents of the Public Share Content Store.
        /// </summary>
        /// <param name="shareId">Syseng Share identifier.</param>
        /// <param name="folderId">Syseng document folder identifier.</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("contentstore/publicshare/{shareId}/folder/{folderId}/action/list")]
        public IActionResult ListFolderContentsOnContentStorePublicShare(string shareId, string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Content store public share listing by id; searchReq may be null.
            return Ok(metaDataHandler.ListFolderContentsOnContentStorePublicShare(shareId, folderId, searchReq));
        }


        /// <summary>
        /// Searchs the content on the Content Store.
        /// </summary>
        /// <param name="folderId">The root folder to search from</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("contentstore/folder/{folderId}/action/search")]
        public IActionResult SearchOnContentStore(string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Content store search from the given root folder; the body may be null.
            return Ok(metaDataHandler.SearchOnContentStore(folderId, searchReq));
        }

        /// <summary>
        /// Searchs the content on Share Content Store.
        /// </summary>
        /// <param name="folderId">The root folder to search from</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("contentstore/share/{shareId}/folder/{folderId}/action/search")]
        public IActionResult SearchOnContentStoreShare(string shareId, string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Content store share search; the body may be null.
            return Ok(metaDataHandler.SearchOnContentStoreShare(shareId, folderId, searchReq));
        }

        /// <summary>
        /// Searchs the content on Public Share Content Store.
        /// </summary>
        /// <param name="folderId">The root folder to search from</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("contentstore/publicshare/{shareId}/folder/{folderId}/action/search")]
        public IActionResult SearchOnContentStorePublicShare(string shareId, string folderId, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Content store public share search; the body may be null.
            return Ok(metaDataHandler.SearchOnContentStorePublicShare(shareId, folderId, searchReq));
        }

        /// <summary>
        /// Gets the list of contents of the Content Store. Use an empty "" path name to list bookmarks on the Content Store. There is no 
        /// difference in content on a content store for bookmarks, because the stores are secure.
        /// </summary>
        /// <param name="path">Path. Path must be in the format "/cabint1/path1/path3/foldername". For bookmarks use an empty "" path name. This path must be a valid existing folder path (url path encoded)</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("contentstore/action/list")]
        public IActionResult ListFolderContentsOnContentStoreByPath([FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Same optional flag as the by-id content store listing, with this action's name as
            // the last argument; it defaults to false when absent.
            bool includeOnlyCustomProperty = GetConvertParameter<bool>("includeOnlyCustomProperty", false, "ListFolderContentsOnContentStoreByPath");
            // An empty path lists bookmarks, per the summary above; the flag sits between path and
            // searchReq in this handler call.
            return Ok(metaDataHandler.ListFolderContentsOnContentStoreByPath(path, includeOnlyCustomProperty, searchReq));
        }

        /// <summary>
        /// Gets the list of contents of the Share Content Store for a particular path.
        /// </summary>
        /// <param name="shareId">Syseng Share id.</param>
        /// <param name="path">Path. Please specifiy the FCS path appended to a .. (parent folder), cabinet name, and the full path to 
        /// to the folder or document ex: ../cabinet/path1/path2 .. To search an entire cabinet use an empty path "" with a searchRequest. Path must be a URL encoded string</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("contentstore/share/{shareId}/action/list")]
        public IActionResult ListFolderContentsOnContentStoreShareByPath(string shareId, [FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Content store share listing by path; an empty path with a search body covers a whole
            // cabinet.
            return Ok(metaDataHandler.ListFolderContentsOnContentStoreShareByPath(shareId, path, searchReq));
        }


        /// <summary>
        /// Gets the list of contents of the Public Share Content Store for a particular path.
        /// </summary>
        /// <param name="shareId">Syseng Share id.</param>
        /// <param name="path">Path. Please specifiy the FCS path appended to a .. (parent folder), cabinet name, and the full path to 
        /// to the folder or document ex: ../cabinet/path1/path2 .. To search an entire cabinet use an empty path "" with a searchRequest. Path must be a URL encoded string</param>
        /// <param name="searchReq">Search req.This can be null.</param>
        [HttpPost("contentstore/publicshare/{shareId}/action/list")]
        public IActionResult ListFolderContentsOnContentStorePublicShareByPath(string shareId, [FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Content store public share listing by path; same empty path rule.
            return Ok(metaDataHandler.ListFolderContentsOnContentStorePublicShareByPath(shareId, path, searchReq));
        }

        /// <summary>
        /// Searchs the content on the Content Store. Use an empty "" path name to search bookmarks on the Content Store. There is no 
        /// difference in content on a content store for bookmarks, because the stores are secure.
        /// </summary>
        /// <param name="path">Path. Path must be in the format "/cabint1/path1/path3/foldername"x. For bookmarks use an empty "" path name. This path must be a valid existing folder path (url path encoded).</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("contentstore/action/search")]
        public IActionResult SearchOnContentStoreByPath([FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Content store search by path; an empty path searches bookmarks, per the summary
            // above.
            return Ok(metaDataHandler.SearchOnContentStoreByPath(path, searchReq));
        }

        /// <summary>
        /// Searchs the content on a Share Content Store.
        /// </summary>
        /// <param name="path">Path. Please specifiy the FCS path appended to a .. (parent folder), cabinet name, and the full path to 
        /// to the folder or document ex: ../cabinet/path1/path2 .. To search an entire cabinet use an empty path "" with a searchRequest. Path must be a URL encoded string</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("contentstore/share/{shareId}/action/search")]
        public IActionResult SearchOnContentStoreShareByPath(string shareId, [FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Content store share search by path; the body may be null.
            return Ok(metaDataHandler.SearchOnContentStoreShareByPath(shareId, path, searchReq));
        }


        /// <summary>
        /// Searchs the content on a Public Share Content Store.
        /// </summary>
        /// <param name="path">Path. Please specifiy the FCS path appended to a .. (parent folder), cabinet name, and the full path to 
        /// to the folder or document ex: ../cabinet/path1/path2 .. To search an entire cabinet use an empty path "" with a searchRequest. Path must be a URL encoded string</param>
        /// <param name="searchReq">Search req.</param>
        [HttpPost("contentstore/publicshare/{shareId}/action/search")]
        public IActionResult SearchOnContentStorePublicShareByPath(string shareId, [FromQuery] string path, [FromBody] [AllowNull] CVSearchReq searchReq)
        {
            // Content store public share search by path; the body may be null.
            return Ok(metaDataHandler.SearchOnContentStorePublicShareByPath(shareId, path, searchReq));
        }

        #endregion

    }

    
}
