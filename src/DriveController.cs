/*
 * Serves HTTP endpoints for a user's edge drive and its shares. They cover content stores, item
 * lookups, creating, moving, renaming and deleting files and folders, trash, permissions, activity
 * audit, share notification subscriptions and the review of blacklisted sync clients. Most actions
 * create a new CVWebHandlerDrive for the request and wrap its result in Ok, or in a 201 for two
 * share folder creations. The constructor reads the logged-in user's id, name, GUID and locale
 * from WebSessionInfo once, and the subscription, root GUID, share and deletion-authorization
 * endpoints use those fields. The blacklist review reads BLACKLISTED clients from the content
 * index, then either clears the flag and restarts sync and pending jobs, or emails the
 * administrator.
 */
namespace GALLANIX.WebServer.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.ServiceModel.Web;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.DependencyInjection;
    using WebServer.Handlers;
    using WebServer.Handlers.Edge;
    using WebServer.Handlers.Edge.Constants;
    using WebServer.Handlers.Edge.Helpers;
    using WebServer.Services;
    
    /// <summary>
    /// Controller for the drive routes; ASP.NET Core creates controllers per request, so the
    /// session-derived fields below describe only the caller of the current request.
    /// </summary>
    public class DriveController : CVControllerBase
    {
        /// <summary>
        /// Id of the logged-in user, filled in the constructor; used as part of the root GUID cache
        /// key, for share and blacklist DB calls, for the subclient lookup and for job operations.
        /// </summary>
        private int LoggedInUserId;
        /// <summary>
        /// Locale of the session; passed to the subscription lookup, to every evPrintf call when
        /// the admin email text is built, and to the job resume request.
        /// </summary>
        private int CurrentLocaleId;
        /// <summary>
        /// Name of the logged-in user; it appears only as a parameter pushed into the admin email
        /// text in AuthorizeDeletedItems.
        /// </summary>
        private string LoggedInUserName;

        /// <summary>
        /// Provider injected by the framework; resolves the cache and DB context services, while
        /// some methods resolve services through HttpContext.RequestServices instead.
        /// </summary>
        private IServiceProvider provider;
        /// <summary>
        /// GUID of the logged-in user; sent as userGuid when AuthorizeDeletedItems resumes a job.
        /// </summary>
        private string LoggedInUserGuid;

        public DriveController(IServiceProvider provider) : base(provider)
        {
            // A single call fills the GUID, id and name through out parameters; nothing in this
            // class refreshes them afterwards.
            WebSessionInfo.GetLoggedInUserInfo(out LoggedInUserGuid, out LoggedInUserId, out LoggedInUserName);
            CurrentLocaleId = WebSessionInfo.LocaleId;
            this.provider = provider;
        }

        [HttpGet]
        [Route("drive")]
        [Route("MyDrive")]
        [Route("ConfigureEdgeDrive")]
        public IActionResult Drive()
        {
            // Three route aliases share this one handler call.
            return Ok(new CVWebHandlerDrive().ConfigureEdgeDrive());
        }

        [HttpPut]
        [Route("contentstore")]
        public IActionResult CreateEdgeDriveContentStore()
        {
            // The store type comes from the "type" request parameter and goes to the handler
            // unchanged.
            string StoreType = GetConvertParameter("type", "Default");
            return Ok(new CVWebHandlerDrive().CreateEdgeDriveContentStore(StoreType));
        }

        [HttpPut]
        [Route("contentstore/ftplogs")]
        public IActionResult CreateContentStoreForFTPLogs()
        {
            // A fixed store type lets this route create the FTP-log store through the same handler
            // method as the general contentstore PUT.
            var StoreType = "CVFTPLogs";
            return Ok(new CVWebHandlerDrive().CreateEdgeDriveContentStore(StoreType));
        }

        [HttpGet]
        [Route("contentstore/filestores")]
        public IActionResult GetFileStoreList()
        {
            return Ok(new CVWebHandlerDrive().GetFileStoreList());
        }

        [HttpGet]
        [Route("contentstore/outlookaddin")]
        public IActionResult GetOutlookAddinStoreDetails()
        {
            return Ok(new CVWebHandlerDrive().GetOutlookAddinStoreDetails());
        }

        [HttpGet]
        [Route("dblayer/GetEdgeDriveSubClient")]
        public IActionResult GetEdgeDriveSubClientForUser()
        {
            // The user id is read from the request parameter rather than from LoggedInUserId, so
            // the lookup is for whichever id the request supplies.
            int userId = GetConvertParameter<int>("userId", "GetEdgeDriveSubClientForUser");
            return Ok(new CVWebHandlerDrive().GetEdgeDriveSubClientForUser(userId));
        }

        [HttpPost]
        [Route("getTagsForUser")]
        public IActionResult GetTagsForUser([FromBody] DM2ContentIndexingDataContract.GetContainersReq containersReq)
        {
            return Ok(new CVWebHandlerDrive().GetTagsForUser(containersReq));
        }

        [HttpPost]
        [Route("ConfigureEdgeAnalytics")]
        public IActionResult ConfigureEdgeAnalytics()
        {
            // id falls back to 0 and indexPath to an empty string when the request omits them.
            int id = GetConvertParameter("id", 0, "ConfigureEdgeAnalytics");
            string indexPath = GetConvertParameter("indexPath", string.Empty, "ConfigureEdgeAnalytics");
            return Ok(new CVWebHandlerDrive().ConfigureEdgeAnalytics(id, indexPath));
        }

        [HttpGet]
        [Route("IndexServerNodes")]
        public IActionResult GetIndexServerNodes()
        {
            return Ok(new CVWebHandlerDrive().GetIndexServerNodes());
        }

        [HttpGet]
        [Route("Subclient/{subclientId}/Document/{documentId}/Action/Search")]
        public IActionResult GetEdgeDriveDocumentInfo(int subclientId, string documentId)
        {
            // subclientId and documentId come from the route; syncFolder and cloudId come from
            // request parameters and default to 0.
            int syncFolder = GetConvertParameter("syncFolder", 0, "GetEdgeDriveDocumentInfo");
            int cloudId = GetConvertParameter("cloudId", 0, "GetEdgeDriveDocumentInfo");
            return Ok(new CVWebHandlerDrive().GetEdgeDriveDocumentInfo(subclientId, documentId, cloudId, syncFolder));
        }

        [HttpGet]
        [Route("Drive/Review/Deletion/All")]
        public IActionResult GetSyncBlackListedClients()
        {
            // Starts empty and is returned unchanged, as a 200 with no browseResponses, when the
            // search yields no facet results.
            databrowseMsg.BrowseResponseList resp = new databrowseMsg.BrowseResponseList();

            try
            {
                string loggedInUserGuid;
                int loggedInUserId;
                string loggedInUserName;
                // Reads the session into locals here instead of the constructor fields; the values
                // become the UserEntity that scopes the search.
                WebSessionInfo.GetLoggedInUserInfo(out loggedInUserGuid, out loggedInUserId, out loggedInUserName);
                CvEntitiesMsg.UserEntity userInformation = new CvEntitiesMsg.UserEntity { userGUID = loggedInUserGuid, userId = loggedInUserId, userName = loggedInUserName };
                DM2ContentIndexingMsg.CVSearchReq searchRequest = new DM2ContentIndexingMsg.CVSearchReq();
                EdgeIndexHelper edgeIndexHelper = new EdgeIndexHelper();
                // Subclient of the current user; its id is the scope value for the mandatory
                // search parameters.
                int subClientId = new Helper().getSubclientforUser(userInformation.userId);

                // The subclient id is passed as text with the field name TRANS_CLIENT_ID, and
                // searchRequest is filled by ref. Later lines index into advSearchGrp and
                // searchProcessingInfo, so they depend on this call having created them.
                edgeIndexHelper.PopulateMandatorySearchParams(subClientId.ToString(), "TRANS_CLIENT_ID", userInformation, ref searchRequest);

                // Filter group that requires BLACKLISTED to equal "true"; it is added to the
                // common filters already in the request.
                DM2ContentIndexingMsg.CVSearchGroup commonFilter = new DM2ContentIndexingMsg.CVSearchGroup
                {
                    filter = new DM2ContentIndexingMsg.CVSearchFilter
                    {
                        interFilterOP = DM2ContentIndexingMsg.IRBooleanOperator.IR_BOOLEAN_AND,
                        filters = new List<DM2ContentIndexingMsg.FieldValue>
                        {
                            new DM2ContentIndexingMsg.FieldValue
                            {
                                intraFieldOpStr = "FTAnd",
                                intraFieldOp = DM2ContentIndexingMsg.IRBooleanOperator.IR_BOOLEAN_AND,
                                field = "BLACKLISTED",
                                fieldValues = new DM2ContentIndexingMsg.Value
                                {
                                    values = new List<string>
                                        { "true" }
                                }
                            }
                        }
                    }
                };

                searchRequest.advSearchGrp.commonFilter.Add(commonFilter);

                // Asks for a facet on TRANS_CLIENT_ID, so the matches come back as one bucket per
                // sync client with a count; these buckets drive the result list.
                searchRequest.facetRequests = new databrowseMsg.FacetRequests
                {
                    facetRequest = new List<databrowseMsg.FacetInfo>
                    {
                        new databrowseMsg.FacetInfo
                        {
                            name = "TRANS_CLIENT_ID"
                        }
                    }
                };

                // Navigation is turned on only if PopulateMandatorySearchParams already added
                // ENABLE_NAVIGATION; if the parameter is absent, nothing is added.
                DM2ContentIndexingMsg.SearchParameters searchParam = searchRequest.searchProcessingInfo.queryParams.FirstOrDefault(x => x.param == "ENABLE_NAVIGATION");
                if(searchParam != null)
                {
                    searchParam.value = "true";
                }

                // The full request and response are XML-encoded into the debug log, so this output
                // grows with the size of the result.
                Logger.Write(Services.Severity.Debug, "Search Request to CI - " + XmlManagedMsg.XMLEncoder.encode(searchRequest), "GetSyncBlackListedClients");

                DM2ContentIndexingMsg.CVSearchResp searchResult = edgeIndexHelper.Search(searchRequest);

                Logger.Write(Services.Severity.Debug, "Search Response is - " + XmlManagedMsg.XMLEncoder.encode(searchResult), "GetSyncBlackListedClients");

                // If any level of the facet response is null, the warning branch runs and the
                // empty response is returned.
                if(searchResult != null && searchResult.facetResults != null && searchResult.facetResults.facetResult != null)
                {
                    // Each facet's first stringParameter name is parsed as an int client id. A
                    // non-numeric name throws FormatException, which the catch turns into a 500.
                    List<int> transClientIds = searchResult.facetResults.facetResult.Select(x => int.Parse(x.stringParameter[0].name)).ToList();

                    // Client records for those ids come from the share DB context through the
                    // request services.
                    List<CvEntitiesMsg.ClientEntity> clients = HttpContext.RequestServices.GetService<IShareDBContext>().GetClientInformation(transClientIds);

                    // Inner join on the id as text: a facet named "42" matches the client whose
                    // clientId.ToString() is "42". Facets with no client record drop out, size
                    // takes the facet's count, and the name is parsed again as uint for clientID.
                    List<databrowseMsg.BrowseData> result = searchResult.facetResults.facetResult.Join(clients, f => f.stringParameter[0].name, c => c.clientId.ToString(),
                                (f, c) => new databrowseMsg.BrowseData
                                {
                                    displayName = c.clientName,
                                    size = f.stringParameter[0].count,
                                    advancedData = new databrowseMsg.BrowseAdvancedData
                                    {
                                        browseMetaData = new IdxMetadataMsg.IdxMetaData
                                        {
                                            clientIDMetaData = new IdxMetadataMsg.ClientID
                                            {
                                                clientID = uint.Parse(f.stringParameter[0].name)
                                            }
                                        }
                                    }
                                }).ToList();

                    // All joined rows go into a single BrowseResponse.
                    resp.browseResponses = new List<databrowseMsg.BrowseResponse>
                    {
                        new databrowseMsg.BrowseResponse
                        {
                            browseResult = new databrowseMsg.BrowseResult
                            {
                                dataResultSet = result
                            }
                        }
                    };
                }
                else
                {
                    Logger.Write(Services.Severity.Warning, "Search did not have any faceted result", "GetSyncBlackListedClients");
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Services.Severity.Error, ex, "GetSyncBlackListedClients");
                // Any failure is logged and then rethrown as a HandlerException carrying status
                // 500 and the original message.
                throw new HandlerException(HttpStatusCode.InternalServerError, ex.Message, null, "GetSyncBlackListedClients");
            }

            return Ok(resp);
        }

        [HttpPut]
        [Route("Drive/Share/Notification")]
        public IActionResult AddNotificationAndAlertSubscriptionForShares([FromBody] ApiMsg.AddShareNotificationSubscriptionReq req)
        {
            // Starts at 200; only the error branches change it, and it becomes the HTTP status of
            // the reply.
            int httpErrorCode = (int)HttpStatusCode.OK;
            ApiMsg.GenericResp response = new ApiMsg.GenericResp();

            try
            {
                // The helper writes the outcome into response by ref, including errorCode.
                new Helper().AddUpdateNotificationAndAlertSubscriptionsForShares(req, ref response);

                // Error 547 from the helper becomes a 400 with an invalid-share message, while the
                // body keeps 547 as its errorCode. Any other non-zero code is replaced by 500 in
                // both the status and the body.
                if (response.errorCode == 547)
                {
                    httpErrorCode = (int)HttpStatusCode.BadRequest;
                    response.errorMessage = "Invalid share information provided in the request.";
                }
                else if (response.errorCode != 0)
                {
                    response.errorCode = httpErrorCode = (int)HttpStatusCode.InternalServerError;
                    response.errorMessage = "Failed to add alert and notification subscriptions.";
                }
            }
            catch (Exception ex)
            {
                // An exception forces 500 into both the HTTP status and the body, together with a
                // generic message.
                Logger.Write(Services.Severity.Error, ex, "AddNotificationAndAlertSubscriptionForShares");
                httpErrorCode = (int)HttpStatusCode.InternalServerError;
                response.errorCode = (int)HttpStatusCode.InternalServerError;
                response.errorMessage = "Failed to add alert and notification subscriptions.";
            }

            return StatusCode(httpErrorCode, response);
        }

        [HttpGet]
        [Route("Drive/Share/{ShareFolderId}/Notification")]
        public IActionResult GetNotificationAndAlertSubscriptionForShares(int ShareFolderId)
        {
            int httpErrorCode = (int)HttpStatusCode.OK;
            // A default response with a zeroed error object. The DB result replaces it, so the
            // catch block uses this object only when the lookup itself throws.
            ApiMsg.GetShareNotificationSubscriptionResp response = new ApiMsg.GetShareNotificationSubscriptionResp
            {
                error = new ApiMsg.GenericResp
                {
                    errorCode = 0,
                    errorMessage = string.Empty,
                }
            };
            try
            {
                // Fetches the current user's subscriptions on the share, in the session locale.
                response = HttpContext.RequestServices.GetService<IShareDBContext>().GetNotificationAndAlertSubscriptionsForUserOnShare(ShareFolderId, CurrentLocaleId, LoggedInUserId);
                // A non-zero error in the returned object gives HTTP 500, and the body keeps the
                // DB's own code and message. A null result is returned as-is with 200.
                if (response != null && response.error != null && response.error.errorCode != 0)
                {
                    Logger.Write(Services.Severity.Error, string.Format("Error occurred while getting subscription details. ErrorCode[{0}] ErrorMsg[{1}]", response.error.errorCode, response.error.errorMessage), "GetNotificationAndAlertSubscriptionForShares");
                    httpErrorCode = (int)HttpStatusCode.InternalServerError;
                }

            }
            catch (Exception ex)
            {
                Logger.Write(Services.Severity.Error, ex, "GetNotificationAndAlertSubscriptionForShares");
                httpErrorCode = (int)HttpStatusCode.InternalServerError;
                response.error.errorCode = (int)HttpStatusCode.InternalServerError;
                response.error.errorMessage = "Failed to get alert and notification subscriptions.";
            }

            return StatusCode(httpErrorCode, response);
        }

        /// <summary>
        /// The route uses upper-case placeholders, and ASP.NET Core binds route values to
        /// parameters case-insensitively, so syncFolderId and cloudId still receive them.
        /// </summary>
        [HttpGet]
        [Route("Drive/Syncfolder/{SYNCFOLDERID}/Cloud/{CLOUDID}")]
        public IActionResult GetEdgeDriveRootGUID(string syncFolderId, int cloudId)
        {
            string edgeDriveRootGUID = string.Empty;
            try
            {
                IApplicationCacheService cacheService = provider.GetService<IApplicationCacheService>();
                // The cache key depends only on the user id. syncFolderId and cloudId are not part
                // of it, so any values for the same user share one cached entry.
                string edgeDriveRootGUIDKey = string.Format(cacheService.CacheKey.EDGE_DRIVE_ROOT_GUID, LoggedInUserId);
                // A cache miss and a cached empty string both lead to a fresh index lookup.
                if (!cacheService.TryGet(edgeDriveRootGUIDKey, out edgeDriveRootGUID) || string.IsNullOrEmpty(edgeDriveRootGUID))
                {
                    edgeDriveRootGUID = GetEdgeDriveRootGUIDInternal(syncFolderId, cloudId);

                    // Blank results are not cached, so after a failed lookup the next request
                    // tries the index again.
                    if (!string.IsNullOrWhiteSpace(edgeDriveRootGUID))
                    {
                        cacheService.Set(edgeDriveRootGUIDKey, edgeDriveRootGUID, 20 * 60);//20 min
                    }
                    else
                    {
                        Logger.Write(Services.Severity.Error, "Invalid edge drive root guid retrieved from index.", "GetEdgeDriveRootGUID");
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Write(Services.Severity.Error, ex, "GetEdgeDriveRootGUID");
                // After an exception the endpoint still replies 200, with an empty string body;
                // callers have to read an empty body as failure.
                edgeDriveRootGUID = string.Empty;
            }

            return Ok(edgeDriveRootGUID);
        }

        [HttpGet]
        [Route("drive/file/{fileId}/wopiFileToken")]
        public IActionResult GetWopiFileToken(string fileId)
        {
            return Ok(new CVWebHandlerDrive().GetWopiFileToken(fileId));
        }

        /// <summary>
        /// Finds the root GUID by loading the user's sync web folder item from the edge drive, and
        /// returns an empty string on any failure. syncFolderId and cloudId appear only in the
        /// exception log message.
        /// </summary>
        private string GetEdgeDriveRootGUIDInternal(string syncFolderId, int cloudId)
        {
            string edgeDriveRootGUID = string.Empty;
            try
            {

                Helper helper = new Helper();
                EdgeUserContext userEdgeInfo = new EdgeUserContext();
                int httpStatusCode = 0;
                string msg = string.Empty;
                // initEdgeDriveInfo must succeed before syncWebFolderId is read; otherwise the
                // method returns empty straight away.
                if (!userEdgeInfo.initEdgeDriveInfo())
                {
                    Logger.Write(Services.Severity.Error, "Failed to initialize edge drive for user.", "GetEdgeDriveRootGUIDInternal");
                    return edgeDriveRootGUID;
                }

                // Looks up the item by the user's syncWebFolderId. httpStatusCode and msg are
                // filled by ref and used only in the error log below.
                DM2ContentIndexingMsg.GResultItem resultItem = helper.GetItemFromEdgeDrive(null, userEdgeInfo.syncWebFolderId.ToString(), userEdgeInfo, ref httpStatusCode, ref msg, null, null, "", new EdgeSearchOptions());
                if (resultItem == null)
                {
                    Logger.Write(Services.Severity.Error, string.Format("Failed to get the root GUID for edge drive. Error [{0}-{1}].", httpStatusCode, msg), "GetEdgeDriveRootGUIDInternal");
                    return edgeDriveRootGUID;
                }

                // The documentId of that folder item is the value the endpoint returns and caches.
                edgeDriveRootGUID = resultItem.documentId;
            }
            catch (Exception ex)
            {
                Logger.Write(Services.Severity.Error, string.Format("Exception occurred when processing request for syncFolderId [{0}] cloudId [{1}].", syncFolderId, cloudId), "GetEdgeDriveRootGUIDInternal");
                Logger.Write(Services.Severity.Error, ex, "GetEdgeDriveRootGUIDInternal");
            }

            return edgeDriveRootGUID;
        }

        [HttpGet]
        [Route("drive/audit/activities")]
        public IActionResult GetEdgeActivity()
        {
            // Paging defaults to pageSize 10 and offset 0, shareId to 0, and the string filters to
            // empty; all are forwarded to the handler in this order.
            var fileId = GetConvertParameter("fileId", "", "GetEdgeActivity");
            var versionId = GetConvertParameter("versionId", "", "GetEdgeActivity");
            var pageSize = GetConvertParameter("pageSize", 10, "GetEdgeActivity");
            var offset = GetConvertParameter("offset", 0, "GetEdgeActivity");
            var sortString = GetConvertParameter("sortString", "", "GetEdgeActivity");
            var filterString = GetConvertParameter("filterString", "", "GetEdgeActivity");
            var shareId = GetConvertParameter("shareId", 0, "GetEdgeActivity");
            var showAll = GetConvertParameter("showAll", "", "GetEdgeActivity");
            return Ok(new CVWebHandlerDrive().GetEdgeActivity(fileId, versionId, pageSize, offset, sortString, filterString, shareId, showAll));
        }

        [HttpPost]
        [Route("drive/audit/activities")]
        public IActionResult AuditEdgeActivity([FromBody]ApiMsg.EdgeActivityListRequest req)
        {
            return Ok(new CVWebHandlerDrive().AuditEdgeActivity(req));
        }

        [HttpGet]
        [Route("drive/file/{fileId}/fileToken")]
        public IActionResult GetFileToken(string fileId)
        {
            return Ok(new CVWebHandlerDrive().GetFileToken(fileId));
        }

        [HttpGet]
        [Route("drive/folder/{folderGUID}/maxvtag/cloudId/{cloudId}")]
        public IActionResult GetMaxVTagForFolder(string folderGUID, string cloudId)
        {
            return Ok(new CVWebHandlerDrive().GetMaxVTagForFolder(folderGUID, cloudId));
        }

        [HttpGet]
        [Route("drive/item/{itemGUID}/cloudId/{cloudId}")]
        public IActionResult GetEdgeDriveItemInfo(string itemGUID, int cloudId, bool recursive = false)
        {
            // recursive is bound from the query string and is false when it is absent.
            return Ok(new CVWebHandlerDrive().GetEdgeDriveItemInfo(itemGUID, cloudId, recursive));
        }

        [HttpGet]
        [Route("drive/item/{itemGUID}/share/{shareId}/cloudId/{cloudId}")]
        public IActionResult GetEdgeShareItemInfo(string itemGUID, int shareId, int cloudId, bool recursive = false)
        {
            return Ok(new CVWebHandlerDrive().GetEdgeShareItemInfo(itemGUID, shareId, cloudId, recursive));
        }

        [HttpPost]
        [Route("drive/file/{fileId}")]
        [Route("contentstore/file/{fileId}")]
        public IActionResult CreateFolderOnDriveByPath(string fileId, [FromBody] AppMsg.FileResourceInfo reqMsg)
        {
            // Same method name as the body-only overload below, but this one calls
            // CreateFolderOnDrive with the route's fileId, while that one calls
            // CreateFolderOnDriveByPath.
            return Ok(new CVWebHandlerDrive().CreateFolderOnDrive(fileId, reqMsg));
        }

        [HttpPost]
        [Route("CreateFolder")]
        public IActionResult CreateFolder([FromBody] AppMsg.CreateFolderRequest req)
        {
            return Ok(new CVWebHandlerDrive().CreateFolder(req));
        }

        [HttpPost]
        [Route("drive/action/createfolder")]
        [Route("contentstore/action/createfolder")]
        public IActionResult CreateFolderOnDriveByPath([FromBody] AppMsg.FileResourceInfo reqMsg)
        {
            return Ok(new CVWebHandlerDrive().CreateFolderOnDriveByPath(reqMsg));
        }

        [HttpDelete]
        [Route("drive/file/{fileId}")]
        [Route("contentstore/file/{fileId}")]
        public IActionResult DeleteFileOnDrive(string fileId)
        {
            // Both route prefixes delete the item by its id.
            return Ok(new CVWebHandlerDrive().DeleteFileOnDrive(fileId));
        }

        [HttpPost]
        [Route("drive/action/delete")]
        [Route("contentstore/action/delete")]
        public IActionResult DeleteFileOnDriveByPath([FromBody] AppMsg.FileResourceInfo reqMsg)
        {
            return Ok(new CVWebHandlerDrive().DeleteFileOnDriveByPath(reqMsg));
        }

        [HttpPost]
        [Route("drive/action/move")]
        [Route("contentstore/action/move")]
        public IActionResult MoveFileOnDriveByPath([FromBody] AppMsg.FileResourceInfo reqMsg)
        {
            return Ok(new CVWebHandlerDrive().MoveFileOnDriveByPath(reqMsg));
        }

        [HttpPost]
        [Route("drive/action/rename")]
        [Route("contentstore/action/rename")]
        public IActionResult RenameFileOnDriveByPath([FromBody] AppMsg.FileResourceInfo request)
        {
            return Ok(new CVWebHandlerDrive().RenameFileOnDriveByPath(request));
        }

        [HttpPost]
        [Route("drive/file/operation/delete")]
        [Route("DeleteFile")]
        public IActionResult DeleteFilesOnDrive([FromBody] AppMsg.DeleteFilesReq request)
        {
            // The "DeleteFile" alias and the operation route accept the same batch request.
            return Ok(new CVWebHandlerDrive().DeleteFilesOnDrive(request));
        }

        [HttpPost]
        [Route("drive/file/operation/move")]
        [Route("MoveFile")]
        public IActionResult MoveFilesOnDrive([FromBody] AppMsg.RenameFilesReq request)
        {
            // Takes a RenameFilesReq body, the same request type that RenameFile uses.
            return Ok(new CVWebHandlerDrive().MoveFilesOnDrive(request));
        }

        [HttpPost]
        [Route("RenameFile")]
        public IActionResult RenameFileOnDrive([FromBody] AppMsg.RenameFilesReq request)
        {
            return Ok(new CVWebHandlerDrive().RenameFileOnDrive(request));
        }

        [HttpPut]
        [Route("drive/file/{fileId}/action/move")]
        [Route("contentstore/file/{fileId}/action/move")]
        public IActionResult MoveFileOnDrive(string fileId, [FromBody] AppMsg.FileResourceInfo resourceInfo)
        {
            return Ok(new CVWebHandlerDrive().MoveFileOnDrive(fileId, resourceInfo));
        }

        [HttpPut]
        [Route("drive/file/{fileId}/action/rename")]
        [Route("contentstore/file/{fileId}/action/rename")]
        public IActionResult RenameFileOnDrive(string fileId, [FromBody] AppMsg.FileResourceInfo resourceInfo)
        {
            return Ok(new CVWebHandlerDrive().RenameFileOnDrive(fileId, resourceInfo));
        }

        [HttpPost]
        [Route("drive/trash/operation/delete")]
        public IActionResult DeleteFromTrash([FromBody] AppMsg.TrashOperationReq req)
        {
            // All three trash routes share PerformTrashOperation and differ only in the
            // TrashOperation value.
            return Ok(new CVWebHandlerDrive().PerformTrashOperation(req, TrashOperation.Delete));
        }

        [HttpPost]
        [Route("drive/trash/operation/empty")]
        public IActionResult EmptyTrash()
        {
            // Emptying the trash needs no request body, so null is passed as the request.
            return Ok(new CVWebHandlerDrive().PerformTrashOperation(null, TrashOperation.Empty));
        }

        [HttpPost]
        [Route("drive/trash/operation/recover")]
        public IActionResult RecoverFromTrash([FromBody] AppMsg.TrashOperationReq req)
        {
            return Ok(new CVWebHandlerDrive().PerformTrashOperation(req, TrashOperation.Undelete));
        }

        [HttpPut]
        [Route("drive/file/{fileId}/permissions")]
        [Route("contentstore/file/{fileId}/permissions")]
        public IActionResult AssignPermissionsByIdOnDrive(string fileId, [FromBody] ApiMsg.AddPermissionsReq req)
        {
            // The permissions PUT and the GET below share the same two route forms.
            return Ok(new CVWebHandlerDrive().AssignPermissionsByIdOnDrive(fileId, req));
        }

        [HttpPut]
        [Route("drive/file/{fileId}/permissions/resumeinheritance")]
        [Route("contentstore/file/{fileId}/permissions/resumeinheritance")]
        public IActionResult ResumePermissionInheritanceOnDrive(string fileId)
        {
            return Ok(new CVWebHandlerDrive().ResumePermissionInheritanceOnDrive(fileId));
        }



        [HttpGet]
        [Route("drive/file/{fileId}/permissions")]
        [Route("contentstore/file/{fileId}/permissions")]
        public IActionResult GetPermissionsByIdOnDrive(string fileId)
        {
            return Ok(new CVWebHandlerDrive().GetPermissionsByIdOnDrive(fileId));
        }

        //************************************SHARES******************************************

        [HttpPost]
        [Route("Drive/Share/{ShareId}/Action/Createfolder")]
        [Route("contentstore/share/{shareId}/action/createfolder")]
        public IActionResult CreateFolderOnDriveShareByPath(int shareId, [FromBody] AppMsg.FileResourceInfo fileResource)
        {
            // Replies 201 instead of Ok for folder creation by path on a share.
            return StatusCode(201, new CVWebHandlerDrive().CreateFolderOnDriveShareByPath(shareId, fileResource));
        }


        [HttpPost]
        [Route("Drive/Share/{ShareId}/Parent/{ParentGUID}/folder/{Name}")]
        public IActionResult CreateFolderOnDriveShare(int shareId, string parentGUID, string name)
        {
            // The parent GUID and the folder name both come from route segments; there is no body.
            return Ok(new CVWebHandlerDrive().CreateFolderOnDriveShare(shareId, parentGUID, name));
        }

        [HttpPost]
        [Route("drive/share/{shareId}/file/{fileId}")]
        [Route("contentstore/share/{shareId}/file/{fileId}")]
        public IActionResult CreateFolderOnDriveShare(int shareId, string fileId, [FromBody] AppMsg.FileResourceInfo fileResource)
        {
            // Also replies 201, like the by-path share folder creation.
            return StatusCode(201, new CVWebHandlerDrive().CreateFolderOnDriveShare(shareId, fileId, fileResource));
        }

        [HttpPost]
        [Route("Drive/Share/Operation/Delete")]
        public IActionResult DeleteFilesOnDriveShare([FromBody] AppMsg.DeleteFilesOnShareReq request)
        {
            return Ok(new CVWebHandlerDrive().DeleteFilesOnDriveShare(request));
        }

        [HttpDelete]
        [Route("drive/share/{shareId}/file/{fileId}")]
        [Route("contentstore/share/{shareId}/file/{fileId}")]
        public IActionResult DeleteFileOnDriveShare(int shareId, string fileId)
        {
            // An empty string is passed as the handler's third argument.
            return Ok(new CVWebHandlerDrive().DeleteFileOnDriveShare(shareId, fileId, ""));
        }

        [HttpPost]
        [Route("Drive/Share/{ShareId}/Action/Delete")]
        [Route("contentstore/share/{shareId}/action/delete")]
        public IActionResult DeleteFileOnDriveShareByPath(int shareId, [FromBody] AppMsg.FileResourceInfo fileResource)
        {
            return Ok(new CVWebHandlerDrive().DeleteFileOnDriveShareByPath(shareId, fileResource));
        }

        [HttpPost]
        [Route("Drive/Share/{ShareId}/Action/Move")]
        [Route("contentstore/share/{shareId}/action/move")]
        public IActionResult MoveFileOnDriveShareByPath(int shareId, [FromBody] AppMsg.FileResourceInfo fileResource)
        {
            return Ok(new CVWebHandlerDrive().MoveFileOnDriveShareByPath(shareId, fileResource));
        }

        [HttpPost]
        [Route("Drive/Share/Operation/Move")]
        public IActionResult MoveFilesOnDriveShare([FromBody] AppMsg.MoveFilesOnShareReq request)
        {
            return Ok(new CVWebHandlerDrive().MoveFilesOnDriveShare(request));
        }

        [HttpPut]
        [Route("Drive/Share/{ShareId}/File/{FileId}/Action/Move")]
        [Route("contentstore/share/{shareId}/file/{fileId}/action/move")]
        public IActionResult MoveFileOnDriveShare(int shareId, string fileId, [FromBody] AppMsg.FileResourceInfo fileResource)
        {
            return Ok(new CVWebHandlerDrive().MoveFileOnDriveShare(shareId, fileId, fileResource));
        }

        [HttpPost]
        [Route("Drive/Share/{ShareId}/Action/Rename")]
        [Route("contentstore/share/{shareId}/action/rename")]
        public IActionResult RenameFileOnDriveShareByPath(int shareId, [FromBody] AppMsg.FileResourceInfo fileResource)
        {
            return Ok(new CVWebHandlerDrive().RenameFileOnDriveShareByPath(shareId, fileResource));
        }

        [HttpPut]
        [Route("Drive/Share/{shareId}/File/{fileId}/Action/Rename")]
        [Route("contentstore/share/{shareId}/file/{fileId}/action/rename")]
        public IActionResult RenameFileOnDriveShare(int shareId, string fileId, [FromBody] AppMsg.FileResourceInfo resourceInfo)
        {
            return Ok(new CVWebHandlerDrive().RenameFileOnDriveShare(shareId, fileId, resourceInfo));
        }

        [HttpPost]
        [Route("Drive/Share/{ShareId}/File/{ItemGUID}/Name/{NewName}/Operation/Rename")]
        public IActionResult RenameFileOnDriveShare(int shareId, string itemGUID, string newName)
        {
            // The new name comes from a route segment instead of a FileResourceInfo body.
            return Ok(new CVWebHandlerDrive().RenameFileOnDriveShare(shareId, itemGUID, newName));
        }

        [HttpGet]
        [Route("drive/quota")]
        public IActionResult GetEdgeDriveQuota()
        {
            return Ok(new CVWebHandlerDrive().GetEdgeDriveQuota());
        }

        [HttpPost]
        [Route("drive/review/deletion/action/authorize")]
        public IActionResult AuthorizeDeletedItems([FromBody] ApiMsg.AuthorizeDeleteRequest req)
        {
            // Filled by ref by UpdateIndexList and ResumeJob, and quoted in the exception messages
            // further down.
            int errorCode = 0;
            string errorString = string.Empty;

            // resp.error is created up front so the catch block can fill it. The HTTP status is
            // always 200, and failures show only in resp.error.
            ApiMsg.AuthorizeDeleteResponse resp = new ApiMsg.AuthorizeDeleteResponse();
            resp.error = new ApiMsg.GenericResp();

            // All three DB contexts are resolved before the try block and used in both branches.
            IShareDBContext shareDBContext = provider.GetService<IShareDBContext>();
            ICommServeRESTApiDBContext commServeRESTApiDBContext = provider.GetService<ICommServeRESTApiDBContext>();
            IJobManagerDbContext jobManagerDbContext = provider.GetService<IJobManagerDbContext>();

            try
            {
                //Sanity check the request
                if (req == null || req.transClientID.Count() == 0)
                {
                    // A null request or an empty transClientID ends here with a 500 in the body. A
                    // null transClientID list throws inside Count() and reaches the same catch.
                    throw new Exception("Request validation failed");
                }

                // Validate If the Client is still blacklisted
                if (shareDBContext.IsClientBlackListed(req.transClientID, LoggedInUserId))
                {
                    // Work happens only while the clients are still blacklisted for this user;
                    // otherwise the default response with no error is returned.
                    EdgeIndexHelper edgeIndexHelper = new EdgeIndexHelper();
                    Helper helper = new Helper();

                    // The subclient of the current user scopes the index update, both blacklist
                    // table updates, the sync down and the job lookup.
                    int subClientId = helper.getSubclientforUser(LoggedInUserId);

                    // Ids [5,7] become "5,7", used only in log and error text. Under Allow, each
                    // client becomes an index item matched on BLACKLISTED=true and
                    // TRANS_CLIENT_ID=id, with BLACKLISTED set to false.
                    string clientIds = string.Join(",", req.transClientID.Select(c => c.ToString()));

                    // Unblacklist the client
                    if (req.action == ApiMsg.AuthorizeDeleteAction.Allow)
                    {
                        //Update the index with BLACKLISTED as false
                        List<AppMsg.CVCentralIndexItem> clientsToBeUpdated = req.transClientID.Select(x => new AppMsg.CVCentralIndexItem
                        {
                            tranClientId = x,
                            oldProperties = new AppMsg.NameValueMaps { nameValues = new List<AppMsg.NameValueMap> { new AppMsg.NameValueMap { name = "BLACKLISTED", value = "true" }, new AppMsg.NameValueMap { name = "TRANS_CLIENT_ID", value = x.ToString() } } },
                            customProperties = new AppMsg.NameValueMaps { nameValues = new List<AppMsg.NameValueMap> { new AppMsg.NameValueMap { name = "BLACKLISTED", value = "false" } } }
                        }).ToList();

                        // The steps run in order: index, then blacklist table, then sync down,
                        // then job resume. Each failure throws and skips the later steps, and this
                        // method does not undo steps that already finished.
                        if (edgeIndexHelper.UpdateIndexList(clientsToBeUpdated, subClientId, CommonMsg.OperationType.Modify, ref errorCode, ref errorString))
                        {
                            Logger.Write(Services.Severity.Error, "Updated Index with Blacklist as false", "AuthorizeDeletedItems");

                            //Update cv_blacklist_drive table for the client
                            if (shareDBContext.blackListEdgeDriveClients(subClientId, req.transClientID, AppMsg.BlackListOperation.UnBlackList))
                            {
                                Logger.Write(Services.Severity.Error, $"UnBlackList of Clients {clientIds} Successful", "AuthorizeDeletedItems");

                                //Start Sync Down
                                int destinationClient = 0;
                                // The destination client id is filled by ref and then used to
                                // start a sync down for the subclient.
                                commServeRESTApiDBContext.GetDestinationClientID(ref destinationClient, false);
                                commServeRESTApiDBContext.startSyncDown(subClientId, destinationClient);
                                Logger.Write(Services.Severity.Error, $"started sync down for subclient[{subClientId}].", "AuthorizeDeletedItems");

                                //Check if it has ongoing jobs
                                foreach (int clientId in req.transClientID)
                                {
                                    // Looks up jobs per client. No jobs means nothing to do,
                                    // exactly one is resumed, and more than one throws, so clients
                                    // later in the list are not checked.
                                    List<int> jobIds = jobManagerDbContext.GetJobID(subClientId, clientId);
                                    if (jobIds != null && jobIds.Count > 0)
                                    {
                                        if (jobIds.Count == 1)
                                        {
                                            int jobId = jobIds[0];

                                            //Resume Job
                                            if (ResumeJob(jobId, LoggedInUserGuid, ref errorCode, ref errorString))
                                            {
                                                Logger.Write(Services.Severity.Error, $"Successfully resumed job [{jobId}]", "AuthorizeDeletedItems");
                                            }
                                            else
                                            {
                                                throw new Exception($"Unable to resume the job {jobId}, errorCode = {errorCode}, errorMessage = {errorString} ");
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception($"Multiple Jobs present.Unable to determine which job to resume. JobList {string.Join(",", jobIds.Select(x => x.ToString()))}");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception($"UnBlackList of Clients {clientIds} on DB failed.");
                            }
                        }
                        else
                        {
                            throw new Exception($"Update Index failed, errorcode: {errorCode} errorMessage: {errorString}");
                        }
                    }
                    else
                    {
                        //Allow admin to authorize the request  through email

                        // Get Admin User
                        string msgTitle = string.Empty;
                        // Any action other than Allow emails the administrator and then marks the
                        // clients as NotifyAdmin.
                        string msgBody = string.Empty;
                        string msgSubject = string.Empty;
                        string emailMessageTemplate = string.Empty;
                        string userMailId = string.Empty;

                        int adminId;
                        string adminMailId = string.Empty;

                        CVUser cvUser = new CVUser();

                        // The admin id and email come from CVUser. The current user's email is
                        // passed as the last argument of SendMailMessageFromAdmin.
                        cvUser.GetAdminUserId(out adminId);
                        cvUser.GetAdminUserEmail(adminId, ref adminMailId);

                        // Get Login User Email ID
                        cvUser.GetUserEmail(LoggedInUserId, ref userMailId);
                        // Optional HTML-style template from a global parameter; if it is empty,
                        // the formatted text alone becomes msgBody.
                        emailMessageTemplate = new CVWebHandlerBase().GetGlobalParam<string>("WebserverEmailMessageTemplate", emailMessageTemplate, "AuthorizeDeletedItems");

                        //Prepare the Email body and Subject
                        List<CvEntitiesMsg.ClientEntity> clients = shareDBContext.GetClientInformation(req.transClientID);
                        // Client names are joined with commas for the email text; they come from
                        // the same DB lookup used by the blacklist review.
                        string clientNames = String.Join(",", clients.Select(c => c.clientName));

                        var paramObj = new AppMgrCppSharp.EVEventCppSharp();
                        paramObj.push(clientNames);
                        paramObj.push(LoggedInUserName);
                        // evPrintf takes the pushed client names and user name plus the session
                        // locale, writes into msgBody, and receives 1024 as its size argument.
                        paramObj.evPrintf(587205570u, ref msgBody, 1024u, CurrentLocaleId);

                        if (!string.IsNullOrEmpty(emailMessageTemplate))
                        {
                            // The formatted text is placed at the template's $MESSAGE_CONTENT
                            // placeholder.
                            msgBody = emailMessageTemplate.Replace("$MESSAGE_CONTENT", msgBody);
                        }

                        paramObj.evPrintf(587205569u, ref msgTitle, 1024u, CurrentLocaleId);
                        // The title and an empty problem text fill the remaining placeholders;
                        // without a template, these replacements act on the formatted text itself.
                        msgBody = msgBody.Replace("$MESSAGE_TITLE", msgTitle);
                        msgBody = msgBody.Replace("$PROBLEM", string.Empty);
                        // The client names are pushed again before the subject is formatted.
                        paramObj.push(clientNames);

                        paramObj.evPrintf(587205568u, ref msgSubject, 1024u, CurrentLocaleId);

                        var emailResp = new CVWebHandlerDrive().SendMailMessageFromAdmin(adminMailId, msgSubject, msgBody, string.Empty, true, true, "", userMailId);

                        // A non-zero Item1 means the send failed, and Item2 carries its message;
                        // the clients then stay unmarked.
                        if (emailResp.Item1 != 0)
                        {
                            Logger.Write(Services.Severity.Error, $"Error sending email: {emailResp.Item2}", "AuthorizeDeletedItems");
                            throw new Exception("Error sending email.");
                        }
                        else
                        {
                            Logger.Write(Services.Severity.Error, "Email sent to admin", "AuthorizeDeletedItems");

                            //Update cv_blacklist_drive with status and pending date
                            if (shareDBContext.blackListEdgeDriveClients(subClientId, req.transClientID, AppMsg.BlackListOperation.NotifyAdmin))
                            {
                                // NotifyAdmin status is written only after the email was sent
                                // successfully.
                                Logger.Write(Services.Severity.Error, $"Status of the Sync Client {clientIds} updated to NOTIFYADMIN", "AuthorizeDeletedItems");
                            }
                            else
                            {
                                throw new Exception($"Status update of Sync Client {clientIds} on DB failed.");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes errorCode 500 with the exception's own message in the
                // body.
                Logger.Write(Services.Severity.Error, ex, "AuthorizeDeletedItems");
                resp.error.errorCode = (int)HttpStatusCode.InternalServerError;
                resp.error.errorMessage = ex.Message;
            }

            return Ok(resp);
        }
        [HttpGet]
        [Route("drive/share")]
        public IActionResult GetSharesOnDrive()
        {
            AppMsg.GetSharedFoldersResp sharesRes = new AppMsg.GetSharedFoldersResp();
            int shareId = 0;
            try
            {
                // The request marks the caller as an edge client and filters by shareId, which
                // defaults to 0 when the request omits it.
                AppMsg.GetSharedFoldersReq req = new AppMsg.GetSharedFoldersReq();
                req.shareInfo = new AppMsg.ShareInfo();
                req.shareInfo.browseInfo = new AppMsg.ShareBrowseInfo();
                req.shareInfo.browseInfo.edgeClient = true;
                shareId = GetConvertParameter("shareId", shareId, "GetSharesOnDrive");
                req.shareInfo.shareFolder = new CvEntitiesMsg.SyncWebFolderEntity();
                req.shareInfo.shareFolder.syncWebFolderId = shareId;
                // On success the ShareHandler result is returned directly, and sharesRes is never
                // used on that path.
                return Ok(new ShareHandler().GetShares(req));
            }
            catch (Exception ex)
            {
                Logger.Write(Services.Severity.Error, ex, "GetSharesOnDrive");
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = "Exception occurred when processing the request.";
            }
            // Reached only after an exception; the empty sharesRes is returned through Ok.
            return Ok(sharesRes);
        }

        /// <summary>
        /// Resumes one job for the given user GUID. It returns false only when the first reported
        /// error has a positive code, and only then are errorCode and errorString set.
        /// </summary>
        private bool ResumeJob(int jobId, string userGuid, ref int errorCode, ref string errorString)
        {
            // Starts true, so a null response or missing error lists count as a successful resume.
            bool jobResumed = true;
            // A request holding a single JobSummary, with the Resume operation and the caller's
            // GUID.
            var resumePauseJobReq = new JobManagerMsg.PerformJobOperationReq
            {
                jobs = new List<JobManagerMsg.JobSummary>
                                            {
                                                new JobManagerMsg.JobSummary
                                                {
                                                    jobId = jobId
                                                }
                                            },
                userInfo = new JobManagerMsg.UserInfo
                {
                    userGuid = userGuid
                },
                operationType = JobManagerMsg.JobOperation.Resume
            };

            // The job operation runs with the current user's id and locale.
            JobManagerMsg.PerformJobOperationResp resumePauseSucceedJobRes = new CVJob().PerformJobOperation(resumePauseJobReq, this.LoggedInUserId, this.CurrentLocaleId);
            Logger.Write(Severity.Trace, string.Format("Request : [{0}], Response [{1}]", resumePauseJobReq, resumePauseSucceedJobRes), "ResumeJob");
            // Only the first element of errors and the first entry of its errList are checked; any
            // later errors are ignored.
            if (resumePauseSucceedJobRes != null && resumePauseSucceedJobRes.errors != null && resumePauseSucceedJobRes.errors.Count > 0 && resumePauseSucceedJobRes.errors[0].errList != null && resumePauseSucceedJobRes.errors[0].errList.Count > 0)
            {
                JobManagerMsg.Error jobErr = resumePauseSucceedJobRes.errors[0].errList[0];
                if (jobErr != null && jobErr.errorCode > 0)
                {
                    errorCode = jobErr.errorCode;
                    errorString = jobErr.errLogMessage;
                    Logger.Write(Services.Severity.Error, string.Format("Job [{0}] did not resume. errorCode [{1}], errorMessage{2}", jobId, errorCode, errorString), "ResumeJob");
                    jobResumed = false;
                }
            }

            return jobResumed;
        }

    }
}
