using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using GALLANIX.WebServer.Controllers.Impl;
using AppMgrCppSharp;
using CVWebLibStandard;
using GALLANIX.WebServer.Model.ViewModels;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// ConfigurationController acts as a controller for Config API's (currently it supports deployment configuration only)
    /// </summary>
    /// <seealso cref="CVControllerBase" />
    public class ConfigurationController : CVControllerBase
    {
        #region Properties

        protected IApplicationCacheService ApplicationCache { get; }
        protected IConfiguration Configuration { get; }

        #endregion

        #region Constructor(s)

        public ConfigurationController(IServiceProvider provider)
            : base(provider)
        {
            ApplicationCache = provider.GetService<IApplicationCacheService>();
        }

        #endregion

        #region Public Method(s)

        public static string GetRestoreFolderPath()
        {
            return AppConf.getRestoreFolderPath();
        }

        public static string GetMasterWebserverUrl()
        {
            return AppConf.getMasterWebserverUrl();
        }
        /// <summary>
        /// Gets the excluded extensions for upload and also for drive, 
        /// if custom drive upload Exclusions not present then it takes normal upload exclusions as well.Concept Of Fallback.
        /// </summary>
        /// <param name="isEdgeDrive">if set to <c>true</c> [is edge drive].</param>
        /// <returns></returns>
        public List<string> GetExcludedExtensionsForUpload(bool isEdgeDrive = false)
        {
            String strExclusions = string.Empty;
            string key = isEdgeDrive ? AppMsg.DAMConfigurationManager.EDGE_DRIVE_EXCLUDED_EXTENSIONS : AppMsg.DAMConfigurationManager.EXCLUDED_EXTENSIONS;
            // The cache key follows the same edge-drive switch as the config key, so drive and
            // normal upload exclusions are cached separately and never overwrite each other.
            string exclusionsCacheKey = isEdgeDrive ? AppMsg.DAMConfigurationManager.EXCLUSIONS_FOR_EDGEDRIVE_UPLOAD : AppMsg.DAMConfigurationManager.EXCLUSIONS_FOR_UPLOAD;
            try
            {
                Object returnValue = null;
                ApplicationCache.TryGet(exclusionsCacheKey, out returnValue);
                // A null from the cache means nothing is cached yet; an empty string is cached on
                // purpose, so an empty list is not re-read from the global parameters on every
                // call.
                if (returnValue == null)
                {
                    var cvGlobParam = new CVGlobalParamCppSharp();
                    cvGlobParam.get(key, ref strExclusions);
                    // Fallback: when the edge drive has no exclusions of its own, the normal
                    // upload exclusions apply to it too, and that result is cached under the edge
                    // drive key.
                    if (isEdgeDrive && String.IsNullOrEmpty(strExclusions))
                    {
                        cvGlobParam.get(AppMsg.DAMConfigurationManager.EXCLUDED_EXTENSIONS, ref strExclusions);
                    }

                    // Null is stored as empty so that the next lookup finds a cached value and
                    // skips the global parameter read until the short eviction expires.
                    ApplicationCache.Set(exclusionsCacheKey, strExclusions ?? String.Empty, ApplicationCacheEvictionRule.Short);
                }
                else
                {
                    strExclusions = (string)returnValue;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex, methodName: "GetExcludedExtensionsForUpload");
            }

            #region Return LIst

            if (!String.IsNullOrEmpty(strExclusions))
            {
                // Spaces are stripped before splitting, so "exe, bat ,dll" becomes
                // ["exe","bat","dll"]; a trailing comma yields an empty entry.
                return strExclusions.Replace(" ", String.Empty).Split(',').ToList();
            }
            else
                return null;
            #endregion
        }

        /// <summary>
        /// Determines whether [is extension allowed for upload] [the specified file extension].
        /// </summary>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="isEdgeDrive">if set to <c>true</c> [is edge drive].</param>
        /// <returns>
        ///   <c>true</c> if [is extension allowed for upload] [the specified file extension]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsExtensionAllowedForUpload(string fileExtension, ref int errorCode, ref string errorString, bool isEdgeDrive = false)
        {
            bool bIsExtensionAllowed = true;
            // A null list means nothing is excluded, so every extension is allowed.
            List<string> lstExcludedExtensions = GetExcludedExtensionsForUpload(isEdgeDrive);

            // Matching is case-insensitive and exact, so "EXE" matches "exe", but "exe" does not
            // match ".exe"; the caller must pass the extension in the same form as the configured
            // list.
            if (lstExcludedExtensions != null && lstExcludedExtensions.Contains(fileExtension, StringComparer.InvariantCultureIgnoreCase))
            {
                // The error code and message are set only on rejection; when the extension is
                // allowed, the values passed in are left unchanged.
                errorString = $"File extension [{fileExtension}] is not allowed for upload as it is part of exclude list.";
                errorCode = EdgeErrorCodeConstants.SyncUploadErrorCodes.ExtensionNotAllowed;
                Logger.Write(Severity.Warning, errorString, nameof(IsExtensionAllowedForUpload));
                bIsExtensionAllowed = false;
            }
            return bIsExtensionAllowed;
        }

        #endregion
    }
}
