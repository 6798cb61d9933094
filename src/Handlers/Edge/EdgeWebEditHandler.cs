using System;
using System.Collections.Generic;
using System.Linq;
using CommServeStub;

namespace GALLANIX.WebServer.Handlers.Edge
{
    /// <summary>
    /// The files that users have queued for editing in the browser, kept in the CommServe.
    /// </summary>
    public class EdgeWebEditHandler : CVWebHandlerBase
    {
        /// <summary>
        /// Records the user's pending edit of the file, replacing an earlier one of the same file.
        /// </summary>
        public CommServePendingEdit UpdatePendingEdit(string fileId, string shareId, bool isPublicShare, string fileName, string shareSecretToken, int userId)
        {
            CommServePendingEdit pending = new CommServePendingEdit
            {
                userId = userId, fileId = fileId, shareId = shareId, isPublicShare = isPublicShare, filePath = fileName,
                shareToken = shareSecretToken, time = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            lock (CommServe)
            {
                CommServe.pendingEdits.RemoveAll(p => p.userId == userId && p.fileId == fileId);
                CommServe.pendingEdits.Add(pending);
            }
            return pending;
        }

        /// <summary>
        /// The user's pending edits.
        /// </summary>
        public List<CommServePendingEdit> GetPendingFileInfo(int userId)
        {
            lock (CommServe)
            {
                return CommServe.pendingEdits.Where(p => p.userId == userId).ToList();
            }
        }
    }
}
