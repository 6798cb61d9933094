// Stand-in for the maker's entity messages (CvEntitiesMsg): the entities the web server's
// code uses.
namespace CvEntitiesMsg
{
    public enum EntityType
    {
        CLIENT
    }
}

namespace CvEntitiesMsg
{
    public class UserEntity
    {
        public string userGUID { get; set; }
        public int userId { get; set; }
        public string userName { get; set; }
    }
}

namespace CvEntitiesMsg
{
    public class SyncWebFolderEntity
    {
        public int syncWebFolderId { get; set; }
        public string syncWebFolderName { get; set; }
    }
}

namespace CvEntitiesMsg
{
    public class ClientEntity
    {
        public int clientId { get; set; }
        public string clientName { get; set; }
        public string hostName { get; set; }
    }

    public class LocaleEntity
    {
        public int localeId { get; set; }
    }

    public class ProviderEntity
    {
        public int providerId { get; set; }
        public string providerName { get; set; }
    }

    public class UserGroupEntity
    {
        public int userGroupId { get; set; }
        public string userGroupName { get; set; }
    }
}
