using System;
using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using AppMsg;
using CommServeStub;
using CvEntitiesMsg;
using CVGuiMsg;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe's entity database: servers and the packages installed on them.
    /// </summary>
    public interface ICVIDAEntityDbContext
    {
        GetServerClientResponse GetServerClientList(GetServerClientRequest request);
    }

    /// <summary>
    /// The CommServe's reports database: alarms and metrics report schedules.
    /// </summary>
    public interface ICVReportsDbContext
    {
        AlarmResponse AlrmAddEditAlarm(int userId, AlarmRequest request, int alarmId);
    }

    /// <summary>
    /// The CommServe's client database: laptops and other clients, with their details.
    /// </summary>
    public interface ICVClientDbContext
    {
        LapTopClientLstResp APPGetLaptopClientList(LapTopClientListReq request, string options);
    }

    /// <summary>
    /// ICVIDAEntityDbContext on the CommServe's client table.
    /// </summary>
    public class CVIDAEntityDbContext : ICVIDAEntityDbContext
    {
        private readonly CommServe commServe;

        public CVIDAEntityDbContext(CommServe commServe)
        {
            this.commServe = commServe;
        }

        /// <summary>
        /// The clients with any of the packages (package 0 matches none; with ifIncludeProxy the
        /// proxies match too), only those with packages installed when asked, or the one client by
        /// id; an unknown id throws DB_DATA_NOT_PROVIDED. When the request names a user, only the
        /// clients that the user may see: one by id that the user may not see throws DB_ACCESS.
        /// </summary>
        public GetServerClientResponse GetServerClientList(GetServerClientRequest request)
        {
            List<CommServeClient> clients = commServe.GetClients(c => request.clientId <= 0 || c.id == request.clientId);
            if (request.clientId > 0 && clients.Count == 0)
            {
                throw new CVDBException(CVDBException.DBErrorType.DB_DATA_NOT_PROVIDED, $"Server [{request.clientId}] does not exist.");
            }
            if (request.user != null)
            {
                clients = clients.Where(c => CVClientDbContext.CanSee(commServe, request.user.userId, c.ownerUserId)).ToList();
                if (request.clientId > 0 && clients.Count == 0)
                {
                    throw new CVDBException(CVDBException.DBErrorType.DB_ACCESS, $"The user may not see server [{request.clientId}].");
                }
            }
            if (!string.IsNullOrEmpty(request.packageIds))
            {
                List<int> packageIds = request.packageIds.Split(',').Select(int.Parse).ToList();
                clients = clients.Where(c => c.packages.Any(p => packageIds.Contains(p.packageId)) || (request.ifIncludeProxy == 1 && c.isProxy)).ToList();
            }
            if (request.ifIncludeOnlyPackageInstalledMachines == 1)
            {
                clients = clients.Where(c => c.packages.Count > 0).ToList();
            }
            return new GetServerClientResponse
            {
                serverList = clients.Select(c => new ServerClient
                {
                    client = new ClientEntity { clientId = c.id, clientName = c.name, hostName = c.hostName },
                    isProxy = c.isProxy,
                    installedPackages = c.packages
                }).ToList()
            };
        }
    }

    /// <summary>
    /// ICVReportsDbContext on the CommServe's metrics schedules.
    /// </summary>
    public class CVReportsDbContext : ICVReportsDbContext
    {
        private readonly CommServe commServe;

        public CVReportsDbContext(CommServe commServe)
        {
            this.commServe = commServe;
        }

        /// <summary>
        /// With DELETE_REPORT_SCHEDULE, removes the metrics report schedules of the commcell
        /// commUniId and answers those removed; only an admin may, others get DB_ACCESS.
        /// </summary>
        public AlarmResponse AlrmAddEditAlarm(int userId, AlarmRequest request, int alarmId)
        {
            if (commServe.GetUser(userId)?.isAdmin != true)
            {
                throw new CVDBException(CVDBException.DBErrorType.DB_ACCESS, "Only an admin removes metrics schedules.");
            }
            if (request.action != AlarmAction.DELETE_REPORT_SCHEDULE)
            {
                throw new CVDBException(CVDBException.DBErrorType.DB_ACCESS, $"Alarm action [{request.action}] is not supported.");
            }
            return new AlarmResponse
            {
                commUniId = request.commUniId,
                removedSchedules = commServe.RemoveMetricsSchedules(request.commUniId)
                    .Select(s => new ReportSchedule { scheduleId = s.scheduleId, scheduleName = s.scheduleName }).ToList()
            };
        }
    }

    /// <summary>
    /// ICVClientDbContext on the CommServe's client table.
    /// </summary>
    public class CVClientDbContext : ICVClientDbContext
    {
        private const string FileSystemLikeType = "FileSystemLike";
        private const string MailboxType = "Mailbox";
        private const string SharePointType = "SharePoint";

        private readonly CommServe commServe;

        public CVClientDbContext(CommServe commServe)
        {
            this.commServe = commServe;
        }

        /// <summary>
        /// The request's client (scope CSC_SELF_CLIENT) or all clients, less the kinds that the
        /// filter leaves out and, when the request names a user, those that the user may not see,
        /// with the properties, content and schedules that it asks for.
        /// </summary>
        public LapTopClientLstResp APPGetLaptopClientList(LapTopClientListReq request, string options)
        {
            LapTopClientListFilter filter = request.filter ?? new LapTopClientListFilter();
            int clientId = request.client == null ? 0 : request.client.clientId;
            List<CommServeClient> clients = commServe.GetClients(c => (request.scope != ClientScope.CSC_SELF_CLIENT || c.id == clientId)
                && (request.user == null || CanSee(commServe, request.user.userId, c.ownerUserId))
                && (filter.getFsLikeClients || c.clientType != FileSystemLikeType)
                && (filter.getMailBoxClients || c.clientType != MailboxType)
                && (filter.getSharePointClients || c.clientType != SharePointType));
            return new LapTopClientLstResp { laptopClients = clients.Select(c => ToClientInfo(c, filter)).ToList() };
        }

        /// <summary>
        /// True when the user may see a client of the owner: an admin every client, another user their own.
        /// </summary>
        public static bool CanSee(CommServe commServe, int userId, int ownerUserId)
        {
            CommServeUser user = commServe.GetUser(userId);
            return user != null && (user.isAdmin || user.id == ownerUserId);
        }

        private LaptopClientInfo ToClientInfo(CommServeClient client, LapTopClientListFilter filter)
        {
            CommServeUser owner = commServe.GetUser(client.ownerUserId);
            return new LaptopClientInfo
            {
                client = new ClientEntity { clientId = client.id, clientName = client.name, hostName = filter.getAllProperties ? client.hostName : null },
                clientType = client.clientType,
                osName = client.osName,
                owner = new UserEntity { userId = client.ownerUserId, userName = owner?.name },
                company = new ProviderEntity { providerId = client.companyId, providerName = client.companyName },
                lastBackupTime = client.lastBackupTime,
                content = filter.getContent ? client.content : null,
                schedules = filter.getSchedules ? client.schedules : null
            };
        }
    }
}
