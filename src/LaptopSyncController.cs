using AppMsg;
using CvEntitiesMsg;
using GALLANIX.WebServer.Handlers;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;

namespace GALLANIX.WebServer.Controllers
{
  /// <summary>
  /// A GALLANIX Controller
  /// </summary>
  public class LaptopSyncController : CVControllerBase
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="provider"></param>
    public LaptopSyncController(IServiceProvider provider) : base(provider)
    {
      // Does nothing
    }

    /// <summary>
    /// Gets the sync web folders
    /// </summary>
    /// <returns>The ok Http response</returns>
    [HttpGet("SyncWebFolders/{syncWebFolderName}")]
    public IActionResult GetSyncWebFolders(string syncWebFolderName)
    {
      AppMsg.GetSyncWebFolderReq request = new AppMsg.GetSyncWebFolderReq();

      // syncWebFolderId falls back to 0 and propertyLevel to -1 when absent; both defaults are
      // treated below as "not informed".
      int syncWebFolderId = GetConvertParameter<int>("syncWebFolderId", 0, "GetSyncWebFolders");
      int propertyLevel = GetConvertParameter<int>("propertyLevel", -1, "GetSyncWebFolders");

      /*
       * Build the C++ request object content
       */
      request.syncWebFolder = new SyncWebFolderEntity();

      /*
       * Checks if the syncWebFolderId was informed (non zero)
       */
      if (syncWebFolderId != 0)
      {
        // Zero is treated as "not informed", so a folder with id 0 can never be requested by id
        // here; the entity keeps its own default instead.
        request.syncWebFolder.syncWebFolderId = syncWebFolderId;
      }
      
      /*
       * Sets the syncWebFolderName
       */
      request.syncWebFolder.syncWebFolderName = syncWebFolderName;

      /*
       * Checks if the propertyLevel was informed
       */
      if (propertyLevel > 0)
      {
        // Only positive values are copied, so 0 and any negative value leave the request's own
        // default property level in place. Any positive int is cast without a range check, so a
        // value outside ListPropertyLevels is forwarded as an undefined enum value.
        request.propertyLevel = (AppMsg.ListPropertyLevels)propertyLevel;
      }

      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      GetSyncWebFolderResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<GetSyncWebFolderReq, GetSyncWebFolderResp>(request);
      return Ok(response);
    }

    /// <summary>
    /// Create a sync web folder
    /// </summary>
    /// <param name="request">Create sync web folder request</param>
    /// <returns>The ok Http response</returns>
    [HttpPost("SyncWebFolder")]
    public IActionResult CreateSyncWebFolder([FromBody] CreateSyncWebFolderReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      CreateSyncWebFolderResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<CreateSyncWebFolderReq, CreateSyncWebFolderResp>(request);
      // The backend reply is always wrapped in 200 OK. Failures are reported only inside the
      // response object, so callers must inspect it rather than the HTTP status.
      return Ok(response);
    }

    /// <summary>
    /// Updates a sync web folder
    /// </summary>
    /// <param name="syncWebFolderId">The sync web folder id</param>
    /// <param name="req">The update sync web folder request</param>
    /// <returns>The ok Http response</returns>
    [HttpPut("SyncWebFolder/{syncWebFolderId}")]
    public IActionResult UpdateSyncWebFolder(int syncWebFolderId, [FromBody] UpdateSyncWebFolderReq req)
    {
      // The route value is read again through GetConvertParameter and overwrites the bound
      // argument, so the id sent to the backend is the one that helper returns rather than the one
      // model binding produced.
      syncWebFolderId = GetConvertParameter<int>("syncWebFolderId", "UpdateSyncWebFolder");

      /*
       * Checks if the SyncWebFolder info is not null
       * To atualize the info if there is just one SyncWebFolder
       */
      if (((req.syncInfos != null) && (req.syncInfos.Count > 0)) && (req.syncInfos.ElementAt(0).syncWebFolder != null))
      {
        req.syncInfos.ElementAt(0).syncWebFolder.syncWebFolderId = syncWebFolderId;
      }

      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      UpdateSyncWebFolderResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<UpdateSyncWebFolderReq, UpdateSyncWebFolderResp>(req);
      return Ok(response);
    }

