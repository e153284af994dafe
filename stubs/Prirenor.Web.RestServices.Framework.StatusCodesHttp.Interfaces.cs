// Stand-in for the missing product library Prirenor.Web.RestServices.Framework.StatusCodesHttp.Interfaces:
// the HTTP status that a REST framework error answers with.
namespace Prirenor.Web.RestServices.Framework.StatusCodesHttp.Interfaces
{
    public partial interface IHttpStatusCode
    {
        int StatusCode { get; }
    }
}
