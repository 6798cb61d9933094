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
