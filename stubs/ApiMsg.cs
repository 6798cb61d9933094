// Stand-in for the maker's API messages (ApiMsg): the messages the web server's code uses.
namespace ApiMsg
{
    public class SetMobileInstalledAppPropReq
    {
    }

    public class GenericResp
    {
        private int errorCodeValue;

        public int errorCode
        {
            get { return errorCodeValue; }
            set { errorCodeValue = value; iserrorCodeSet = true; }
        }

        public string errorMessage { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool iserrorCodeSet { get; private set; }
    }
}