    /// <summary>
    /// Deletes a sync web folder
    /// </summary>
    /// <param name="syncWebFolderId">The sync web folder id</param>
    /// <param name="req">The delete sync web folder request</param>
    /// <returns>The ok Http response</returns>
    [HttpDelete("SyncWebFolder/{syncWebFolderId}")]
    public IActionResult DeleteSyncWebFolder(int syncWebFolderId, [FromBody] DeleteSyncWebFolderReq req)
    {
      // As in the update endpoint, the route id is re-read through GetConvertParameter and
      // replaces the bound parameter before it is copied into the request.
      syncWebFolderId = GetConvertParameter<int>("syncWebFolderId", "DeleteSyncWebFolder");

      /*
       * Checks if there is at least one sync web folder do delete
       * and assign the SyncWebFolder id on it.
       */
      if ((req.syncInfos != null) && (req.syncInfos.Count > 0))
      {
        // Only the first entry of syncInfos is stamped with the route id. Further entries are
        // forwarded with their own ids, and a null or empty list is passed on unchanged.
        req.syncInfos.ElementAt(0).syncWebFolderId = syncWebFolderId;
      }

      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      DeleteSyncWebFolderResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<DeleteSyncWebFolderReq, DeleteSyncWebFolderResp>(req);
      return Ok(response);
    }

    /// <summary>
    /// Pauses a sync web folder sync task
    /// </summary>
    /// <param name="syncWebFolderId">The sync web folder id</param>
    /// <param name="req">The pause sync request</param>
    /// <returns>The ok Http response</returns>
    [HttpPut("SyncWebFolder/{syncWebFolderId}/Operation/Pause")]
    public IActionResult PauseSyncWebFolder(int syncWebFolderId, [FromBody] PauseSyncReq req)
    {
      syncWebFolderId = GetConvertParameter<int>("syncWebFolderId", "PauseSyncWebFolder");

      /*
       * Checks if syncWebFolder is not null
       * to atualize the info.
       */
      if (req.syncWebFolder != null)
      {
        // The route id replaces any id in the body. When syncWebFolder is null the request is
        // forwarded without an id, and the backend decides how to treat it.
        req.syncWebFolder.syncWebFolderId = syncWebFolderId;
      }

      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      PauseSyncResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<PauseSyncReq, PauseSyncResp>(req);
      return Ok(response);
    }

    /// <summary>
    /// Resumes the sync web folder sync task
    /// </summary>
    /// <param name="syncWebFolderId">The sync web folder id</param>
    /// <param name="req">The resume sync request</param>
    /// <returns>The ok Http reponse</returns>
    [HttpPut("SyncWebFolder/{syncWebFolderId}/Operation/Resume")]
    public IActionResult ResumeSyncWebFolder(int syncWebFolderId, [FromBody] ResumeSyncReq req)
    {
      syncWebFolderId = GetConvertParameter<int>("syncWebFolderId", "ResumeSyncWebFolder");

      /*
       * Checks if syncWebFolder is not null
       * to atualize the info.
       */
      if (req.syncWebFolder != null)
      {
        // The route id replaces any id in the body. When syncWebFolder is null the request is
        // forwarded without an id.
        req.syncWebFolder.syncWebFolderId = syncWebFolderId;
      }

      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      ResumeSyncResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<ResumeSyncReq, ResumeSyncResp>(req);
      return Ok(response);
    }

