/*
 * Request-level helpers used by the authorization rules and the XSRF check. Some read the current
 * HttpContext: the stored validation method, the user identity and the Authorization header. The
 * others only combine flags from an action's attribute description, checking method attributes
 * first and falling back to class attributes when MethodWhitoutAttribute is set. Each
 * context-reading helper returns empty or false when there is no HttpContext.
 */
using Prirenor.Injection.Attributes;
using System;
using System.Net.Http.Headers;
using System.Web;
using PrireNor.Authentication.SessionValidationMethod;

namespace PrivaTo.Rest.Configuration.Security.Rules
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.PerServiceLocator)]
    public class RuleTool : IRuleTool
    {
        public RuleTool()
        {
        }

        public string ValidationMethodUsed()
        {
            var validationMethod = string.Empty;

            if (HttpContext.Current != null)
                validationMethod = (string)HttpContext.Current.Items[ValidationMethod.Name];

            return validationMethod;
        }

        public bool HasPrincipalInRequest()
        {
            // A principal counts as present only if its identity has a non-empty name;
            // IsAuthenticated is not checked.
            if (HttpContext.Current != null
                && HttpContext.Current.User != null)
            {
                var id = HttpContext.Current.User.Identity;
                if (id != null
                    && !String.IsNullOrEmpty(id.Name)
                    )
                    return true;
            }
            return false;
        }

        public bool HasUserAuthenticatedAndOAuth2Attribute(IAttributeRestActionRule enviromentRule)
        {
            bool resultEval = false;
            // consultar en el metodo
            if (
                (enviromentRule.HasAllowOAuth2MethodAttribute && enviromentRule.HasAllowUserAuthenticatedMethodAttribute)
                ||
                //consultar permitiendo la herencia
                (enviromentRule.MethodWhitoutAttribute && enviromentRule.HasAllowOAuth2ClassAttribute && enviromentRule.HasUserAuthenticatedClassAttribute)
                )
            {
                resultEval = true;
            }
            return resultEval;
        }

        public bool HasOAuth2Attribute(IAttributeRestActionRule enviromentRule)
        {
            bool resultEval = false;
            // consultar en el metodo
            if (enviromentRule.HasAllowOAuth2MethodAttribute
                ||
               //consultar permitiendo la herencia
               (enviromentRule.MethodWhitoutAttribute && enviromentRule.HasAllowOAuth2ClassAttribute)
               )
            {
                resultEval = true;
            }
            return resultEval;
        }

        public bool HasHttpBasicRule(IAttributeRestActionRule environmentRule)
        {
            bool resultEval = false;
            // consultar en el metodo
            if (environmentRule.HasAllowHttpBasicMethodAttribute
                ||
               //consultar permitiendo la herencia
               (environmentRule.MethodWhitoutAttribute && environmentRule.HasAllowHttpBasicClassAttribute)
                )
            {
                return true;
            }
            return resultEval;
        }

        public string CurrentOAuth2AccessToken()
        {
            var result = string.Empty;
            if (HttpContext.Current != null)
            {
                string authorization = "Authorization";
                var headerValue = HttpContext.Current.Request.Headers[authorization];
                if (headerValue != null)
                {
                    // Parse throws on a malformed header. The scheme comparison ignores case, so
                    // "bearer abc" yields abc, while a Basic header, or a Bearer header with no
                    // token, yields empty.
                    AuthenticationHeaderValue authenticationHeaderValue = AuthenticationHeaderValue.Parse(headerValue);
                    if (authenticationHeaderValue.Scheme.Equals("Bearer",
                        StringComparison.OrdinalIgnoreCase)
                        && authenticationHeaderValue.Parameter != null)
                    {
                        result = authenticationHeaderValue.Parameter;
                    }
                }
            }
            return result;
        }

        public bool IsOAuth2Request()
        {
            bool resultIsRequest = false;
            // Any non-empty bearer token counts; its validity is not checked here.
            if (!string.IsNullOrEmpty(this.CurrentOAuth2AccessToken()))
            {
                resultIsRequest = true;
            }
            return resultIsRequest;
        }
    }
}
