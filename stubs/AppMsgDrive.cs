// Stand-in for the maker's application messages (AppMsg) of the drive's folder and file
// operations, the trash and the blacklist of sync clients.
using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// An item of the drive, by fileId or by path, with the new name or the destination folder's
    /// path of a rename or a move.
    /// </summary>
    public class FileResourceInfo
    {
        public string fileId { get; set; }
        public string path { get; set; }
        public string name { get; set; }
        public string destinationPath { get; set; }
    }

    public class CreateFolderRequest
    {
        public List<FileResourceInfo> folders { get; set; } = new List<FileResourceInfo>();
    }

    public class DeleteFilesReq
    {
        public List<FileResourceInfo> files { get; set; } = new List<FileResourceInfo>();
    }

    public class RenameFilesReq
    {
        public List<FileResourceInfo> files { get; set; } = new List<FileResourceInfo>();
    }

    public class DeleteFilesOnShareReq
    {
        public int shareId { get; set; }
        public List<FileResourceInfo> files { get; set; } = new List<FileResourceInfo>();
    }

    public class MoveFilesOnShareReq
    {
        public int shareId { get; set; }
        public List<FileResourceInfo> files { get; set; } = new List<FileResourceInfo>();
    }

    public class TrashOperationReq
    {
        public List<string> fileIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// What happens to a blacklisted sync client of a drive.
    /// </summary>
    public enum BlackListOperation
    {
        UnBlackList,
        NotifyAdmin
    }
}
