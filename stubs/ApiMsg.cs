// Stand-in for the maker's API messages (ApiMsg): the messages the web server's code uses.
namespace ApiMsg
{
    public class SetMobileInstalledAppPropReq
    {
    }

    public class GenericResp
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }
}
