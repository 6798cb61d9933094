// Stand-in for the CommServe's app manager: keeps sync web folders and client user profiles in
// memory and answers the laptop sync requests from them.
using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using CvEntitiesMsg;

namespace CommServeStub
{
    /// <summary>
    /// A sync web folder, with the ids of the clients linked to it.
    /// </summary>
    public class CommServeSyncWebFolder
    {
        public int id { get; set; }
        public string name { get; set; }
        public int ownerUserId { get; set; }
        public List<int> clientIds { get; set; } = new List<int>();
        public SyncState syncState { get; set; }
    }

    public partial class CommServe
    {
        public const int ErrorNotFound = 2003;
        public const int ErrorInvalidRequest = 2008;

        public List<CommServeSyncWebFolder> syncWebFolders { get; set; } = new List<CommServeSyncWebFolder>();
        public Dictionary<string, NameValueMaps> clientUserProfiles { get; set; } = new Dictionary<string, NameValueMaps>();

        /// <summary>
        /// Answers an app manager request of the given user.
        /// </summary>
        public object ProcessAppMgrRequest(object request, int userId)
        {
            lock (this)
            {
                switch (request)
                {
                    case GetSyncWebFolderReq get:
                        return GetSyncWebFolders(get, userId);
                    case CreateSyncWebFolderReq create:
                        return CreateSyncWebFolders(create, userId);
                    case UpdateSyncWebFolderReq update:
                        return ForEachFolder(new UpdateSyncWebFolderResp(), update.syncInfos.Select(i => i.syncWebFolder), userId, (info, folder) =>
                        {
                            SyncWebFolderInfo changes = update.syncInfos.First(i => i.syncWebFolder == info);
                            folder.name = info.syncWebFolderName ?? folder.name;
                            folder.clientIds = changes.clients == null ? folder.clientIds : changes.clients.Select(c => c.clientId).ToList();
                        });
                    case DeleteSyncWebFolderReq delete:
                        return ForEachFolder(new DeleteSyncWebFolderResp(), delete.syncInfos, userId, (info, folder) => syncWebFolders.Remove(folder));
                    case PauseSyncReq pause:
                        return SetSyncState(new PauseSyncResp(), pause, userId, SyncState.SYNC_PAUSED);
                    case ResumeSyncReq resume:
                        return SetSyncState(new ResumeSyncResp(), resume, userId, SyncState.SYNC_ACTIVE);
                    case ForceSyncReq force:
                        return SetSyncState(new ForceSyncResp(), force, userId, SyncState.SYNC_FORCED);
                    case UnlinkSyncClientReq unlink:
                        return ForEachFolder(new UnlinkSyncClientResp(), new[] { unlink.syncWebFolder }, userId, (info, folder) =>
                        {
                            folder.clientIds.Remove(unlink.client == null ? 0 : unlink.client.clientId);
                        });
                    case GetClientUserProfileReq getProfile:
                        return GetClientUserProfile(getProfile, userId);
                    case SetClientUserProfileReq setProfile:
                        return SetClientUserProfile(setProfile, userId);
                    case GetSyncClientContentReq content:
                        return new GetSyncClientContentResp
                        {
                            syncInfos = syncWebFolders.Where(f => f.ownerUserId == userId && f.clientIds.Contains(content.client == null ? 0 : content.client.clientId))
                                .Select(f => ToInfo(f, ListPropertyLevels.listPropTypeAll)).ToList()
                        };
                    default:
                        throw new ArgumentException($"The app manager does not know the request {request?.GetType().Name}.");
                }
            }
        }

        private GetSyncWebFolderResp GetSyncWebFolders(GetSyncWebFolderReq request, int userId)
        {
            SyncWebFolderEntity wanted = request.syncWebFolder ?? new SyncWebFolderEntity();
            GetSyncWebFolderResp response = new GetSyncWebFolderResp
            {
                syncInfos = syncWebFolders.Where(f => f.ownerUserId == userId
                        && (wanted.syncWebFolderId == 0 || f.id == wanted.syncWebFolderId)
                        && (string.IsNullOrEmpty(wanted.syncWebFolderName) || string.Equals(f.name, wanted.syncWebFolderName, StringComparison.OrdinalIgnoreCase)))
                    .Select(f => ToInfo(f, request.propertyLevel)).ToList()
            };
            if (response.syncInfos.Count == 0)
            {
                SetError(response, ErrorNotFound, $"No sync web folder [{wanted.syncWebFolderId}] [{wanted.syncWebFolderName}] found.");
            }
            return response;
        }

