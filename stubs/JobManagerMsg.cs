// Stand-in for the maker's job manager messages (JobManagerMsg): an operation on jobs and the
// errors it answers.
using System.Collections.Generic;

namespace JobManagerMsg
{
    public enum JobOperation
    {
        Resume
    }

    public class JobSummary
    {
        public int jobId { get; set; }
    }

    public class UserInfo
    {
        public string userGuid { get; set; }
    }

    public class PerformJobOperationReq
    {
        public List<JobSummary> jobs { get; set; } = new List<JobSummary>();
        public UserInfo userInfo { get; set; }
        public JobOperation operationType { get; set; }
    }

    public class Error
    {
        public int errorCode { get; set; }
        public string errLogMessage { get; set; }
    }

    /// <summary>
    /// The errors of one job of the operation.
    /// </summary>
    public class JobErrors
    {
        public List<Error> errList { get; set; } = new List<Error>();
    }

    public class PerformJobOperationResp
    {
        public List<JobErrors> errors { get; set; } = new List<JobErrors>();
    }
}
