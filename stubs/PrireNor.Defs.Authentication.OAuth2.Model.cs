// Stand-in for the missing product library PrireNor.Defs.Authentication.OAuth2.Model: the OAuth2 scopes
// that a client application may be granted and an action may require.
namespace PrireNor.Defs.Authentication.OAuth2.Model
{
    public enum OAuth2Scope
    {
        Api,
        PrirenorAPI,
        Content,
        RPA,
        ScopeManagement,
        ReadOData
    }
}

namespace PrireNor.Defs.Authentication.OAuth2.Model
{
    /// <summary>The parameters of a token request (RFC 6749 section 4), posted as a form.</summary>
    public partial class AccessTokenParameters
    {
        public string Grant_Type { get; set; }
        public string Client_Id { get; set; }
        public string Client_Secret { get; set; }
        public string Client_Id_Mobile { get; set; }
        public string Code { get; set; }
        public string Redirect_Uri { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string Scope { get; set; }
        public string Refresh_Token { get; set; }
    }

    /// <summary>The parameters of an authorization request (RFC 6749 section 4.1.1).</summary>
    public partial class AuthorizeParameters
    {
        public string Response_Type { get; set; }
        public string Client_Id { get; set; }
        public string Redirect_Uri { get; set; }
        public string State { get; set; }
        public string Scope { get; set; }
        public bool SSO { get; set; }
        public string Nonce { get; set; }
        public string B_Origin { get; set; }
        public string B_Username { get; set; }
        public string ErrorPage { get; set; }
    }

    /// <summary>A client application as the administration page posts it.</summary>
    public partial class ApplicationParameters
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Website { get; set; }
        public string Authorization_Grant_Type { get; set; }
        public string Redirect_Uri { get; set; }
        public string Redirect_Uri_Strategy { get; set; }
        public string Username_Creator { get; set; }
        public string Default_UserDomain { get; set; }
        public string Default_UserName { get; set; }
        public string Allowed_Scope { get; set; }
        public int AccessTokenLifetimeInMinutes { get; set; }
        public string TokenLifetimeType { get; set; }
        public bool IsNative { get; set; }
    }
}
