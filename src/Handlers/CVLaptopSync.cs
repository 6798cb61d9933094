namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Hands the laptop sync requests of the signed-in user to the CommServe's app manager.
    /// </summary>
    public class CVLaptopSync : CVWebHandlerBase
    {
        /// <summary>
        /// Sends the request to the app manager and returns its typed answer.
        /// </summary>
        public TResp ProcessRequestForLaptopSync<TReq, TResp>(TReq request)
        {
            return ProcessAppMgrRequestForLaptopSync<TReq, TResp>(request);
        }

        /// <summary>
        /// Sends the request to the app manager and returns its typed answer.
        /// </summary>
        public TResp ProcessAppMgrRequestForLaptopSync<TReq, TResp>(TReq request)
        {
            return (TResp)CommServe.ProcessAppMgrRequest(request, WebSessionInfo.UserId);
        }
    }
}
