// Stand-in for the maker's application messages (AppMsg): the messages and constants the
// web server's code uses.
namespace AppMsg
{
    public static class DAMConfigurationManager
    {
        public const string EXCLUDED_EXTENSIONS = "ExcludedExtensions";
        public const string EDGE_DRIVE_EXCLUDED_EXTENSIONS = "EdgeDriveExcludedExtensions";
        public const string EXCLUSIONS_FOR_UPLOAD = "ExclusionsForUpload";
        public const string EXCLUSIONS_FOR_EDGEDRIVE_UPLOAD = "EdgeDriveExclusionsForUpload";
    }
}

namespace AppMsg
{
    using System.Collections.Generic;

    public class NameValueMap
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class NameValueMaps
    {
        public List<NameValueMap> nameValues { get; set; } = new List<NameValueMap>();
    }

    /// <summary>
    /// An index item to add, change or delete: oldProperties pick the documents,
    /// customProperties are the fields to set.
    /// </summary>
    public class CVCentralIndexItem
    {
        public int tranClientId { get; set; }
        public NameValueMaps oldProperties { get; set; }
        public NameValueMaps customProperties { get; set; }
    }
}

namespace AppMsg
{
    using System.Collections.Generic;
    using CvEntitiesMsg;

    /// <summary>
    /// How much of a share a listing carries: listPropTypeAll adds its users.
    /// </summary>
    public enum ListPropertyLevels
    {
        listPropTypeNone,
        listPropTypeBasic,
        listPropTypeAll
    }

    /// <summary>
    /// Where the shared item is: its path (relative to its store's root) or its GUID.
    /// </summary>
    public class ShareBrowseInfo
    {
        public bool edgeClient { get; set; }
        public string path { get; set; }
        public string fileId { get; set; }
    }

    /// <summary>
    /// A user a share is shared with, and the permission: view or edit.
    /// </summary>
    public class SharePermissionInfo
    {
        public UserEntity user { get; set; }
        public string permission { get; set; }
    }

    /// <summary>
    /// A share: shareFolder carries its id and name. Unset (null) members are left alone by an update.
    /// </summary>
    public class ShareInfo
    {
        public SyncWebFolderEntity shareFolder { get; set; }
        public ShareBrowseInfo browseInfo { get; set; }
        public UserEntity owner { get; set; }
        public string shareType { get; set; }
        public string storeName { get; set; }
        public List<SharePermissionInfo> users { get; set; }
        public List<UserEntity> excludedUsers { get; set; }
        public int? status { get; set; }
        public long? expiryTime { get; set; }
        public string password { get; set; }
        public bool isPasswordSet { get; set; }
        public string publicPermission { get; set; }
        public string shareLink { get; set; }
        public string shortUrl { get; set; }
    }

    public class GetSharedFoldersReq
    {
        public ShareInfo shareInfo { get; set; }
        public ListPropertyLevels propertyLevel { get; set; }
    }

    public class GetSharedFoldersResp
    {
        public List<ShareInfo> shares { get; set; } = new List<ShareInfo>();
    }

    public class CreateShareFolderReq
    {
        public ShareInfo shareInfo { get; set; }
    }

    public class CreateShareFolderResp
    {
        public ShareInfo shareInfo { get; set; }
    }

    public class UpdateSharedFolderReq
    {
        public ShareInfo shareInfo { get; set; }
    }

    public class DeleteSharedFolderReq
    {
        public SyncWebFolderEntity shareFolder { get; set; }
    }

    public class ExcludeUsersFromShareFolderReq
    {
        public SyncWebFolderEntity shareFolder { get; set; }
        public List<UserEntity> users { get; set; } = new List<UserEntity>();
    }

    public class ReShareSharedFolderReq
    {
        public SyncWebFolderEntity shareFolder { get; set; }
        public List<SharePermissionInfo> users { get; set; } = new List<SharePermissionInfo>();
    }

    public class ShareFolderStatusResp
    {
        public int status { get; set; }
        public bool expired { get; set; }
        public bool allowPublicAccess { get; set; }
        public bool allowPublicAccessNoLogin { get; set; }
        public bool isPasswordSet { get; set; }
        public long expiryTime { get; set; }
    }

    public class ShareTokenResp
    {
        public string token { get; set; }
    }

    public class PendingInvitesResp
    {
        public List<UserEntity> users { get; set; } = new List<UserEntity>();
    }

    public class LongUrlResp
    {
        public string longUrl { get; set; }
    }
}
