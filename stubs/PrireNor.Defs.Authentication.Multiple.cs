// Stand-in for the missing product library PrireNor.Defs.Authentication.Multiple: the "multiple
// authenticators" configuration (one authenticator per domain), read from appSettings (the JSON list
// MultipleOptions.Authenticators; a SAML2 or WS-Federation authenticator's Options are read as its
// SamlFederateOptions or WSFederateOptions).
using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.MD.Services.Forms;

namespace PrireNor.Defs.Authentication.Multiple
{
    /// <summary>One authenticator of the multiple configuration, for one domain.</summary>
    public partial class AuthenticatorImported
    {
        public string Domain { get; set; }
        public EAuthenticationType Type { get; set; }
        public EAuthenticationSubType Subtype { get; set; }
        /// <summary>The authenticator's own options (SamlFederateOptions, WSFederateOptions...), or null.</summary>
        public object Options { get; set; }
        public bool IsQuickLogin { get; set; }
        public bool IsFormsAuthenticationEnabled { get; set; } = true;
        public string HomeRealmDiscoveryURL { get; set; }
        public string FederationLoginBindingProtocol { get; set; }
        public string FormsAuthenticationRedirectLoginPage { get; set; }

        [System.Runtime.Serialization.OnDeserialized]
        internal void ReadOptionsOfSubtype(System.Runtime.Serialization.StreamingContext context)
        {
            var json = Options as Newtonsoft.Json.Linq.JObject;
            if (json != null && Subtype == EAuthenticationSubType.Saml2)
            {
                Options = json.ToObject<SamlFederateOptions>();
            }
            else if (json != null && Subtype == EAuthenticationSubType.WSFederation)
            {
                Options = json.ToObject<WSFederateOptions>();
            }
        }
    }

    /// <summary>The authenticators of each domain.</summary>
    public partial class MultipleOptions
    {
        public List<AuthenticatorImported> Authenticators { get; set; } = new List<AuthenticatorImported>();

        public AuthenticatorImported GetAuthenticatorByDomain(string domain)
        {
            return Authenticators.FirstOrDefault(a => string.Equals(a.Domain, domain, StringComparison.OrdinalIgnoreCase));
        }

        public List<string> GetDomainsByAuthenticatorType(EAuthenticationType type, EAuthenticationSubType subType)
        {
            return Authenticators.Where(a => a.Type == type && a.Subtype == subType).Select(a => a.Domain).ToList();
        }
    }

    /// <summary>The multiple-authenticator configuration of one domain, as the login page needs it.</summary>
    public partial class MultipleAuthenticatorConfiguration
    {
        public bool HasError => Error != null;
        public AuthErrorResponse Error { get; set; }
        public string HomeRealmDiscoveryURL { get; set; }
        public string FederationLoginBindingProtocol { get; set; }
        public bool IsQuickLogin { get; set; }
        public string AuthenticationType { get; set; }
        public string AuthenticationSubType { get; set; }
        public bool IsFormsAuthenticationEnabled { get; set; }
        public string FormsAuthenticationRedirectLoginPage { get; set; }
    }
}
