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
