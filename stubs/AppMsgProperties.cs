// Stand-in for the maker's application and API messages (AppMsg, ApiMsg) of tags, custom
// properties, property definitions and records.
using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// A file's custom properties, by name.
    /// </summary>
    public class CustomProperties
    {
        public List<NameValueMap> properties { get; set; } = new List<NameValueMap>();
    }

    /// <summary>
    /// Custom properties to set on (or, by name, remove from) each of the files.
    /// </summary>
    public class CustomPropertiesReq
    {
        public List<string> fileIds { get; set; } = new List<string>();
        public List<NameValueMap> properties { get; set; } = new List<NameValueMap>();
    }

    public class CustomPropertiesBulkReq
    {
        public List<CustomPropertiesReq> requests { get; set; } = new List<CustomPropertiesReq>();
    }

    /// <summary>
    /// A custom property definition: its name and type, and the file extensions and file types it
    /// applies to (none: every file).
    /// </summary>
    public class CustomPropertyInfo
    {
        public int propertyId { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public List<string> fileExtensions { get; set; } = new List<string>();
        public List<string> fileTypes { get; set; } = new List<string>();
    }

    public class AddCustomProperties
    {
        public List<CustomPropertyInfo> properties { get; set; } = new List<CustomPropertyInfo>();
    }

    /// <summary>
    /// The new name, type, extensions and file types of a definition; those left null stay.
    /// </summary>
    public class UpdateCustomPropertyRequest
    {
        public string name { get; set; }
        public string type { get; set; }
        public List<string> fileExtensions { get; set; }
        public List<string> fileTypes { get; set; }
    }

    public class RecordEntity
    {
        public int recordId { get; set; }
        public string recordName { get; set; }
    }

    /// <summary>
    /// A record: its name, and the folders of the owner's stores it holds.
    /// </summary>
    public class RecordInfo
    {
        public RecordEntity record { get; set; }
        public List<FileResourceInfo> folders { get; set; }
    }
}

namespace ApiMsg
{
    /// <summary>
    /// Tags for (or of) the files.
    /// </summary>
    public class TagsReq
    {
        public List<string> fileIds { get; set; } = new List<string>();
        public List<string> tags { get; set; } = new List<string>();
    }

    public class GetCustomPropertiesRequest
    {
        public List<string> fileIds { get; set; } = new List<string>();
        public string propertyFilter { get; set; }
    }
}
