using System;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The sync upload/download database, which the edge controllers take but do not use.
    /// </summary>
    public interface ISyncUploadDownloadDbContext
    {
    }

    /// <summary>
    /// A database failure, with what kind it is and the data that describes it.
    /// </summary>
    public class CVDBException : Exception
    {
        public enum DBErrorType
        {
            DB_DATA_NOT_PROVIDED,
            DB_ACCESS
        }

        public DBErrorType ErrorType { get; }
        public object ErrorData { get; }

        public CVDBException(DBErrorType errorType, object errorData)
            : base(errorData?.ToString())
        {
            ErrorType = errorType;
            ErrorData = errorData;
        }
    }
}
