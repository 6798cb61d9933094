/*
 * Serves the laptop and device endpoints: servers, metrics schedule removal, file-system client
 * summaries and device lists or properties. The constructor reads the logged-in user and locale
 * from the web session once. Each action then copies those values, plus route, query or header
 * values, into a request message. The message goes either to a database context resolved from
 * HttpContext.RequestServices or to CVWebHandlerLaptop. The server and schedule actions turn
 * CVDBException types into HTTP status codes and rethrow other failures as HandlerException. The
 * device list and properties actions log any exception and return a bare 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using CVAppsProvider;
using CVWebServerCore.Handlers;
using ApiMsg;
using CVWebConstsStrandard;
using System.Net;
using CvEntitiesMsg;
using CVGuiMsg;
using CVWebBusinessHelper;
using CVAppsProvider.Packages;
using GALLANIX.WebServer.Handlers;
using CVIMWSDataContractStandard;
using AppMsg;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// Controller to hanlde laptop module requests.
    /// </summary>
    public class LaptopController : CVControllerBase
    {
        /// <summary>
        /// Set once in the constructor from the session and used as the requesting user in the
        /// request messages.
        /// </summary>
        int LoggedInUserId;
        string LoggedInUsername;
        /// <summary>
        /// The session locale, passed to the client-list and activated-laptop calls.
        /// </summary>
        private int CurrentLocaleId;
        // Constructor.
        public LaptopController(IServiceProvider provider) : base(provider)
        {
            // The first out value from the session is discarded; only the user id and name are
            // kept.
            WebSessionInfo.GetLoggedInUserInfo(out _, out LoggedInUserId, out LoggedInUsername);
            CurrentLocaleId = WebSessionInfo.LocaleId;
        }

        #region Servers
        /// <summary>
        /// Returns list of servers.
        /// </summary>
        /// <returns>List of servers.</returns>
        [HttpGet("Server")]
        public IActionResult GetServers()
        {
            // Each flag defaults to false when the query parameter is absent.
            bool getCS = GetConvertParameter<bool>("getCS", false, "GetServers");
            bool getWorkFlowEngine = GetConvertParameter<bool>("getWorkFlowEngine", false, "GetServers");
            bool getMA = GetConvertParameter<bool>("getMA", false, "GetServers");
            bool getIndexEngine = GetConvertParameter<bool>("getIndexEngine", false, "GetServers");
            bool getWebServer = GetConvertParameter<bool>("getWebServer", false, "GetServers");
            bool getCompSearch = GetConvertParameter<bool>("getCompSearch", false, "GetServers");
            bool getSearchEngine = GetConvertParameter<bool>("getSearchEngine", false, "GetServers");
            bool getWebConsole = GetConvertParameter<bool>("getWebConsole", false, "GetServers");
            // Read as a string rather than a bool. Only the exact value "1" sets ifIncludeProxy to
            // 1; any other non-blank value still enters the package branch below but sends 0.
            string includeProxyClient = GetConvertParameter("getProxyClient", string.Empty);
            bool withInstalledPackages = GetConvertParameter<bool>("withInstalledPackages", false, "GetServers");

            // Carries no clientId, so GetServerClientList is asked for a list rather than one
            // server.
            var request = new ApiMsg.GetServerClientRequest()
            {
                user = new UserEntity() { userId = LoggedInUserId }
            };

            // Ids are collected as strings and later joined with commas; for example, getCS and
            // getMA give "20,51".
            List<string> packageIds = new List<string>();
            var hasRequestedAnyPackageId = false;
            // Each set flag appends one fixed package id and records that some package was
            // requested.
            if (getCS)
            {
                packageIds.Add(20.ToString());
                hasRequestedAnyPackageId = true;
            }

            if (getWorkFlowEngine)
            {
                packageIds.Add(23.ToString());
                hasRequestedAnyPackageId = true;
            }

            if (getMA)
            {
                packageIds.Add(51.ToString());
                hasRequestedAnyPackageId = true;
            }

            if (getIndexEngine)
            {
                packageIds.Add(251.ToString());
                hasRequestedAnyPackageId = true;
            }

            if (getWebServer)
            {
                packageIds.Add(252.ToString());
                hasRequestedAnyPackageId = true;
            }

            if (getCompSearch)
            {
                packageIds.Add(255.ToString());
                hasRequestedAnyPackageId = true;
            }

            if (getSearchEngine)
            {
                packageIds.Add(257.ToString());
                hasRequestedAnyPackageId = true;
            }

            if (getWebConsole)
            {
                packageIds.Add(726.ToString());
                hasRequestedAnyPackageId = true;
            }

            // Example: with only getProxyClient=1, ifIncludeProxy becomes 1 and packageIds becomes
            // "0". With no flags and a blank proxy value, this whole block is skipped.
            if (hasRequestedAnyPackageId || !string.IsNullOrWhiteSpace(includeProxyClient))
            {
                // ifIncludeProxy is assigned only inside this branch; otherwise it keeps the
                // message's default.
                request.ifIncludeProxy = includeProxyClient == "1" ? 1 : 0;
                if (!hasRequestedAnyPackageId)
                {
                    // Ensures packageIds is not empty when only proxy inclusion was asked for, so
                    // the join below still sets the field.
                    packageIds.Add(0.ToString());
                }
            }

            // Applies independently of the package and proxy choices.
            if (withInstalledPackages)
            {
                request.ifIncludeOnlyPackageInstalledMachines = 1;
            }

            // When nothing was requested, packageIds stays unset instead of being sent as an empty
            // string.
            if (packageIds.Count > 0)
            {
                request.packageIds = String.Join(",", packageIds);
            }

            object result = null;
            try
            {
                // The context is resolved per request. If it is not registered, GetService returns
                // null, and the call fails inside the generic catch below.
                result = HttpContext.RequestServices.GetService<ICVIDAEntityDbContext>().GetServerClientList(request);
            }
            catch (CVDBException dbEx)
            {
                // DB_DATA_NOT_PROVIDED maps to 404 and DB_ACCESS to 401; every other database
                // error maps to 500. Each returns the exception's ErrorData as the body.
                if (dbEx.ErrorType == CVDBException.DBErrorType.DB_DATA_NOT_PROVIDED)
                {
                    return NotFound(dbEx.ErrorData);
                }
                else if (dbEx.ErrorType == CVDBException.DBErrorType.DB_ACCESS)
                {
                    return StatusCode(401, dbEx.ErrorData);
                }
                else
                {
                    return StatusCode(500, dbEx.ErrorData);
                }
            }
            catch (Exception ex)
            {
                // Any other exception is rethrown as an internal HandlerException with code -1 and
                // the original message appended.
                throw new HandlerException(HandlerError.InternalError, -1, $"Failure in processing request : {ex.Message}", null, "GetServers", 149);
            }


            return Ok(result);
        }

        /// <summary>
        /// Returns server by client id.
        /// </summary>
        /// <returns>Server info by client id.</returns>
        [HttpGet("Server/{serverId}")]
        public IActionResult GetServer()
        {
            // Taken from the route segment; 0 is used if it cannot be read.
            int clientId = GetConvertParameter<int>("serverId", 0, "GetServer");

            // Rejects zero and negative ids with a 400 before any database call.
            if (clientId <= 0)
            {
                Logger.Write(Severity.Error, string.Format("Invalid server id '{0}' specified for the request", clientId), "GetServer", 162);
                throw new HandlerException(HttpStatusCode.BadRequest, string.Format("Invalid server id '{0}' specified for the request", clientId), 163);
            }

            // Create the request message
            var request = new ApiMsg.GetServerClientRequest()
            {
                clientId = clientId,
                user = new UserEntity() { userId = LoggedInUserId }
            };

            object result = null;
            try
            {
                // Same query as GetServers, but narrowed by clientId.
                result = HttpContext.RequestServices.GetService<ICVIDAEntityDbContext>().GetServerClientList(request);
            }
            catch (CVDBException dbEx)
            {
                if (dbEx.ErrorType == CVDBException.DBErrorType.DB_DATA_NOT_PROVIDED)
                {
                    return NotFound(dbEx.ErrorData);
                }
                else if (dbEx.ErrorType == CVDBException.DBErrorType.DB_ACCESS)
                {
                    return StatusCode(401, dbEx.ErrorData);
                }
                else
                {
                    return StatusCode(500, dbEx.ErrorData);
                }
            }
            catch (Exception ex)
            {
                throw new HandlerException(HandlerError.InternalError, -1, $"Failure in processing request : {ex.Message}", null, "GetServer", 190);
            }

            return Ok(result);
        }
        #endregion
        #region Metrics Measurement Schedules

        /// <summary>
        /// Removes existing metrics schedule for the input commcell.
        /// </summary>
        /// <returns>Result of the schedule removal.</returns>
        [HttpGet("Commcell/{commcellId}/Task/WebReport")]
        public IActionResult DeleteMetricsSchedulesForCommcell()
        {
            // Read from the route with 0 as the fallback.
            int commcellId = GetConvertParameter<int>("commcellId", 0, "DeleteMetricsSchedulesForCommcell");

            // Only 0 is rejected here; a negative value is passed on to the alarm call.
            if (commcellId == 0)
            {
                Logger.Write(Severity.Error, string.Format("Invalid commcellId '{0}' specified for the request", commcellId), "DeleteMetricsSchedulesForCommcell", 203);
                throw new HandlerException(HttpStatusCode.BadRequest, string.Format("Invalid commcellId '{0}' specified for the request", commcellId), 204);
            }

            // Create the request message
            var request = new AlarmRequest()
            {
                commUniId = commcellId,
                action = AlarmAction.DELETE_REPORT_SCHEDULE
            };

            object result = null;
            try
            {
                // The user id is read from the session again here rather than taken from the
                // field.
                WebSessionInfo.GetLoggedInUserInfo(out _, out int loggedInUserId, out _);
                result = HttpContext.RequestServices.GetService<ICVReportsDbContext>().AlrmAddEditAlarm(loggedInUserId, request, 0);
            }
            catch (CVDBException dbEx)
            {
                if (dbEx.ErrorType == CVDBException.DBErrorType.DB_DATA_NOT_PROVIDED)
                {
                    return NotFound(dbEx.ErrorData);
                }
                else if (dbEx.ErrorType == CVDBException.DBErrorType.DB_ACCESS)
                {
                    return StatusCode(401, dbEx.ErrorData);
                }
                else
                {
                    return StatusCode(500, dbEx.ErrorData);
                }
            }
            catch (Exception ex)
            {
                throw new HandlerException(HandlerError.InternalError, -1, $"Failure in processing request : {ex.Message}", null, "DeleteMetricsSchedulesForCommcell", 232);
            }

            return Ok(result);
        }
        #endregion

        // Additional supported operations for FileSystem client types
        #region FileSystem client type details

        /// <summary>
        /// Get File System like client summary - including Files, Sharepoint, etc.,
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost("Files/ClientDetials")]
        public IActionResult GetFileSystemClientSummary([FromBody] CvEntitiesMsg.ClientEntity entity)
        {
            // Scoped to the caller's own clients, with the user, locale and posted client entity
            // filled in.
            AppMsg.LapTopClientListReq req = new AppMsg.LapTopClientListReq();
            req.scope = AppMsg.ClientScope.CSC_SELF_CLIENT;
            req.user = new UserEntity() { userId = LoggedInUserId };
            req.locale = new CvEntitiesMsg.LocaleEntity() { localeId = CurrentLocaleId };
            req.client = entity;
            // Asks for properties, content and schedules, and includes SharePoint clients while
            // leaving FS-like and mailbox clients out.
            req.filter = new AppMsg.LapTopClientListFilter()
            {
                getAllProperties = true,
                getContent = true,
                getSchedules = true,
                getFsLikeClients = false,
                getMailBoxClients = false,
                getSharePointClients = true
            };

            var clientDBContext = HttpContext.RequestServices.GetService<ICVClientDbContext>();
            // No exception handling wraps this call, so failures propagate out of the action.
            var commserveResponse = clientDBContext.APPGetLaptopClientList(req, string.Empty);
            return Ok(commserveResponse);
        }

        #endregion

        #region Laptop/Mobile/FileSystem devices

        [HttpGet("Device")]
        public IActionResult GetAllDevices()
        {
            // SP_DEVICES is used when deviceTypes is not supplied; it is also the fallback passed
            // to the parameter reader.
            ClientListType deviceTypes = ClientListType.SP_DEVICES;

            try
            {
                deviceTypes = GetConvertParameter<ClientListType>("deviceTypes", deviceTypes, "GetAllDevices");
                var filterUserId = 0;
                // Stays -1 when the companyId header is missing or blank. A non-numeric header
                // such as "abc" makes TryParse write 0 instead.
                var companyId = -1;
                // 0 when filterUserID is absent; it is sent as the user filter.
                filterUserId = GetConvertParameter<int>("filterUserID", 0, "GetAllDevices");
                var companyIdVal = GetConvertHeaderValue("companyId", string.Empty, "GetAllDevices");
                if (!string.IsNullOrWhiteSpace(companyIdVal))
                {
                    int.TryParse(companyIdVal, out companyId);
                }
                var req = new AppMsg.LapTopClientListReq()
                {
                    user = new UserEntity() { userId = LoggedInUserId },
                    filter = new AppMsg.LapTopClientListFilter()
                    {
                        clientListType = deviceTypes,
                        userFilter = new UserEntity() { userId = filterUserId },
                        provider = new ProviderEntity() { providerId = companyId }
                    }
                };

                // Check and get cach based filter params.
                Dictionary<string, object> Filterparams = null;
                // Filterparams is passed by reference so this call can fill it; whatever it holds
                // afterwards goes to the handler.
                if (!GetEntityCacheFilterParams(ref Filterparams))
                {
                    Logger.Write(Severity.Debug, string.Format("Found [{0}] cache based parametes in device request.", Filterparams.Count), "GetAllDevices", 316);
                }

                // The handler receives the request, the caller's id and the cache filter
                // parameters.
                AppMsg.LapTopClientLstResp resp = new Handlers.CVWebHandlerLaptop().GetAllDevices(req, LoggedInUserId, Filterparams);

                // A null response falls through to the empty 200 at the end.
                if (resp != null)
                {
                    return Ok(resp);
                }
            }
            catch (Exception ex)
            {
                // The message is logged as critical and the inner exception at debug level; the
                // client gets only a 500 with no body.
                Logger.Write(Severity.Critical, ex.Message, "GetAllDevices", 327);
                Logger.Write(Severity.Debug, ex.InnerException, "GetAllDevices", 328);

                return StatusCode(500);
            }

            // Reached only when the handler returned null.
            return Ok();
        }

        /// <summary>
        /// deviceId is bound from the route and tagged as a CLIENT entity by CVEntityAttribute.
        /// </summary>
        [HttpGet("Device/{deviceId}")]
        public IActionResult GetClientProperties([CVEntityAttribute(EntityType.CLIENT)] int deviceId)
        {
            AppMsg.LapTopClientLstResp resp = null;
            try
            {
                // Zero or negative ids skip the handler and return 400.
                if (deviceId > 0)
                {
                    Logger.Write(Severity.Information, $"Received request to fetch proerpties for specific device, with ID [{deviceId}]", "GetClientProperties", 346);

                    // Defaults to false; it is passed through to the handler unchanged.
                    var refreshCloudBackupInfo = GetConvertParameter<bool>("refreshCloudBackupInfo", false, "GetClientProperties");

                    resp = new Handlers.CVWebHandlerLaptop().GetDeviceProperties(deviceId, refreshCloudBackupInfo);

                    if (resp != null)
                    {
                        return Ok(resp);
                    }
                }
                else
                {
                    Logger.Write(Severity.Error, "[Error] Unable to process passed in request. Invalid cliendId requested.", "GetClientProperties", 357);
                    return StatusCode(400);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Critical, ex.Message, "GetClientProperties", 363);
                Logger.Write(Severity.Debug, ex.InnerException, "GetClientProperties", 364);
                return StatusCode(500);// Internal server error
            }

            // Reached only when a valid id produced a null response.
            return Ok();
        }

        /// <summary>
        /// Returns the machine/laptop browse list.
        /// </summary>
        /// <param name="activatedLaptopReq"></param>
        /// <returns></returns>
        [HttpPost("/Device/Activated")]
        public IActionResult MachineBrowse([FromBody] AppMsg.LaptopActivatedByUserOrUserGroupReq activatedLaptopReq)
        {
            // Passes the posted request along with the session user and locale. No exception
            // handling is applied here.
            var respMesg = new Handlers.CVWebHandlerLaptop().GetActivatedLaptops(LoggedInUserId, CurrentLocaleId, activatedLaptopReq);
            return Ok(respMesg);
        }

        #endregion
    }
}