    /// <summary>
    /// Forces sync web folder sync task
    /// </summary>
    /// <param name="syncWebFolderId">The sync web folder id</param>
    /// <param name="req">The force sync request</param>
    /// <returns>The ok Http response</returns>
    [HttpPut("SyncWebFolder/{syncWebFolderId}/Operation/Force")]
    public IActionResult ForceSyncWebFolder(int syncWebFolderId, [FromBody] ForceSyncReq req)
    {
      syncWebFolderId = GetConvertParameter<int>("syncWebFolderId", "ForceSyncWebFolder");

      /*
       * Checks if syncWebFolder is not null
       * to atualize the info.
       */
      if (req.syncWebFolder != null)
      {
        // The route id replaces any id in the body. When syncWebFolder is null the request is
        // forwarded without an id.
        req.syncWebFolder.syncWebFolderId = syncWebFolderId;
      }

      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      ForceSyncResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<ForceSyncReq, ForceSyncResp>(req);
      return Ok(response);
    }

    /// <summary>
    /// Unlinks client from cloud
    /// </summary>
    /// <param name="syncWebFolderId">sync web folder id</param>
    /// <param name="req">unlink sync client request</param>
    /// <returns>The http response</returns>
    [HttpPut("SyncWebFolder/{syncWebFolderId}/Operation/Unlink")]
    public IActionResult UnlinkSyncWebFolder(int syncWebFolderId, [FromBody] UnlinkSyncClientReq req)
    {
      syncWebFolderId = GetConvertParameter<int>("syncWebFolderId", "UnlinkSyncWebFolder");

      // The route id overwrites any id in the body, and a null syncWebFolder is forwarded
      // unchanged.
      if (req.syncWebFolder != null)
      {
        req.syncWebFolder.syncWebFolderId = syncWebFolderId;
      }

      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      UnlinkSyncClientResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<UnlinkSyncClientReq, UnlinkSyncClientResp>(req);
      return Ok(response);
    }

    /// <summary>
    /// Creates a sync web folder
    /// </summary>
    /// <param name="request">create sync web folder request</param>
    /// <returns>OK http response</returns>
    [HttpPost("CreateSyncWebFolder")]
    public IActionResult CreateSyncWebFolderPost([FromBody] CreateSyncWebFolderReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      CreateSyncWebFolderResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<CreateSyncWebFolderReq, CreateSyncWebFolderResp>(request);
      // This POST route duplicates the route-based create endpoint and forwards the body without
      // any changes.
      return Ok(response);
    }

    /// <summary>
    /// Updates a sync web folder
    /// </summary>
    /// <param name="request">update sync web folder request</param>
    /// <returns>OK http response</returns>
    [HttpPost("UpdateSyncWebFolder")]
    public IActionResult UpdateSyncWebFolderPost([FromBody] UpdateSyncWebFolderReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      UpdateSyncWebFolderResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<UpdateSyncWebFolderReq, UpdateSyncWebFolderResp>(request);
      // Unlike the PUT route, no id is taken from the URL, so the folder id must already be in the
      // body.
      return Ok(response);
    }

    /// <summary>
    /// Gets a sync web folder
    /// </summary>
    /// <param name="request">get sync web folder request</param>
    /// <returns>OK http response</returns>
    [HttpPost("GetSyncWebFolders")]
    public IActionResult GetSyncWebFoldersPost([FromBody] AppMsg.GetSyncWebFolderReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      GetSyncWebFolderResp response = appMgrCVLaptopSync.ProcessAppMgrRequestForLaptopSync<GetSyncWebFolderReq, GetSyncWebFolderResp>(request);
      // This endpoint calls ProcessAppMgrRequestForLaptopSync, unlike every other action here,
      // which calls ProcessRequestForLaptopSync. The path the request takes to the backend may
      // therefore differ from the route-based GetSyncWebFolders.
      return Ok(response);
    }

    /// <summary>
    /// Deletes a sync web folder
    /// </summary>
    /// <param name="request">delete sync web folder request</param>
    /// <returns>OK http response</returns>
    [HttpPost("DeleteSyncWebFolder")]
    public IActionResult DeleteSyncWebFolderPost([FromBody] AppMsg.DeleteSyncWebFolderReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      DeleteSyncWebFolderResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<DeleteSyncWebFolderReq, DeleteSyncWebFolderResp>(request);
      // No id is taken from the URL here, so the body must carry the folder ids to delete.
      return Ok(response);
    }

