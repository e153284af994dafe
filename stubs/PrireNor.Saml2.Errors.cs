// Stand-in for the missing product library PrireNor.Saml2.Errors: the SAML2 errors.
using System.Net;
using PrireNor.Defs.Authentication;
using Prirenor.Injection.Attributes;

namespace PrireNor.Saml2.Errors
{
    public partial interface ISaml2ErrorResponse
    {
        AuthErrorResponse ConfigurationNotFoundError { get; }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class Saml2ErrorResponse : ISaml2ErrorResponse
    {
        public AuthErrorResponse ConfigurationNotFoundError =>
            new AuthErrorResponse(HttpStatusCode.NotFound, "saml2_configuration_not_found", "No SAML 2.0 configuration was found for this request.");
    }
}
