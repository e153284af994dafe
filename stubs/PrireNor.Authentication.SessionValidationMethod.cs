// Stand-in for the missing product library PrireNor.Authentication.SessionValidationMethod: the names of
// the ways a request's session was validated, kept in HttpContext.Items[ValidationMethod.Name].
namespace PrireNor.Authentication.SessionValidationMethod
{
    public static partial class ValidationMethod
    {
        public const string Name = "PrireNor.ValidationMethod";
        public const string Session = "Session";
        public const string ApiOAuth2Token = "ApiOAuth2Token";
        public const string ImplicitOAuth2Token = "ImplicitOAuth2Token";
        public const string HttpBasic = "HttpBasic";
    }
}
