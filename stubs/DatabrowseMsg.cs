// Stand-in for the maker's browse messages (databrowseMsg, IdxMetadataMsg): a browse answer
// whose entries carry a display name, a size and the client they belong to.
using System.Collections.Generic;

namespace databrowseMsg
{
    public class BrowseAdvancedData
    {
        public IdxMetadataMsg.IdxMetaData browseMetaData { get; set; }
    }

    public class BrowseData
    {
        public string displayName { get; set; }
        public long size { get; set; }
        public BrowseAdvancedData advancedData { get; set; }
    }

    public class BrowseResult
    {
        public List<BrowseData> dataResultSet { get; set; }
    }

    public class BrowseResponse
    {
        public BrowseResult browseResult { get; set; }
    }

    public class BrowseResponseList
    {
        public List<BrowseResponse> browseResponses { get; set; }
    }
}

namespace IdxMetadataMsg
{
    public class ClientID
    {
        public uint clientID { get; set; }
    }

    public class IdxMetaData
    {
        public ClientID clientIDMetaData { get; set; }
    }
}
