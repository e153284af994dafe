// Stand-in for the missing product library PrireNor.Web.Services.Rest.Security: the security check of
// the REST .ashx handlers. A handler marked [AllowUserAuthenticated] (or [AllowOAuth2]) runs for a
// signed-in session; an unmarked handler runs for nobody.
using System;
using System.Web;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using Prirenor.Injection;
using Prirenor.Injection.Attributes;
using Prirenor.UtilCommon.JSON;

namespace PrireNor.Web.Services.Rest.Security
{
    public partial interface IHandlerSecurity
    {
        bool ValidateSecurity(HttpContext context, IHttpHandler handler);

        void BuildUnauthorizedResponse(HttpContext context);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class HandlerSecurity : IHandlerSecurity
    {
        public bool ValidateSecurity(HttpContext context, IHttpHandler handler)
        {
            if (context == null || handler == null)
            {
                return false;
            }
            var type = handler.GetType();
            var forSignedIn = Attribute.IsDefined(type, typeof(AllowUserAuthenticatedAttribute))
                              || Attribute.IsDefined(type, typeof(AllowOAuth2Attribute));
            if (!forSignedIn)
            {
                return false;
            }
            var credential = ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>.Service.GetCurrentCredential(context);
            return credential != null;
        }

        public void BuildUnauthorizedResponse(HttpContext context)
        {
            PrireNor.Defs.BaseHandlerException.KeepAsLast(context, 401, "the user is not authenticated");
            context.Response.Clear();
            context.Response.StatusCode = 401;
            context.Response.ContentType = "application/json";
            var reply = new JSONObject();
            reply.put("status", "error");
            reply.put("code", "AUTHENTICATION_ERROR");
            reply.put("message", "the user is not authenticated");
            context.Response.Write(reply.ToString());
        }
    }
}
