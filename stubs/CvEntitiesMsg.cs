// Stand-in for the maker's entity messages (CvEntitiesMsg): the entities the web server's
// code uses.
namespace CvEntitiesMsg
{
    public enum EntityType
    {
        CLIENT
    }
}
