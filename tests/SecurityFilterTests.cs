using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The REST authorization filter (src/Rest/Configuration/Security) as every request meets it: its
    /// rule chain (anonymous, user authenticated, OAuth2 with scopes, HTTP Basic, XSRF) and its refusals.
    /// Actions used: rest/Authorization/MenuAuthorization ([AllowUserAuthenticated][AllowOAuth2] on the
    /// class), rest/Diagnostics/GetSettings ([AllowOAuth2] only, no scope), scim/v2/Schemas ([AllowOAuth2]
    /// with scope ScopeManagement), api/DRT/Configuration and rest/Authentication/Domains ([AllowAnonymous] on the
    /// action), api/Loader/Status ([AllowAnonymous] on the class).
    /// </summary>
    public class SecurityFilterTests
    {
        private const string UserAction = "rest/Authorization/MenuAuthorization";
        private const string OAuth2OnlyAction = "rest/Diagnostics/GetSettings";
        private const string ScopedAction = "scim/v2/Schemas";

        private static HttpResponseMessage Get(Host host, string path, string scheme = null, string parameter = null, string header = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (scheme != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(scheme, parameter);
            }
            if (header != null)
            {
                request.Headers.TryAddWithoutValidation("Authorization", header);
            }
            return host.Client.SendAsync(request).Result;
        }

        private static string Basic(string user, string password) => Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));

        private static string Error(HttpResponseMessage response) => (string)Host.Json(response)["error"];

        // Without a session a user-authenticated action gets the filter's own refusal (401, OAuth2
        // invalid_client with a Bearer challenge, since the class also allows OAuth2); with one it passes.
        [Fact]
        public void UserAuthenticatedActionNeedsSession()
        {
            using (var host = new Host())
            {
                var refused = host.Get(UserAction);
                Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
                Assert.Equal("invalid_client", Error(refused));
                Assert.Equal("Bearer", refused.Headers.WwwAuthenticate.Single().Scheme);

                host.SignIn();
                Assert.Equal(HttpStatusCode.OK, host.Get(UserAction).StatusCode);
            }
        }

        // Anonymous actions (method or class marker) pass without any session or credential.
        [Theory]
        [InlineData("api/DRT/Configuration")]
        [InlineData("rest/Authentication/Domains")]
        [InlineData("api/Loader/Status")]
        public void AnonymousActionPassesWithoutSession(string path)
        {
            using (var host = new Host())
            {
                Assert.Equal(HttpStatusCode.OK, host.Get(path).StatusCode);
            }
        }

        // A bearer token issued by oauth2/server/token passes user-and-OAuth2 actions, OAuth2-only
        // actions without scopes, and scoped actions when it carries the scope.
        [Theory]
        [InlineData(UserAction, "Api")]
        [InlineData(OAuth2OnlyAction, "Api")]
        [InlineData(ScopedAction, "ScopeManagement")]
        public void BearerTokenPassesOAuth2Actions(string path, string scope)
        {
            using (var host = new Host())
            {
                var token = AuthenticationTests.Token(host, scope);
                Assert.Equal(HttpStatusCode.OK, Get(host, path, "Bearer", token).StatusCode);
            }
        }

        // A token without the scope that the controller declares is refused with 403 insufficient_scope
        // (the OAuth2 rule throws; the filter turns it into the OAuth2 error).
        [Fact]
        public void TokenWithoutScopeIsRefusedWithInsufficientScope()
        {
            using (var host = new Host())
            {
                var response = Get(host, ScopedAction, "Bearer", AuthenticationTests.Token(host, "Api"));
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                Assert.Equal("insufficient_scope", Error(response));
            }
        }

        // A bearer token the server never issued is refused as invalid_token (401, Bearer challenge) on
        // both user-and-OAuth2 and OAuth2-only actions.
        [Theory]
        [InlineData(UserAction)]
        [InlineData(OAuth2OnlyAction)]
        public void UnknownBearerTokenIsInvalidToken(string path)
        {
            using (var host = new Host())
            {
                var response = Get(host, path, "Bearer", "not-a-token");
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.Equal("invalid_token", Error(response));
                Assert.Equal("Bearer", response.Headers.WwwAuthenticate.Single().Scheme);
            }
        }

        // A signed-in session does not open an action that allows OAuth2 only: invalid_client.
        [Fact]
        public void SessionDoesNotPassOAuth2OnlyAction()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var response = host.Get(OAuth2OnlyAction);
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.Equal("invalid_client", Error(response));
            }
        }

        // A method's [AllowOAuth2] overrides its controller's [AllowAnonymous] (api/HealthCheck): the
        // unmarked action stays anonymous, the marked one takes a bearer token and nothing else.
        [Fact]
        public void MethodOAuth2MarkerOverridesClassAnonymous()
        {
            using (var host = new Host())
            {
                Assert.Equal(HttpStatusCode.OK, host.Get("api/HealthCheck/health").StatusCode);
                Assert.Equal("invalid_client", Error(host.Get("api/HealthCheck/discover")));
                var token = AuthenticationTests.Token(host, "Api");
                host.SignIn();
                Assert.Equal("invalid_client", Error(host.Get("api/HealthCheck/discover")));
                Assert.Equal(HttpStatusCode.OK, Get(host, "api/HealthCheck/discover", "Bearer", token).StatusCode);
            }
        }

        // A method's [AllowOAuth2] with its own scope on a user-and-OAuth2 controller (api/Users/sync,
        // scope Content): a session is refused, and a token is checked against the method's scope.
        [Fact]
        public void MethodOAuth2ScopeAppliesOnUserController()
        {
            using (var host = new Host())
            {
                var token = AuthenticationTests.Token(host, "Api");
                var request = new HttpRequestMessage(HttpMethod.Post, "api/Users/sync") { Content = new StringContent("{}", Encoding.UTF8, "application/json") };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = host.Client.SendAsync(request).Result;
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                Assert.Equal("insufficient_scope", Error(response));

                host.SignIn();
                Assert.Equal("invalid_client", Error(host.PostJson("api/Users/sync", new { })));
            }
        }

        // HTTP Basic credentials of a seed user stand for a session on a user-authenticated action;
        // a wrong password is refused like no credentials at all.
        [Theory]
        [InlineData("domain\\admin", "admin123", HttpStatusCode.OK)]
        [InlineData("jdoe", "secret", HttpStatusCode.OK)]
        [InlineData("domain\\admin", "wrong-password", HttpStatusCode.Unauthorized)]
        public void HttpBasicCredentialsOnUserAction(string user, string password, HttpStatusCode status)
        {
            using (var host = new Host())
            {
                Assert.Equal(status, Get(host, UserAction, "Basic", Basic(user, password)).StatusCode);
            }
        }

        // Without a session, a malformed Authorization header makes the refusal's OAuth2 check throw: the
        // filter answers 401 with the exception's message.
        [Fact]
        public void MalformedAuthorizationHeaderIsUnauthorized()
        {
            using (var host = new Host())
            {
                var response = Get(host, UserAction, header: "a b c, d");
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.Contains("a b c, d", response.Content.ReadAsStringAsync().Result);
            }
        }

        // XSRF: the filter's XSRF check is switched off (XSRFManager), so a session request with a
        // wrong X-XSRF-TOKEN still passes.
        [Fact]
        public void SessionRequestWithWrongXsrfTokenPasses()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var request = new HttpRequestMessage(HttpMethod.Get, UserAction);
                request.Headers.Add("X-XSRF-TOKEN", "wrong-token");
                Assert.Equal(HttpStatusCode.OK, host.Client.SendAsync(request).Result.StatusCode);
            }
        }
    }
}
