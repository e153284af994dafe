using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// Sign-in and sign-out through the program's routes: password sign-in, federated and
    /// OAuth2 sign-in, account self-service, the OAuth2 server and its client, SAML2, WS-Federation, DRT.
    /// </summary>
    public class AuthenticationTests
    {
        private const string AdminGuid = "6d2b1c1e-0001-4a52-9d4e-1f1a2b3c4d01";
        private const string JdoeGuid = "6d2b1c1e-0002-4a52-9d4e-1f1a2b3c4d02";
        private const string TestClientCallback = "http://localhost/oauth2/callback";

        /// <summary>An access token of the seeded client test-client for a seed user (password grant).</summary>
        internal static string Token(Host host, string scope, string user = "admin", string password = "admin123")
        {
            var response = host.PostForm("oauth2/server/token", ("grant_type", "password"), ("client_id", "test-client"),
                ("client_secret", "test-secret"), ("domain", "domain"), ("username", user), ("password", password), ("scope", scope));
            var token = (string)Host.Json(response)["access_token"];
            Assert.False(string.IsNullOrEmpty(token), "no token: " + response.Content.ReadAsStringAsync().Result);
            return token;
        }

        /// <summary>Starts an authorization-code request of test-client; returns its internal state.</summary>
        private static string Authorize(Host host, string state, bool sso = false)
        {
            var response = host.Get("oauth2/server/authorize?response_type=code&client_id=test-client&scope=Api&state=" + state
                + "&redirect_uri=" + Uri.EscapeDataString(TestClientCallback) + (sso ? "&sso=true" : ""));
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            return response.Headers.Location.ToString();
        }

        // R08: the login page's configuration follows the session; a password sign-in opens it and
        // names the user (identity, QR code with the user).
        [Fact]
        public void PasswordSignInOpensSessionSeenByConfigAndIdentity()
        {
            using (var host = new Host())
            {
                var before = host.GetJson("api/Authentication/PrirenorConfig");
                Assert.False((bool)before["isAuthenticated"]);
                Assert.Equal("Multiple", (string)before["authenticationType"]);

                var signIn = host.SignIn("jdoe", "secret");
                Assert.Equal(2, (int)signIn["idUser"]);
                Assert.False(string.IsNullOrEmpty((string)signIn["xsrfToken"]));

                var after = host.GetJson("api/Authentication/PrirenorConfig");
                Assert.True((bool)after["isAuthenticated"]);
                Assert.Equal("domain\\jdoe", (string)after["userName"]);
                Assert.Equal(JdoeGuid, (string)host.GetJson("api/Authentication/UserIdentity")["userIdentity"]);
            }
        }

        // R08: the previous login date is the sign-in before the current one; after a first sign-in
        // there is none (on the seed user returner).
        [Fact]
        public void PreviousLoginDateIsTheSignInBeforeTheCurrentOne()
        {
            using (var first = new Host())
            using (var second = new Host())
            {
                first.SignIn("returner", "Return123");
                var none = first.Get("api/Authentication/User/PreviousLoginDate");
                Assert.Equal("NoPreviousLoginFoundException", (string)Host.Json(none)["type"]);
                var between = DateTime.Now;
                second.SignIn("returner", "Return123");
                Assert.True((DateTime)second.GetJson("api/Authentication/User/PreviousLoginDate") <= between);
            }
        }

        // R08: refused sign-ins answer isAuthenticate false with the reason; a wrong password is refused
        // (the right one afterwards clears the failure count, so no test locks the user).
        [Theory]
        [InlineData("admin", "wrong-password", "invalid_credentials")]
        [InlineData("nobody", "x", "invalid_credentials")]
        [InlineData("locked", "locked1", "user_disabled")]
        public void SignInIsRefused(string user, string password, string error)
        {
            using (var host = new Host())
            {
                var body = Host.Json(host.PostForm("api/Authentication/User", ("domain", "domain"), ("user", user), ("password", password)));
                Assert.False((bool)body["isAuthenticate"]);
                Assert.Equal(error, (string)body["error"]);
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get("rest/Authorization/MenuAuthorization").StatusCode);
                if (user == "admin")
                {
                    host.SignIn();
                }
            }
        }

        // R08: the controller's own check turns away credentials with markup before the service sees them.
        [Fact]
        public void SignInWithMarkupInUserNameIsBadRequest()
        {
            using (var host = new Host())
            {
                var response = host.PostForm("api/Authentication/User", ("domain", "domain"), ("user", "<script>"), ("password", "x"));
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            }
        }

        // R08: a verification code is only taken while a sign-in waits for one (MFA is off here).
        [Fact]
        public void VerificationCodeWithoutPendingSignInIsRefused()
        {
            using (var host = new Host())
            {
                var body = Host.Json(host.PostForm("api/Authentication/User/ValidateCode", ("verificationCode", "123456")));
                Assert.False((bool)body["isAuthenticate"]);
                Assert.Equal("invalid_session", (string)body["error"]);
            }
        }

        // R09: the federated login URL carries the state asked for; a sync token (an access token of
        // the authorization server) opens a session for its user.
        [Fact]
        public void SyncTokenOpensSessionOfTokenUser()
        {
            using (var host = new Host())
            {
                var url = (string)host.GetJson("api/Authentication/FederateLoginUrl?state=st-r09")["federateLoginUrl"];
                Assert.Contains("state=st-r09", url);

                var token = Token(host, "Api", "jdoe", "secret");
                var body = Host.Json(host.PostForm("api/Authentication/OAuth2/AuthenticateWithSyncToken", ("syncToken", token)));
                Assert.True((bool)body["isAuthenticate"]);
                Assert.Equal("domain\\jdoe", (string)body["domainAndUsername"]);
                Assert.Equal(JdoeGuid, (string)host.GetJson("api/Authentication/UserIdentity")["userIdentity"]);
            }
        }

        // R09 + R50: authorization code flow: authorize, sign in on the identity provider's login page,
        // the approval page hands the code to the client, the token endpoint exchanges it.
        [Fact]
        public void AuthorizationCodeFlowIssuesTokenForSignedInUser()
        {
            using (var host = new Host())
            {
                var location = Authorize(host, "st-r50");
                var internalState = Regex.Match(location, "oAuth2InternalState=([0-9a-f]+)").Groups[1].Value;
                Assert.NotEqual("", internalState);

                var login = Host.Json(host.PostForm("api/Authentication/OAuth2/IdentityProvider/Server/LoginPage",
                    ("domain", "domain"), ("user", "jdoe"), ("password", "secret"), ("oAuth2InternalState", internalState)));
                Assert.True((bool)login["isAuthenticate"]);

                var approval = host.Get("oauth2/server/approval?oAuth2InternalState=" + internalState).Content.ReadAsStringAsync().Result;
                var code = Regex.Match(approval, "code=([0-9a-f]+)&amp;state=st-r50").Groups[1].Value;
                Assert.NotEqual("", code);

                var token = Host.Json(host.PostForm("oauth2/server/token", ("grant_type", "authorization_code"), ("client_id", "test-client"),
                    ("client_secret", "test-secret"), ("code", code), ("redirect_uri", TestClientCallback)));
                var isValid = TokenInfo(host, (string)token["access_token"]);
                Assert.True((bool)isValid["isValid"]);
                Assert.Equal("jdoe", (string)isValid["userName"]);
            }
        }

        private static JToken TokenInfo(Host host, string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "oauth2/server/token/isValid");
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            return Host.Json(host.Client.SendAsync(request).Result);
        }

        // R50: the password grant issues a token with the scope asked for, which token/isValid reads back.
        [Fact]
        public void PasswordGrantTokenIsValid()
        {
            using (var host = new Host())
            {
                var info = TokenInfo(host, Token(host, "ReadOData"));
                Assert.True((bool)info["isValid"]);
                Assert.Equal("admin", (string)info["userName"]);
                Assert.Equal("ReadOData", (string)info["scope"]);
            }
        }

        // R50: the token endpoint's refusals, with no token: a wrong client secret is 401 with a Basic
        // challenge; a wrong user password and a scope the client may not have answer 200 with the error.
        [Theory]
        [InlineData("bad-secret", "admin123", "Api", "invalid_client", HttpStatusCode.Unauthorized)]
        [InlineData("test-secret", "wrong-password", "Api", "invalid_grant", HttpStatusCode.OK)]
        [InlineData("test-secret", "admin123", "Content", "_scope", HttpStatusCode.OK)]
        public void TokenRequestIsRefused(string secret, string password, string scope, string error, HttpStatusCode status)
        {
            using (var host = new Host())
            {
                var response = host.PostForm("oauth2/server/token", ("grant_type", "password"), ("client_id", "test-client"),
                    ("client_secret", secret), ("domain", "domain"), ("username", "admin"), ("password", password), ("scope", scope));
                var body = Host.Json(response);
                Assert.EndsWith(error, (string)body["error"]);
                Assert.Null(body["access_token"]);
                Assert.Equal(status, response.StatusCode);
                if (status == HttpStatusCode.Unauthorized)
                {
                    Assert.Equal("Basic", response.Headers.WwwAuthenticate.Single().Scheme);
                }
            }
        }

        // R49: the OAuth2 client callback exchanges a code of its identity provider (this server, as
        // test-client) for a session of the user and sends the browser to the application.
        [Fact]
        public void ClientCallbackExchangesCodeForSession()
        {
            string code;
            using (var idp = new Host())
            {
                idp.SignIn("jdoe", "secret");
                var callback = Authorize(idp, "st-r49", sso: true);
                code = Regex.Match(callback, "code=([0-9a-f]+)").Groups[1].Value;
                Assert.StartsWith(TestClientCallback, callback);
            }
            using (var client = new Host())
            {
                var response = client.Get("oauth2/client/callback?code=" + code + "&state=st-r49");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.DoesNotContain("error=", response.Headers.Location.ToString());
                Assert.Equal(JdoeGuid, (string)client.GetJson("api/Authentication/UserIdentity")["userIdentity"]);
            }
        }

        // R49: an error from the identity provider, or a code it never issued, ends on the error page.
        [Theory]
        [InlineData("oauth2/client/callback?error=access_denied&state=st-e1", "access_denied")]
        [InlineData("oauth2/client/callback?code=not-a-code&state=st-e2", "invalid_grant")]
        public void ClientCallbackErrorGoesToErrorPage(string path, string error)
        {
            using (var host = new Host())
            {
                var response = host.Get(path);
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Contains("error=" + error, response.Headers.Location.ToString());
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get("rest/Authorization/MenuAuthorization").StatusCode);
            }
        }

        // R10: logout ends the session it names; a second logout finds none.
        [Fact]
        public void LogoutEndsSession()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var first = Host.Json(host.PostForm("rest/Authentication/logout"));
                Assert.True((bool)first["logout"]);
                Assert.Equal("domain\\admin", (string)first["userName"]);
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get("rest/Authorization/MenuAuthorization").StatusCode);
                Assert.False((bool)Host.Json(host.PostForm("rest/Authentication/logout"))["logout"]);
            }
        }

        // R10: a password change takes the current password, and only the new one signs in afterwards
        // (on the seed user renewer, whose password is changed back).
        [Fact]
        public void ChangePasswordReplacesPassword()
        {
            using (var host = new Host())
            {
                const string login = "renewer";
                bool Change(string current, string newPassword) => (bool)Host.Json(host.PostForm("rest/Authentication/ChangePassword", ("domain", "domain"),
                    ("user", login), ("password", current), ("newPassword", newPassword), ("passwordConfirmation", newPassword)))["success"];
                Assert.False(Change("not-it", "second-pass"));
                Assert.True(Change("Renew1234", "second-pass"));

                Assert.Throws<InvalidOperationException>(() => host.SignIn(login, "Renew1234"));
                Assert.Equal("domain\\" + login, (string)host.SignIn(login, "second-pass")["domainAndUsername"]);
                Assert.True(Change("second-pass", "Renew1234"));
            }
        }

        // R10: five wrong passwords lock a user (then even the right one is refused); unlock with the
        // password opens sign-in again (on the seed user locker).
        [Fact]
        public void WrongPasswordsLockUserAndUnlockReopensSignIn()
        {
            using (var host = new Host())
            {
                const string login = "locker";
                JToken SignIn(string password) => Host.Json(host.PostForm("api/Authentication/User", ("domain", "domain"), ("user", login), ("password", password)));
                for (var i = 0; i < 5; i++)
                {
                    Assert.Equal("invalid_credentials", (string)SignIn("wrong")["error"]);
                }
                Assert.Equal("user_locked", (string)SignIn("Unlock123")["error"]);

                var unlock = Host.Json(host.PostForm("rest/Authentication/Unlock", ("domain", "domain"), ("user", login), ("password", "Unlock123"), ("observation", "test")));
                Assert.True((bool)unlock["success"]);
                Assert.True((bool)SignIn("Unlock123")["isAuthenticate"]);
            }
        }

        // R25: anonymous DRT configuration answers whether OAuth keys are configured, as a boolean only.
        [Fact]
        public void DrtConfigurationAnswersBooleanAnonymously()
        {
            using (var host = new Host())
            {
                var body = (JObject)host.GetJson("api/DRT/Configuration");
                Assert.Equal(JTokenType.Boolean, body["hasOAuthConfiguration"].Type);
                Assert.False((bool)body["hasOAuthConfiguration"]);
                Assert.Single(body.Properties());
            }
        }

        // R52: a SAML2 assertion signs in an enabled user of the federated domain "partner" (refused:
        // disabled, unknown, and users of the password domain); single logout from the identity
        // provider ends the session; the SP metadata is the federated domain's.
        [Fact]
        public void Saml2SignsInPartnerUserAndLogoutEndsSession()
        {
            using (var host = new Host())
            {
                HttpResponseMessage Assertion(string user) => host.PostForm("saml2/assertionConsumer", ("SAMLResponse", Convert.ToBase64String(
                    System.Text.Encoding.UTF8.GetBytes("<Response><Assertion ID=\"a1\"><NameID>" + user + "</NameID></Assertion></Response>"))));
                foreach (var refused in new[] { "partner\\gone", "partner\\nobody", "domain\\jdoe" })
                {
                    Assert.Contains("error=invalid_user", Assertion(refused).Headers.Location.ToString());
                }
                Assert.Equal(HttpStatusCode.Found, Assertion("partner\\fed").StatusCode);
                Assert.Equal("partner\\fed", (string)host.GetJson("api/Authentication/PrirenorConfig")["userName"]);

                var logout = host.Get("saml2/logout");
                Assert.Equal(HttpStatusCode.Found, logout.StatusCode);
                Assert.Equal(Host.BaseAddress, logout.Headers.Location);
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get("rest/Authorization/MenuAuthorization").StatusCode);

                Assert.Contains("saml2/assertionConsumer", Host.Text(host.Get("saml2/metadata.xml/partner")));
                Assert.Contains("error=saml2_configuration_not_found", host.Get("saml2/metadata.xml/domain").Headers.Location.ToString());
            }
        }

        // R86: a WS-Federation assertion signs in an enabled user of the federated domain "partner" (a
        // disabled one is refused); logout ends the session, and says there was none the second time.
        [Fact]
        public void WsFedSignsInPartnerUserAndLogoutEndsSession()
        {
            using (var host = new Host())
            {
                HttpResponseMessage Assertion(string user) => host.PostForm("wsfed/assertionConsumer", ("wresult", "<t><NameIdentifier>" + user + "</NameIdentifier></t>"));
                Assert.Contains("error=invalid_user", Assertion("partner\\gone").Headers.Location.ToString());
                Assert.Equal(HttpStatusCode.Found, Assertion("partner\\fed").StatusCode);

                var first = host.GetJson("wsfed/logout");
                Assert.True((bool)first["logout"]);
                Assert.Equal("partner\\fed", (string)first["userName"]);
                Assert.False((bool)host.GetJson("wsfed/logout")["logout"]);
            }
        }

        // R51: an administrator creates a client application, reads it back, rotates its keys (the
        // old keys stop issuing tokens); a user without ManageOAuth2 is refused.
        [Fact]
        public void OAuth2ApplicationCreateReadAndRotateKeys()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var name = "App " + Guid.NewGuid().ToString("N").Substring(0, 8);
                var created = Host.Json(host.PostJson("oauth2/server/application", new
                {
                    name, description = "test", authorization_grant_type = "client_credentials", redirect_uri = "http://localhost/cb",
                    default_userDomain = "domain", default_userName = "jdoe", allowed_scope = "Api"
                }))["data"];
                var id = (string)created["id"];
                string clientId = (string)created["client_id"], secret = (string)created["client_secret"];

                Assert.Equal(name, (string)host.GetJson("oauth2/server/application/id/" + id)["data"]["Name"]);
                (string, string)[] Grant(string cid, string cs) => new[] { ("grant_type", "client_credentials"), ("client_id", cid), ("client_secret", cs) };
                Assert.NotNull((string)Host.Json(host.PostForm("oauth2/server/token", Grant(clientId, secret)))["access_token"]);

                var rotated = Host.Json(host.Client.PutAsync("oauth2/server/application/" + id + "/updateClientSecretKeys",
                    new StringContent(new JObject { ["client_id"] = clientId, ["client_secret"] = secret }.ToString(), System.Text.Encoding.UTF8, "application/json")).Result)["data"];
                Assert.NotEqual(secret, (string)rotated["ClientSecret"]);
                Assert.Equal("invalid_client", (string)Host.Json(host.PostForm("oauth2/server/token", Grant(clientId, secret)))["error"]);
                Assert.NotNull((string)Host.Json(host.PostForm("oauth2/server/token", Grant((string)rotated["ClientId"], (string)rotated["ClientSecret"])))["access_token"]);
            }
            using (var seller = new Host())
            {
                seller.SignIn("jdoe", "secret");
                Assert.Equal(HttpStatusCode.Forbidden, seller.Get("oauth2/server/application").StatusCode);
                Assert.Equal(HttpStatusCode.Forbidden, seller.Get("oauth2/server/application/name/Test%20client").StatusCode);
            }
        }
    }
}
