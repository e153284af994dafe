// Stand-in for the missing product library PrireNor.Authentication.Util: authentication utilities
// (domain of a login, the SAML2 redirect address). The HTTP calls to an identity provider are not
// made (no network): they are recorded in memory (AuthenticationUtilities.Requests).
using System;
using System.Collections.Generic;
using System.Web;
using PrireNor.Defs.Authentication;
using Prirenor.Injection.Attributes;

namespace PrireNor.Authentication.Util
{
    public partial interface IAuthenticationUtilities
    {
        /// <summary>The domain of "domain\user" or "user@domain"; empty when the login has none.</summary>
        string ExtractDomain(string user);

        void HttpRequestWithGetMethod(string url);

        void HttpRequestWithPostMethod(string url, string data);

        /// <summary>Where the browser goes after a SAML2 logout.</summary>
        string GetSaml2RedirectUrl(SamlFederateOptions options);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AuthenticationUtilities : IAuthenticationUtilities
    {
        /// <summary>The requests that would have been sent to identity providers: method, address, body.</summary>
        public static readonly List<Tuple<string, string, string>> Requests = new List<Tuple<string, string, string>>();

        public string ExtractDomain(string user)
        {
            if (string.IsNullOrEmpty(user))
            {
                return string.Empty;
            }
            var slash = user.IndexOf('\\');
            if (slash > 0)
            {
                return user.Substring(0, slash);
            }
            var at = user.LastIndexOf('@');
            if (at > 0 && at < user.Length - 1)
            {
                return user.Substring(at + 1);
            }
            return string.Empty;
        }

        public void HttpRequestWithGetMethod(string url)
        {
            lock (Requests)
            {
                Requests.Add(Tuple.Create("GET", url, (string)null));
            }
        }

        public void HttpRequestWithPostMethod(string url, string data)
        {
            lock (Requests)
            {
                Requests.Add(Tuple.Create("POST", url, data));
            }
        }

        public string GetSaml2RedirectUrl(SamlFederateOptions options)
        {
            if (!string.IsNullOrEmpty(options?.LogoutRedirectURL))
            {
                return options.LogoutRedirectURL;
            }
            if (!string.IsNullOrEmpty(options?.ServiceProviderURL))
            {
                return options.ServiceProviderURL;
            }
            return AuthenticationTools.GetFullApplicationUrl(HttpContext.Current);
        }
    }
}
