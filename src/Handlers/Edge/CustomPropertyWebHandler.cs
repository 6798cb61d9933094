using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GenericResp = ApiMsg.GenericResp;

namespace GALLANIX.WebServer.Handlers.Edge
{
    /// <summary>
    /// Custom properties, kept as name=value values of the CUSTOM_PROPERTIES field of every
    /// version of a file, in the drive, the caller's stores and shares.
    /// </summary>
    public class CustomPropertyWebHandler : CVWebHandlerBase
    {
        #region Set and remove

        /// <summary>
        /// Sets the properties on the request's files of the share (edit), keeping the others.
        /// </summary>
        public GenericResp InsertCustomPropertiesShare(CustomPropertiesReq propertiesReq, string shareId)
        {
            return ChangeAll(shareId, propertiesReq, true);
        }

        /// <summary>
        /// Removes the named properties from the request's files of the share (edit).
        /// </summary>
        public GenericResp DeleteCustomPropertiesShare(CustomPropertiesReq propertiesReq, string shareId)
        {
            return ChangeAll(shareId, propertiesReq, false);
        }

        /// <summary>
        /// Sets the properties on the request's files, keeping the others.
        /// </summary>
        public GenericResp InsertCustomProperties(CustomPropertiesReq propertiesReq)
        {
            return ChangeAll(null, propertiesReq, true);
        }

        /// <summary>
        /// Removes the named properties from the request's files.
        /// </summary>
        public GenericResp DeleteCustomProperties(CustomPropertiesReq propertiesReq)
        {
            return ChangeAll(null, propertiesReq, false);
        }

        /// <summary>
        /// Sets the properties of each request of the bulk.
        /// </summary>
        public GenericResp InsertCustomProperties(CustomPropertiesBulkReq customPropertiesBulkReq)
        {
            (customPropertiesBulkReq?.requests ?? new List<CustomPropertiesReq>()).ForEach(r => ChangeAll(null, r, true));
            return new GenericResp { errorMessage = string.Empty };
        }

        /// <summary>
        /// Removes the named properties of each request of the bulk.
        /// </summary>
        public GenericResp DeleteCustomProperties(CustomPropertiesBulkReq customPropertiesBulkReq)
        {
            (customPropertiesBulkReq?.requests ?? new List<CustomPropertiesReq>()).ForEach(r => ChangeAll(null, r, false));
            return new GenericResp { errorMessage = string.Empty };
        }

        /// <summary>
        /// Sets the properties on a file, keeping the others; answers its properties.
        /// </summary>
        public CustomProperties InsertCustomProperties(string fileId, CustomProperties properties)
        {
            return Change(null, fileId, properties?.properties, true);
        }

        /// <summary>
        /// Sets the properties on a file of the share (edit), keeping the others; answers its properties.
        /// </summary>
        public CustomProperties InsertCustomPropertiesShare(string fileId, CustomProperties properties, string shareId)
        {
            return Change(shareId, fileId, properties?.properties, true);
        }

        #endregion

        #region Read

        /// <summary>
        /// A file's properties that the filter names: * or empty for all, else a comma list of
        /// names, a trailing * a prefix.
        /// </summary>
        public CustomProperties GetCustomProperties(string fileId, string propertyFilter)
        {
            return Filter(Properties(Find(null, fileId, false)), propertyFilter);
        }

        /// <summary>
        /// A file's properties that the filter names, in a share or public share.
        /// </summary>
        public CustomProperties GetCustomProperties(string fileId, string propertyFilter, string shareId)
        {
            return Filter(Properties(Find(shareId, fileId, false)), propertyFilter);
        }

        /// <summary>
        /// The properties that the filter names of each of the request's files, by fileId.
        /// </summary>
        public Dictionary<string, CustomProperties> GetFileCustomProperties(ApiMsg.GetCustomPropertiesRequest request)
        {
            return (request?.fileIds ?? new List<string>()).Distinct().ToDictionary(fileId => fileId, fileId => GetCustomProperties(fileId, request.propertyFilter));
        }

        #endregion

        #region Private Method(s)

        private static EdgeItem Find(string shareId, string fileId, bool needsEdit)
        {
            return new CVWebHandlerDrive().FindItem(shareId == null ? ItemScope.UserStores : ItemScope.Share, shareId, fileId, null, null, needsEdit);
        }

        private static List<NameValueMap> Properties(EdgeItem found)
        {
            return EdgeIndexHelper.GetValues(found.item, EdgeIndexFields.CUSTOM_PROPERTIES).Select(p => p.Split('=', 2))
                .Select(p => new NameValueMap { name = p[0], value = p.Length > 1 ? p[1] : string.Empty }).ToList();
        }

        private static CustomProperties Filter(List<NameValueMap> properties, string propertyFilter)
        {
            if (string.IsNullOrEmpty(propertyFilter) || propertyFilter == "*")
            {
                return new CustomProperties { properties = properties };
            }
            List<string> names = propertyFilter.Split(',').Select(n => n.Trim()).ToList();
            return new CustomProperties
            {
                properties = properties.Where(p => names.Any(n => n.EndsWith("*") ? p.name.StartsWith(n.TrimEnd('*'), StringComparison.OrdinalIgnoreCase) : string.Equals(p.name, n, StringComparison.OrdinalIgnoreCase))).ToList()
            };
        }

        /// <summary>
        /// Sets the properties on the file (keeping the others), or removes those named; answers its properties.
        /// </summary>
        private static CustomProperties Change(string shareId, string fileId, List<NameValueMap> changes, bool set)
        {
            EdgeItem found = Find(shareId, fileId, true);
            List<NameValueMap> properties = Properties(found).Where(p => !(changes ?? new List<NameValueMap>()).Any(c => string.Equals(c.name, p.name, StringComparison.OrdinalIgnoreCase))).ToList();
            if (set)
            {
                properties.AddRange((changes ?? new List<NameValueMap>()).Where(c => !string.IsNullOrEmpty(c.name) && c.name.IndexOf('=') < 0));
            }
            new CVWebHandlerDrive().SetItemValues(found, EdgeIndexFields.CUSTOM_PROPERTIES, properties.Select(p => p.name + "=" + p.value).ToList());
            return new CustomProperties { properties = properties };
        }

        private static GenericResp ChangeAll(string shareId, CustomPropertiesReq propertiesReq, bool set)
        {
            (propertiesReq?.fileIds ?? new List<string>()).ForEach(fileId => Change(shareId, fileId, propertiesReq.properties, set));
            return new GenericResp { errorMessage = string.Empty };
        }

        #endregion
    }
}
