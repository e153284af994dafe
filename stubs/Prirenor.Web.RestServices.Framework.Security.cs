// Stand-in for the missing product library Prirenor.Web.RestServices.Framework.Security: the check
// that a request for a REST resource comes from a signed-in session.
using System.Web;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.Web.Services.Rest.Base;
using Prirenor.Injection;
using Prirenor.Injection.Attributes;
using Prirenor.Web.RestServices.Framework.GenericRestHandler.Models;

namespace Prirenor.Web.RestServices.Framework.Security
{
    public partial interface IRestAuthorizationFilter
    {
        /// <summary>The credential of the request's session, or null when it has none.</summary>
        ICredential GetCredential(HttpRequestModel request);

        /// <summary>True when the request may run a resource that is not open to anonymous callers.</summary>
        bool IsAuthorized(HttpRequestModel request);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class RestAuthorizationFilter : IRestAuthorizationFilter
    {
        public ICredential GetCredential(HttpRequestModel request)
        {
            var info = request?.CustomRequestModel as BasicRequestInfo;
            if (info?.Credential != null)
            {
                return info.Credential;
            }
            var context = info?.FullHttpContext ?? HttpContext.Current;
            return context == null ? null
                : ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>.Service.GetCurrentCredential(context);
        }

        public bool IsAuthorized(HttpRequestModel request)
        {
            return GetCredential(request) != null;
        }
    }
}
