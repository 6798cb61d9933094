// Stand-in for the maker's API messages (ApiMsg) of the drive: share notifications, activity,
// permissions and the review of a blacklisted sync client's deletions.
using System.Collections.Generic;
using AppMsg;

namespace ApiMsg
{
    /// <summary>
    /// A user's subscription to a share's notifications and alerts.
    /// </summary>
    public class ShareNotificationSubscription
    {
        public int shareId { get; set; }
        public int userId { get; set; }
        public bool notification { get; set; }
        public bool alert { get; set; }
    }

    public class AddShareNotificationSubscriptionReq
    {
        public int shareId { get; set; }
        public bool notification { get; set; }
        public bool alert { get; set; }
    }

    public class GetShareNotificationSubscriptionResp
    {
        public GenericResp error { get; set; }
        public List<ShareNotificationSubscription> subscriptions { get; set; } = new List<ShareNotificationSubscription>();
    }

    /// <summary>
    /// One thing a user did with an item; the server sets the user and, when absent, the time.
    /// </summary>
    public class EdgeActivity
    {
        public int userId { get; set; }
        public string userName { get; set; }
        public string fileId { get; set; }
        public string versionId { get; set; }
        public int shareId { get; set; }
        public string operation { get; set; }
        public long timestamp { get; set; }
    }

    public class EdgeActivityListRequest
    {
        public List<EdgeActivity> activities { get; set; } = new List<EdgeActivity>();
    }

    public class AddPermissionsReq
    {
        public List<SharePermissionInfo> users { get; set; } = new List<SharePermissionInfo>();
    }

    /// <summary>
    /// What to do with held deletions; a request that names none asks the admin.
    /// </summary>
    public enum AuthorizeDeleteAction
    {
        NotifyAdmin,
        Allow
    }

    public class AuthorizeDeleteRequest
    {
        public List<int> transClientID { get; set; } = new List<int>();
        public AuthorizeDeleteAction action { get; set; }
    }

    public class AuthorizeDeleteResponse
    {
        public GenericResp error { get; set; }
    }
}
