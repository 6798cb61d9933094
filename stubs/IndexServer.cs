// Stand-in for the index server that holds the drive's metadata: documents of named fields,
// kept in memory, searched by field filters (AND/OR, values, prefix) with facets, sort and
// paging, and updated or deleted by filter. Its starting documents come from IndexServerData.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DM2ContentIndexingMsg;
using Newtonsoft.Json;

namespace IndexServerStub
{
    public class IndexServer
    {
        private readonly List<Dictionary<string, List<string>>> documents = new List<Dictionary<string, List<string>>>();

        /// <summary>
        /// An index server holding the starting documents.
        /// </summary>
        public static IndexServer Start(string dataFile)
        {
            IndexServer server = new IndexServer();
            server.documents.AddRange(JsonConvert.DeserializeObject<List<Dictionary<string, List<string>>>>(File.ReadAllText(dataFile)));
            return server;
        }

        /// <summary>
        /// Adds a document.
        /// </summary>
        public void Add(Dictionary<string, List<string>> document)
        {
            lock (documents)
            {
                documents.Add(Copy(document));
            }
        }

        /// <summary>
        /// Sets the given fields on every document whose fields equal all of match; answers how many.
        /// </summary>
        public int Update(IDictionary<string, string> match, IDictionary<string, List<string>> fields)
        {
            lock (documents)
            {
                List<Dictionary<string, List<string>>> found = documents.Where(d => Matches(d, match)).ToList();
                foreach (Dictionary<string, List<string>> document in found)
                {
                    foreach (KeyValuePair<string, List<string>> field in fields)
                    {
                        document[field.Key] = new List<string>(field.Value);
                    }
                }
                return found.Count;
            }
        }

        /// <summary>
        /// Deletes every document whose fields equal all of match; answers how many.
        /// </summary>
        public int Delete(IDictionary<string, string> match)
        {
            lock (documents)
            {
                return documents.RemoveAll(d => Matches(d, match));
            }
        }

        /// <summary>
        /// The documents that pass every common filter group, sorted and paged, with the facets asked for.
        /// </summary>
        public CVSearchResp Search(CVSearchReq request)
        {
            List<Dictionary<string, List<string>>> found;
            lock (documents)
            {
                found = documents.Where(d => request.advSearchGrp.commonFilter.All(g => Passes(d, g.filter))).Select(Copy).ToList();
            }

            SearchProcessingInfo info = request.searchProcessingInfo ?? new SearchProcessingInfo();
            IOrderedEnumerable<Dictionary<string, List<string>>> sorted = found.OrderBy(d => 0);
            foreach (SortParam sort in info.sortParams)
            {
                Func<Dictionary<string, List<string>>, string> key = d => First(d, sort.sortField);
                sorted = sort.ascending ? sorted.ThenBy(key, ValueComparer) : sorted.ThenByDescending(key, ValueComparer);
            }
            IEnumerable<Dictionary<string, List<string>>> page = sorted.Skip(Math.Max(info.resultOffset, 0));
            if (info.pageSize > 0)
            {
                page = page.Take(info.pageSize);
            }

            CVSearchResp response = new CVSearchResp { totalHits = found.Count };
            response.searchResult.resultItem = page.Select(d => new GResultItem
            {
                fields = d.Select(f => new FieldValue { field = f.Key, fieldValues = new Value { values = f.Value } }).ToList()
            }).ToList();

            if (request.facetRequests != null)
            {
                // One facet result per value of each field asked for, holding the value and its count.
                response.facetResults = new FacetResults
                {
                    facetResult = request.facetRequests.facetRequest.SelectMany(facet => found.Where(d => d.ContainsKey(facet.name)).SelectMany(d => d[facet.name])
                        .GroupBy(v => v).Select(g => new FacetResult
                        {
                            name = facet.name,
                            stringParameter = new List<StringParameter> { new StringParameter { name = g.Key, count = g.Count() } }
                        })).ToList()
                };
            }
            return response;
        }

        /// <summary>
        /// Compares two values as numbers when both are numbers, else as text.
        /// </summary>
        private static readonly Comparer<string> ValueComparer = Comparer<string>.Create((a, b) =>
            double.TryParse(a, out double x) && double.TryParse(b, out double y) ? x.CompareTo(y) : StringComparer.OrdinalIgnoreCase.Compare(a, b));

        private static bool Passes(Dictionary<string, List<string>> document, CVSearchFilter filter)
        {
            if (filter == null || filter.filters.Count == 0)
            {
                return true;
            }
            Func<FieldValue, bool> passes = f => FieldPasses(document, f);
            return filter.interFilterOP == IRBooleanOperator.IR_BOOLEAN_OR ? filter.filters.Any(passes) : filter.filters.All(passes);
        }

        private static bool FieldPasses(Dictionary<string, List<string>> document, FieldValue field)
        {
            List<string> values;
            if (!document.TryGetValue(field.field, out values))
            {
                return false;
            }
            Func<string, bool> matches = wanted => values.Any(v => wanted.EndsWith("*")
                ? v.StartsWith(wanted.Substring(0, wanted.Length - 1), StringComparison.OrdinalIgnoreCase)
                : string.Equals(v, wanted, StringComparison.OrdinalIgnoreCase));
            return field.intraFieldOp == IRBooleanOperator.IR_BOOLEAN_AND ? field.fieldValues.values.All(matches) : field.fieldValues.values.Any(matches);
        }

        private static bool Matches(Dictionary<string, List<string>> document, IDictionary<string, string> match)
        {
            return match.All(m => document.TryGetValue(m.Key, out List<string> values) && values.Contains(m.Value, StringComparer.OrdinalIgnoreCase));
        }

        private static string First(Dictionary<string, List<string>> document, string field)
        {
            List<string> values;
            return document.TryGetValue(field, out values) && values.Count > 0 ? values[0] : string.Empty;
        }

        private static Dictionary<string, List<string>> Copy(Dictionary<string, List<string>> document)
        {
            return document.ToDictionary(f => f.Key, f => new List<string>(f.Value));
        }
    }
}
