// Stand-in for the missing product library PrireNor.OAuth2.Errors: the OAuth2 error responses
// (RFC 6749 / 6750 error codes) that the REST filter sends back.
using System.Net;
using PrireNor.Defs.Authentication;

namespace PrireNor.OAuth2.Errors
{
    public partial interface IOAuth2ErrorResponse
    {
        AuthErrorResponse InvalidScope { get; }

        AuthErrorResponse InvalidClient { get; }

        AuthErrorResponse InvalidToken { get; }

        AuthErrorResponse HttpBasicUnauthorized { get; }

        AuthErrorResponse HttpsRequired { get; }

        AuthErrorResponse ServerError { get; }

        AuthErrorResponse InvalidRequest { get; }

        AuthErrorResponse InvalidGrant { get; }

        AuthErrorResponse UnsupportedGrantType { get; }

        AuthErrorResponse UnauthorizedClient { get; }

        AuthErrorResponse AccessDenied { get; }
    }

    [Prirenor.Injection.Attributes.DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Singleton)]
    public partial class OAuth2ErrorResponse : IOAuth2ErrorResponse
    {
        public AuthErrorResponse InvalidScope =>
            new AuthErrorResponse(HttpStatusCode.Forbidden, "insufficient_scope", "The access token does not grant the scope that the resource requires.");

        public AuthErrorResponse InvalidClient =>
            new AuthErrorResponse(HttpStatusCode.Unauthorized, "invalid_client", "The client is not authorized for this resource.");

        public AuthErrorResponse InvalidToken =>
            new AuthErrorResponse(HttpStatusCode.Unauthorized, "invalid_token", "The access token is missing, expired or not valid.");

        public AuthErrorResponse HttpBasicUnauthorized =>
            new AuthErrorResponse(HttpStatusCode.Unauthorized, "unauthorized", "Basic credentials are missing or not valid.");

        public AuthErrorResponse HttpsRequired =>
            new AuthErrorResponse(HttpStatusCode.Forbidden, "https_required", "The request must be made over HTTPS.");

        public AuthErrorResponse ServerError =>
            new AuthErrorResponse(HttpStatusCode.InternalServerError, "server_error", "The authorization server met an unexpected condition.");

        public AuthErrorResponse InvalidRequest =>
            new AuthErrorResponse(HttpStatusCode.BadRequest, "invalid_request", "The request is missing a required parameter or is malformed.");

        public AuthErrorResponse InvalidGrant =>
            new AuthErrorResponse(HttpStatusCode.BadRequest, "invalid_grant", "The grant (code, credentials or refresh token) is not valid.");

        public AuthErrorResponse UnsupportedGrantType =>
            new AuthErrorResponse(HttpStatusCode.BadRequest, "unsupported_grant_type", "The grant type is not supported for this client.");

        public AuthErrorResponse UnauthorizedClient =>
            new AuthErrorResponse(HttpStatusCode.BadRequest, "unauthorized_client", "The client is not allowed to use this grant or redirect address.");

        public AuthErrorResponse AccessDenied =>
            new AuthErrorResponse(HttpStatusCode.Forbidden, "access_denied", "The user or the server refused the request.");
    }
}
