// Stand-in for the CommServe's tables and services behind the drive: item permissions,
// activity, share subscriptions, blacklisted sync clients, jobs, sync downs, the mail outbox,
// custom property definitions, records, discussions and comments, pending web edits and the
// WOPI editor's user info, kept in memory.
using System.Collections.Generic;
using System.Linq;
using ApiMsg;

namespace CommServeStub
{
    /// <summary>
    /// An activity, with the owner of the item it is about.
    /// </summary>
    public class CommServeActivity
    {
        public EdgeActivity activity { get; set; }
        public int itemOwnerId { get; set; }
    }

    /// <summary>
    /// A sync client whose deletions in a drive are held until the drive's owner allows them.
    /// </summary>
    public class CommServeBlacklistedClient
    {
        public const string NotifyAdmin = "NotifyAdmin";

        public int subclientId { get; set; }
        public int clientId { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// A job of a client's subclient, or a user's retrieve job with the file it wrote: Running,
    /// Suspended or Completed.
    /// </summary>
    public class CommServeJob
    {
        public const string Running = "Running";
        public const string Suspended = "Suspended";
        public const string Completed = "Completed";

        public int id { get; set; }
        public int clientId { get; set; }
        public int subclientId { get; set; }
        public string status { get; set; }
        public int ownerUserId { get; set; }
        public string outputPath { get; set; }
    }

    /// <summary>
    /// A sync down of a store to a client that was asked for.
    /// </summary>
    public class CommServeSyncDown
    {
        public int subclientId { get; set; }
        public int destinationClientId { get; set; }
    }

    /// <summary>
    /// A mail that the CommServe sent.
    /// </summary>
    public class CommServeMail
    {
        public string to { get; set; }
        public string cc { get; set; }
        public string replyTo { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
        public string attachmentPath { get; set; }
        public bool isHtml { get; set; }
        public bool highImportance { get; set; }
    }

    /// <summary>
    /// A record, with its owner.
    /// </summary>
    public class CommServeRecord
    {
        public int ownerUserId { get; set; }
        public AppMsg.RecordInfo info { get; set; }
    }

    /// <summary>
    /// A discussion of an entity (a share's carries the share's id).
    /// </summary>
    public class CommServeDiscussion
    {
        public int id { get; set; }
        public int entityType { get; set; }
        public string entityGuid { get; set; }
        public int shareId { get; set; }
        public int creatorUserId { get; set; }
        public long createdTime { get; set; }
    }

    /// <summary>
    /// A comment of a discussion, or a reply to another (parentCommentId).
    /// </summary>
    public class CommServeComment
    {
        public int id { get; set; }
        public int discussionId { get; set; }
        public int parentCommentId { get; set; }
        public int authorUserId { get; set; }
        public string content { get; set; }
        public int status { get; set; }
        public long createdTime { get; set; }
        public long modifiedTime { get; set; }
    }

    /// <summary>
    /// A file that a user has queued for editing in the browser.
    /// </summary>
    public class CommServePendingEdit
    {
        public int userId { get; set; }
        public string fileId { get; set; }
        public string shareId { get; set; }
        public bool isPublicShare { get; set; }
        /// <summary>The file's path, relative to its store's root or to the share, base64.</summary>
        public string filePath { get; set; }
        public string shareToken { get; set; }
        public long time { get; set; }
    }

    public partial class CommServe
    {
        /// <summary>The explicit permissions on items: fileId, then user id and view or edit.</summary>
        public Dictionary<string, Dictionary<int, string>> itemPermissions { get; set; } = new Dictionary<string, Dictionary<int, string>>();
        public List<CommServeActivity> activities { get; set; } = new List<CommServeActivity>();
        public List<ShareNotificationSubscription> shareSubscriptions { get; set; } = new List<ShareNotificationSubscription>();
        public List<CommServeBlacklistedClient> blacklistedClients { get; set; } = new List<CommServeBlacklistedClient>();
        public List<CommServeJob> jobs { get; set; } = new List<CommServeJob>();
        public List<CommServeSyncDown> syncDowns { get; set; } = new List<CommServeSyncDown>();
        public List<CommServeMail> mailOutbox { get; set; } = new List<CommServeMail>();
        public List<AppMsg.CustomPropertyInfo> customPropertyDefinitions { get; set; } = new List<AppMsg.CustomPropertyInfo>();
        public List<CommServeRecord> records { get; set; } = new List<CommServeRecord>();
        public List<CommServeDiscussion> discussions { get; set; } = new List<CommServeDiscussion>();
        public List<CommServeComment> comments { get; set; } = new List<CommServeComment>();
        public List<CommServePendingEdit> pendingEdits { get; set; } = new List<CommServePendingEdit>();
        /// <summary>The user info that the WOPI editor keeps for each user.</summary>
        public Dictionary<int, string> wopiUserInfo { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Adds the job under a new id.
        /// </summary>
        public CommServeJob AddJob(CommServeJob job)
        {
            lock (this)
            {
                job.id = NextId();
                jobs.Add(job);
                return job;
            }
        }

        /// <summary>
        /// Resumes a suspended job; answers an error message, or null when it resumed.
        /// </summary>
        public string ResumeJob(int jobId)
        {
            lock (this)
            {
                CommServeJob job = jobs.FirstOrDefault(j => j.id == jobId);
                if (job == null || job.status != CommServeJob.Suspended)
                {
                    return job == null ? $"Job [{jobId}] does not exist." : $"Job [{jobId}] is {job.status}, not suspended.";
                }
                job.status = CommServeJob.Running;
                return null;
            }
        }

        /// <summary>
        /// Puts the mail in the outbox.
        /// </summary>
        public void SendMail(CommServeMail mail)
        {
            lock (this)
            {
                mailOutbox.Add(mail);
            }
        }
    }
}
