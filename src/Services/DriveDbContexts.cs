using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using AppMsg;
using CommServeStub;
using CvEntitiesMsg;
using GenericResp = ApiMsg.GenericResp;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The CommServe's share database: clients, share subscriptions and the sync clients whose
    /// deletions in a drive are held.
    /// </summary>
    public interface IShareDBContext
    {
        List<ClientEntity> GetClientInformation(List<int> clientIds);
        GetShareNotificationSubscriptionResp GetNotificationAndAlertSubscriptionsForUserOnShare(int shareId, int localeId, int userId);
        bool IsClientBlackListed(List<int> clientIds, int userId);
        bool blackListEdgeDriveClients(int subclientId, List<int> clientIds, BlackListOperation operation);
    }

    /// <summary>
    /// The CommServe's REST API database: sync downs of a store to a client.
    /// </summary>
    public interface ICommServeRESTApiDBContext
    {
        void GetDestinationClientID(ref int clientId, bool isProxy);
        void startSyncDown(int subclientId, int destinationClientId);
    }

    /// <summary>
    /// The CommServe's job manager database.
    /// </summary>
    public interface IJobManagerDbContext
    {
        List<int> GetJobID(int subclientId, int clientId);
    }

    /// <summary>
    /// IShareDBContext, ICommServeRESTApiDBContext and IJobManagerDbContext on the CommServe's tables.
    /// </summary>
    public class DriveDbContext : IShareDBContext, ICommServeRESTApiDBContext, IJobManagerDbContext
    {
        /// <summary>
        /// The package that makes a client the CommServe.
        /// </summary>
        private const int CommServePackageId = 20;

        private readonly CommServe commServe;

        public DriveDbContext(CommServe commServe)
        {
            this.commServe = commServe;
        }

        #region IShareDBContext

        /// <summary>
        /// The clients with the ids that exist.
        /// </summary>
        public List<ClientEntity> GetClientInformation(List<int> clientIds)
        {
            return commServe.GetClients(c => clientIds.Contains(c.id)).Select(c => new ClientEntity { clientId = c.id, clientName = c.name, hostName = c.hostName }).ToList();
        }

        /// <summary>
        /// The user's subscriptions on the share.
        /// </summary>
        public GetShareNotificationSubscriptionResp GetNotificationAndAlertSubscriptionsForUserOnShare(int shareId, int localeId, int userId)
        {
            lock (commServe)
            {
                return new GetShareNotificationSubscriptionResp
                {
                    error = new GenericResp { errorCode = 0, errorMessage = string.Empty },
                    subscriptions = commServe.shareSubscriptions.Where(s => s.shareId == shareId && s.userId == userId).ToList()
                };
            }
        }

        /// <summary>
        /// True when any of the clients' deletions are held in the user's drive.
        /// </summary>
        public bool IsClientBlackListed(List<int> clientIds, int userId)
        {
            lock (commServe)
            {
                return commServe.blacklistedClients.Any(b => clientIds.Contains(b.clientId) && commServe.GetSubclient(b.subclientId)?.ownerUserId == userId);
            }
        }

        /// <summary>
        /// Takes the clients off the drive's blacklist, or marks them as waiting for the admin;
        /// false when none of them is on it.
        /// </summary>
        public bool blackListEdgeDriveClients(int subclientId, List<int> clientIds, BlackListOperation operation)
        {
            lock (commServe)
            {
                List<CommServeBlacklistedClient> found = commServe.blacklistedClients.Where(b => b.subclientId == subclientId && clientIds.Contains(b.clientId)).ToList();
                foreach (CommServeBlacklistedClient client in found)
                {
                    if (operation == BlackListOperation.UnBlackList)
                    {
                        commServe.blacklistedClients.Remove(client);
                    }
                    else
                    {
                        client.status = CommServeBlacklistedClient.NotifyAdmin;
                    }
                }
                return found.Count > 0;
            }
        }

        #endregion

        #region ICommServeRESTApiDBContext

        /// <summary>
        /// The client that a sync down goes through: a proxy, or the CommServe's own client.
        /// </summary>
        public void GetDestinationClientID(ref int clientId, bool isProxy)
        {
            CommServeClient client = commServe.GetClients(c => isProxy ? c.isProxy : c.packages.Any(p => p.packageId == CommServePackageId)).FirstOrDefault();
            clientId = client == null ? 0 : client.id;
        }

        /// <summary>
        /// Records the sync down of the store through the destination client.
        /// </summary>
        public void startSyncDown(int subclientId, int destinationClientId)
        {
            lock (commServe)
            {
                commServe.syncDowns.Add(new CommServeSyncDown { subclientId = subclientId, destinationClientId = destinationClientId });
            }
        }

        #endregion

        #region IJobManagerDbContext

        /// <summary>
        /// The client's jobs on the subclient that have not completed.
        /// </summary>
        public List<int> GetJobID(int subclientId, int clientId)
        {
            lock (commServe)
            {
                return commServe.jobs.Where(j => j.subclientId == subclientId && j.clientId == clientId && j.status != CommServeJob.Completed).Select(j => j.id).ToList();
            }
        }

        #endregion
    }
}
