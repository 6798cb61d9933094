// Stand-in for the maker's application messages (AppMsg) of laptops, devices and sync web
// folders, which the app manager answers.
using System;
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    /// <summary>
    /// The error part of every app manager answer; errorCode 0 is success.
    /// </summary>
    public class GenericResp
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public enum SyncState
    {
        SYNC_ACTIVE,
        SYNC_PAUSED,
        SYNC_FORCED
    }

    /// <summary>
    /// A sync web folder, its owner, the clients linked to it and its sync state.
    /// </summary>
    public class SyncWebFolderInfo
    {
        public SyncWebFolderEntity syncWebFolder { get; set; }
        public UserEntity owner { get; set; }
        public List<ClientEntity> clients { get; set; }
        public SyncState syncState { get; set; }
    }

    public class GetSyncWebFolderReq
    {
        public SyncWebFolderEntity syncWebFolder { get; set; }
        public ListPropertyLevels propertyLevel { get; set; }
    }

    public class GetSyncWebFolderResp : GenericResp
    {
        public List<SyncWebFolderInfo> syncInfos { get; set; } = new List<SyncWebFolderInfo>();
    }

    public class CreateSyncWebFolderReq
    {
        public List<SyncWebFolderInfo> syncInfos { get; set; } = new List<SyncWebFolderInfo>();
    }

    public class CreateSyncWebFolderResp : GenericResp
    {
        public List<SyncWebFolderInfo> syncInfos { get; set; } = new List<SyncWebFolderInfo>();
    }

    public class UpdateSyncWebFolderReq
    {
        public List<SyncWebFolderInfo> syncInfos { get; set; } = new List<SyncWebFolderInfo>();
    }

    public class UpdateSyncWebFolderResp : GenericResp
    {
    }

    public class DeleteSyncWebFolderReq
    {
        public List<SyncWebFolderEntity> syncInfos { get; set; } = new List<SyncWebFolderEntity>();
    }

    public class DeleteSyncWebFolderResp : GenericResp
    {
    }

    /// <summary>
    /// The request of a sync operation (pause, resume, force, unlink) on one folder.
    /// </summary>
    public class SyncOperationReq
    {
        public SyncWebFolderEntity syncWebFolder { get; set; }
    }

    /// <summary>
    /// The answer of a sync operation: the folder's sync state after it.
    /// </summary>
    public class SyncOperationResp : GenericResp
    {
        public SyncState syncState { get; set; }
    }

    public class PauseSyncReq : SyncOperationReq
    {
    }

    public class PauseSyncResp : SyncOperationResp
    {
    }

    public class ResumeSyncReq : SyncOperationReq
    {
    }

    public class ResumeSyncResp : SyncOperationResp
    {
    }

    public class ForceSyncReq : SyncOperationReq
    {
    }

    public class ForceSyncResp : SyncOperationResp
    {
    }

    public class UnlinkSyncClientReq : SyncOperationReq
    {
        public ClientEntity client { get; set; }
    }

    public class UnlinkSyncClientResp : SyncOperationResp
    {
    }

    /// <summary>
    /// A user's profile on a sync client: named values.
    /// </summary>
    public class ClientUserProfile
    {
        public ClientEntity client { get; set; }
        public UserEntity user { get; set; }
        public NameValueMaps properties { get; set; }
    }

    public class GetClientUserProfileReq
    {
        public ClientEntity client { get; set; }
        public UserEntity user { get; set; }
    }

    public class GetClientUserProfileResp : GenericResp
    {
        public ClientUserProfile profile { get; set; }
    }

    public class SetClientUserProfileReq
    {
        public ClientUserProfile profile { get; set; }
    }

    public class GetSyncClientContentReq
    {
        public ClientEntity client { get; set; }
    }

    public class GetSyncClientContentResp : GenericResp
    {
        public List<SyncWebFolderInfo> syncInfos { get; set; } = new List<SyncWebFolderInfo>();
    }

    /// <summary>
    /// The kinds of device a device list holds; SP_DEVICES is all of them.
    /// </summary>
    [Flags]
    public enum ClientListType
    {
        LAPTOPS = 1,
        MOBILE_DEVICES = 2,
        FILE_SYSTEM_CLIENTS = 4,
        SP_DEVICES = LAPTOPS | MOBILE_DEVICES | FILE_SYSTEM_CLIENTS
    }

    public enum ClientScope
    {
        CSC_ALL_CLIENTS,
        CSC_SELF_CLIENT
    }

    public class LapTopClientListFilter
    {
        public bool getAllProperties { get; set; }
        public bool getContent { get; set; }
        public bool getSchedules { get; set; }
        public bool getFsLikeClients { get; set; }
        public bool getMailBoxClients { get; set; }
        public bool getSharePointClients { get; set; }
        public ClientListType clientListType { get; set; }
        public UserEntity userFilter { get; set; }
        public ProviderEntity provider { get; set; }
    }

    public class LapTopClientListReq
    {
        public ClientScope scope { get; set; }
        public UserEntity user { get; set; }
        public LocaleEntity locale { get; set; }
        public ClientEntity client { get; set; }
        public LapTopClientListFilter filter { get; set; }
    }

    /// <summary>
    /// A client in a device list, with the detail that the request asked for.
    /// </summary>
    public class LaptopClientInfo
    {
        public ClientEntity client { get; set; }
        public string clientType { get; set; }
        public string osName { get; set; }
        public UserEntity owner { get; set; }
        public ProviderEntity company { get; set; }
        public long lastBackupTime { get; set; }
        public long? backupFileCount { get; set; }
        public long? backupSize { get; set; }
        public List<string> content { get; set; }
        public List<string> schedules { get; set; }
    }

    public class LapTopClientLstResp : GenericResp
    {
        public List<LaptopClientInfo> laptopClients { get; set; } = new List<LaptopClientInfo>();
    }

    public class LaptopActivatedByUserOrUserGroupReq
    {
        public UserEntity user { get; set; }
        public UserGroupEntity userGroup { get; set; }
    }
}
