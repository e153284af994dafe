// Stand-in for the missing product library PrireNor.OAuth2.Enums: the OAuth2 grant types.
namespace PrireNor.OAuth2.Enums
{
    public enum OAuth2GrantType
    {
        AuthorizationCode,
        ClientCredentials,
        RefreshToken,
        Password
    }
}
