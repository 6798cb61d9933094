using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using ApiMsg;
using AppMsg;
using CVWebServiceCore.Handler;
using CVWebServiceCore.ManagedMsg;
using GALLANIX.WebServer.Handlers.Extensions;
using GALLANIX.WebServer.Util;
using GALLANIX.WebServer.ModelBinders;
using CVWebLibStandard;
using Newtonsoft.Json;
using ObjMsg;
using GALLANIX.WebServer.Controllers.Impl;
using AppMsg.Extensions;
using GALLANIX.WebServer.Model.ViewModels.Edge;
using GALLANIX.WebServer.Handlers.Edge;

namespace GALLANIX.WebServer.Controllers
{
    public class CustomPropertyController : CVControllerBase
    {
        CustomPropertyWebHandler customPropHandler { get; }

        /// <summary>
        /// The handler is created per controller instance rather than taken from the service
        /// provider.
        /// </summary>
        public CustomPropertyController(IServiceProvider provider) : base(provider)
        {
            customPropHandler = new CustomPropertyWebHandler();
        }

        #region Public Methods
        /// <summary>
        /// Inserts the custom properties share.
        /// </summary>
        /// <param name="propertiesReq">The properties request.</param>
        /// <param name="shareId">The share identifier.</param>
        /// <returns></returns>
        [HttpPost("drive/share/{shareId}/properties")]
        [HttpPost("contentstore/share/{shareId}/properties")]
        public IActionResult InsertCustomPropertiesShare([FromBody]CustomPropertiesReq propertiesReq, string shareId)
        {
            return Ok(customPropHandler.InsertCustomPropertiesShare(propertiesReq, shareId));
        }

        /// <summary>
        /// Deletes the custom properties share.
        /// </summary>
        /// <param name="propertiesReq">The properties request.</param>
        /// <param name="shareId">The share identifier.</param>
        /// <returns></returns>
        [HttpDelete("drive/share/{shareId}/properties")]
        [HttpDelete("contentstore/share/{shareId}/properties")]

        [HttpPut("drive/share/{shareId}/properties/delete")]
        [HttpPut("contentstore/share/{shareId}/properties/delete")]
        public IActionResult DeleteCustomPropertiesShare([FromBody]CustomPropertiesReq propertiesReq, string shareId)
        {
            return Ok(customPropHandler.DeleteCustomPropertiesShare(propertiesReq, shareId));
        }

        /// <summary>
        /// Insert Custom Properties
        /// </summary>
        /// <param name="propertiesReq"></param>
        /// <returns></returns>

        [HttpPost("drive/properties")]
        [HttpPost("contentstore/properties")]
        public IActionResult InsertCustomProperties([FromBody]CustomPropertiesReq propertiesReq)
        {
            return Ok(customPropHandler.InsertCustomProperties(propertiesReq));
        }

        /// <summary>
        ///  Delete Custom Properties
        /// </summary>
        /// <param name="propertiesReq"></param>
        /// <returns></returns>
        [HttpDelete("drive/properties")]
        [HttpDelete("contentstore/properties")]
        public IActionResult DeleteCustomProperties([FromBody]CustomPropertiesReq propertiesReq)
        {
            return Ok(customPropHandler.DeleteCustomProperties(propertiesReq));
        }

        /// <summary>
        /// Inserts the custom properties Bulk
        /// </summary>
        /// <param name="customPropertiesBulkReq">List of Custom Properties request</param>
        /// <returns>status of request execution</returns>
        [HttpPost("drive/v2/properties/add")]
        [HttpPost("contentstore/v2/properties/add")]
        public IActionResult InsertCustomProperties([FromBody]CustomPropertiesBulkReq customPropertiesBulkReq)
        {
            return Ok(customPropHandler.InsertCustomProperties(customPropertiesBulkReq));
        }

        /// <summary>
        ///  Delete Custom Properties Bulk
        /// </summary>
        /// <param name="customPropertiesBulkReq">List of Custom Property request</param>
        /// <returns>status of request execution</returns>
        [HttpPost("drive/v2/properties/delete")]
        [HttpPost("contentstore/v2/properties/delete")]
        public IActionResult DeleteCustomProperties([FromBody]CustomPropertiesBulkReq customPropertiesBulkReq)
        {
            return Ok(customPropHandler.DeleteCustomProperties(customPropertiesBulkReq));
        }

        /// <summary>
        /// Inserts the custom properties.
        /// </summary>
        /// <param name="fileId">The file identifier.</param>
        /// <param name="properties">The properties.</param>
        /// <returns></returns>
        [HttpPost("drive/file/{fileId}/properties")]
        [HttpPost("contentstore/file/{fileId}/properties")]
        public IActionResult InsertCustomProperties(string fileId, [FromBody]AppMsg.CustomProperties properties)
        {
            return Ok(customPropHandler.InsertCustomProperties(fileId, properties));
        }

        /// <summary>
        /// Inserts the custom properties share.
        /// </summary>
        /// <param name="fileId">The file identifier.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="shareId">The share identifier.</param>
        /// <returns></returns>
        [HttpPost("drive/share/{shareId}/file/{fileId}/properties")]
        [HttpPost("contentstore/share/{shareId}/file/{fileId}/properties")]
        public IActionResult InsertCustomPropertiesShare(string fileId, [FromBody]AppMsg.CustomProperties properties, string shareId)
        {
            return Ok(customPropHandler.InsertCustomPropertiesShare(fileId, properties, shareId));
        }

        /// <summary>
        /// Gets the custom properties.
        /// </summary>
        /// <param name="fileId">The file identifier.</param>
        /// <returns></returns>
        [HttpGet("drive/file/{fileId}/properties")]
        [HttpGet("contentstore/file/{fileId}/properties")]
        public IActionResult GetCustomProperties(string fileId)
        {
            // When the query has no propertyFilter, "*" is passed to the handler.
            var propertyFilter = GetConvertParameter("propertyFilter", "*");
            return Ok(customPropHandler.GetCustomProperties(fileId, propertyFilter));
        }

        /// <summary>
        /// Gets the custom properties share.
        /// </summary>
        /// <param name="fileId">The file identifier.</param>
        /// <param name="shareId">The share identifier.</param>
        /// <returns></returns>
        [HttpGet("drive/share/{shareId}/file/{fileId}/properties")]
        [HttpGet("contentstore/share/{shareId}/file/{fileId}/properties")]
        [HttpGet("drive/publicshare/{shareId}/file/{fileId}/properties")]
        [HttpGet("contentstore/publicshare/{shareId}/file/{fileId}/properties")]
        public IActionResult GetCustomProperties(string fileId, string shareId)
        {
            var propertyFilter = GetConvertParameter("propertyFilter", "*");
            return Ok(customPropHandler.GetCustomProperties(fileId, propertyFilter, shareId));
        }

        /// <summary>
        /// This endpoint exists only under the drive prefix, with no contentstore route, and takes
        /// its file selection from the request body rather than the path.
        /// </summary>
        [HttpPost("drive/file/getProperties")]
        public IActionResult GetFileCustomProperties([FromBody]ApiMsg.GetCustomPropertiesRequest request)
        {
            return Ok(customPropHandler.GetFileCustomProperties(request));
        }
        #endregion
    }
}
