namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
    /// <summary>
    /// The names of the index document fields: one document per folder and per version of each file.
    /// </summary>
    public static class EdgeIndexFields
    {
        /// <summary>The item's GUID, the same for all versions of a file.</summary>
        public const string FILE_ID = "FILE_ID";
        public const string VERSION_ID = "VERSION_ID";
        public const string VERSION = "VERSION";
        public const string IS_LATEST = "IS_LATEST";
        /// <summary>The full path, &lt;root&gt;\a\b.txt, where &lt;root&gt; is the store's syncWebFolderId.</summary>
        public const string FULL_PATH = "FULL_PATH";
        public const string FILE_NAME = "FILE_NAME";
        public const string PARENT_GUID = "PARENT_GUID";
        public const string IS_FOLDER = "IS_FOLDER";
        public const string SIZE = "SIZE";
        public const string MODIFIED_TIME = "MODIFIED_TIME";
        public const string SUBCLIENT_ID = "SUBCLIENT_ID";
        public const string OWNER_ID = "OWNER_ID";
        /// <summary>The content store key of the version's bytes.</summary>
        public const string CONTENT_KEY = "CONTENT_KEY";
        public const string IS_TRASHED = "IS_TRASHED";
        public const string TAGS = "TAGS";
        /// <summary>The custom properties, one value name=value each.</summary>
        public const string CUSTOM_PROPERTIES = "CUSTOM_PROPERTIES";
        public const string TRANS_CLIENT_ID = "TRANS_CLIENT_ID";
        public const string BLACKLISTED = "BLACKLISTED";
        /// <summary>The change stamp, rising with every add and change of a document.</summary>
        public const string CHANGE_STAMP = "CHANGE_STAMP";
    }
}
