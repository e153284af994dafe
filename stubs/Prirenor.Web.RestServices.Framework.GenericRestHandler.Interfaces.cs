// Stand-in for the missing product library Prirenor.Web.RestServices.Framework.GenericRestHandler.Interfaces:
// the generic REST handler and the host handler that calls it.
using Prirenor.Web.RestServices.Framework.GenericRestHandler.Models;
using Prirenor.Web.RestServices.Framework.Security;

namespace Prirenor.Web.RestServices.Framework.GenericRestHandler.Interfaces
{
    /// <summary>The host handler (an .ashx/handler page) that passes requests to the generic REST handler.</summary>
    public partial interface IBaseHandlerController
    {
        bool IsProductionEnvironment();
    }

    /// <summary>Finds the REST resource of a request, checks its authorization and runs it.</summary>
    public partial interface IRestServicesHandler
    {
        HttpResponseModel ProcessRequest(HttpRequestModel request, IRestAuthorizationFilter authorizationFilter, IBaseHandlerController handler);
    }
}
