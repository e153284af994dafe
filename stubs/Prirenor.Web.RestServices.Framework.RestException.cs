// Stand-in for the missing product library Prirenor.Web.RestServices.Framework.RestException: the
// errors of the generic REST handler (no resource answers the request: 404).
using PrireNor.Web.Services.Rest.ExceptionManagement;
using Prirenor.Web.RestServices.Framework.StatusCodesHttp.Interfaces;

namespace Prirenor.Web.RestServices.Framework.RestException
{
    public partial class RestResourceNotFoundException : JSONException, IHttpStatusCode
    {
        public RestResourceNotFoundException(string message) : base(message) { }

        public override string JsonCode => "RESOURCE_NOT_FOUND";

        public int StatusCode => 404;
    }
}
