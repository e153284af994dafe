using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>Reading the WebForms pages' HTML.</summary>
    internal static class WebPage
    {
        /// <summary>GETs the page and checks its status; its HTML.</summary>
        public static string Open(Host host, string path, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var response = host.Get(path);
            var html = Host.Text(response);
            Assert.True(expected == response.StatusCode, path + ": " + (int)response.StatusCode + " " + html);
            return html;
        }

        /// <summary>The text of the element of that id (a label renders as a span).</summary>
        public static string Label(string html, string id)
        {
            var match = Regex.Match(html, "<(span|div|p|h[1-6])[^>]*\\bid=\"" + Regex.Escape(id) + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
            Assert.True(match.Success, "No element " + id + " in: " + html);
            return WebUtility.HtmlDecode(Regex.Replace(match.Groups[2].Value, "<[^>]+>", "")).Trim();
        }

        /// <summary>The data rows of the (first) table of that class or id, each as its cells' text.</summary>
        public static List<string[]> Rows(string html, string table)
        {
            var match = Regex.Match(html, "<table[^>]*\\b(class|id)=\"" + Regex.Escape(table) + "\"[^>]*>(.*?)</table>", RegexOptions.Singleline);
            Assert.True(match.Success, "No table " + table + " in: " + html);
            return Regex.Matches(match.Groups[2].Value, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(tr => Regex.Matches(tr.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(td => WebUtility.HtmlDecode(Regex.Replace(td.Groups[1].Value, "<[^>]+>", "")).Trim()).ToArray())
                .Where(cells => cells.Length > 0).ToList();
        }

        /// <summary>Where a redirect goes (path and query).</summary>
        public static string Location(HttpResponseMessage response)
        {
            Assert.True(response.StatusCode == HttpStatusCode.Found, (int)response.StatusCode + " " + Host.Text(response));
            return new Uri(Host.BaseAddress, response.Headers.Location).PathAndQuery;
        }

        /// <summary>Posts the user's credentials to a sign-in page (a postback of its form).</summary>
        public static HttpResponseMessage SignIn(Host host, string page, string user, string password) =>
            host.PostBack(page, new[] { ("domain", "domain"), ("user", user), ("password", password) });

        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
    }

    /// <summary>
    /// The start, sign-in, error and work-portal pages, through the started program: a browser
    /// signs in on App/Inicio/Login.aspx, lands on /_default.aspx with its menu (WorkPortal/WPMainMenu.ascx)
    /// and signs out on App/Inicio/LogOff.aspx.
    /// </summary>
    public class StartPagesTests
    {
        private const string Login = "App/Inicio/Login.aspx";

        // P73: a page asked for without a session sends the browser to the login page with its URL;
        // signing in there goes back to that URL when it is a path of this site, else to the start page.
        [Theory]
        [InlineData("App/Admin/Encrypt.aspx", null, "/App/Admin/Encrypt.aspx")]
        [InlineData(null, "http://evil.example/", "/_default.aspx")]
        [InlineData(null, null, "/_default.aspx")]
        public void LoginPageSignsInAndGoesOnToTheReturnUrl(string asked, string returnUrl, string landing)
        {
            using (var host = new Host())
            {
                var page = Login + (returnUrl == null ? "" : "?ReturnUrl=" + Uri.EscapeDataString(returnUrl));
                if (asked != null)
                {
                    page = WebPage.Location(host.Get(asked)).TrimStart('/');
                    Assert.Equal(Login + "?ReturnUrl=%2f" + asked.Replace("/", "%2f"), page);
                }
                Assert.Equal(landing, WebPage.Location(WebPage.SignIn(host, page, "admin", "admin123")));
                Assert.Equal(HttpStatusCode.OK, host.Get(landing.TrimStart('/')).StatusCode);
            }
        }

        // P73: a refused sign-in stays on the login page with the reason and opens no session.
        [Theory]
        [InlineData("nobody", "x", "The user name or password is not valid.")]
        [InlineData("locked", "locked1", "The user is disabled.")]
        public void LoginPageShowsWhySignInIsRefused(string user, string password, string message)
        {
            using (var host = new Host())
            {
                var response = WebPage.SignIn(host, Login, user, password);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(message, WebPage.Label(Host.Text(response), "Label1"));
                Assert.Equal(HttpStatusCode.Found, host.Get("_default.aspx").StatusCode);
            }
        }

        // P01, P112: /_default.aspx names the user, frames ?FrameURL (else the start page) and holds the
        // main menu, whose blocks (and MainMenuWidth) follow the user's page permissions, in the user's
        // language (jdoe: es-CO).
        [Theory]
        [InlineData("admin", "admin123", "Ada Admin", 434, true, "Recent cases")]
        [InlineData("jdoe", "secret", "John Doe", 334, false, "Casos recientes")]
        public void DefaultPageShowsTheMenuTheUserMayUse(string user, string password, string fullName, int width, bool admin, string recentCases)
        {
            using (var host = new Host())
            {
                WebPage.SignIn(host, Login, user, password);
                var html = WebPage.Open(host, "_default.aspx");
                Assert.Equal(fullName, Regex.Match(html, "<span class=\"user\">([^<]*)</span>").Groups[1].Value);
                Assert.Contains("style=\"width:" + width + "px\"", html);
                Assert.Contains("data-user=\"" + user + "\"", html);
                Assert.Contains("id=\"menuMyCases\"", html);
                Assert.Contains("<span class=\"MenuDisplayName\">" + recentCases + "</span>", html);
                Assert.Equal(admin, html.Contains("id=\"menuAdmin\""));
                Assert.Equal(admin, html.Contains("href=\"/App/Admin/ListUsers.aspx\""));
                Assert.Equal(admin, html.Contains("<span class=\"MenuDisplayName\">Licences (development only)</span>"));
                Assert.Contains("src=\"App/Inicio/Inicio.aspx\"", html);
                Assert.Contains("src=\"App/Admin/Encrypt.aspx\"", WebPage.Open(host, "_default.aspx?FrameURL=App%2FAdmin%2FEncrypt.aspx"));
            }
        }

        // P01: the start pages on CDefaultPage are for signed-in users; the smartphone and mobility pages
        // are plain pages. defaultNew and defaultPrirenor name the "release" environment.
        [Theory]
        [InlineData("defaultNew.aspx", true, true)]
        [InlineData("defaultPrirenor.aspx", true, true)]
        [InlineData("defaultRelease.aspx", true, false)]
        [InlineData("defaultipad.aspx", true, false)]
        [InlineData("DefaultDebug.aspx", true, false)]
        [InlineData("defaultsmartphone.aspx", false, false)]
        [InlineData("mobility.aspx", false, false)]
        public void StartPageVariantsOpenForTheirUsers(string page, bool needsSession, bool release)
        {
            using (var host = new Host())
            {
                var anonymous = host.Get(page);
                if (needsSession)
                {
                    Assert.Equal("/" + Login + "?ReturnUrl=%2f" + page, WebPage.Location(anonymous));
                }
                else
                {
                    Assert.Equal(HttpStatusCode.OK, anonymous.StatusCode);
                }
                host.SignIn("jdoe", "secret");
                var html = WebPage.Open(host, page);
                Assert.Contains("name=\"BAMainFrame\"", html);
                Assert.Equal(release, html.Contains("Environment: release"));
            }
        }

        // P01: a start page whose database version can't be read or isn't supported (here: the test
        // process, which has no DSNDB) sends the browser to ErrorMessage.aspx?idError=1002.
        [Theory]
        [InlineData(typeof(PrivaTo._default))]
        [InlineData(typeof(PrivaTo.defaultNew))]
        [InlineData(typeof(PrivaTo.defaultPrirenor))]
        [InlineData(typeof(PrivaTo.defaultRelease))]
        [InlineData(typeof(PrivaTo.defaultipad))]
        [InlineData(typeof(PrivaTo.DefaultDebug))]
        [InlineData(typeof(PrivaTo.defaultSmartphone))]
        [InlineData(typeof(PrivaTo.mobility))]
        public void StartPagesSendAnUnsupportedDatabaseToErrorMessage1002(Type page)
        {
            var response = LoadOutsideHost(page);
            Assert.Equal(302, response.StatusCode);
            Assert.EndsWith("ErrorMessage.aspx?idError=1002", response.RedirectLocation);
        }

        /// <summary>
        /// Runs the page's Page_Load in this process on a request of its own (outside a web host a page
        /// can't be constructed: an uninitialized one gets the request, response and application state).
        /// </summary>
        private static System.Web.HttpResponse LoadOutsideHost(Type page)
        {
            if (AppDomain.CurrentDomain.GetData(".appVPath") == null)
            {
                // Where System.Web finds the application (its configuration).
                AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
            }
            var context = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://localhost/" + page.Name + ".aspx", ""), new System.Web.HttpResponse(new System.IO.StringWriter()));
            var instance = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(page);
            const System.Reflection.BindingFlags members = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            foreach (var field in typeof(System.Web.UI.Page).GetFields(members))
            {
                var value = field.FieldType == typeof(System.Web.HttpContext) ? context : field.FieldType == typeof(System.Web.HttpRequest) ? context.Request
                    : field.FieldType == typeof(System.Web.HttpResponse) ? (object)context.Response
                    : field.FieldType == typeof(System.Web.HttpApplicationState) ? Activator.CreateInstance(field.FieldType, true) : null;
                if (value != null)
                {
                    field.SetValue(instance, value);
                }
            }
            page.GetMethod("Page_Load", members).Invoke(instance, new object[] { null, EventArgs.Empty });
            return context.Response;
        }

        // P72: LogOff ends the session it is given (the start page asks for a sign-in again) and says so.
        [Fact]
        public void LogOffEndsTheSession()
        {
            using (var host = new Host())
            {
                WebPage.SignIn(host, Login, "jdoe", "secret");
                Assert.Equal(HttpStatusCode.OK, host.Get("_default.aspx").StatusCode);
                Assert.Contains("You have signed out. (domain\\jdoe)", WebPage.Open(host, "App/Inicio/LogOff.aspx"));
                Assert.StartsWith("/" + Login, WebPage.Location(host.Get("_default.aspx")));
                Assert.Contains("There is no session to end.", WebPage.Open(host, "App/Inicio/LogOff.aspx"));
            }
        }

        // P02, P109, P111, P70: the work-portal frames need a session.
        [Theory]
        [InlineData("verticalMenu.aspx")]
        [InlineData("WorkPortal/WPFrameHeader.aspx?Frame=BATree")]
        [InlineData("WorkPortal/WPLocationFrame.aspx")]
        [InlineData("App/Inicio/Inicio.aspx")]
        public void WorkPortalFramesSendAnonymousUsersToLogin(string page)
        {
            using (var host = new Host())
            {
                Assert.Equal("/" + Login + "?ReturnUrl=/" + page, Uri.UnescapeDataString(WebPage.Location(host.Get(page))));
            }
        }

        // P02, P111: the vertical menu names the signed-in user; the location frame drops the user's
        // last location and says so.
        [Fact]
        public void VerticalMenuAndLocationFrameServeTheSignedInUser()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                Assert.Equal("John Doe", Regex.Match(WebPage.Open(host, "verticalMenu.aspx"), "<p class=\"user\">([^<]*)</p>").Groups[1].Value);
                Assert.Contains("The last used location was refreshed.", WebPage.Open(host, "WorkPortal/WPLocationFrame.aspx"));
            }
        }

        // P109: the frame header's title is the resource text of the frame asked for (none for others),
        // in the user's language (jdoe: es-CO; English where there is no Spanish text).
        [Theory]
        [InlineData("BATree", "Casos")]
        [InlineData("BASearch", "Search cases")]
        [InlineData("BACaseSummary", "Resumen del caso")]
        [InlineData("Other", "")]
        public void FrameHeaderTitlesTheFrame(string frame, string title)
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                var html = WebPage.Open(host, "WorkPortal/WPFrameHeader.aspx?Frame=" + frame);
                Assert.Equal(title, Regex.Match(html, "<div class=\"frameHeader\" data-frame=\"" + frame + "\">([^<]*)</div>").Groups[1].Value);
            }
        }

        // P03: the loader writes the business-policy tree fragment of the node asked for.
        [Theory]
        [InlineData("root", "0", "<li data-node-type=\"policy\" data-node-id=\"1\">")]
        [InlineData("policy", "1", "<li data-node-type=\"item\" data-item-type=\"Rule\" data-node-id=\"1.2\">Big order</li>")]
        [InlineData("item", "1.1", "<li data-node-type=\"condition\">condition: Amount &gt; 0</li>")]
        public void BusinessPoliciesLoaderWritesTheNodesChildren(string nodeType, string nodeId, string child)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var html = WebPage.Open(host, "BusinessPoliciesLoader.aspx?nodeType=" + nodeType + "&nodeId=" + nodeId);
                Assert.StartsWith("<ul class=\"policyTree\" data-node-type=\"" + nodeType + "\">", html);
                Assert.Contains(child, html);
            }
        }

        // P03: without a valid session the loader redirects to the login page and writes no tree.
        [Fact]
        public void BusinessPoliciesLoaderSendsAnonymousUsersToLogin()
        {
            using (var host = new Host())
            {
                var response = host.Get("BusinessPoliciesLoader.aspx?nodeType=root&nodeId=0");
                Assert.StartsWith("/" + Login + "?ReturnUrl=", WebPage.Location(response));
                Assert.DoesNotContain("policyTree", Host.Text(response));
            }
        }

        // P04: the claims page shows the request's user and whether it is authenticated (no claims
        // for a password sign-in).
        [Theory]
        [InlineData(true, "domain\\jdoe", "True")]
        [InlineData(false, "", "False")]
        public void ClaimsTestShowsTheRequestsIdentity(bool signedIn, string user, string authenticated)
        {
            using (var host = new Host())
            {
                if (signedIn)
                {
                    host.SignIn("jdoe", "secret");
                }
                var html = WebPage.Open(host, "ClaimsTest.aspx");
                Assert.Equal(user, WebPage.Label(html, "lblUserName"));
                Assert.Equal(authenticated, WebPage.Label(html, "lblStatus"));
                Assert.DoesNotContain("dgrClaims", html);
            }
        }

        // P04: a federated sign-in's identity is a claims identity: the page lists its name, e-mail and roles.
        [Fact]
        public void ClaimsTestListsTheClaimsOfAFederatedSignIn()
        {
            using (var host = new Host())
            {
                host.PostForm("wsfed/assertionConsumer", ("wresult", "<t><NameIdentifier>partner\\fed</NameIdentifier></t>"));
                var html = WebPage.Open(host, "ClaimsTest.aspx");
                Assert.Equal("partner\\fed", WebPage.Label(html, "lblUserName"));
                Assert.Contains("<td>fed@partner.test</td>", html);
                Assert.Contains("<td>http://schemas.microsoft.com/ws/2008/06/identity/claims/role</td><td>Partner</td>", html);
            }
        }

        // P05: the ECM error pages show ?ErrorMessage as its resource text when it is a resource key,
        // else encoded, and the application's error title when there is none.
        [Theory]
        [InlineData("ECMSimpleError.aspx", "AppErrorTitle", "The application met an error.")]
        [InlineData("ECMSimpleError.aspx", "<b>disk full</b>", "&lt;b&gt;disk full&lt;/b&gt;")]
        [InlineData("ECMSimpleError.aspx", null, "The application met an error.")]
        [InlineData("ECMError.aspx", "ErrorMessage_1002", "The database version is not supported.")]
        [InlineData("ECMError.aspx", "<b>disk full</b>", "&lt;b&gt;disk full&lt;/b&gt;")]
        [InlineData("ECMError.aspx", null, "The application met an error.")]
        public void EcmErrorPagesChooseTheMessage(string page, string message, string shown)
        {
            using (var host = new Host())
            {
                var html = WebPage.Open(host, page + (message == null ? "" : "?ErrorMessage=" + Uri.EscapeDataString(message)));
                Assert.Matches("<(span id=\"lblMessage\"|p class=\"ecmError\")>" + Regex.Escape(shown) + "</", html);
            }
        }

        // P06: the error-message page shows the message of ?idError (1002: the database version that the
        // start pages refuse).
        [Theory]
        [InlineData("1002", "The database version is not supported.")]
        [InlineData("7", "Error 7.")]
        public void ErrorMessagePageShowsTheMessageOfTheError(string idError, string message)
        {
            using (var host = new Host())
            {
                var html = WebPage.Open(host, "ErrorMessage.aspx?idError=" + idError);
                Assert.Contains("<p class=\"errorMessage\" data-error=\"" + idError + "\">" + message + "</p>", html);
            }
        }

        // P07: the error page shows the message it is given, with the title and the way back.
        [Fact]
        public void ErrorPageShowsTheErrorsMessage()
        {
            using (var host = new Host())
            {
                var html = WebPage.Open(host, "error.aspx?ErrorMessage=" + Uri.EscapeDataString("Disk <full>"));
                Assert.Equal("The application met an error.", WebPage.Label(html, "CLabel2"));
                Assert.Equal("Disk <full>", WebPage.Label(html, "CLabel3"));
                Assert.DoesNotContain("Disk <full>", html);
                Assert.Equal("Go back to the start page.", WebPage.Label(html, "CLabel5"));
            }
        }

        // P08: the administrator's login lands on the administration home; it turns away (and signs out
        // again) a user who may not open the Admin page.
        [Theory]
        [InlineData("admin", "admin123", true)]
        [InlineData("jdoe", "secret", false)]
        public void AdminLoginAdmitsAdministratorsOnly(string user, string password, bool admitted)
        {
            using (var host = new Host())
            {
                var response = WebPage.SignIn(host, "Admin/Login.aspx", user, password);
                if (admitted)
                {
                    Assert.Equal("/App/Admin/_default.aspx", WebPage.Location(response));
                    Assert.Equal(HttpStatusCode.OK, host.Get("App/Admin/_default.aspx").StatusCode);
                }
                else
                {
                    Assert.Equal("The user is not an administrator.", WebPage.Label(Host.Text(response), "Label1"));
                    Assert.Equal(HttpStatusCode.Found, host.Get("App/Inicio/Inicio.aspx").StatusCode);
                }
            }
        }

        // P74: the quick (mobile) login signs in and lands on the smartphone start page.
        [Fact]
        public void QuickLoginLandsOnTheSmartphonePage()
        {
            using (var host = new Host())
            {
                Assert.Equal("/defaultsmartphone.aspx", WebPage.Location(WebPage.SignIn(host, "App/Inicio/QuickLogin.aspx", "jdoe", "secret")));
                Assert.Equal("domain\\jdoe", WebPage.Label(WebPage.Open(host, "App/Inicio/Inicio.aspx"), "CLabel2"));
            }
        }

        // P70: the start page tells the user (the seed user member) who they are and what waits for them.
        [Fact]
        public void InicioShowsTheUsersSummary()
        {
            using (var host = new Host())
            {
                WebPage.SignIn(host, Login, "member", "Member123");
                var html = WebPage.Open(host, "App/Inicio/Inicio.aspx");
                Assert.Equal("Welcome, Mia Member", WebPage.Label(html, "CLabel1"));
                Assert.Equal("domain\\member", WebPage.Label(html, "CLabel2"));
                Assert.Equal("member@mail.test", WebPage.Label(html, "CLabel3"));
                Assert.Equal("Pending activities: 0", WebPage.Label(html, "CLabel4"));
                Assert.Equal("Open cases you created: 0", WebPage.Label(html, "CLabel5"));
                Assert.StartsWith("Last sign-in: " + DateTime.Now.ToString("yyyy-MM-dd"), WebPage.Label(html, "CLabel6"));
            }
        }

        // P68: the user (the seed user changer) changes the password: the old one no longer signs in,
        // the new one does (and changes it back).
        [Fact]
        public void ChangeAccountPasswordReplacesThePassword()
        {
            using (var host = new Host())
            {
                string Change(string password, string newPassword) => WebPage.Label(Host.Text(host.PostBack("App/Inicio/ChangeAccountPassword.aspx", new[]
                {
                    ("domain", "domain"), ("user", "changer"), ("password", password), ("newPassword", newPassword), ("confirmPassword", newPassword)
                })), "Label1");
                Assert.Equal("The password was changed.", Change("Change123", "After1234"));
                Assert.Equal(HttpStatusCode.OK, WebPage.SignIn(host, Login, "changer", "Change123").StatusCode);
                Assert.Equal("/_default.aspx", WebPage.Location(WebPage.SignIn(host, Login, "changer", "After1234")));
                Assert.Equal("The password was changed.", Change("After1234", "Change123"));
            }
        }

        // P68: the change is refused when the confirmation differs, the new password is short or the
        // current one is wrong (jdoe keeps the password).
        [Theory]
        [InlineData("secret", "Other1234", "Other9999", "The new password and its confirmation differ.")]
        [InlineData("secret", "abc", "abc", "The new password must have at least 6 characters.")]
        [InlineData("Wrong123", "Other1234", "Other1234", "The user name or password is not valid.")]
        public void ChangeAccountPasswordRefusesBadInput(string current, string newPassword, string confirm, string message)
        {
            using (var host = new Host())
            {
                var html = Host.Text(host.PostBack("App/Inicio/ChangeAccountPassword.aspx", new[]
                {
                    ("domain", "domain"), ("user", "jdoe"), ("password", current), ("newPassword", newPassword), ("confirmPassword", confirm)
                }));
                Assert.Equal(message, WebPage.Label(html, "Label1"));
                Assert.Equal("/_default.aspx", WebPage.Location(WebPage.SignIn(host, Login, "jdoe", "secret")));
            }
        }

        // P69: a forgotten password (of the seed user forgetful) is replaced by a new one sent to the
        // user's e-mail; the old one no longer signs in. An unknown user is told so.
        [Theory]
        [InlineData(true, "A new password was sent to the user's e-mail.")]
        [InlineData(false, "The user does not exist or is disabled.")]
        public void ForgotPasswordSendsANewPassword(bool known, string message)
        {
            var login = known ? "forgetful" : WebPage.Unique("forgot");
            using (var host = new Host())
            {
                var html = Host.Text(host.PostBack("App/Inicio/ForgotPassword.aspx", new[] { ("domain", "domain"), ("user", login), ("answer", "") }));
                Assert.Equal("Forgotten password", WebPage.Label(html, "CLabel1"));
                Assert.Equal(message, WebPage.Label(html, "Label1"));
                Assert.Equal(HttpStatusCode.OK, WebPage.SignIn(host, Login, login, "Forgot123").StatusCode);
            }
        }

        // P71, P73: five wrong passwords lock the account (of the seed user locker; the right one is
        // refused then); the unlock page unlocks it with the password, and the user signs in again.
        [Fact]
        public void LockedAccountIsUnlockedWithThePassword()
        {
            const string login = "locker";
            using (var host = new Host())
            {
                for (var i = 0; i < 5; i++)
                {
                    Assert.Equal("The user name or password is not valid.", WebPage.Label(Host.Text(WebPage.SignIn(host, Login, login, "wrong" + i)), "Label1"));
                }
                Assert.Equal("The user is locked.", WebPage.Label(Host.Text(WebPage.SignIn(host, Login, login, "Unlock123")), "Label1"));
                var html = Host.Text(host.PostBack("App/Inicio/LockedAccount.aspx", new[]
                {
                    ("domain", "domain"), ("user", login), ("password", "Unlock123"), ("observation", "forgot the caps lock")
                }));
                Assert.Equal("The account was unlocked.", WebPage.Label(html, "Label1"));
                Assert.Equal("/_default.aspx", WebPage.Location(WebPage.SignIn(host, Login, login, "Unlock123")));
            }
        }

        // P71: the unlock page refuses a wrong password and an account (of the seed user locker) that is
        // not locked.
        [Theory]
        [InlineData("Wrong123", "The user name or password is not valid.")]
        [InlineData("Unlock123", "The user is not locked.")]
        public void LockedAccountRefusesBadUnlocks(string password, string message)
        {
            using (var host = new Host())
            {
                var html = Host.Text(host.PostBack("App/Inicio/LockedAccount.aspx", new[] { ("domain", "domain"), ("user", "locker"), ("password", password), ("observation", "") }));
                Assert.Equal(message, WebPage.Label(html, "Label1"));
            }
        }
    }
}