    /// <summary>
    /// Pauses sync request task
    /// </summary>
    /// <param name="request">pause sync request</param>
    /// <returns>OK http response</returns>
    [HttpPost("PauseSyncWebFolder")]
    public IActionResult PauseSyncWebFolderPost([FromBody] AppMsg.PauseSyncReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      PauseSyncResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<PauseSyncReq, PauseSyncResp>(request);
      // The body is forwarded as is; the folder id must be set by the client.
      return Ok(response);
    }

    /// <summary>
    /// Resumes sync web folder sync task
    /// </summary>
    /// <param name="request">resume sync request</param>
    /// <returns>OK http response</returns>
    [HttpPost("ResumeSyncWebFolder")]
    public IActionResult ResumeSyncWebFolderPost([FromBody] AppMsg.ResumeSyncReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      ResumeSyncResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<ResumeSyncReq, ResumeSyncResp>(request);
      // The body is forwarded as is; the folder id must be set by the client.
      return Ok(response);
    }

    /// <summary>
    /// Forces sync web folder sync task
    /// </summary>
    /// <param name="request">force sync request</param>
    /// <returns>OK http response</returns>
    [HttpPost("ForceSyncWebFolder")]
    public IActionResult ForceSyncWebFolderPost([FromBody] AppMsg.ForceSyncReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      ForceSyncResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<ForceSyncReq, ForceSyncResp>(request);
      // The body is forwarded as is; the folder id must be set by the client.
      return Ok(response);
    }

    /// <summary>
    /// Unlinks sync client from the sync web folder
    /// </summary>
    /// <param name="request">unlink sync client request</param>
    /// <returns>OK http response</returns>
    [HttpPost("UnlinkSyncWebFolder")]
    public IActionResult UnlinkSyncWebFolderPost([FromBody] AppMsg.UnlinkSyncClientReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      UnlinkSyncClientResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<UnlinkSyncClientReq, UnlinkSyncClientResp>(request);
      // The body is forwarded as is; the folder id must be set by the client.
      return Ok(response);
    }

    /// <summary>
    /// Gets the client user profile.
    /// </summary>
    /// <param name="request">Get sync client user profile request</param>
    /// <returns>The 200 Ok response http status is returned containing the information about client user profile</returns>
    [HttpPost("GetClientUserProfile")]
    public IActionResult GetClientUserProfile([FromBody] GetClientUserProfileReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      GetClientUserProfileResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<GetClientUserProfileReq, GetClientUserProfileResp>(request);
      return Ok(response);
    }

    /// <summary>
    /// Sets client user profile.
    /// </summary>
    /// <param name="request">Set sync client user profile request</param>
    /// <returns>The 200 Ok response http status is returned containing the status of the set operation</returns>
    [HttpPost("SetClientUserProfile")]
    public IActionResult SetClientUserProfile([FromBody] SetClientUserProfileReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      GenericResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<SetClientUserProfileReq, GenericResp>(request);
      // The reply type is GenericResp rather than a dedicated response type, and it is returned
      // with 200 whatever status it holds.
      return Ok(response);
    }

    /// <summary>
    /// Gets the client content.
    /// </summary>
    /// <param name="request">Get sync client content</param>
    /// <returns>The 200 Ok response http status is returned containing the information about client content</returns>
    [HttpPost("GetSyncClientContent")]
    public IActionResult GetSyncClientContent([FromBody] GetSyncClientContentReq request)
    {
      // Obtain instance of the CVLaptopSync to connect with the WebService to call appManager.
      CVLaptopSync appMgrCVLaptopSync = new CVLaptopSync();
      // Call method to process request from HTTP to de WebService to call the appManager.
      GetSyncClientContentResp response = appMgrCVLaptopSync.ProcessRequestForLaptopSync<GetSyncClientContentReq, GetSyncClientContentResp>(request);
      // The request body is forwarded without checks, and the reply is returned as 200 OK.
      return Ok(response);
    }
  }
}