        private CreateSyncWebFolderResp CreateSyncWebFolders(CreateSyncWebFolderReq request, int userId)
        {
            CreateSyncWebFolderResp response = new CreateSyncWebFolderResp();
            if (userId <= 0 || request.syncInfos.Count == 0 || request.syncInfos.Any(i => string.IsNullOrEmpty(i.syncWebFolder?.syncWebFolderName)))
            {
                return SetError(response, ErrorInvalidRequest, "A signed-in user and a name for each sync web folder are needed.");
            }
            foreach (SyncWebFolderInfo info in request.syncInfos)
            {
                CommServeSyncWebFolder folder = new CommServeSyncWebFolder
                {
                    id = NextId(),
                    name = info.syncWebFolder.syncWebFolderName,
                    ownerUserId = userId,
                    clientIds = (info.clients ?? new List<ClientEntity>()).Select(c => c.clientId).ToList()
                };
                syncWebFolders.Add(folder);
                response.syncInfos.Add(ToInfo(folder, ListPropertyLevels.listPropTypeAll));
            }
            return response;
        }

        private TResp SetSyncState<TResp>(TResp response, SyncOperationReq request, int userId, SyncState state) where TResp : SyncOperationResp
        {
            ForEachFolder(response, new[] { request.syncWebFolder }, userId, (info, folder) => folder.syncState = state);
            response.syncState = response.errorCode == 0 ? state : response.syncState;
            return response;
        }

        /// <summary>
        /// Applies the change to each of the user's folders named; an unknown one is answered in the response.
        /// </summary>
        private TResp ForEachFolder<TResp>(TResp response, IEnumerable<SyncWebFolderEntity> folders, int userId, Action<SyncWebFolderEntity, CommServeSyncWebFolder> change) where TResp : GenericResp
        {
            foreach (SyncWebFolderEntity info in folders.ToList())
            {
                CommServeSyncWebFolder folder = syncWebFolders.FirstOrDefault(f => info != null && f.id == info.syncWebFolderId && f.ownerUserId == userId);
                if (folder == null)
                {
                    return SetError(response, ErrorNotFound, $"Sync web folder [{info?.syncWebFolderId}] does not exist.");
                }
                change(info, folder);
            }
            return response;
        }

        private GetClientUserProfileResp GetClientUserProfile(GetClientUserProfileReq request, int userId)
        {
            int profileUserId = request.user != null && request.user.userId > 0 ? request.user.userId : userId;
            NameValueMaps properties;
            if (request.client == null || !clientUserProfiles.TryGetValue(ProfileKey(request.client.clientId, profileUserId), out properties))
            {
                return SetError(new GetClientUserProfileResp(), ErrorNotFound, "The user has no profile on the client.");
            }
            return new GetClientUserProfileResp
            {
                profile = new ClientUserProfile { client = request.client, user = new UserEntity { userId = profileUserId }, properties = properties }
            };
        }

        private GenericResp SetClientUserProfile(SetClientUserProfileReq request, int userId)
        {
            ClientUserProfile profile = request.profile;
            if (profile?.client == null || GetClient(profile.client.clientId) == null)
            {
                return SetError(new GenericResp(), ErrorNotFound, "The client does not exist.");
            }
            int profileUserId = profile.user != null && profile.user.userId > 0 ? profile.user.userId : userId;
            clientUserProfiles[ProfileKey(profile.client.clientId, profileUserId)] = profile.properties ?? new NameValueMaps();
            return new GenericResp();
        }

        private SyncWebFolderInfo ToInfo(CommServeSyncWebFolder folder, ListPropertyLevels propertyLevel)
        {
            CommServeUser owner = GetUser(folder.ownerUserId);
            return new SyncWebFolderInfo
            {
                syncWebFolder = new SyncWebFolderEntity { syncWebFolderId = folder.id, syncWebFolderName = folder.name },
                owner = new UserEntity { userId = owner.id, userGUID = owner.guid, userName = owner.name },
                syncState = folder.syncState,
                clients = propertyLevel != ListPropertyLevels.listPropTypeAll ? null
                    : folder.clientIds.Select(id => new ClientEntity { clientId = id, clientName = GetClient(id)?.name }).ToList()
            };
        }

        private static string ProfileKey(int clientId, int userId)
        {
            return clientId + ":" + userId;
        }

        private static TResp SetError<TResp>(TResp response, int errorCode, string errorMessage) where TResp : GenericResp
        {
            response.errorCode = errorCode;
            response.errorMessage = errorMessage;
            return response;
        }
    }
}
