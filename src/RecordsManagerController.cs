/*
 * Maps record and custom-property endpoints onto one RecordsManagerHandler, wrapping each handler
 * result in a 200 Ok response. The record create, update and delete routes first check for
 * required input and throw a ParameterException before the handler is reached, while the
 * custom-property routes and record reads forward their input unchecked.
 */
using System;
using AppMsg;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using Microsoft.AspNetCore.Mvc;

namespace GALLANIX.WebServer.Controllers
{
    public class RecordsManagerController : CVControllerBase
    {
        private RecordsManagerHandler handler { get; }
        public RecordsManagerController(IServiceProvider provider) : base(provider)
        {
            // One handler per controller instance serves every action below.
            this.handler = new RecordsManagerHandler();
        }

        [HttpPost("customproperty")]
        public IActionResult CreateCustomProperty([FromBody]AddCustomProperties customPropertyInfo)
        {
            return Ok(this.handler.CreateCustomProperty(customPropertyInfo));
        }

        [HttpGet("customproperty")]
        public IActionResult GetCustomProperties([FromQuery]int propertyId, [FromQuery]string fileExtension, [FromQuery]string fileType)
        {
            return Ok(this.handler.GetCustomProperties(propertyId, fileExtension, fileType));
        }

        [HttpDelete("customproperty/{propertyId}")]
        public IActionResult DeleteCustomProperty(int propertyId)
        {
            return Ok(this.handler.DeleteCustomProperty(propertyId));
        }

        [HttpPut("customproperty/{propertyId}")]
        public IActionResult UpdateCustomProperty(int propertyId, [FromBody]UpdateCustomPropertyRequest customPropertyInfo)
        {
            return Ok(this.handler.UpdateCustomProperty(propertyId, customPropertyInfo));
        }

        [HttpPost("record")]
        public IActionResult CreateRecord([FromBody]RecordInfo recordInfo)
        {
            // Rejects a null body, a missing folders or record object, or a null or empty
            // recordName; the null-conditional checks let a missing body fall into this branch
            // rather than throwing on access.
            if(recordInfo?.folders == null || recordInfo?.record == null || string.IsNullOrEmpty(recordInfo.record?.recordName))
            {
                throw new ParameterException("Request is mising required parameters", "CreateRecord", 72);
            }
            return Ok(this.handler.CreateRecord(recordInfo));
        }

        [HttpGet("record")]
        public IActionResult GetRecords()
        {
            // The list route passes 0 to the same method the single-record route uses, so a
            // request for record/0 reaches the handler with the same argument as the list request.
            return Ok(this.handler.GetRecords(0));
        }

        [HttpGet("record/{recordId}")]
        public IActionResult GetRecord(int recordId)
        {
            return Ok(this.handler.GetRecords(recordId));
        }

        [HttpPut("record/{recordId}")]
        public IActionResult UpdateRecord(int recordId, [FromBody]RecordInfo recordInfo)
        {
            // Record ids of zero or below are rejected, as is a missing body, before any handler
            // call.
            if (recordId <= 0 || recordInfo == null)
            {
                throw new ParameterException("Request is mising required parameters", "UpdateRecord", 101);
            }
            return Ok(this.handler.UpdateRecord(recordId, recordInfo));
        }

        [HttpDelete("record/{recordId}")]
        public IActionResult DeleteRecord(int recordId)
        {
            // Only the id is checked here; the handler receives null as its second argument.
            if (recordId <= 0)
            {
                throw new ParameterException("Request is mising required parameters", "DeleteRecord", 113);
            }
            return Ok(this.handler.DeleteRecord(recordId, null));
        }
    }
}
