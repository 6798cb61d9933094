using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using CVWebServerCore;
using CVWebServerCore.Handlers;
using DM2CommonMsg;
using DM2ContentIndexingMsg;
using System;
using CVEdgeMsgStandard;
using Microsoft.AspNetCore.Mvc.Filters;
using CVWebLibStandard;
using System.Linq;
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
using GALLANIX.WebServer.Models;
using GALLANIX.WebServer.Handlers.Edge;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GALLANIX.WebServer.Handlers;
using Microsoft.OData.Client;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// Tracks which files the logged-in user has pending for in-browser editing, after checking
    /// share access, expiry and password.
    /// </summary>
    public class EdgeWebEditController : CVControllerBase
    {
        public const int DEFAULT_COMMCELL_ID = 2;
        //Logged in user information
        int LoggedInUserId;
        string LoggedInUsername;
        private int CurrentLocaleId;
        private IServiceProvider ServiceProvider;
        #region Controler
        //Constructor
        public EdgeWebEditController(IServiceProvider provider) : base(provider)
        {
            // User and locale are read once per controller instance, so each action sees the
            // session as it was when the request built the controller.
            WebSessionInfo.GetLoggedInUserInfo(out _, out LoggedInUserId, out LoggedInUsername);
            ServiceProvider = provider;
            CurrentLocaleId = WebSessionInfo.LocaleId;
        }
        #endregion
        #region WebEdit

        [HttpPut("WebEdit")]
        public IActionResult WebEditPutPendingOpen()
        {
            // Defaults stand when a parameter is absent: not public, share id 0, which means the
            // file is in the user's own drive.
            bool bIsPublicShare = false;
            string fileName = string.Empty;
            string shareSecretToken = string.Empty;
            int shareId = 0;

            var webEditfileId = GetConvertParameter<string>("fileId", "WebEditPutPendingOpen");
            bIsPublicShare = GetConvertParameter("isPublicShare", bIsPublicShare, "WebEditPutPendingOpen");
            shareId = GetConvertParameter("shareIdStr", shareId, "WebEditPutPendingOpen");

            var webEditHandler = new Handlers.Edge.EdgeWebEditHandler();


            // Validate user provided file details.
            var IsFileEditRequestValidated = ValidateFileEditRequest(webEditfileId, shareId, bIsPublicShare, true, ref fileName, ref shareSecretToken);

            if (IsFileEditRequestValidated)
            {
                // The share id goes to the handler as a string, so an own-drive file is recorded
                // with share id "0".
                var response = webEditHandler.UpdatePendingEdit(webEditfileId, shareId.ToString(),
                    bIsPublicShare, fileName, shareSecretToken, LoggedInUserId);


                Logger.Write(Severity.Debug, "Updated Pending Edit for file with provided GUID : " + webEditfileId, "WebEditPutPendingOpen", 73);


                return Ok(response);
            }
            else
            {
                Logger.Write(Severity.Error, "Failed to get file details for provided GUID : " + webEditfileId, "WebEditPutPendingOpen", 81);
                // Every validation failure ends in the same generic code and text, so the client
                // cannot tell a missing share from a bad password or an expired share.
                int errcode = 1000;
                string errstr = "Failed to Process Request.";
                throw new HandlerException(HandlerError.InternalError, errcode, errstr, null, "WebEditPutPendingOpen", 82);
            }
        }

        [HttpGet("WebEdit")]
        public IActionResult WebEditGetPendingOpen()
        {
            var webEditHandler = new Handlers.Edge.EdgeWebEditHandler();
            // Lists only the pending edits of the logged-in user.
            var response = webEditHandler.GetPendingFileInfo(LoggedInUserId);

            return Ok(response);
        }
        #endregion
        #region Helper methods

        /// <summary>
        /// Verifies if share id is valid and also if user is authorized to access it.
        /// </summary>
        /// <param name="shareId">Input share folder id.</param>
        /// <param name="bIsPublicShare">Flag to check if user requested access as public share user.</param>
        /// <param name="bvalidatePassword">validate Password token provided for edit request.</param>
        /// <param name="fileName">gets us base64 encoded complete path.</param>
        /// <param name="sharePassword">Password token to be used for response token</param>
        /// <returns>true when share is valid and user is authorised to access, false otherwise.</returns>
        public bool ValidateFileEditRequest(string fileId, int shareId, bool bIsPublicShare, bool bValidatePassword, ref string fileName, ref string sharePassword)
        {
            // Stays false unless an item with a non-empty path is found, so every early return and
            // every missing item yields false.
            bool isRequestValidated = false;
            string msg = String.Empty, webPath = String.Empty;
            int code = 0;
            ShareInfo shareInfo = new ShareInfo();

            EdgeUserContext edgeContext = new EdgeUserContext();
            Helper helper = new Helper();
            EdgeIndexHelper edgeIndexHelper = new EdgeIndexHelper();

            string sharePath = String.Empty;
            int shareType = 0;
            UserEntity shareOwner = new UserEntity();
            string sharedDocId = string.Empty;

            // If request is for share, get path details.

            if (shareId != 0)
            {
                ShareHelper shareHelper = new ShareHelper();

                // Get share folder details.
                if (!(shareHelper.GetShareInfoForShareId(shareId, out shareInfo)))
                {
                    msg = "Failed to get share folder details. Share may no longer exist.";
                    Logger.Write(Severity.Error, msg, "ValidateFileEditRequest", 129);
                    return false;
                }

                // Check if requesting user is not the owner and password protection is enabled, validate picked up token.
                if (LoggedInUserId != shareInfo.userId && shareInfo.isPswdSet == true)
                {
                    // When bValidatePassword is false the session token is not compared, but the
                    // share password is still handed back for the response token.
                    if (bValidatePassword && shareInfo.password.CompareTo(WebSessionInfo.PasswordShareToken) != 0)
                    {
                        msg = "Input token does not match.";
                        Logger.Write(Severity.Error, msg, "ValidateFileEditRequest", 140);
                        return false;
                    }
                    sharePassword = shareInfo.password;
                }

                // Check if requesting user is not the owner and share is expired.
                if (LoggedInUserId != shareInfo.userId && ((shareInfo.status & ((int)ShareStatus.expired)) == (int)ShareStatus.expired))
                {
                    msg = "Share has expired.";
                    Logger.Write(Severity.Error, msg, "ValidateFileEditRequest", 155);
                    return false;
                }

                // Check if user requested access as public share user and access flag is not set for public share
                if (bIsPublicShare && (shareInfo.status & (int)(ShareStatus.allowPublicAccess | ShareStatus.allowPublicAccessNoLogin)) == 0)
                {
                    msg = "User does not have access to this share.";
                    Logger.Write(Severity.Error, msg, "ValidateFileEditRequest", 166);
                    return false;
                }

                // Check if user requested access as share user and the share is not shared with him.
                using (EvExternalCppSharp.EvSecurityCheckManagedCppSharp objSecurity = new EvExternalCppSharp.EvSecurityCheckManagedCppSharp(CurrentLocaleId))
                {
                    if (!bIsPublicShare && LoggedInUserId != shareInfo.userId && !objSecurity.canViewShare(LoggedInUserId, 0, shareId))
                    {
                        msg = "User does not have access to this share.";
                        Logger.Write(Severity.Error, msg, "ValidateFileEditRequest", 172);
                        return false;
                    }
                }

                // Share information
                sharePath = shareInfo.sharePath;
                shareOwner.userGUID = shareInfo.userGUID;
                shareOwner.userId = shareInfo.userId;
                shareOwner.userName = shareInfo.userName;
                


                // Check user capability, if he has lost access after sharing.
                if (!helper.CanUserEditDrive(shareOwner.userId, shareInfo.subclientId, shareInfo.clientId
                    , CurrentLocaleId, out code, out msg))
                {
                    msg = "Share owner has lost access to the share.";
                    Logger.Write(Severity.Error, String.Format("Security check failed with error [{0}-{1}] for share owner.", code, msg), "ValidateFileEditRequest", 181);
                    return false;
                }

                //Update edge context values for validations.
                edgeContext.userId = shareOwner.userId;
                edgeContext.subclientId = shareInfo.subclientId;

                // Get file webpath.
                if (!edgeIndexHelper.GetEdgeItemInfo(shareInfo.subclientId, sharePath, shareOwner.userId, shareOwner.userName
                    , out webPath, out sharedDocId, out shareType, true))
                {
                    msg = "Failed to get share information.";
                    Logger.Write(Severity.Error, msg, "ValidateFileEditRequest", 194);
                    return false;
                }
            }

            // With no share the lookup uses an empty edge context, which appears to resolve
            // against the caller's own drive.
            GResultItem item = shareId == 0 ? helper.GetItemFromEdgeDrive(fileId, "", edgeContext, out code, out msg)
                : helper.GetItemFromEdgeDrive(fileId, "", edgeContext, out code, out msg, shareOwner, webPath, "");

            // A null item or an empty path both count as "file not found".
            if (item != null && 0 < item.filePath.Length)
            {
                fileName = item.filePath;
                // DM2 device removes subclient path from the database. 
                // Request object is returned with the standard subclient path. so taking care of it 
                // before preparing user token.
                if (shareId != 0 && ((int)IndexingAgent.ShareType.DMDevice == shareType))
                {
                    // Removes <subclientid>\ token from the file path.
                    fileName = fileName.Remove(0, webPath.Length + 1);
                }
                else
                {
                    // Removes root token <user root>\ from the file path.
                    var webSyncRoot = edgeContext.syncWebFolderId.ToString();
                    // The root prefix is stripped only when present, so a path already relative to
                    // the root passes through unchanged.
                    if (fileName.StartsWith(webSyncRoot))
                    {
                        // Removes <usrX>\ token from the file path.
                        fileName = fileName.Remove(0, webSyncRoot.Length + 1);
                    }
                }
                // The relative path is Base64-encoded before it is returned to the caller through
                // fileName.
                fileName = Helper.EncodeBase64(fileName);

                Logger.Write(Severity.Debug, "Updated Pending Edit for file with provided GUID : " + fileId, "ValidateFileEditRequest", 223);

                isRequestValidated = true;
            }

            return isRequestValidated;
        }
        #endregion
    }
}
