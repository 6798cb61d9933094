/*
 * Declares an empty MVC controller with no actions and no state.
 */
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

using CVWebServerCore;
using CVWebServerCore.Handlers;
using CVIMWSDataContractStandard;
using CVWebConstsStrandard;
using CvEntitiesMsg;
using Syncfusion.Collections;
using ApiMsg;
using Microsoft.Net.Http.Headers;
using Syncfusion.FileIO;
using CVCryptoMgrCppSharp;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// Derives straight from Controller rather than CVControllerBase, so it gets none of that base
    /// class's session or parameter helpers.
    /// </summary>
    public class HttpRequestRouteControllerUnUsed : Controller
    {
        public HttpRequestRouteControllerUnUsed()
        {
        }
    }
}
