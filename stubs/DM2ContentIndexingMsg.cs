// Stand-in for the maker's content indexing messages (DM2ContentIndexingMsg): the search
// request and response that the index server speaks.
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public enum IRBooleanOperator
    {
        IR_BOOLEAN_AND,
        IR_BOOLEAN_OR
    }

    public class Value
    {
        public List<string> values { get; set; } = new List<string>();
    }

    /// <summary>
    /// One field's condition: any of its values matches (all, with IR_BOOLEAN_AND); a value
    /// that ends in * matches as a prefix.
    /// </summary>
    public class FieldValue
    {
        public string field { get; set; }
        public string intraFieldOpStr { get; set; }
        public IRBooleanOperator intraFieldOp { get; set; } = IRBooleanOperator.IR_BOOLEAN_OR;
        public Value fieldValues { get; set; } = new Value();
    }

    public class CVSearchFilter
    {
        public IRBooleanOperator interFilterOP { get; set; }
        public List<FieldValue> filters { get; set; } = new List<FieldValue>();
    }

    public class CVSearchGroup
    {
        public CVSearchFilter filter { get; set; }
    }

    public class AdvSearchGroup
    {
        public List<CVSearchGroup> commonFilter { get; set; } = new List<CVSearchGroup>();
    }

    public class SearchParameters
    {
        public string param { get; set; }
        public string value { get; set; }
    }

    public class SortParam
    {
        public string sortField { get; set; }
        public bool ascending { get; set; } = true;
    }

    public class SearchProcessingInfo
    {
        public int resultOffset { get; set; }
        public int pageSize { get; set; }
        public List<SearchParameters> queryParams { get; set; } = new List<SearchParameters>();
        public List<SortParam> sortParams { get; set; } = new List<SortParam>();
    }

    public class CVSearchReq
    {
        public AdvSearchGroup advSearchGrp { get; set; } = new AdvSearchGroup();
        public databrowseMsg.FacetRequests facetRequests { get; set; }
        public SearchProcessingInfo searchProcessingInfo { get; set; } = new SearchProcessingInfo();
    }

    /// <summary>
    /// One document that a search found, with all its fields.
    /// </summary>
    public class GResultItem
    {
        public string documentId { get; set; }
        public string filePath { get; set; }
        public List<FieldValue> fields { get; set; } = new List<FieldValue>();
    }

    public class SearchResult
    {
        public List<GResultItem> resultItem { get; set; } = new List<GResultItem>();
    }

    public class StringParameter
    {
        public string name { get; set; }
        public long count { get; set; }
    }

    public class FacetResult
    {
        public string name { get; set; }
        public List<StringParameter> stringParameter { get; set; } = new List<StringParameter>();
    }

    public class FacetResults
    {
        public List<FacetResult> facetResult { get; set; } = new List<FacetResult>();
    }

    public class CVSearchResp
    {
        public long totalHits { get; set; }
        public SearchResult searchResult { get; set; } = new SearchResult();
        public FacetResults facetResults { get; set; }
    }
}

namespace databrowseMsg
{
    public class FacetInfo
    {
        public string name { get; set; }
    }

    public class FacetRequests
    {
        public List<FacetInfo> facetRequest { get; set; } = new List<FacetInfo>();
    }
}
