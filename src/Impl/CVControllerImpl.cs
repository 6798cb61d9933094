/*
 * Defines numbered error-code groups for REST calls, edge drive uploads and sync uploads, two
 * string constants named for upload exclusion lists, and an abstract-style base for upload
 * controllers. The code groups overlap in value, so a number only has meaning together with the
 * group it was read from. For example, 2001 is DUPLICATE_ITEM_FOUND in REST_ERROR_CODES,
 * DuplicateFoundInCache in SyncUploadErrorCodes and UnknownSystemError in SyncUploadErrors.
 */
using GALLANIX.Web.Business;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.Configuration;
using System;

namespace GALLANIX.WebServer.Controllers.Impl
{
    public class EdgeErrorCodeConstants
    {
        /// <summary>
        /// Zero means success and failures run from 2000 to 2010. The fields are static readonly
        /// rather than const, so they cannot be used as switch case labels or attribute arguments.
        /// </summary>
        public struct REST_ERROR_CODES
        {
            public static readonly int SUCCESS = 0;
            public static readonly int GENERIC_ERROR = 2000;
            public static readonly int DUPLICATE_ITEM_FOUND = 2001;
            public static readonly int SECURITY_CHECK_FAILED = 2002;
            public static readonly int ITEM_NOT_FOUND = 2003;
            public static readonly int SHARE_EXPIRED = 2004;
            public static readonly int USER_MISSING_CAPABILITY = 2005;
            public static readonly int CLIENT_NOT_LICENSED = 2006;
            public static readonly int SYSTEM_EXCEPTION = 2007;
            public static readonly int INVALID_REQUEST = 2008;
            public static readonly int ENCRYPT_PASSWORD_FAILED = 2009;
            public static readonly int CLIENT_USER_PROFILE_NOT_MAPPED_FOR_USER = 2010;
        }
        /// <summary>
        /// The values are not one contiguous range: 0, then 1001 to 1004, then 413, 3020 and 3022.
        /// </summary>
        public struct EdgeDriveErrorCodes
        {
            public static readonly int Success = 0;
            public static readonly int BkpActvityDisabled = 1001;
            public static readonly int InvalidCharactersInFilePath = 1002;
            public static readonly int InvalidUploadPath = 1003;
            public static readonly int InvalidFileModifiedTime = 1004;
            public static readonly int EdgeDriveQuotaExceeded = 413;
            public static readonly int ExistingItemFound = 3020;
            public static readonly int InvalidArgument = 3022;
        }

        /// <summary>
        /// Shares names with SyncUploadErrors but not values. DuplicateFoundInCache is 2001 here
        /// and 2002 there, and SecurityCheckFailed is 2002 here and 2003 there, so the two groups
        /// must not be mixed.
        /// </summary>
        public struct SyncUploadErrorCodes
        {
            public static readonly int Success = 0;
            public static readonly int DuplicateFoundInCache = 2001;
            public static readonly int SecurityCheckFailed = 2002;
            public static readonly int ExtensionNotAllowed = 2003;
        }
        /// <summary>
        /// Zero means success and failures run from 2001 to 2009 without gaps.
        /// </summary>
        public struct SyncUploadErrors
        {

            public static readonly int Success = 0;
            public static readonly int UnknownSystemError = 2001;
            public static readonly int DuplicateFoundInCache = 2002;
            public static readonly int SecurityCheckFailed = 2003;
            public static readonly int NoDestinationPathobtained = 2004;
            public static readonly int NoDestinationPath = 2005;
            public static readonly int FileWriteFailed = 2006;
            public static readonly int UpdateFlagFailed = 2007;
            public static readonly int FileTransferFailed = 2008;
            public static readonly int CacheDirectoryCreationFailed = 2009;

        }
    }

    /// <summary>
    /// These are const, so their values are copied into each calling assembly when it compiles, and
    /// a change needs those callers rebuilt.
    /// </summary>
    public class EdgeConstants
    {
        public const string UPLOADEXCLUSIONLIST = "ExclusionsForUpload";
        public const string EDGEDRIVEUPLOADEXCLUSIONLIST = "EdgeDriveExclusionsForUpload";
    }

    public class UploadControllerBase : CVControllerBase
    {
        /// <summary>
        /// The constructor is protected, so only derived controllers can create this class, and it
        /// passes just the service provider on to CVControllerBase.
        /// </summary>
        protected UploadControllerBase(IServiceProvider provider, ISyncUploadDownloadDbContext syncUploadDb) : base(provider)
        {

        }
    }
}
