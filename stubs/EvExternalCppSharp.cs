// Stand-in for the maker's security check bindings (EvExternalCppSharp): answers share
// permissions from the CommServe's share records.
using System;
using CommServeStub;

namespace EvExternalCppSharp
{
    public class EvSecurityCheckManagedCppSharp : IDisposable
    {
        public EvSecurityCheckManagedCppSharp(int localeId)
        {
        }

        /// <summary>
        /// True for the share's owner and the users it is shared with, less those excluded.
        /// </summary>
        public bool canViewShare(int userId, int entityType, int shareId)
        {
            return Permission(userId, shareId) != null;
        }

        /// <summary>
        /// True for the share's owner and the users it is shared with for editing, less those excluded.
        /// </summary>
        public bool canEditShare(int userId, int entityType, int shareId)
        {
            return Permission(userId, shareId) == CommServeShare.Edit;
        }

        private static string Permission(int userId, int shareId)
        {
            CommServe commServe = CommServe.Instance;
            lock (commServe)
            {
                CommServeShare share = commServe.GetShare(shareId);
                string permission = null;
                if (share == null || userId <= 0 || share.excludedUsers.Contains(userId))
                {
                    return null;
                }
                if (share.ownerUserId == userId)
                {
                    return CommServeShare.Edit;
                }
                share.userPermissions.TryGetValue(userId, out permission);
                return permission;
            }
        }

        public void Dispose()
        {
        }
    }
}
