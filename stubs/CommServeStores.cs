// Stand-in for the CommServe's tables of clients, stores (subclients) and shares, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommServeStub
{
    /// <summary>
    /// A client machine (laptop, file server, ...) with its owner.
    /// </summary>
    public class CommServeClient
    {
        public int id { get; set; }
        public string name { get; set; }
        public string hostName { get; set; }
        public int ownerUserId { get; set; }
        /// <summary>Laptop, Mobile, FileSystem, FileSystemLike, SharePoint, Mailbox or Server.</summary>
        public string clientType { get; set; }
        public string osName { get; set; }
        public int companyId { get; set; }
        public string companyName { get; set; }
        public long lastBackupTime { get; set; }
        public bool isProxy { get; set; }
        public List<ApiMsg.InstalledPackage> packages { get; set; } = new List<ApiMsg.InstalledPackage>();
        public List<string> content { get; set; } = new List<string>();
        public List<string> schedules { get; set; } = new List<string>();
        public int activatedByUserId { get; set; }
        public int activatedByUserGroupId { get; set; }
        /// <summary>Where an index server keeps the drive's index.</summary>
        public string indexPath { get; set; }
    }

    /// <summary>
    /// A group of users.
    /// </summary>
    public class CommServeUserGroup
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<int> userIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// A metrics report schedule of a commcell.
    /// </summary>
    public class CommServeMetricsSchedule
    {
        public int commcellId { get; set; }
        public int scheduleId { get; set; }
        public string scheduleName { get; set; }
    }

    /// <summary>
    /// A store: a user's drive, a user's named content store or a client's backed-up file system.
    /// </summary>
    public class CommServeSubclient
    {
        public const string EdgeDrive = "EdgeDrive";
        public const string ContentStore = "ContentStore";
        public const string FileSystem = "FileSystem";

        public int id { get; set; }
        public int clientId { get; set; }
        public int ownerUserId { get; set; }
        public string name { get; set; }
        public string storeType { get; set; }
        public int syncWebFolderId { get; set; }
    }

    /// <summary>
    /// A share of a file or folder in its owner's store, with the users it is shared with.
    /// </summary>
    public class CommServeShare
    {
        public const string View = "view";
        public const string Edit = "edit";

        public int id { get; set; }
        public string name { get; set; }
        public int ownerUserId { get; set; }
        public int subclientId { get; set; }
        public string path { get; set; }
        public string shortUrl { get; set; }
        public int status { get; set; }
        public string password { get; set; }
        public long expiryTime { get; set; }
        public string publicPermission { get; set; } = View;
        public Dictionary<int, string> userPermissions { get; set; } = new Dictionary<int, string>();
        public List<int> excludedUsers { get; set; } = new List<int>();
        public List<int> accessRequests { get; set; } = new List<int>();
    }

    public partial class CommServe
    {
        public List<CommServeClient> clients { get; set; } = new List<CommServeClient>();
        public List<CommServeUserGroup> userGroups { get; set; } = new List<CommServeUserGroup>();
        public List<CommServeMetricsSchedule> metricsSchedules { get; set; } = new List<CommServeMetricsSchedule>();
        public List<CommServeSubclient> subclients { get; set; } = new List<CommServeSubclient>();
        public List<CommServeShare> shares { get; set; } = new List<CommServeShare>();
        public Dictionary<string, string> shortUrls { get; set; } = new Dictionary<string, string>();

        private int lastId = 1000;

        /// <summary>
        /// A new id for a row of any table.
        /// </summary>
        public int NextId()
        {
            lock (this)
            {
                return ++lastId;
            }
        }

        public CommServeClient GetClient(int clientId)
        {
            lock (this)
            {
                return clients.FirstOrDefault(c => c.id == clientId);
            }
        }

        /// <summary>
        /// The clients that the filter picks.
        /// </summary>
        public List<CommServeClient> GetClients(Func<CommServeClient, bool> filter)
        {
            lock (this)
            {
                return clients.Where(filter).ToList();
            }
        }

        public CommServeUserGroup GetUserGroup(int userGroupId)
        {
            lock (this)
            {
                return userGroups.FirstOrDefault(g => g.id == userGroupId);
            }
        }

        /// <summary>
        /// Removes the commcell's metrics report schedules; answers those removed.
        /// </summary>
        public List<CommServeMetricsSchedule> RemoveMetricsSchedules(int commcellId)
        {
            lock (this)
            {
                List<CommServeMetricsSchedule> removed = metricsSchedules.Where(s => s.commcellId == commcellId).ToList();
                metricsSchedules.RemoveAll(s => s.commcellId == commcellId);
                return removed;
            }
        }

        public CommServeSubclient GetSubclient(int subclientId)
        {
            lock (this)
            {
                return subclients.FirstOrDefault(s => s.id == subclientId);
            }
        }

        /// <summary>
        /// The user's stores (drive and content stores).
        /// </summary>
        public List<CommServeSubclient> GetUserStores(int userId)
        {
            lock (this)
            {
                return subclients.Where(s => s.ownerUserId == userId && s.storeType != CommServeSubclient.FileSystem).ToList();
            }
        }

        /// <summary>
        /// The store of the given type and name, created for the user when it does not exist.
        /// </summary>
        public CommServeSubclient FindOrCreateUserStore(int userId, string storeType, string name)
        {
            lock (this)
            {
                CommServeSubclient store = subclients.FirstOrDefault(s => s.ownerUserId == userId && s.storeType == storeType && s.name == name);
                if (store == null)
                {
                    store = new CommServeSubclient { id = NextId(), ownerUserId = userId, storeType = storeType, name = name, syncWebFolderId = NextId() };
                    subclients.Add(store);
                }
                return store;
            }
        }

        /// <summary>
        /// The client's backed-up file system, created on first use; null for an unknown client.
        /// </summary>
        public CommServeSubclient GetFileSystemSubclient(int clientId)
        {
            lock (this)
            {
                CommServeClient client = GetClient(clientId);
                if (client == null)
                {
                    return null;
                }
                CommServeSubclient store = subclients.FirstOrDefault(s => s.clientId == clientId && s.storeType == CommServeSubclient.FileSystem);
                if (store == null)
                {
                    store = new CommServeSubclient { id = NextId(), clientId = clientId, ownerUserId = client.ownerUserId, storeType = CommServeSubclient.FileSystem, name = client.name, syncWebFolderId = NextId() };
                    subclients.Add(store);
                }
                return store;
            }
        }

        public CommServeShare GetShare(int shareId)
        {
            lock (this)
            {
                return shares.FirstOrDefault(s => s.id == shareId);
            }
        }

        /// <summary>
        /// The shares that the filter picks.
        /// </summary>
        public List<CommServeShare> GetShares(Func<CommServeShare, bool> filter)
        {
            lock (this)
            {
                return shares.Where(filter).ToList();
            }
        }

        /// <summary>
        /// Adds the share under a new id.
        /// </summary>
        public CommServeShare AddShare(CommServeShare share)
        {
            lock (this)
            {
                share.id = NextId();
                shares.Add(share);
                return share;
            }
        }

        public bool DeleteShare(int shareId)
        {
            lock (this)
            {
                return shares.RemoveAll(s => s.id == shareId) > 0;
            }
        }

        /// <summary>
        /// A new short form of the long URL.
        /// </summary>
        public string AddShortUrl(string longUrl)
        {
            lock (this)
            {
                string shortUrl = Guid.NewGuid().ToString("N").Substring(0, 10);
                shortUrls[shortUrl] = longUrl;
                return shortUrl;
            }
        }

        /// <summary>
        /// The long URL of a short one, or null.
        /// </summary>
        public string GetLongUrl(string shortUrl)
        {
            lock (this)
            {
                string longUrl;
                return shortUrls.TryGetValue(shortUrl, out longUrl) ? longUrl : null;
            }
        }
    }
}
