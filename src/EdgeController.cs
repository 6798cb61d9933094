/*
 * Defines two controllers, EdgeController and EdgeSearchController, that add no actions of their
 * own. Each one passes the service provider it receives to CVControllerBase, so any routing and
 * request handling comes from that base class.
 */
using Microsoft.AspNetCore.Mvc;
using CVWebServerCore;
using CVWebServerCore.Handlers;
using DM2CommonMsg;
using DM2ContentIndexingMsg;
using System;
using CVEdgeMsgStandard;
using Microsoft.AspNetCore.Mvc.Filters;
using CVWebLibStandard;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using CVWebConstsStrandard;
using CVAppsProvider;
using CVEntitiesMsg;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Http;
using CvEntitiesMsg;
using CVDrPackageCppSharp;
using CVWUSNotifier;
using CVWebBusinessHelper;
using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GALLANIX.WebServer.Handlers;

namespace GALLANIX.WebServer.Controllers

{
    /// <summary>
    /// Exposes no endpoints itself; everything it can do is inherited from CVControllerBase.
    /// </summary>
    public class EdgeController : CVControllerBase
    {
        /// <summary>
        /// Only the provider reaches the base class. The sync database context must still be
        /// resolvable from dependency injection for this controller to be built.
        /// </summary>
        public EdgeController(IServiceProvider provider, ISyncUploadDownloadDbContext syncUploadDb)
            : base(provider)
        {
        }
    }

    /// <summary>
    /// Like EdgeController, it relies entirely on CVControllerBase.
    /// </summary>
    public class EdgeSearchController : CVControllerBase
    {
        public EdgeSearchController(IServiceProvider provider)
             : base(provider)
        {
        }
    }
}
