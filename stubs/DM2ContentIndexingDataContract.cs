// Stand-in for the maker's content indexing data contracts (DM2ContentIndexingDataContract,
// CVGuiDataContract): the requests of downloads, retrieves, previews and thumbnails.
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace DM2ContentIndexingDataContract
{
    public class GetContainersReq
    {
    }

    /// <summary>
    /// One search result: document docId of the store (subclient) appId.
    /// </summary>
    public class OpenFileReq
    {
        public int appId { get; set; }
        public string docId { get; set; }
    }

    public class GetResultItemsMetaDataReq
    {
        public List<OpenFileReq> items { get; set; } = new List<OpenFileReq>();
    }

    /// <summary>
    /// Items of the caller's drive, or of a share when shareId is set, by fileId.
    /// </summary>
    public class DownLoadReq
    {
        public int shareId { get; set; }
        public List<string> fileIds { get; set; } = new List<string>();
    }

    public class AddRetrieveItemsReq
    {
        public int shareId { get; set; }
        public List<string> fileIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// Field filters that pick documents: all must pass (any, with IR_BOOLEAN_OR).
    /// </summary>
    public class CVSearchFilter
    {
        public IRBooleanOperator interFilterOP { get; set; }
        public List<FieldValue> filters { get; set; } = new List<FieldValue>();
    }

    public class GetDocThumbnailRequest
    {
        public string docid { get; set; }
        public int cloudId { get; set; }
        public long afid { get; set; }
        public int shareId { get; set; }
        public int subClientId { get; set; }
        public string keyword { get; set; }
        public long itemSize { get; set; }
        public int mtm { get; set; }
        public string docUrl { get; set; }
        public int clientId { get; set; }
        public long onDemandAFileOffset { get; set; }
        public bool getFullImage { get; set; }
        public string mimeType { get; set; }
    }
}

namespace CVGuiDataContract
{
    /// <summary>
    /// Starts the retrieve of a set that addRetrieveItems recorded.
    /// </summary>
    public class StartPowerRestoreReq
    {
        public string retrieveId { get; set; }
    }
}
