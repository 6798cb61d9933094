using System.Linq;
using CommServeStub;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// The CommServe's users: the admin and their mail addresses.
    /// </summary>
    public class CVUser : CVWebHandlerBase
    {
        #region Public Method(s)

        /// <summary>
        /// The first admin's id, or 0.
        /// </summary>
        public void GetAdminUserId(out int adminId)
        {
            CommServeUser admin = CommServe.users.FirstOrDefault(u => u.isAdmin);
            adminId = admin == null ? 0 : admin.id;
        }

        public void GetAdminUserEmail(int adminId, ref string email)
        {
            GetUserEmail(adminId, ref email);
        }

        /// <summary>
        /// The user's mail address, or empty.
        /// </summary>
        public void GetUserEmail(int userId, ref string email)
        {
            email = CommServe.GetUser(userId)?.email ?? string.Empty;
        }

        #endregion
    }

    /// <summary>
    /// Operations on the CommServe's jobs.
    /// </summary>
    public class CVJob : CVWebHandlerBase
    {
        #region Public Method(s)

        /// <summary>
        /// Resumes the jobs; a job that cannot be resumed answers an error in its place of errors.
        /// </summary>
        public JobManagerMsg.PerformJobOperationResp PerformJobOperation(JobManagerMsg.PerformJobOperationReq request, int userId, int localeId)
        {
            JobManagerMsg.PerformJobOperationResp response = new JobManagerMsg.PerformJobOperationResp();
            foreach (JobManagerMsg.JobSummary job in request.jobs)
            {
                string error = CommServe.ResumeJob(job.jobId);
                JobManagerMsg.JobErrors errors = new JobManagerMsg.JobErrors();
                if (error != null)
                {
                    errors.errList.Add(new JobManagerMsg.Error { errorCode = 1, errLogMessage = error });
                }
                response.errors.Add(errors);
            }
            return response;
        }

        #endregion
    }
}
