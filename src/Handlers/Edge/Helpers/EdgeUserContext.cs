using CommServeStub;

namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
    /// <summary>
    /// The store that an edge request works in: its owner, subclient, client and root (syncWebFolderId).
    /// </summary>
    public class EdgeUserContext : CVWebHandlerBase
    {
        #region Members

        /// <summary>
        /// The name of every user's drive among the user's stores.
        /// </summary>
        public const string DriveStoreName = "Drive";

        public int userId { get; set; }
        public int subclientId { get; set; }
        public int clientId { get; set; }
        public int syncWebFolderId { get; set; }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// Finds or creates the signed-in user's drive; false for an anonymous caller.
        /// </summary>
        public bool initEdgeDriveInfo()
        {
            if (WebSessionInfo.UserId <= 0)
            {
                return false;
            }
            SetStore(CommServe.FindOrCreateUserStore(WebSessionInfo.UserId, CommServeSubclient.EdgeDrive, DriveStoreName));
            return true;
        }

        /// <summary>
        /// Points the context at the store, whose root folder document is created on first use.
        /// </summary>
        public void SetStore(CommServeSubclient store)
        {
            userId = store.ownerUserId;
            subclientId = store.id;
            clientId = store.clientId;
            syncWebFolderId = store.syncWebFolderId;
            new EdgeIndexHelper().EnsureRootFolder(store);
        }

        #endregion
    }
}
