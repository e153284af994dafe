// Stand-in for the missing product library Prirenor.MD.Services.Forms: the kinds of authentication
// the application can be configured with (appSettings AuthenticationType / AuthenticationSubType).
namespace Prirenor.MD.Services.Forms
{
    public enum EAuthenticationType
    {
        Prirenor,
        Windows,
        LDAP,
        Federate,
        Multiple,
        Custom,
        None
    }

    public enum EAuthenticationSubType
    {
        None,
        Saml2,
        WSFederation,
        OAuth2,
        ADFS
    }
}
