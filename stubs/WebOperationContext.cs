// Stand-in for System.ServiceModel.Web, which .NET 10 does not have: the outgoing response of
// the current request, whose status it sets.
using System.Net;
using Microsoft.AspNetCore.Http;

namespace System.ServiceModel.Web
{
    public class OutgoingWebResponseContext
    {
        public HttpStatusCode StatusCode
        {
            get { return (HttpStatusCode)new HttpContextAccessor().HttpContext.Response.StatusCode; }
            set { new HttpContextAccessor().HttpContext.Response.StatusCode = (int)value; }
        }

        public string StatusDescription { get; set; }
    }

    public class WebOperationContext
    {
        public static WebOperationContext Current
        {
            get { return new WebOperationContext(); }
        }

        public OutgoingWebResponseContext OutgoingResponse { get; } = new OutgoingWebResponseContext();
    }
}
