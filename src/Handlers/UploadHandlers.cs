using System;
using System.Text;
using GALLANIX.WebServer.Controllers;
using GALLANIX.WebServer.Handlers.Edge;
using Newtonsoft.Json;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// The descriptor that begins an upload body: one line of JSON, then the file's bytes.
    /// </summary>
    public class UploadDescriptor
    {
        /// <summary>The kind of upload: "LM" for a log upload, else a file for the drive.</summary>
        public string kind { get; set; }
        public string name { get; set; }
        /// <summary>The parent folder's path, relative to the destination's root.</summary>
        public string path { get; set; }
        public int shareId { get; set; }
    }

    /// <summary>
    /// Uploads a body that carries its own descriptor into the caller's drive.
    /// </summary>
    public class UploadHandlerBase : CVWebHandlerBase
    {
        #region Public Method(s)

        /// <summary>
        /// Stores the body's file where its descriptor says.
        /// </summary>
        public SimpleUploadResponse UploadFile(byte[] payload)
        {
            byte[] bytes;
            UploadDescriptor descriptor = ReadDescriptor(payload, out bytes);
            if (descriptor == null || string.IsNullOrEmpty(descriptor.name))
            {
                throw new ParameterException("The upload body does not begin with a descriptor that names the file.", "UploadFile");
            }
            string path = descriptor.path;
            UploadTarget target = GetTarget(descriptor, ref path);
            return new CVWebHandlerDrive().CommitUpload(target, descriptor.name, path, bytes, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        #endregion

        #region Protected Method(s)

        /// <summary>
        /// Where the descriptor's file lands: the caller's drive.
        /// </summary>
        protected virtual UploadTarget GetTarget(UploadDescriptor descriptor, ref string path)
        {
            return new CVWebHandlerDrive().GetUserStoreTarget(ref path);
        }

        /// <summary>
        /// The descriptor on the body's first line, or null; bytes is the rest of the body.
        /// </summary>
        protected static UploadDescriptor ReadDescriptor(byte[] payload, out byte[] bytes)
        {
            int end = Array.IndexOf(payload, (byte)'\n');
            bytes = end < 0 ? new byte[0] : payload[(end + 1)..];
            try
            {
                return end < 0 ? null : JsonConvert.DeserializeObject<UploadDescriptor>(Encoding.UTF8.GetString(payload, 0, end));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Uploads a body with its descriptor into the caller's drive (POST drive/file).
    /// </summary>
    public class UploadHandler : UploadHandlerBase
    {
    }

    /// <summary>
    /// Uploads a body with its descriptor into the folder of the share it names (POST drive/share/file).
    /// </summary>
    public class ShareUploadHandler : UploadHandlerBase
    {
        #region Protected Method(s)

        protected override UploadTarget GetTarget(UploadDescriptor descriptor, ref string path)
        {
            return new CVWebHandlerDrive().GetShareTarget(descriptor.shareId);
        }

        #endregion
    }

    /// <summary>
    /// Uploads through POST UploadFile: an LM (log) upload lands in the caller's CVFTPLogs
    /// content store; other kinds go to UploadHandlerBase.
    /// </summary>
    public class CVUploadHandler : UploadHandlerBase
    {
        #region Members

        public const string LMUploadKind = "LM";
        public const string LogStoreType = "CVFTPLogs";

        #endregion

        #region Public Method(s)

        public bool IsLMUpload(byte[] payload)
        {
            byte[] bytes;
            UploadDescriptor descriptor = ReadDescriptor(payload, out bytes);
            return descriptor != null && string.Equals(descriptor.kind, LMUploadKind, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Protected Method(s)

        protected override UploadTarget GetTarget(UploadDescriptor descriptor, ref string path)
        {
            CommServeStub.CommServeSubclient store = new CVWebHandlerDrive().CreateEdgeDriveContentStore(LogStoreType);
            return new UploadTarget { store = store, basePath = store.syncWebFolderId.ToString() };
        }

        #endregion
    }
}
