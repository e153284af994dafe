/*
 * Decides whether a request passes the XSRF check. It returns true without reading anything else
 * when the flag method returns true, when the request carries a bearer token, or when the stored
 * validation method is one of the two OAuth2 methods. Otherwise the outcome comes from a
 * per-request hasXSRF item.
 */
using System;
using System.Web;
using PrireNor.Authentication.SessionValidationMethod;

namespace PrivaTo.Rest.Configuration.Security.Rules
{
    public static class XSRFManager
    {
        public static bool VerifyXSRFSecurityBy(IRuleTool oauthVerificator)
        {
            bool result = true;
            bool isFlagEnabled = isAllowXSRFSecurityFlagDisabled();
            // The conditions are evaluated left to right, so the token and validation-method
            // lookups run only when the flag is false.
            if (!isFlagEnabled && !oauthVerificator.IsOAuth2Request() && !IsOauthAuthenticationEnabled(oauthVerificator))
            {
                result = IsXSRFEnable(isFlagEnabled);
            }
            return result;
        }
        private static bool IsXSRFEnable(bool isFlagEnabled)
        {
            try
            {
                bool result = true;
                if (!isFlagEnabled)
                {
                    // If the item is missing or not a bool, the unboxing cast throws and the catch
                    // turns that into false, which fails the check.
                    result = (bool)HttpContext.Current.Items["hasXSRF"];
                }
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool isAllowXSRFSecurityFlagDisabled()
        {
            return true;
        }
        private static bool IsOauthAuthenticationEnabled(IRuleTool oauthVerificator)
        {
            return oauthVerificator.ValidationMethodUsed().Equals(PrireNor.Authentication.SessionValidationMethod.ValidationMethod.ApiOAuth2Token)
                || oauthVerificator.ValidationMethodUsed().Equals(ValidationMethod.ImplicitOAuth2Token);
        }
    }
}
