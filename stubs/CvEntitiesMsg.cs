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
