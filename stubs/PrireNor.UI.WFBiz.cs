// Stand-in for the missing product library PrireNor.UI.WFBiz: the business pages of the site, on
// the WFBase page base.
namespace PrireNor.UI.WFBiz
{
    public partial class CSite : PrireNor.UI.WFBase.CSite
    {
    }
}

namespace PrireNor.UI.WFBiz
{
    using System;
    using System.Threading.Tasks;
    using System.Web;
    using PrireNor.Web.Injection;

    /// <summary>
    /// The HttpApplication base: builds the application through BuildInjector at start, keeps it for
    /// the whole AppDomain (every pooled HttpApplication instance sees it) and disposes it at the end.
    /// </summary>
    public abstract partial class CGlobalAsax : HttpApplication
    {
        protected static IRestApplication _prirenorWebApplication;

        protected abstract IRestApplication BuildInjector();

        protected virtual void Application_Start(object sender, EventArgs e)
        {
            ApplicationStartAsync().Wait();
        }

        /// <summary>Builds the application; what is left of the start runs in the returned task.</summary>
        protected Task ApplicationStartAsync()
        {
            EnsureHostingEnvironment();
            _prirenorWebApplication = BuildInjector();
            return Task.FromResult(_prirenorWebApplication);
        }

        /// <summary>
        /// Mono's FastCGI host never registers itself with HostingEnvironment, so
        /// HostingEnvironment.QueueBackgroundWorkItem refuses to run; Mono's own bare host fills the gap.
        /// </summary>
        private static void EnsureHostingEnvironment()
        {
            var host = typeof(System.Web.Hosting.HostingEnvironment).GetField("Host",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var bareHost = typeof(System.Web.Hosting.HostingEnvironment).Assembly.GetType("System.Web.Hosting.BareApplicationHost");
            if (host != null && bareHost != null && host.GetValue(null) == null)
            {
                Activator.CreateInstance(bareHost, true);
            }
        }

        protected virtual void Application_End(object sender, EventArgs e)
        {
            _prirenorWebApplication?.Dispose();
            _prirenorWebApplication = null;
        }
    }
}

namespace PrireNor.UI.WFBiz
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>Writes the pages' results into their controls (the stand-in pages' shared helpers).</summary>
    internal static partial class PageOutput
    {
        public static string E(object value) => HttpUtility.HtmlEncode(Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture) ?? "");

        /// <summary>
        /// Adds HTML at the end of the page's form (without form tags of its own); a page without a
        /// form gets it in a document of its own, its fields in a form that posts back.
        /// </summary>
        public static void Write(Page page, string html)
        {
            if (page.Form != null)
            {
                // The page's own form holds the fields (forms do not nest).
                html = System.Text.RegularExpressions.Regex.Replace(html, "</?form\\b[^>]*>", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            else if (html.IndexOf("<form", StringComparison.OrdinalIgnoreCase) < 0
                     && System.Text.RegularExpressions.Regex.IsMatch(html, "<(input|button|select|textarea)\\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                // Fields on a page without a form get a form that posts back to the page.
                html = "<form method=\"post\">" + html + "</form>";
            }
            if (page.Form != null)
            {
                page.Form.Controls.Add(new LiteralControl(html));
                return;
            }
            var end = page.Controls.OfType<LiteralControl>().LastOrDefault(l => l.Text.IndexOf("</body>", StringComparison.OrdinalIgnoreCase) >= 0);
            if (end != null)
            {
                // Markup with a body but no form: the HTML goes before its </body>.
                var at = end.Text.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
                var index = page.Controls.IndexOf(end);
                page.Controls.AddAt(index + 1, new LiteralControl(html + end.Text.Substring(at)));
                end.Text = end.Text.Substring(0, at);
                return;
            }
            if (page.Items["PageOutput.Document"] == null)
            {
                page.Items["PageOutput.Document"] = true;
                page.Controls.Add(new LiteralControl("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + E(page.GetType().BaseType?.Name) + "</title></head><body>\n"));
                page.PreRenderComplete += (s, e) => page.Controls.Add(new LiteralControl("\n</body></html>\n"));
            }
            page.Controls.Add(new LiteralControl(html));
        }

        /// <summary>Sets the text of the page's control of that id (a label, literal or text box), when there is one.</summary>
        public static void SetText(Control root, string id, string text)
        {
            var control = root.FindControl(id);
            if (control is Label || control is Literal)
            {
                // Labels and literals write their Text as HTML: the text is encoded.
                ((ITextControl)control).Text = HttpUtility.HtmlEncode(text);
            }
            else if (control is ITextControl textControl)
            {
                textControl.Text = text;
            }
            else if (control is System.Web.UI.HtmlControls.HtmlContainerControl container)
            {
                container.InnerText = text;
            }
        }

        /// <summary>Sets the inner HTML of the page's HTML container of that id, when there is one.</summary>
        public static void SetHtml(Control root, string id, string html)
        {
            if (root.FindControl(id) is System.Web.UI.HtmlControls.HtmlContainerControl container)
            {
                container.InnerHtml = html;
            }
        }

        /// <summary>An HTML table; each cell is encoded unless it is an HtmlString.</summary>
        public static string Table(string cssClass, IEnumerable<string> headers, IEnumerable<IEnumerable<object>> rows)
        {
            var sb = new StringBuilder();
            sb.Append("<table class=\"").Append(E(cssClass)).Append("\" border=\"1\"><tr>");
            foreach (var header in headers)
            {
                sb.Append("<th>").Append(E(header)).Append("</th>");
            }
            sb.Append("</tr>");
            var count = 0;
            foreach (var row in rows)
            {
                count++;
                sb.Append("<tr>");
                foreach (var cell in row)
                {
                    sb.Append("<td>").Append(cell is IHtmlString html ? html.ToHtmlString() : E(cell)).Append("</td>");
                }
                sb.Append("</tr>");
            }
            sb.Append("</table>");
            if (count == 0)
            {
                sb.Append("<p class=\"empty\">").Append(E(Text("NoRecords", "There are no records."))).Append("</p>");
            }
            return sb.ToString();
        }

        /// <summary>A link (encoded).</summary>
        public static HtmlString Link(string href, object text) => new HtmlString("<a href=\"" + E(href) + "\">" + E(text) + "</a>");

        /// <summary>A resource text, else the default given.</summary>
        public static string Text(string key, string defaultText)
        {
            var text = PrireNor.UI.WFBase.CResourceManager.RM.GetString(key);
            return string.IsNullOrEmpty(text) || text == key ? defaultText : text;
        }

        /// <summary>Whether the request is a POST that carries that form field.</summary>
        public static bool Posted(Page page, string field) =>
            string.Equals(page.Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase) && page.Request.Form[field] != null;

        /// <summary>A local URL to go on to (an absolute path of this site), else the fallback.</summary>
        public static string LocalUrl(Page page, string url, string fallback)
        {
            if (!string.IsNullOrEmpty(url) && url.StartsWith("/", StringComparison.Ordinal) && !url.StartsWith("//", StringComparison.Ordinal) && !url.StartsWith("/\\", StringComparison.Ordinal))
            {
                return url;
            }
            return page.ResolveUrl(fallback);
        }
    }

    /// <summary>The application's start page: for signed-in users (others go to the login page).</summary>
    public partial class CDefaultPage : CSite
    {
        /// <summary>The application's name.</summary>
        protected string m_sAppName;
    }

    /// <summary>The ECM error page: shows ?ErrorMessage (as resource text when it is a resource key, else encoded), else the application error title.</summary>
    public partial class CECMError : CSite
    {
        protected override bool RequiresSession => false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var message = Request.QueryString["ErrorMessage"];
            var text = message == null ? null : RM.GetString(message);
            text = message == null ? PageOutput.Text("AppErrorTitle", "The application met an error.")
                : (string.IsNullOrEmpty(text) || text == message ? PageOutput.E(message) : text);
            PageOutput.Write(this, "<p class=\"ecmError\">" + text + "</p>");
        }
    }

    /// <summary>The error-message page: the message of ?idError (resource "ErrorMessage_" + id).</summary>
    public partial class CErrorMessage : CSite
    {
        protected override bool RequiresSession => false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idError = ReadQFInt("idError", 0);
            var text = PageOutput.Text("ErrorMessage_" + idError, "Error " + idError + ".");
            PageOutput.Write(this, "<h2>" + PageOutput.E(PageOutput.Text("AppErrorTitle", "The application met an error.")) + "</h2><p class=\"errorMessage\" data-error=\"" + idError + "\">" + PageOutput.E(text) + "</p>");
        }
    }

    /// <summary>
    /// The generic error page: its title (CLabel2), the message (CLabel3: ?ErrorMessage, else the
    /// session's last error kept by BaseHandlerException.KeepAsLast, else the server's last error),
    /// the time (CLabel4) and the way back (CLabel5).
    /// </summary>
    public partial class CError : CSite
    {
        protected override bool RequiresSession => false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string message = Request.QueryString["ErrorMessage"];
            if (message == null && Session != null)
            {
                var last = PrireNor.Cache.CCacheManager.GlobalCache.GetData("WKPL", "LastException" + Session.SessionID) as Exception;
                message = last?.Message;
            }
            if (message == null)
            {
                message = Server.GetLastError()?.GetBaseException().Message ?? PageOutput.Text("NoErrorDetail", "No detail of the error is known.");
            }
            PageOutput.SetText(this, "CLabel2", PageOutput.Text("AppErrorTitle", "The application met an error."));
            PageOutput.SetText(this, "CLabel3", message);
            PageOutput.SetText(this, "CLabel4", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            PageOutput.SetText(this, "CLabel5", PageOutput.Text("BackToStart", "Go back to the start page."));
        }
    }

    /// <summary>
    /// The login page: a POST with the fields user, password (and domain) signs the user in through
    /// the authentication service (a session kept in its cookie) and redirects to ?ReturnUrl (a local
    /// path) or the landing page; a refusal is shown in Label1.
    /// </summary>
    public partial class CLogin : CSite
    {
        protected override bool RequiresSession => false;

        /// <summary>Where a signed-in user goes when no ReturnUrl is given.</summary>
        protected virtual string LandingUrl => "~/_default.aspx";

        /// <summary>Whether the signed-in user may use this login; a refusal message otherwise.</summary>
        protected virtual string RefuseUser(PrireNor.Defs.ICredential credential) => null;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!PageOutput.Posted(this, "user"))
            {
                return;
            }
            var response = AuthenticationService.UserAuthenticate(new PrireNor.Authentication.Model.CredentialsFromUser
            {
                Domain = Request.Form["domain"],
                UserName = Request.Form["user"],
                Password = Request.Form["password"]
            }, Context);
            if (!response.IsAuthenticate)
            {
                PageOutput.SetText(this, "Label1", response.RequiresMFA ? PageOutput.Text("MFARequired", "A verification code is required.") : response.Message);
                return;
            }
            var refusal = RefuseUser(AuthenticationService.GetCurrentCredential(Context));
            if (refusal != null)
            {
                AuthenticationService.LogOut(Context, "WebForms");
                PageOutput.SetText(this, "Label1", refusal);
                return;
            }
            Response.Redirect(PageOutput.LocalUrl(this, Request.QueryString["ReturnUrl"], LandingUrl), true);
        }
    }

    /// <summary>The forgotten-password page: a POST with user (domain, answer) has a new password mailed to the user; the answer goes to Label1.</summary>
    public partial class CForgotPassword : CSite
    {
        protected override bool RequiresSession => false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.SetText(this, "CLabel1", PageOutput.Text("ForgotPasswordTitle", "Forgotten password"));
            if (!PageOutput.Posted(this, "user"))
            {
                return;
            }
            var response = AuthenticationService.ForgottenPassword(Request.Form["user"], Request.Form["domain"], Request.Form["answer"], Context);
            PageOutput.SetText(this, "Label1", response.Success ? PageOutput.Text("PasswordSent", "A new password was sent to the user's e-mail.") : response.Message);
        }
    }

    /// <summary>The log-off page: ends the request's session and says so.</summary>
    public partial class CLogOff : CSite
    {
        protected override bool RequiresSession => false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var response = AuthenticationService.LogOut(Context, "WebForms");
            Session?.Abandon();
            var text = response.Logout
                ? PageOutput.Text("LoggedOff", "You have signed out.") + " (" + response.UserName + ")"
                : PageOutput.Text("NoSessionToEnd", "There is no session to end.");
            PageOutput.Write(this, "<p class=\"logoff\">" + PageOutput.E(text) + "</p><p>" + PageOutput.Link(ResolveUrl(LoginUrl), PageOutput.Text("SignIn", "Sign in")).ToHtmlString() + "</p>");
        }
    }

    /// <summary>The user's start page: who the user is and what waits for the user (CLabel1..CLabel7).</summary>
    public partial class CInicio : CSite
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var credential = oUser.Credential;
            var record = PrireNor.Organization.Users.UserDirectory.Find(credential.UserId);
            var pending = Stubs.ProcessEngine.Cases().SelectMany(c => c.WorkItems).Count(w => w.IsPending && w.AssigneeId == credential.UserId);
            var created = Stubs.ProcessEngine.Cases().Count(c => c.CreatorId == credential.UserId && c.IsOpen);
            var lastLogin = Prirenor.Interfaces.AuthLog.AuthLogService.LatestLogin(credential.UserId);
            PageOutput.SetText(this, "CLabel1", PageOutput.Text("Welcome", "Welcome") + ", " + credential.FullName);
            PageOutput.SetText(this, "CLabel2", credential.Domain + "\\" + credential.UserName);
            PageOutput.SetText(this, "CLabel3", record?.Email ?? "");
            PageOutput.SetText(this, "CLabel4", PageOutput.Text("PendingWorkItems", "Pending activities") + ": " + pending);
            PageOutput.SetText(this, "CLabel5", PageOutput.Text("OpenCasesCreated", "Open cases you created") + ": " + created);
            PageOutput.SetText(this, "CLabel6", PageOutput.Text("LastSignIn", "Last sign-in") + ": " + (lastLogin == null ? "-" : lastLogin.Date.ToString("yyyy-MM-dd HH:mm")));
            PageOutput.SetText(this, "CLabel7", PageOutput.Text("Culture", "Language") + ": " + (credential.Culture ?? System.Globalization.CultureInfo.CurrentUICulture.Name));
        }
    }
}

namespace PrireNor.UI.WFBiz
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using PrireNor.Organization.Users;

    /// <summary>An administration page: only users who may open the Admin page may open it (CSite.m_bIsAdminPage).</summary>
    public partial class CAdminPage : CSite
    {
        public CAdminPage()
        {
            m_bIsAdminPage = true;
        }
    }

    /// <summary>
    /// User administration. Page_Load (wired at construction; pages override it) handles the posted
    /// action (save: the user's fullName, email, enabled and locked; sendPassword: mails the user
    /// its password), then shows the user that BindUserData read (?idUser; the base binds it on a
    /// first load that the page did not bind), else the users whose login, name or e-mail hold
    /// ?search (or ?text).
    /// </summary>
    public partial class CAdminUser : CAdminPage
    {
        /// <summary>The user that BindUserData read (?idUser), or null.</summary>
        protected UserRecord m_oUserData;

        public CAdminUser()
        {
            Load += (sender, e) => Page_Load(sender, e);
        }

        /// <summary>Reads the user of ?idUser (query or form).</summary>
        protected virtual void BindUserData()
        {
            m_oUserData = UserDirectory.Find(ReadQFInt("idUser", 0));
        }

        protected virtual void Page_Load(object sender, EventArgs e)
        {
            var idUser = ReadQFInt("idUser", 0);
            var action = Request.HttpMethod == "POST" ? Request.Form["action"] : null;
            if (action == "save" && UserDirectory.Find(idUser) != null)
            {
                UserDirectory.Update(idUser, u =>
                {
                    u.FullName = Request.Form["fullName"] ?? u.FullName;
                    u.Email = Request.Form["email"] ?? u.Email;
                    u.Enabled = Request.Form["enabled"] != null;
                    u.Locked = Request.Form["locked"] != null;
                });
                UserDirectory.Log(idUser, oUser.idUser, "Update", "Saved from the user administration page");
                m_oUserData = UserDirectory.Find(idUser);
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(PageOutput.Text("UserSaved", "The user was saved.")) + "</p>");
            }
            else if (action == "sendPassword" && UserDirectory.Find(idUser) != null)
            {
                m_oUserData = UserDirectory.Find(idUser);
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(AdminMail.SendPassword(m_oUserData)) + "</p>");
            }
            if (m_oUserData == null && idUser != 0 && !IsPostBack)
            {
                // First load of a page that did not bind the user itself.
                BindUserData();
            }
            if (m_oUserData != null)
            {
                PageOutput.Write(this, AdminHtml.UserForm(m_oUserData));
                return;
            }
            var search = ReadQFString("search", null, "text") ?? "";
            var users = UserDirectory.Users.Where(u => search.Length == 0
                || (u.Login ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0
                || (u.FullName ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0
                || (u.Email ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
            PageOutput.Write(this, "<form method=\"get\"><input name=\"search\" value=\"" + PageOutput.E(search) + "\"> <input type=\"submit\" value=\"" + PageOutput.E(PageOutput.Text("Search", "Search")) + "\"></form>"
                + PageOutput.Table("users", new[] { "Id", "Domain", "Login", "Full name", "E-mail", "Enabled" },
                    users.Select(u => new object[] { u.Id, u.Domain, PageOutput.Link(Request.Path + "?idUser=" + u.Id, u.Login), u.FullName, u.Email, u.Enabled })));
        }
    }

    /// <summary>
    /// The user wizard: Page_Load (wired at construction; pages override it) creates a user from a
    /// POST with login, domain, fullName, email and password once the licence allows a new user (it
    /// never does: the licence error, CLicenseException, goes to the page's error path and nothing is
    /// added), and shows the user that BindUserData read (?idUser) or the empty wizard form.
    /// </summary>
    public partial class CAdminUserControls : CAdminPage
    {
        protected UserRecord m_oUserData;

        public CAdminUserControls()
        {
            Load += (sender, e) => Page_Load(sender, e);
        }

        protected virtual void BindUserData()
        {
            m_oUserData = UserDirectory.Find(ReadQFInt("idUser", 0));
        }

        protected virtual void Page_Load(object sender, EventArgs e)
        {
            PageOutput.SetText(this, "Clabel1", PageOutput.Text("NewUserTitle", "New user"));
            if (FindControl("btnNext") is System.Web.UI.WebControls.Button next)
            {
                next.Text = PageOutput.Text("Next", "Next");
            }
            if (PageOutput.Posted(this, "login"))
            {
                var login = (Request.Form["login"] ?? "").Trim();
                var domain = string.IsNullOrWhiteSpace(Request.Form["domain"]) ? "domain" : Request.Form["domain"].Trim();
                if (login.Length == 0 || UserDirectory.Find(domain, login) != null)
                {
                    PageOutput.Write(this, "<p class=\"error\">" + PageOutput.E(PageOutput.Text("UserLoginTaken", "The login is empty or taken.")) + "</p>");
                }
                else
                {
                    Stubs.Users.EnsureLicenceForNewUser();
                    m_oUserData = UserDirectory.Add(new UserRecord
                    {
                        Login = login,
                        Domain = domain,
                        FullName = Request.Form["fullName"] ?? login,
                        Email = Request.Form["email"] ?? "",
                        Password = Request.Form["password"] ?? "",
                        Enabled = true,
                        Guid = Guid.NewGuid()
                    });
                    UserDirectory.Log(m_oUserData.Id, oUser.idUser, "Create", "Created with the user wizard");
                    PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(PageOutput.Text("UserCreated", "The user was created.")) + "</p>");
                }
            }
            if (m_oUserData != null)
            {
                PageOutput.Write(this, AdminHtml.UserForm(m_oUserData));
                return;
            }
            PageOutput.Write(this, "<div class=\"wizard\"><label>Login <input name=\"login\"></label> <label>Domain <input name=\"domain\" value=\"domain\"></label> "
                + "<label>Full name <input name=\"fullName\"></label> <label>E-mail <input name=\"email\"></label> <label>Password <input type=\"password\" name=\"password\"></label></div>");
        }
    }

    /// <summary>
    /// The signed-in user's own data. InitializeComponent wires Page_Load (pages override it), which
    /// saves a POST of fullName, email and culture and shows what BindUserData read.
    /// </summary>
    public partial class CAdminCurrentUser : CSite
    {
        protected UserRecord m_oUserData;

        protected void InitializeComponent()
        {
            Load += (sender, e) => Page_Load(sender, e);
        }

        protected virtual void BindUserData()
        {
            m_oUserData = UserDirectory.Find(oUser.idUser);
        }

        protected virtual void Page_Load(object sender, EventArgs e)
        {
            PageOutput.SetText(this, "Clabel1", PageOutput.Text("CurrentUserTitle", "My data"));
            PageOutput.SetText(this, "Clabel12", PageOutput.Text("FullName", "Full name"));
            PageOutput.SetText(this, "Clabel2", PageOutput.Text("Email", "E-mail"));
            PageOutput.SetText(this, "Clabel3", PageOutput.Text("Culture", "Language"));
            if (PageOutput.Posted(this, "fullName"))
            {
                UserDirectory.Update(oUser.idUser, u =>
                {
                    u.FullName = Request.Form["fullName"];
                    u.Email = Request.Form["email"] ?? u.Email;
                    u.Culture = string.IsNullOrWhiteSpace(Request.Form["culture"]) ? u.Culture : Request.Form["culture"];
                });
                BindUserData();
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(PageOutput.Text("UserSaved", "The user was saved.")) + "</p>");
            }
            var user = m_oUserData ?? UserDirectory.Find(oUser.idUser);
            PageOutput.Write(this, "<input type=\"hidden\" name=\"isPostBack\" value=\"true\">"
                + "<p><label>Full name <input name=\"fullName\" value=\"" + PageOutput.E(user.FullName) + "\"></label></p>"
                + "<p><label>E-mail <input name=\"email\" value=\"" + PageOutput.E(user.Email) + "\"></label></p>"
                + "<p><label>Language <input name=\"culture\" value=\"" + PageOutput.E(user.Culture) + "\"></label></p>"
                + "<p><input type=\"submit\" value=\"" + PageOutput.E(PageOutput.Text("Save", "Save")) + "\"></p>");
        }
    }

    /// <summary>The signed-in user's data written as a read-only form (RenderUserForm).</summary>
    public partial class CAdminCurrentUserByForm : CSite
    {
        protected void RenderUserForm()
        {
            var user = UserDirectory.Find(oUser.idUser);
            PageOutput.Write(this, "<dl class=\"userForm\">"
                + string.Concat(new[]
                {
                    Tuple.Create("Login", user.DomainAndLogin), Tuple.Create("Full name", user.FullName), Tuple.Create("E-mail", user.Email),
                    Tuple.Create("Language", user.Culture), Tuple.Create("Roles", string.Join(", ", user.Roles)), Tuple.Create("Groups", string.Join(", ", user.Groups))
                }.Select(p => "<dt>" + PageOutput.E(p.Item1) + "</dt><dd>" + PageOutput.E(p.Item2) + "</dd>"))
                + "</dl>");
        }
    }

    /// <summary>
    /// The signed-in user's picture: GET answers it (image/png; 404 when the user has none); a POST
    /// with a file "image" stores it.
    /// </summary>
    public partial class CCurrentUserImage : CSite
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idUser = oUser.idUser;
            if (Request.HttpMethod == "POST" && Request.Files["image"] != null && Request.Files["image"].ContentLength > 0)
            {
                var file = Request.Files["image"];
                var bytes = new byte[file.ContentLength];
                file.InputStream.Read(bytes, 0, bytes.Length);
                UserDirectory.Update(idUser, u => u.Picture = Convert.ToBase64String(bytes));
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(PageOutput.Text("PictureSaved", "The picture was saved.")) + "</p>");
                return;
            }
            var picture = UserDirectory.Find(idUser)?.Picture;
            Response.Clear();
            if (string.IsNullOrEmpty(picture))
            {
                Response.StatusCode = 404;
                Response.ContentType = "text/plain";
                Response.Write("The user has no picture.");
            }
            else
            {
                Response.ContentType = "image/png";
                Response.BinaryWrite(Convert.FromBase64String(picture));
            }
            Response.Flush();
            Response.SuppressContent = true;
            Context.ApplicationInstance.CompleteRequest();
        }
    }

    /// <summary>The administration pages' HTML pieces.</summary>
    internal static partial class AdminHtml
    {
        /// <summary>A user's data and the form that saves it (action save) or mails the user its password (action sendPassword).</summary>
        public static string UserForm(UserRecord u)
        {
            return "<div class=\"user\"><input type=\"hidden\" name=\"idUser\" value=\"" + u.Id + "\">"
                + "<p>" + PageOutput.E(u.DomainAndLogin) + " (id " + u.Id + ")</p>"
                + "<p><label>Full name <input name=\"fullName\" value=\"" + PageOutput.E(u.FullName) + "\"></label></p>"
                + "<p><label>E-mail <input name=\"email\" value=\"" + PageOutput.E(u.Email) + "\"></label></p>"
                + "<p><label><input type=\"checkbox\" name=\"enabled\"" + (u.Enabled ? " checked" : "") + "> Enabled</label> "
                + "<label><input type=\"checkbox\" name=\"locked\"" + (u.Locked ? " checked" : "") + "> Locked</label></p>"
                + "<p>Roles: " + PageOutput.E(string.Join(", ", u.Roles)) + "; groups: " + PageOutput.E(string.Join(", ", u.Groups)) + "</p>"
                + "<p><button type=\"submit\" name=\"action\" value=\"save\">Save</button> <button type=\"submit\" name=\"action\" value=\"sendPassword\">Send password</button></p></div>";
        }
    }

    /// <summary>The mail the administration pages send: kept in the authentication service's outbox (nothing is sent).</summary>
    internal static partial class AdminMail
    {
        public static string Send(string to, string subject, string body)
        {
            lock (PrireNor.Authentication.Service.AuthenticationService.SentMessages)
            {
                PrireNor.Authentication.Service.AuthenticationService.SentMessages.Add("To: " + to + "\nSubject: " + subject + "\n\n" + body);
            }
            return PageOutput.Text("MailSent", "The mail was sent to") + " " + to + ".";
        }

        public static string SendPassword(UserRecord user)
        {
            if (string.IsNullOrEmpty(user.Email))
            {
                return PageOutput.Text("UserHasNoEmail", "The user has no e-mail.");
            }
            return Send(user.Email, PasswordSubject, PasswordBody(user));
        }

        public static string PasswordSubject => PageOutput.Text("PasswordMailSubject", "Your password");

        public static string PasswordBody(UserRecord user) => "The password of " + user.DomainAndLogin + " is " + user.Password;
    }
}

namespace PrireNor.UI.WFBiz
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Newtonsoft.Json.Linq;
    using PrireNor.BL;
    using PrireNor.BL.Caseletter;
    using PrireNor.Defs.Base;
    using PrireNor.Metadata;
    using PrireNor.Organization.Users;
    using PrireNor.Render.Util;
    using PrireNor.UI.WFActions.ListDetail;

    /// <summary>The case views the list, detail and search pages share.</summary>
    internal static partial class CaseOutput
    {
        public static readonly string[] Headers = { "Case", "Process", "Task", "Assignee", "Created", "Status" };

        public static IEnumerable<object> Row(Stubs.CaseRecord record, int idUser)
        {
            var row = Stubs.CaseViews.CaseRow(record, idUser);
            return new[] { row["radNumber"], row["processName"], row["taskName"], row["assignee"], row["creationDate"], row["status"] };
        }

        public static string Table(string id, IEnumerable<Stubs.CaseRecord> cases, int idUser)
        {
            return HtmlRender.Table(id, Headers, cases.Select(c => Row(c, idUser)));
        }

        /// <summary>The case of ?idCase (else of Context.Items["idCase"]), else the case of ?idWorkItem; null when none is given or known.</summary>
        public static Stubs.CaseRecord RequestedCase(CSite page)
        {
            var idCase = page.ReadQFInt("idCase", 0);
            if (idCase == 0 && page.Items["idCase"] is int created)
            {
                idCase = created;
            }
            if (idCase != 0)
            {
                return Stubs.ProcessEngine.FindCase(idCase);
            }
            long idWorkItem;
            var workItem = long.TryParse(page.ReadQFString("idWorkItem", null), out idWorkItem) ? Stubs.ProcessEngine.FindWorkItem(idWorkItem) : null;
            return workItem == null ? null : Stubs.ProcessEngine.FindCase(workItem.CaseId);
        }
    }

    public partial class CSite
    {
        private CBLWorkPortal _workPortal;

        /// <summary>The work portal's business layer, for the signed-in user.</summary>
        public CBLWorkPortal oBLWorkPortal => _workPortal ?? (_workPortal = new CBLWorkPortal(oUser?.Credential));

        /// <summary>The form of the request's case (a control that renders it).</summary>
        public virtual object GetMagicFormInstance()
        {
            return new CMagicForm(this);
        }

        /// <summary>A page that overrides GetMagicFormInstance shows that form (of the request's case) on load.</summary>
        protected virtual bool ShowsMagicForm
        {
            get
            {
                var method = GetType().GetMethod("GetMagicFormInstance", Type.EmptyTypes);
                return method != null && method.DeclaringType != typeof(CSite) && !(method.DeclaringType.Namespace ?? "").StartsWith("PrireNor.UI", StringComparison.Ordinal)
                       && !(this is CListaDetalle) && !(this is CRadicar);
            }
        }

        /// <summary>A page that shows a form (ShowsMagicForm) adds it after its Load handlers ran.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (ShowsMagicForm)
            {
                ShowMagicForm();
            }
        }

        /// <summary>Adds the page's form (GetMagicFormInstance) to its output; 404 when the form has nothing to show.</summary>
        protected void ShowMagicForm()
        {
            var form = GetMagicFormInstance() as CMagicForm;
            if (form == null)
            {
                return;
            }
            form.Prepare();
            if (Form != null)
            {
                Form.Controls.Add(form);
            }
            else
            {
                PageOutput.Write(this, "");
                Controls.Add(form);
            }
        }

        /// <summary>
        /// Ends the delegation of the user of that id (the user's activities no longer go to the
        /// delegate). The user, the delegate or an administrator may do it.
        /// </summary>
        public void DisableDelegation(int idUser)
        {
            var user = UserDirectory.Find(idUser) ?? throw new KeyNotFoundException("The user " + idUser + " does not exist.");
            var caller = oUser?.Credential;
            var callerRecord = caller == null ? null : UserDirectory.Find(caller.UserId);
            var allowed = caller != null && (caller.UserId == idUser || caller.UserId == user.IdDelegateUser
                                             || (callerRecord != null && callerRecord.Roles.Contains("Admin", StringComparer.OrdinalIgnoreCase)));
            if (!allowed)
            {
                throw new UnauthorizedAccessException("Only the user, the delegate or an administrator may end the delegation of user " + idUser + ".");
            }
            user.DelegateEnabled = false;
            user.IdDelegateUser = 0;
        }
    }

    /// <summary>
    /// The form of a case ("magic form"): the case's data (number, process, status, creator, its
    /// pending activities, the process entity's values and the case's own values) and its activities.
    /// </summary>
    public partial class CMagicForm : Control
    {
        private Stubs.CaseRecord _case;

        public CMagicForm(CSite PageContext)
        {
            this.PageContext = PageContext;
            ID = "MagicForm";
        }

        public CSite PageContext { get; }

        protected virtual string Heading => PageOutput.Text("CaseForm", "Case");

        /// <summary>Finds what the form shows; 404 (HttpException) when the request names no known case.</summary>
        public virtual void Prepare()
        {
            _case = CaseOutput.RequestedCase(PageContext)
                    ?? throw PageContext.EndWithStatus(404, "The request names no existing case (idCase or idWorkItem).");
        }

        public virtual string RenderHtml()
        {
            if (_case == null)
            {
                Prepare();
            }
            var record = _case;
            var process = Stubs.ProcessEngine.FindProcess(record.ProcessId);
            var pending = record.Pending.ToList();
            var fields = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("Case", record.RadNumber),
                new KeyValuePair<string, object>("Process", process?.DisplayName),
                new KeyValuePair<string, object>("Status", record.Status),
                new KeyValuePair<string, object>("Creator", Stubs.Users.FindById(record.CreatorId)?.FullName),
                new KeyValuePair<string, object>("Created", record.Created.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)),
                new KeyValuePair<string, object>("Pending", string.Join(", ", pending.Select(w => Stubs.ProcessEngine.FindTask(w.TaskId)?.DisplayName + " (" + Stubs.Users.FindById(w.AssigneeId)?.FullName + ")")))
            };
            var values = CBLWorkPortal.Values(record);
            var entityRow = process == null ? null : Stubs.EntityData.Rows(process.EntityGuid.ToString())?.FirstOrDefault(r => (int?)r["surrogateKey"] == record.SurrogateKey);
            foreach (var property in entityRow?.Properties().Where(p => p.Name != "surrogateKey") ?? Enumerable.Empty<JProperty>())
            {
                fields.Add(new KeyValuePair<string, object>(property.Name, values[property.Name]));
            }
            foreach (var pair in record.Mapping)
            {
                fields.Add(new KeyValuePair<string, object>(pair.Key, pair.Value));
            }
            var activities = record.WorkItems.Select(w => new object[]
            {
                w.Id, Stubs.ProcessEngine.FindTask(w.TaskId)?.DisplayName, Stubs.Users.FindById(w.AssigneeId)?.FullName, w.Status,
                w.EntryDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
            });
            return "<div class=\"magicForm\" data-case=\"" + record.Id + "\">" + HtmlRender.Heading(Heading + " " + record.RadNumber)
                   + HtmlRender.Fields("caseFields", fields)
                   + HtmlRender.Table("caseActivities", new[] { "Activity", "Task", "Assignee", "Status", "Entry" }, activities)
                   + "</div>";
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(RenderHtml());
        }
    }

    /// <summary>The printable form of a case: the case form, and the browser's print dialog.</summary>
    public partial class CPrintMagicForm : CMagicForm
    {
        public CPrintMagicForm(CSite PageContext) : base(PageContext)
        {
        }

        protected override string Heading => PageOutput.Text("PrintVersion", "Printable version of case");

        public override string RenderHtml()
        {
            return base.RenderHtml() + "<script>window.print && window.print();</script>";
        }
    }

    /// <summary>The printable form of an entity row: ?idEntity (id, name or Guid) and ?surrogateKey.</summary>
    public partial class CPrintEntityMagicForm : CMagicForm
    {
        private JObject _row;
        private string _entityName;

        public CPrintEntityMagicForm(CSite PageContext) : base(PageContext)
        {
        }

        public override void Prepare()
        {
            var entity = EntityOutput.Find(PageContext.ReadQFString("idEntity", null))
                         ?? throw PageContext.EndWithStatus(404, "The request names no existing entity (idEntity).");
            _entityName = (string)entity["displayName"] ?? (string)entity["name"];
            var key = PageContext.ReadQFInt("surrogateKey", PageContext.ReadQFInt("idRow", 0));
            _row = Stubs.EntityData.Rows((string)entity["guid"])?.FirstOrDefault(r => (int?)r["surrogateKey"] == key)
                   ?? throw PageContext.EndWithStatus(404, "The entity " + _entityName + " has no row " + key + ".");
        }

        public override string RenderHtml()
        {
            if (_row == null)
            {
                Prepare();
            }
            return "<div class=\"magicForm entity\">" + HtmlRender.Heading(_entityName + " " + _row["surrogateKey"])
                   + HtmlRender.Fields("entityFields", _row.Properties().Select(p => new KeyValuePair<string, object>(p.Name, p.Value.ToString())))
                   + "<script>window.print && window.print();</script></div>";
        }
    }

    /// <summary>The seed data's entities, by id, name or Guid.</summary>
    internal static partial class EntityOutput
    {
        public static JObject Find(string idNameOrGuid)
        {
            if (string.IsNullOrEmpty(idNameOrGuid))
            {
                return null;
            }
            return Stubs.SeedData.Array("entities").OfType<JObject>().FirstOrDefault(e =>
                string.Equals(Convert.ToString((int?)e["id"], CultureInfo.InvariantCulture), idNameOrGuid, StringComparison.Ordinal)
                || string.Equals((string)e["name"], idNameOrGuid, StringComparison.OrdinalIgnoreCase)
                || string.Equals((string)e["guid"], idNameOrGuid, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The list/detail page (inbox): without a case in the request, the cases the user takes part in
    /// (those of the query folder ?h_WPFolder when given; closed ones too with ?all=1); with ?idCase
    /// or ?idWorkItem, that case's form (GetMagicFormInstance).
    /// </summary>
    public partial class CListaDetalle : CSite
    {
        protected override bool ShowsMagicForm => false;

        public ListDetailAction Action =>
            ReadQFString("idCase", null) != null || ReadQFString("idWorkItem", null) != null ? ListDetailAction.Detail : ListDetailAction.List;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Action == ListDetailAction.Detail)
            {
                ShowMagicForm();
                return;
            }
            var idFolder = ReadQFInt("h_WPFolder", -1);
            List<Stubs.CaseRecord> cases;
            string title;
            if (idFolder != -1)
            {
                PrireNor.WorkPortal.ValueObject.WPQueryTO folder;
                try
                {
                    folder = (PrireNor.WorkPortal.ValueObject.WPQueryTO)oBLWorkPortal.GetWPQuery(idFolder);
                }
                catch (KeyNotFoundException ex)
                {
                    throw EndWithStatus(404, ex.Message);
                }
                cases = oBLWorkPortal.GetFolderCases(folder);
                title = folder.getName();
            }
            else if (m_bCheckBoxItem)
            {
                // The administrator's list (items with check boxes): every case, of the organization
                // I_ORGANIZATION when one is given; only for users who may open the Admin page (else 403).
                CheckUserAuthorization(Prirenor.Metadata.AuthorizationPages.Admin);
                var idOrganization = ReadQFInt("I_ORGANIZATION", -1);
                cases = Stubs.ProcessEngine.Cases().Where(c => idOrganization == -1 || c.IdOrganization == idOrganization).ToList();
                title = PageOutput.Text("AllCases", "Cases");
            }
            else
            {
                cases = oBLWorkPortal.GetUserCases(ReadQFInt("all", 0) == 1);
                title = PageOutput.Text("MyCases", "My cases");
            }
            PageOutput.Write(this, HtmlRender.Heading(title) + CaseOutput.Table("cases", cases, oUser.Credential.UserId));
        }
    }

    /// <summary>
    /// The entity list/detail page: without ?idEntity, the entities and their row counts; with it,
    /// the entity's rows; with ?surrogateKey as well, that row.
    /// </summary>
    public partial class CEntityListaDetalle : CSite
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idEntity = ReadQFString("idEntity", null);
            if (idEntity == null)
            {
                PageOutput.Write(this, HtmlRender.Heading(PageOutput.Text("Entities", "Entities")) + HtmlRender.Table("entities", new[] { "Id", "Name", "Display name", "Rows" },
                    Stubs.SeedData.Array("entities").OfType<JObject>().Select(x => new object[]
                        { (int?)x["id"], (string)x["name"], (string)x["displayName"], Stubs.EntityData.Rows((string)x["guid"])?.Count ?? 0 })));
                return;
            }
            var entity = EntityOutput.Find(idEntity) ?? throw EndWithStatus(404, "The entity " + idEntity + " does not exist.");
            var rows = Stubs.EntityData.Rows((string)entity["guid"]) ?? new List<JObject>();
            var key = ReadQFInt("surrogateKey", -1);
            if (key != -1)
            {
                rows = rows.Where(r => (int?)r["surrogateKey"] == key).ToList();
                if (rows.Count == 0)
                {
                    throw EndWithStatus(404, "The entity " + idEntity + " has no row " + key + ".");
                }
            }
            var columns = rows.SelectMany(r => r.Properties().Select(p => p.Name)).Distinct().ToList();
            PageOutput.Write(this, HtmlRender.Heading((string)entity["displayName"] ?? (string)entity["name"])
                                   + HtmlRender.Table("entityRows", columns, rows.Select(r => columns.Select(c => (object)(r[c]?.ToString())))));
        }
    }

    /// <summary>
    /// The page that files (starts) a case: a POST with ?idWfClass (a process id) starts a case of that
    /// process for the signed-in user and shows its form; a GET shows the process to start.
    /// </summary>
    public partial class CRadicar : CSite
    {
        protected override bool ShowsMagicForm => false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idWfClass = ReadQFInt("idWfClass", 0);
            var process = Stubs.ProcessEngine.FindProcess(idWfClass) ?? throw EndWithStatus(404, "The process " + idWfClass + " does not exist.");
            if (string.Equals(Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase))
            {
                var created = Stubs.ProcessEngine.StartCase(process.Id, oUser.Credential.UserId);
                Context.Items["idCase"] = created.Id;
                ShowMagicForm();
                return;
            }
            PageOutput.Write(this, HtmlRender.Heading(PageOutput.Text("NewCase", "New case of") + " " + process.DisplayName)
                                   + "<form method=\"post\"><input type=\"submit\" value=\"" + PageOutput.E(PageOutput.Text("Create", "Create")) + "\"/></form>");
        }
    }

    /// <summary>
    /// The management page of an activity: shows the case form of ?idWorkItem; a POST completes that
    /// pending activity of the signed-in user (the case moves on to its next task).
    /// </summary>
    public partial class CGestion : CSite
    {
        protected override bool ShowsMagicForm => false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            long idWorkItem;
            if (string.Equals(Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase) && long.TryParse(ReadQFString("idWorkItem", null), out idWorkItem))
            {
                Stubs.ProcessEngine.Advance(idWorkItem, oUser.Credential.UserId);
            }
            ShowMagicForm();
        }
    }

    /// <summary>
    /// The query form: the cases (of every user) that meet the request's values: ?idWfClass, ?status,
    /// ?creator (login), ?radNumber and ?filter (conditions as CBLWorkPortal reads them).
    /// </summary>
    public partial class CQuery : CSite
    {
        protected string BuildFilter()
        {
            var conditions = new List<string>();
            var idWfClass = ReadQFInt("idWfClass", 0);
            if (idWfClass > 0) conditions.Add("IDWFCLASS = " + idWfClass);
            if (!string.IsNullOrEmpty(ReadQFString("status", null))) conditions.Add("Status = " + ReadQFString("status", null));
            if (!string.IsNullOrEmpty(ReadQFString("creator", null))) conditions.Add("CREATORLOGINNAME = " + ReadQFString("creator", null));
            if (!string.IsNullOrEmpty(ReadQFString("radNumber", null))) conditions.Add("RadNumber = " + ReadQFString("radNumber", null));
            if (!string.IsNullOrEmpty(ReadQFString("filter", null))) conditions.Add(ReadQFString("filter", null));
            return string.Join(" AND ", conditions);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var filter = BuildFilter();
            PageOutput.Write(this, HtmlRender.Heading(PageOutput.Text("QueryResults", "Query results")) + HtmlRender.Paragraph("queryFilter", filter)
                                   + CaseOutput.Table("queryResults", oBLWorkPortal.QueryCases(filter), oUser.Credential.UserId));
        }
    }

    /// <summary>
    /// The case search: its category chooser (selectCategoryControl) lists the user's applications and
    /// categories; the cases whose values hold ?text (or ?radNumber), of ?idCategory when given, are listed.
    /// </summary>
    public partial class CSearch : CSite
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (FindControl("selectCategoryControl") is PrireNor.UI.WFBiz.WorkPortal.CSelectCategoryItem chooser)
            {
                var applications = oBLApplication.GetApplication(0);
                chooser.setApplicationInfo(applications, oUser);
                foreach (DataRow row in applications.Tables[0].Rows)
                {
                    chooser.addCategoryInfo(oBLApplication.GetCategory(Convert.ToInt32(row["idApplication"]), true, false), oUser);
                }
            }
            var text = ReadQFString("text", ReadQFString("radNumber", null));
            if (text == null && ReadQFString("idCategory", null) == null)
            {
                return;
            }
            var idCategory = ReadQFInt("idCategory", 0);
            var cases = oBLWorkPortal.SearchCases(text).Where(c => idCategory == 0 || CBLWorkPortal.Values(c)["IDCATEGORY"] == idCategory.ToString(CultureInfo.InvariantCulture));
            PageOutput.Write(this, HtmlRender.Heading(PageOutput.Text("SearchResults", "Search results")) + CaseOutput.Table("searchResults", cases, oUser.Credential.UserId));
        }

        protected void InitializeComponent()
        {
            Load += Page_Load;
        }
    }

    /// <summary>
    /// Saves a query of the signed-in user: the fields name, idWfClass and any other non-empty field
    /// (a value the query filters on) of a POST; the user's saved queries are listed.
    /// </summary>
    public partial class CSaveQuery : CSite
    {
        private static readonly string[] NotParameters = { "name", "idWfClass", "__VIEWSTATE", "__EVENTVALIDATION", "__EVENTTARGET", "__EVENTARGUMENT", "__VIEWSTATEGENERATOR" };

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idUser = oUser.Credential.UserId;
            if (PageOutput.Posted(this, "name") && !string.IsNullOrWhiteSpace(Request.Form["name"]))
            {
                var query = new CQueryDefinition { IdUser = idUser, Name = Request.Form["name"].Trim(), IdWfClass = ReadQFInt("idWfClass", 0) };
                foreach (var key in Request.Form.AllKeys.Where(k => k != null && !NotParameters.Contains(k) && !string.IsNullOrEmpty(Request.Form[k])))
                {
                    query.Parameters[key] = Request.Form[key];
                }
                CQueryDefinition.Save(query);
                PageOutput.Write(this, HtmlRender.Paragraph("saved", PageOutput.Text("QuerySaved", "The query was saved") + ": " + query.Name + " (" + query.Id + ")"));
            }
            PageOutput.Write(this, HtmlRender.Table("savedQueries", new[] { "Id", "Name", "Filter" },
                CQueryDefinition.ForUser(idUser).Select(q => new object[] { q.Id, q.Name, q.ToFilter() })));
        }
    }

    /// <summary>
    /// The users and groups a saved query can be shared with (those whose names hold ?filter); a POST
    /// with idQuery and idUser shares the user's query with that user.
    /// </summary>
    public partial class CSaveQueryUsersAndGroups : CSite
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (PageOutput.Posted(this, "idQuery"))
            {
                var query = CQueryDefinition.Find(ReadQFInt("idQuery", 0));
                var target = UserDirectory.Find(ReadQFInt("idUser", 0));
                if (query == null || query.IdUser != oUser.Credential.UserId || target == null)
                {
                    throw EndWithStatus(404, "The query or the user does not exist, or the query is not the signed-in user's.");
                }
                if (!query.SharedWithUsers.Contains(target.Id))
                {
                    query.SharedWithUsers.Add(target.Id);
                }
                PageOutput.Write(this, HtmlRender.Paragraph("shared", query.Name + " -> " + target.FullName));
            }
            var filter = ReadQFString("filter", "");
            var items = UserDirectory.Users.Where(u => u.Enabled).Select(u => new CIdName(u.Id, u.FullName, "User"))
                .Concat(Stubs.SeedData.Array("groups").OfType<JObject>().Select(g => new CIdName((int)g["id"], (string)g["name"], "Group")))
                .Where(i => filter.Length == 0 || (i.Name ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
            PageOutput.Write(this, HtmlRender.Table("usersAndGroups", new[] { "Kind", "Id", "Name" }, items.Select(i => new object[] { i.Kind, i.Id, i.Name })));
        }
    }

    /// <summary>
    /// The user's favorite searches (saved queries); with ?idQuery, the cases of that query.
    /// Page_Load is wired by the pages that derive from it.
    /// </summary>
    public partial class CPageFavoritesSearch : CSite
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            var idUser = oUser.Credential.UserId;
            var favorites = CQueryDefinition.ForUser(idUser);
            PageOutput.Write(this, HtmlRender.Heading(PageOutput.Text("FavoriteSearches", "Favorite searches"))
                                   + HtmlRender.Table("favorites", new[] { "Id", "Name", "Filter" }, favorites.Select(q => new object[] { q.Id, q.Name, q.ToFilter() })));
            var idQuery = ReadQFInt("idQuery", 0);
            if (idQuery != 0)
            {
                var query = favorites.FirstOrDefault(q => q.Id == idQuery) ?? throw EndWithStatus(404, "The favorite search " + idQuery + " does not exist.");
                PageOutput.Write(this, CaseOutput.Table("favoriteResults", oBLWorkPortal.QueryCases(query.ToFilter()), idUser));
            }
        }
    }

    /// <summary>The data of the request's case (?idCase) as a script: var cdJSData = {...}.</summary>
    public partial class CCDJSData : CSite
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var record = CaseOutput.RequestedCase(this) ?? throw EndWithStatus(404, "The request names no existing case (idCase).");
            var data = new JObject();
            foreach (var pair in CBLWorkPortal.Values(record))
            {
                data[pair.Key] = pair.Value;
            }
            data["idCase"] = record.Id;
            PageOutput.Write(this, "<script id=\"cdJSDataScript\">var cdJSData = " + data.ToString(Newtonsoft.Json.Formatting.None).Replace("</", "<\\/") + ";</script>");
        }
    }

    /// <summary>The join search: the page's DataGridSearch grid shows the cases whose values hold ?text.</summary>
    public partial class CJoinSearch : CSite
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var table = new DataTable("RESULTS");
            foreach (var header in CaseOutput.Headers)
            {
                table.Columns.Add(header, typeof(string));
            }
            foreach (var record in oBLWorkPortal.SearchCases(ReadQFString("text", null)))
            {
                table.Rows.Add(CaseOutput.Row(record, oUser.Credential.UserId).Select(v => (object)Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray());
            }
            if (FindControl("DataGridSearch") is DataGrid grid)
            {
                grid.DataSource = table;
                grid.DataBind();
            }
        }
    }

    /// <summary>
    /// A case letter: OpenLetter shows the letter ?idLetter (a document template's id or name; the
    /// first one when absent) filled with the values of the case ?idCase.
    /// </summary>
    public partial class CLetter : CSite
    {
        protected virtual void Page_Load(object sender, EventArgs e)
        {
            OpenLetter();
        }

        protected void OpenLetter()
        {
            var record = CaseOutput.RequestedCase(this) ?? throw EndWithStatus(404, "The request names no existing case (idCase).");
            var idLetter = ReadQFString("idLetter", null);
            var letter = (idLetter == null ? CCaseLetter.All().FirstOrDefault() : CCaseLetter.Find(idLetter))
                         ?? throw EndWithStatus(404, "The letter " + idLetter + " does not exist.");
            PageOutput.Write(this, HtmlRender.Heading(letter.Name) + "<pre id=\"letter\">" + PageOutput.E(letter.Fill(record.Id)) + "</pre>");
        }
    }

    /// <summary>The application's log: the error events kept (seed "errorLogs" and those met since), filtered by ?text.</summary>
    public partial class CPrireNorLog : CSite
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            var text = ReadQFString("text", "");
            var events = Prirenor.Diagnostics.Collector.ErrorLogEvent.All()
                .Where(x => text.Length == 0 || (x.Description ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || (x.UserName ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderByDescending(x => x.DateTime);
            PageOutput.Write(this, HtmlRender.Table("log", new[] { "Date", "User", "Node", "Description" },
                events.Select(x => new object[] { x.DateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), x.UserName, x.Node, x.Description })));
        }

        protected virtual void InitializeComponent()
        {
            Load += Page_Load;
        }
    }

    /// <summary>
    /// The upload page: the files of a POST are kept (appSetting UploadPath under the site, and the
    /// in-memory file store) and listed with their ids.
    /// </summary>
    public partial class CUpload : CSite
    {
        /// <summary>The label of the file input (the markup's span).</summary>
        protected HtmlGenericControl spnFileUploadLabel;

        /// <summary>Whether a file of that name may be kept (any file, here).</summary>
        protected virtual bool Accepts(string fileName) => !string.IsNullOrEmpty(Path.GetFileName(fileName));

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Request.Files.Count == 0)
            {
                return;
            }
            var folder = Server.MapPath("~/" + (Prirenor.Settings.CSettingsFactory.Settings["UploadPath"] ?? "App_Data/Uploads"));
            Directory.CreateDirectory(folder);
            var rows = new List<object[]>();
            for (var i = 0; i < Request.Files.Count; i++)
            {
                var file = Request.Files[i];
                var name = Path.GetFileName(file.FileName ?? "");
                if (!Accepts(name))
                {
                    rows.Add(new object[] { name, "", PageOutput.Text("FileRefused", "refused") });
                    continue;
                }
                byte[] content;
                using (var buffer = new MemoryStream())
                {
                    file.InputStream.CopyTo(buffer);
                    content = buffer.ToArray();
                }
                var stored = Stubs.FileStore.Add(name, file.ContentType, content, ReadQFInt("idCase", 0) == 0 ? (int?)null : ReadQFInt("idCase", 0));
                File.WriteAllBytes(Path.Combine(folder, stored.Id.ToString("N") + "_" + name), content);
                rows.Add(new object[] { name, stored.Id, content.Length });
            }
            PageOutput.Write(this, HtmlRender.Table("uploaded", new[] { "File", "Id", "Bytes" }, rows));
        }
    }

    /// <summary>The image upload page: as the upload page, for image files (.png .jpg .jpeg .gif .bmp) only.</summary>
    public partial class CUploadImageFile : CUpload
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };

        protected override bool Accepts(string fileName) =>
            base.Accepts(fileName) && ImageExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
    }

    /// <summary>The invalid-session page (open without a session): its message in CLabel1.</summary>
    public partial class CInvalidSessionError : CSite
    {
        protected override bool RequiresSession => false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.SetText(this, "CLabel1", PageOutput.Text("InvalidSession", "Your session is not valid; sign in again."));
        }
    }

    /// <summary>The error of an asynchronous activity (seed "asynchExecutions" of ?idWorkItem or ?idAsynchExecution) in CLabel1.</summary>
    public partial class CAsynchWorkitemError : CSite
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idWorkItem = ReadQFInt("idWorkItem", 0);
            var id = ReadQFInt("idAsynchExecution", 0);
            var execution = Stubs.SeedData.Array("asynchExecutions").OfType<JObject>()
                                .FirstOrDefault(x => (idWorkItem != 0 && (int?)x["workitem"] == idWorkItem) || (id != 0 && (int?)x["id"] == id))
                            ?? throw EndWithStatus(404, "No asynchronous execution of that activity is known.");
            PageOutput.SetText(this, "CLabel1", (string)execution["error"] + " (" + PageOutput.Text("Retries", "retries") + ": " + (int?)execution["retries"] + ")");
        }
    }

    /// <summary>The waiting page while a case is created: the process (?idWfClass) in lblProcessName and the case (?idCase) in lblRadNumberName.</summary>
    public partial class CWaiting : CSite
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var process = Stubs.ProcessEngine.FindProcess(ReadQFInt("idWfClass", 0));
            var record = Stubs.ProcessEngine.FindCase(ReadQFInt("idCase", 0));
            PageOutput.SetText(this, "lblProcessName", process?.DisplayName ?? PageOutput.Text("PleaseWait", "Please wait..."));
            PageOutput.SetText(this, "lblRadNumberName", record?.RadNumber ?? "");
        }
    }
}

namespace PrireNor.UI.WFBiz
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI.WebControls;
    using Newtonsoft.Json.Linq;
    using PrireNor.Organization.Users;
    using PrireNor.Web.Services.Rest.CaseHandler.Facade;
    using Prirenor.Injection;
    using Prirenor.Interfaces.AuthLog;
    using Prirenor.Metadata.Multilanguage;

    /// <summary>The document templates (IDocumentTemplatesFacade) in tblLicense, and the licence state, which the templates' generation needs (the licensing stand-in refuses).</summary>
    public partial class CAdminDocumentTemplates : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var license = ServiceLocator.GlobalLazyComponentForLegacyCode<PrireNor.Web.Services.Rest.LicenseHandler.Facade.ILicenseHandlerFacade>.Service.GetLicense();
            var templates = ServiceLocator.GlobalLazyComponentForLegacyCode<PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Facade.IDocumentTemplatesFacade>.Service.GetTemplates();
            PageOutput.SetText(this, "CLabel1", PageOutput.Text("DocumentTemplatesTitle", "Document templates"));
            PageOutput.SetText(this, "CLabel2", PageOutput.Text("Name", "Name"));
            PageOutput.SetText(this, "CLabel3", PageOutput.Text("Format", "Format"));
            PageOutput.SetText(this, "CLabel4", PageOutput.Text("UploadDate", "Uploaded"));
            PageOutput.SetText(this, "CLabel6", PageOutput.Text("License", "Licence"));
            PageOutput.SetText(this, "lblLicense", Convert.ToString(license["message"]));
            PageOutput.SetText(this, "LblMessage", templates.Count + " " + PageOutput.Text("Templates", "templates"));
            if (FindControl("tblLicense") is Table table)
            {
                foreach (var t in templates)
                {
                    var row = new TableRow();
                    row.Cells.Add(new TableCell { Text = PageOutput.E(t.Name) });
                    row.Cells.Add(new TableCell { Text = PageOutput.E(t.Format) });
                    row.Cells.Add(new TableCell { Text = PageOutput.E(t.UploadDate.ToString("yyyy-MM-dd")) });
                    table.Rows.Add(row);
                }
            }
            foreach (var id in new[] { "btnBuy", "btnLicense" })
            {
                if (FindControl(id) is Button button)
                {
                    button.Enabled = false;
                }
            }
            if (FindControl("CButton1") is Button refresh)
            {
                refresh.Text = PageOutput.Text("Refresh", "Refresh");
            }
        }
    }

    /// <summary>The entities and their attributes (extended record definitions); ?idEntity shows one.</summary>
    public partial class CAdminRecExtended : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idEntity = ReadQFInt("idEntity", 0);
            var definitions = Stubs.EntityData.Definitions().Where(d => idEntity == 0 || (int?)d["id"] == idEntity).ToList();
            PageOutput.Write(this, "<h2>" + PageOutput.E(PageOutput.Text("AdminRecExtended", "Entity definitions")) + "</h2>"
                + PageOutput.Table("entities", new[] { "Id", "Name", "Kind", "Attributes" }, definitions.Select(d => new object[]
                {
                    (int?)d["id"], (string)d["displayName"] ?? (string)d["name"], (string)d["kind"],
                    string.Join(", ", (d["attributes"] as JArray ?? new JArray()).OfType<JObject>().Select(a => (string)a["name"] + ":" + (string)a["type"]))
                })));
        }
    }

    /// <summary>
    /// The asynchronous work items in error (disabled), from the case stand-in; a POST action=enable
    /// with idWfClass and idTask enables those of that task again.
    /// </summary>
    public partial class CAsynchDisabledWorkitems : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var cases = ServiceLocator.GlobalLazyComponentForLegacyCode<ICaseHandlerFacade>.Service;
            PageOutput.SetHtml(this, "SpanHeader", GetHeader());
            if (Request.HttpMethod == "POST" && Request.Form["action"] == "enable")
            {
                var enabled = cases.EnableAsynchExecutions(ReadQFInt("idWfClass", 0), ReadQFInt("idTask", 0));
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(enabled ? PageOutput.Text("AsynchEnabled", "The work items were enabled.") : PageOutput.Text("AsynchNoneEnabled", "No work item was enabled.")) + "</p>");
            }
            var activities = cases.GetAsyncActivities(oUser.Credential, 1, 1000).Data;
            PageOutput.Write(this, PageOutput.Table("asynch", new[] { "Case", "Work item", "Process", "Task", "Retries", "Last try", "" }, activities.Select(a => new object[]
            {
                a.RadNumber, PageOutput.Link("AsynchWorkitemLog.aspx?idCase=" + a.Case + "&idWorkitem=" + a.WorkItem, a.WorkItem), a.WfClsDisplayName, a.TskDisplayName, a.AwCurrentRetries,
                a.LastProcessDate.ToString("yyyy-MM-dd HH:mm"),
                new HtmlString("<button type=\"submit\" name=\"action\" value=\"enable\" formaction=\"?idWfClass=" + a.WfClass + "&amp;idTask=" + a.Task + "\">Enable</button>")
            })));
        }
    }

    /// <summary>The log of one asynchronous work item (?idCase, ?idWorkitem): its case, process and task, then its retries.</summary>
    public partial class CAsynchWorkitemLog : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idCase = ReadQFInt("idCase", 0);
            var idWorkitem = ReadQFInt("idWorkitem", 0);
            var workItem = Stubs.ProcessEngine.FindWorkItem(idWorkitem);
            var rec = Stubs.ProcessEngine.FindCase(idCase != 0 ? idCase : workItem?.CaseId ?? 0);
            var process = rec == null ? null : Stubs.ProcessEngine.FindProcess(rec.ProcessId);
            var task = workItem == null ? null : Stubs.ProcessEngine.FindTask(workItem.TaskId);
            PageOutput.SetText(this, "lblRadNumberName", PageOutput.Text("CaseNumber", "Case") + ": " + (rec?.RadNumber ?? "-"));
            PageOutput.SetText(this, "lblProcessName", PageOutput.Text("Process", "Process") + ": " + (process?.DisplayName ?? "-"));
            PageOutput.SetText(this, "lblTaskName", PageOutput.Text("Task", "Task") + ": " + (task?.DisplayName ?? "-"));
            var log = ServiceLocator.GlobalLazyComponentForLegacyCode<ICaseHandlerFacade>.Service
                .getAsynchExecutionLog(oUser.Credential, rec?.Id ?? idCase, idWorkitem, 0, new PrireNor.Web.Services.Rest.Base.ValueObject.PaginationInfo { ActualPage = 1, PageSize = 1000 }).Item1;
            PageOutput.Write(this, PageOutput.Table("asynchLog", new[] { "#", "Date", "Message" }, log.Select(l => new object[] { l.IdAsynchWIRetry, l.AwrRetryDate.ToString("yyyy-MM-dd HH:mm"), l.AwrMessage })));
        }
    }

    /// <summary>
    /// The authentication log, filtered by the fields domain, username, eventType and eventSubType
    /// (names or numbers of the log's event types; empty: all).
    /// </summary>
    public partial class CAuthLogQuery : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.SetText(this, "lblHeader", PageOutput.Text("AuthLogQueryTitle", "Authentication log"));
            PageOutput.SetText(this, "lblDomain", PageOutput.Text("Domain", "Domain"));
            PageOutput.SetText(this, "lblUsername", PageOutput.Text("UserName", "User name"));
            PageOutput.SetText(this, "lblEventType", PageOutput.Text("EventType", "Event"));
            PageOutput.SetText(this, "lblEventSubType", PageOutput.Text("EventSubType", "Detail"));
            AuthenticationLogEventType type;
            AuthenticationLogEventSubType subType;
            Enum.TryParse(ReadQFString("eventType", ""), true, out type);
            Enum.TryParse(ReadQFString("eventSubType", ""), true, out subType);
            var entries = new AuthLogService().Search(new AuthLogParameters
            {
                Domain = ReadQFString("domain", ""),
                UserName = ReadQFString("username", ""),
                EventType = type,
                EventSubType = subType
            });
            PageOutput.Write(this, PageOutput.Table("authLog", new[] { "Date", "Domain", "User", "Event", "Detail" },
                entries.Select(l => new object[] { l.Date.ToString("yyyy-MM-dd HH:mm:ss"), l.Domain, l.UserName, l.EventType, l.EventSubType })));
        }
    }

    /// <summary>
    /// The cases monitor: the area, skill, role, position and location lists hold the organization's
    /// objects; the button next to a list (posted) shows, in its grid, the users of the chosen object
    /// with their pending work items (only the users with chkOnlyUserInformation).
    /// </summary>
    public partial class CCasesMonitor : CAdminPage
    {
        private static readonly string[][] Filters =
        {
            new[] { "Area", "ddlArea", "btnArea", "dgArea", "h_Area" },
            new[] { "Skill", "ddlSkill", "btnSkill", "dgSkill", "h_Skill" },
            new[] { "Role", "ddlRole", "btnRole", "dgRole", "h_Role" },
            new[] { "Position", "tddPosition", "btnPosition", "dgPosition", "h_Position" },
            new[] { "Location", "tddLocation", "btnLocation", "dgLocation", "h_Location" }
        };

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.SetText(this, "CLabel1", PageOutput.Text("CasesMonitorTitle", "Cases monitor"));
            PageOutput.SetText(this, "Clabel2", PageOutput.Text("Area", "Area"));
            PageOutput.SetText(this, "Clabel5", PageOutput.Text("Skill", "Skill"));
            PageOutput.SetText(this, "Clabel3", PageOutput.Text("Role", "Role"));
            PageOutput.SetText(this, "Clabel7", PageOutput.Text("Position", "Position"));
            PageOutput.SetText(this, "Clabel4", PageOutput.Text("Location", "Location"));
            PageOutput.SetText(this, "CLABEL8", PageOutput.Text("OnlyUserInformation", "Only user information"));
            PageOutput.SetText(this, "Clabel6", PageOutput.Text("CasesMonitorHelp", "Choose an object and show its users' pending work."));
            var onlyUsers = (FindControl("chkOnlyUserInformation") as System.Web.UI.HtmlControls.HtmlInputCheckBox)?.Checked ?? false;
            foreach (var filter in Filters)
            {
                var list = FindControl(filter[1]) as ListControl;
                if (list != null && list.Items.Count == 0)
                {
                    foreach (var item in UserDirectory.Org(filter[0]))
                    {
                        list.Items.Add(new ListItem(item.DisplayName ?? item.Name, item.Id.ToString()));
                    }
                }
                if (FindControl(filter[2]) is Button button)
                {
                    button.Text = PageOutput.Text("Show", "Show");
                }
                if (list == null || !IsPostBack || Request.Form[FindControl(filter[2])?.UniqueID ?? filter[2]] == null)
                {
                    continue;
                }
                var chosen = UserDirectory.Org(filter[0]).FirstOrDefault(o => o.Id.ToString() == list.SelectedValue);
                if (FindControl(filter[4]) is System.Web.UI.HtmlControls.HtmlInputHidden hidden)
                {
                    hidden.Value = list.SelectedValue;
                }
                var users = chosen == null ? new List<UserRecord>() : UserDirectory.Users.Where(u => UserDirectory.HasOrg(u, chosen)).ToList();
                var table = new System.Data.DataTable();
                table.Columns.Add("User");
                table.Columns.Add("FullName");
                if (!onlyUsers)
                {
                    table.Columns.Add("PendingWorkItems", typeof(int));
                    table.Columns.Add("OpenCases", typeof(int));
                }
                foreach (var u in users)
                {
                    var pending = Stubs.ProcessEngine.Cases().SelectMany(c => c.WorkItems).Where(w => w.IsPending && w.AssigneeId == u.Id).ToList();
                    if (onlyUsers)
                    {
                        table.Rows.Add(u.DomainAndLogin, u.FullName);
                    }
                    else
                    {
                        table.Rows.Add(u.DomainAndLogin, u.FullName, pending.Count, pending.Select(w => w.CaseId).Distinct().Count());
                    }
                }
                if (FindControl(filter[3]) is DataGrid grid)
                {
                    grid.DataSource = table;
                    grid.DataBind();
                }
            }
        }
    }

    /// <summary>The pending work items of one user (?idUser) for the cases monitor.</summary>
    public partial class CCasesMonitorDetail : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var user = UserDirectory.Find(ReadQFInt("idUser", 0));
            var items = user == null ? new List<Tuple<Stubs.CaseRecord, Stubs.WorkItemRecord>>()
                : Stubs.ProcessEngine.Cases().SelectMany(c => c.WorkItems.Where(w => w.IsPending && w.AssigneeId == user.Id).Select(w => Tuple.Create(c, w))).ToList();
            PageOutput.Write(this, "<h2>" + PageOutput.E(user == null ? PageOutput.Text("UnknownUser", "Unknown user") : user.FullName) + "</h2>"
                + PageOutput.Table("workitems", new[] { "Case", "Process", "Task", "Since" }, items.Select(t => new object[]
                {
                    t.Item1.RadNumber, Stubs.ProcessEngine.FindProcess(t.Item1.ProcessId)?.DisplayName, Stubs.ProcessEngine.FindTask(t.Item2.TaskId)?.DisplayName, t.Item2.EntryDate.ToString("yyyy-MM-dd HH:mm")
                })));
        }
    }

    /// <summary>
    /// The default assignation user of each process (the user service's, which the REST side reads
    /// too): a POST with idProcess and idUser sets it (idUser 0 clears it).
    /// </summary>
    public partial class CDefaultAssignationUser : CAdminPage
    {
        private static PrireNor.Web.Services.Rest.UserHandler.Facade.IUserHandlerFacade Users =>
            ServiceLocator.GlobalLazyComponentForLegacyCode<PrireNor.Web.Services.Rest.UserHandler.Facade.IUserHandlerFacade>.Service;

        /// <summary>The default assignation user of the process, or 0.</summary>
        public static int DefaultUserOf(int idProcess)
        {
            return Users.GetDefaultAssignationUserToAllProcess().FirstOrDefault(d => d.IdWfClass == idProcess)?.IdUser ?? 0;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.SetText(this, "lblHelp", PageOutput.Text("DefaultAssignationHelp", "Choose the user that gets a process's work when nobody else can."));
            PageOutput.SetText(this, "lblSelectProcess", PageOutput.Text("SelectProcess", "Process"));
            PageOutput.SetText(this, "lblOrganization", PageOutput.Text("Organization", "Organization"));
            PageOutput.SetText(this, "ClabelOrganization", oOrganizationManager.getOrganizations().FirstOrDefault()?.DisplayName ?? "");
            PageOutput.SetText(this, "lblSelectUser", PageOutput.Text("SelectUser", "User"));
            if (FindControl("selectCategoryControl") is PrireNor.UI.WFBiz.WorkPortal.CSelectCategoryItem chooser)
            {
                var applications = oBLApplication.GetApplication(0);
                chooser.setApplicationInfo(applications, oUser);
                foreach (System.Data.DataRow row in applications.Tables[0].Rows)
                {
                    chooser.addCategoryInfo(oBLApplication.GetCategory(Convert.ToInt32(row["idApplication"]), true, false), oUser);
                }
            }
            if (PageOutput.Posted(this, "idProcess"))
            {
                var idProcess = ReadQFInt("idProcess", 0);
                var idUser = ReadQFInt("idUser", 0);
                if (Stubs.ProcessEngine.FindProcess(idProcess) != null && (idUser == 0 || UserDirectory.Find(idUser) != null))
                {
                    Users.AssignationUser(idProcess, idUser);
                    PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(PageOutput.Text("Saved", "Saved.")) + "</p>");
                }
            }
            var users = UserDirectory.Users;
            PageOutput.Write(this, PageOutput.Table("defaults", new[] { "Process", "Default user", "" }, Stubs.ProcessEngine.Processes().Select(p => new object[]
            {
                p.DisplayName, UserDirectory.Find(DefaultUserOf(p.Id))?.DomainAndLogin ?? "-",
                new HtmlString("<form method=\"post\"><select name=\"idUser\"><option value=\"0\">-</option>"
                    + string.Concat(users.Select(u => "<option value=\"" + u.Id + "\">" + PageOutput.E(u.DomainAndLogin) + "</option>"))
                    + "</select><button type=\"submit\" name=\"idProcess\" value=\"" + p.Id + "\">Set</button></form>")
            })));
        }
    }

    /// <summary>Encrypts the posted text (field text) with the product's encryption and shows the result.</summary>
    public partial class CEncrypt : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var text = ReadQFString("text", null);
            var sb = new StringBuilder("<h2>" + PageOutput.E(PageOutput.Text("EncryptTitle", "Encrypt a text")) + "</h2>"
                + "<form method=\"post\"><input name=\"text\" value=\"" + PageOutput.E(text) + "\"> <input type=\"submit\" value=\"" + PageOutput.E(PageOutput.Text("Encrypt", "Encrypt")) + "\"></form>");
            if (!string.IsNullOrEmpty(text))
            {
                sb.Append("<p>").Append(PageOutput.E(PageOutput.Text("EncryptedText", "Encrypted text"))).Append(": <code id=\"encrypted\">")
                  .Append(PageOutput.E(PrireNor.Commons.Encryption.EncryptString(text))).Append("</code></p>");
            }
            PageOutput.Write(this, sb.ToString());
        }
    }

    /// <summary>Administration action on a case (?idCase): shows it and its work items; a POST action=abort (reason) aborts it.</summary>
    public partial class CAdminItem : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idCase = ReadQFInt("idCase", 0);
            if (Request.HttpMethod == "POST" && Request.Form["action"] == "abort" && Stubs.ProcessEngine.FindCase(idCase) != null)
            {
                var aborted = Stubs.ProcessEngine.Abort(idCase, oUser.idUser, Request.Form["reason"] ?? "Aborted by the administrator");
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(aborted != null ? PageOutput.Text("CaseAborted", "The case was aborted.") : PageOutput.Text("CaseNotAborted", "The case could not be aborted.")) + "</p>");
            }
            var rec = Stubs.ProcessEngine.FindCase(idCase);
            if (rec == null)
            {
                PageOutput.Write(this, PageOutput.Table("cases", new[] { "Case", "Process", "Status", "Created" }, Stubs.ProcessEngine.Cases().Select(c => new object[]
                {
                    PageOutput.Link(Request.Path + "?idCase=" + c.Id, c.RadNumber), Stubs.ProcessEngine.FindProcess(c.ProcessId)?.DisplayName, c.Status, c.Created.ToString("yyyy-MM-dd")
                })));
                return;
            }
            PageOutput.Write(this, "<h2>" + PageOutput.E(PageOutput.Text("CaseNumber", "Case") + " " + rec.RadNumber) + " (" + PageOutput.E(rec.Status) + ")</h2>"
                + PageOutput.Table("workitems", new[] { "Work item", "Task", "Assignee", "Status" }, rec.WorkItems.Select(w => new object[]
                {
                    w.Id, Stubs.ProcessEngine.FindTask(w.TaskId)?.DisplayName, UserDirectory.Find(w.AssigneeId)?.DomainAndLogin ?? "-", w.Status
                }))
                + (rec.IsOpen ? "<form method=\"post\"><input type=\"hidden\" name=\"idCase\" value=\"" + rec.Id + "\"><input name=\"reason\"> <button type=\"submit\" name=\"action\" value=\"abort\">Abort</button></form>" : ""));
        }
    }

    /// <summary>The licence page: the licence state from the licensing stand-in (which always refuses: no valid licence) in CLabel2; buying is not available.</summary>
    public partial class CAdminLicense : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var licenses = ServiceLocator.GlobalLazyComponentForLegacyCode<PrireNor.Web.Services.Rest.LicenseHandler.Facade.ILicenseHandlerFacade>.Service;
            var license = licenses.GetLicense();
            var canAdd = licenses.CanAddNewUser();
            PageOutput.SetHtml(this, "SpanHeader", GetHeader());
            PageOutput.SetText(this, "CLabel2", Convert.ToString(license["message"]));
            if (FindControl("btnBuy") is Button buy)
            {
                buy.Text = PageOutput.Text("BuyLicense", "Buy a licence");
                if (IsPostBack && Request.Form[buy.UniqueID] != null)
                {
                    PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(PageOutput.Text("LicenseNotForSale", "No licence can be bought or installed here.")) + "</p>");
                }
            }
            PageOutput.Write(this, PageOutput.Table("license", new[] { "Valid", "Licensed users", "Active users", "Can add users" },
                new[] { new object[] { license["valid"], license["licensedUsers"], license["activeUsers"], canAdd["canAddNewUser"] } }));
        }
    }

    /// <summary>
    /// The interface texts: the keys and texts of a category (?category) in a language (?culture); a
    /// POST with key and text personalizes one.
    /// </summary>
    public partial class CAdminLocResources : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var categories = LanguageCatalog.Categories();
            var category = ReadQFString("category", categories.FirstOrDefault() ?? "");
            var culture = ReadQFString("culture", LanguageCatalog.DefaultCode);
            if (PageOutput.Posted(this, "key") && !string.IsNullOrEmpty(Request.Form["key"]))
            {
                LanguageCatalog.Personalize(category, culture, Request.Form["key"], Request.Form["text"] ?? "");
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(PageOutput.Text("Saved", "Saved.")) + "</p>");
            }
            PageOutput.Write(this, "<p>" + string.Join(" | ", categories.Select(c => PageOutput.Link("?category=" + HttpUtility.UrlEncode(c) + "&culture=" + HttpUtility.UrlEncode(culture), c).ToHtmlString())) + "</p>"
                + "<p>" + string.Join(" | ", LanguageCatalog.Languages().Select(l => PageOutput.Link("?category=" + HttpUtility.UrlEncode(category) + "&culture=" + l.Code, l.DisplayName).ToHtmlString())) + "</p>"
                + PageOutput.Table("texts", new[] { "Key", "Text" }, LanguageCatalog.Texts(category, culture).Select(p => new object[] { p.Key, p.Value }))
                + "<form method=\"post\"><input name=\"key\" placeholder=\"key\"> <input name=\"text\" placeholder=\"text\"> <input type=\"submit\" value=\"Save\"></form>");
        }
    }

    /// <summary>Localization operations: the languages and whether they are enabled; a POST action=reset drops every personalized text.</summary>
    public partial class CAdminLocOperations : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Request.HttpMethod == "POST" && Request.Form["action"] == "reset")
            {
                var reset = LanguageCatalog.ResetPersonalization();
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(reset ? PageOutput.Text("PersonalizationReset", "The personalized texts were dropped.") : PageOutput.Text("NothingToReset", "There were no personalized texts.")) + "</p>");
            }
            PageOutput.Write(this, PageOutput.Table("languages", new[] { "Code", "Language", "Enabled", "Default" }, LanguageCatalog.Languages().Select(l => new object[] { l.Code, l.DisplayName, l.Enabled, l.IsDefault }))
                + "<p><button type=\"submit\" name=\"action\" value=\"reset\">" + PageOutput.E(PageOutput.Text("ResetPersonalization", "Drop the personalized texts")) + "</button></p>");
        }
    }

    /// <summary>The display names of the entities and their attributes, to localize.</summary>
    public partial class CAdminEntityMetadata : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.Write(this, PageOutput.Table("entityMetadata", new[] { "Entity", "Display name", "Attribute" }, Stubs.EntityData.Definitions().SelectMany(d =>
                (d["attributes"] as JArray ?? new JArray()).OfType<JObject>().Select(a => new object[] { (string)d["name"], (string)d["displayName"], (string)a["name"] }))));
        }
    }

    /// <summary>The display names of the processes and their tasks, to localize.</summary>
    public partial class CAdminMetadata : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.Write(this, PageOutput.Table("metadata", new[] { "Process", "Process display name", "Task", "Task display name" }, Stubs.ProcessEngine.Processes().SelectMany(p =>
                p.Tasks.Select(t => new object[] { p.Name, p.DisplayName, t.Name, t.DisplayName }))));
        }
    }

    /// <summary>
    /// The users' pending requests, as the user service lists them (IUserHandlerFacade, also read by
    /// rest/Users/UserPendingRequests): a locked user asks to be unlocked, an expired one for a new
    /// password, a disabled one to be enabled.
    /// </summary>
    public partial class CUserPendingRequests : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.SetText(this, "lblHeader", PageOutput.Text("UserPendingRequestsTitle", "Pending user requests"));
            var requests = ServiceLocator.GlobalLazyComponentForLegacyCode<PrireNor.Web.Services.Rest.UserHandler.Facade.IUserHandlerFacade>.Service
                .GetUserPendingRequests(new PrireNor.Web.Services.Rest.Base.ValueObject.PaginationInfo { ActualPage = 1, PageSize = 1000 }).Requests;
            PageOutput.Write(this, PageOutput.Table("requests", new[] { "User", "Full name", "Request" }, requests.Select(r => new object[]
            {
                PageOutput.Link("ProcessUserPendingRequest.aspx?idUser=" + r.IdUser, r.Domain + "\\" + r.UserName), r.FullName, r.Request
            })));
        }
    }

    /// <summary>
    /// Processes the pending request of one user (?idUser): shows the user's name, domain, e-mail and
    /// state; a POST action=save sets the state posted (locked, enabled, expired: check boxes) and,
    /// when one is given, a new password.
    /// </summary>
    public partial class CProcessUserPendingRequest : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idUser = ReadQFInt("idUser", 0);
            PageOutput.SetText(this, "lblHeader", PageOutput.Text("ProcessUserPendingRequestTitle", "User request"));
            if (UserDirectory.Find(idUser) == null)
            {
                PageOutput.Write(this, "<p class=\"error\">" + PageOutput.E(PageOutput.Text("UnknownUser", "Unknown user")) + "</p>");
                return;
            }
            if (Request.HttpMethod == "POST" && Request.Form["action"] == "save")
            {
                var password = Request.Form["password"];
                UserDirectory.Update(idUser, u =>
                {
                    u.Locked = Request.Form["locked"] != null;
                    u.Enabled = Request.Form["enabled"] != null;
                    u.Expired = Request.Form["expired"] != null;
                    if (!string.IsNullOrEmpty(password))
                    {
                        u.Password = password;
                    }
                });
                UserDirectory.Log(idUser, oUser.idUser, "ProcessRequest", "Processed the user's pending request");
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(PageOutput.Text("RequestProcessed", "The request was processed.")) + "</p>");
            }
            var user = UserDirectory.Find(idUser);
            PageOutput.SetText(this, "lblUsername", PageOutput.Text("UserName", "User name") + ": " + user.Login);
            PageOutput.SetText(this, "lblDomain", PageOutput.Text("Domain", "Domain") + ": " + user.Domain);
            PageOutput.SetText(this, "lblEmail", PageOutput.Text("Email", "E-mail") + ": " + user.Email);
            PageOutput.SetText(this, "lblPassword", PageOutput.Text("NewPassword", "New password"));
            PageOutput.SetText(this, "lblLocked", PageOutput.Text("Locked", "Locked") + ": " + user.Locked);
            PageOutput.SetText(this, "lblEnabled", PageOutput.Text("Enabled", "Enabled") + ": " + user.Enabled);
            PageOutput.SetText(this, "lblExpired", PageOutput.Text("Expired", "Expired") + ": " + user.Expired);
            PageOutput.Write(this, "<p><input type=\"password\" name=\"password\"> "
                + "<label><input type=\"checkbox\" name=\"locked\"" + (user.Locked ? " checked" : "") + "> Locked</label> "
                + "<label><input type=\"checkbox\" name=\"enabled\"" + (user.Enabled ? " checked" : "") + "> Enabled</label> "
                + "<label><input type=\"checkbox\" name=\"expired\"" + (user.Expired ? " checked" : "") + "> Expired</label> "
                + "<button type=\"submit\" name=\"action\" value=\"save\">Save</button></p>");
        }
    }

    /// <summary>The users of a profile (?type: Role, Group, Position...; ?idProfile).</summary>
    public partial class CProfilesAdminListUser : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var type = ReadQFString("type", "Role");
            var profile = UserDirectory.Org(type).FirstOrDefault(o => o.Id == ReadQFInt("idProfile", 0));
            PageOutput.SetText(this, "CTitle", profile == null ? PageOutput.Text("UnknownProfile", "Unknown profile") : type + ": " + (profile.DisplayName ?? profile.Name));
            PageOutput.SetText(this, "lblHelp", PageOutput.Text("ProfileUsersHelp", "The users of the profile."));
            var users = profile == null ? new List<UserRecord>() : UserDirectory.Users.Where(u => UserDirectory.HasOrg(u, profile)).ToList();
            PageOutput.Write(this, PageOutput.Table("profileUsers", new[] { "Login", "Full name", "E-mail" }, users.Select(u => new object[] { u.DomainAndLogin, u.FullName, u.Email })));
        }
    }

    /// <summary>Searches the profiles (roles, groups, positions, locations, skills, areas) whose name holds ?name, of ?type (all types when absent).</summary>
    public partial class CProfilesAdminSearch : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.SetText(this, "lblHelp", PageOutput.Text("ProfileSearchHelp", "Search profiles by name."));
            var name = ReadQFString("name", "");
            var type = ReadQFString("type", null);
            var found = UserDirectory.Org(type).Where(o => o.Kind != "Organization" && ((o.Name ?? "").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0 || (o.DisplayName ?? "").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0));
            PageOutput.Write(this, "<form method=\"get\"><input name=\"name\" value=\"" + PageOutput.E(name) + "\"> <input type=\"submit\" value=\"Search\"></form>"
                + PageOutput.Table("profiles", new[] { "Type", "Name", "Display name" }, found.Select(o => new object[]
                {
                    o.Kind, PageOutput.Link("ProfilesAdminListUser.aspx?type=" + o.Kind + "&idProfile=" + o.Id, o.Name), o.DisplayName
                })));
        }
    }

    /// <summary>The mail with a user's password (?idUser): To, Subject and Body shown; a POST action=send sends it (kept in the outbox).</summary>
    public partial class CSendPasswordToUser : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var user = UserDirectory.Find(ReadQFInt("idUser", 0));
            if (user == null)
            {
                PageOutput.Write(this, "<p class=\"error\">" + PageOutput.E(PageOutput.Text("UnknownUser", "Unknown user")) + "</p>");
                return;
            }
            PageOutput.SetText(this, "lblTo", PageOutput.Text("MailTo", "To") + ": " + user.Email);
            PageOutput.SetText(this, "lblSubject", PageOutput.Text("MailSubject", "Subject") + ": " + AdminMail.PasswordSubject);
            PageOutput.SetText(this, "lblBody", PageOutput.Text("MailBody", "Body") + ": " + AdminMail.PasswordBody(user).Replace(user.Password ?? "", "********"));
            if (Request.HttpMethod == "POST" && Request.Form["action"] == "send")
            {
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(AdminMail.SendPassword(user)) + "</p>");
                return;
            }
            PageOutput.Write(this, "<p><input type=\"hidden\" name=\"idUser\" value=\"" + user.Id + "\"><button type=\"submit\" name=\"action\" value=\"send\">Send</button></p>");
        }
    }

    /// <summary>The users' activity: their last sign-in, sign-ins and failed sign-ins (the authentication log). InitializeComponent wires it.</summary>
    public partial class CUsersActivity : CAdminPage
    {
        protected void InitializeComponent()
        {
            Load += (sender, e) => PageOutput.Write(this, PageOutput.Table("activity", UsersActivityData.Headers, UsersActivityData.Rows()));
        }
    }

    /// <summary>The users' activity as a CSV file (UsersActivity.csv).</summary>
    public partial class CUsersActivityFile : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var csv = new StringBuilder(string.Join(";", UsersActivityData.Headers)).Append("\r\n");
            foreach (var row in UsersActivityData.Rows())
            {
                csv.Append(string.Join(";", row.Select(c => "\"" + Convert.ToString(c).Replace("\"", "\"\"") + "\""))).Append("\r\n");
            }
            Response.Clear();
            Response.ContentType = "text/csv";
            Response.AddHeader("Content-Disposition", "attachment; filename=UsersActivity.csv");
            Response.Write(csv.ToString());
            Response.Flush();
            Response.SuppressContent = true;
            Context.ApplicationInstance.CompleteRequest();
        }
    }

    internal static partial class UsersActivityData
    {
        public static readonly string[] Headers = { "User", "Full name", "Enabled", "Last sign-in", "Sign-ins", "Failed sign-ins" };

        public static IEnumerable<object[]> Rows()
        {
            var log = new AuthLogService();
            var all = log.Search(new AuthLogParameters());
            return UserDirectory.Users.Select(u =>
            {
                var last = AuthLogService.LatestLogin(u.Id);
                return new object[]
                {
                    u.DomainAndLogin, u.FullName, u.Enabled, last == null ? "-" : last.Date.ToString("yyyy-MM-dd HH:mm"),
                    all.Count(l => l.IdUser == u.Id && l.EventType == AuthenticationLogEventType.Login),
                    all.Count(l => l.IdUser == u.Id && l.EventType == AuthenticationLogEventType.LoginFailed)
                };
            }).ToList();
        }
    }
}

namespace PrireNor.UI.WFBiz
{
    using System;

    public partial class CListaDetalle
    {
        /// <summary>Items (cases) get check boxes: the administrator's list of every case.</summary>
        protected bool m_bCheckBoxItem;

        /// <summary>Work items get check boxes.</summary>
        protected bool m_bCheckBoxWorkItem;

        /// <summary>Events are listed as tasks.</summary>
        protected bool m_bGetEventsAsTasks;

        public CListaDetalle()
        {
            Load += (sender, e) => Page_Load(sender, e);
        }

        /// <summary>Runs on Load before the list is written; pages override it to set the list's options.</summary>
        protected virtual void Page_Load(object sender, EventArgs e)
        {
        }
    }
}

namespace PrireNor.UI.WFBiz
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using Newtonsoft.Json.Linq;
    using PrireNor.Defs;

    /// <summary>
    /// Entity administration (the entities of Stubs.EntityData): the list of entities, one entity's
    /// rows, one row's editor. A POST with action=save to the editor saves the posted attribute values.
    /// The page's SpanEntity receives what it shows.
    /// </summary>
    public partial class CEntityAdmin : CAdminPage
    {
        protected int idEntity;

        protected int idSurrogateKey;

        protected HtmlGenericControl SpanEntity;

        private static JObject Definition(int id) => Stubs.EntityData.Definitions().FirstOrDefault(d => (int?)d["id"] == id);

        private static List<string> Attributes(JObject definition) =>
            (definition?["attributes"] as JArray ?? new JArray()).OfType<JObject>().Select(a => (string)a["name"]).ToList();

        /// <summary>A text key (SurrogateKey) when the entity's definition says keyType "string"; else an integer key.</summary>
        protected EntityKeyType GetSurrogateKeyType(int id)
        {
            return string.Equals((string)Definition(id)?["keyType"], "string", StringComparison.OrdinalIgnoreCase) ? EntityKeyType.SurrogateKey : EntityKeyType.Integer;
        }

        protected Control GetListEntity()
        {
            return new LiteralControl(PageOutput.Table("entities", new[] { "Id", "Name", "Display name", "Kind", "Rows" }, Stubs.EntityData.Definitions().Select(d => new object[]
            {
                (int?)d["id"], PageOutput.Link(Request.Path + "?idEntity=" + (int?)d["id"], (string)d["name"]), (string)d["displayName"], (string)d["kind"],
                Stubs.EntityData.Rows((string)d["guid"])?.Count ?? 0
            })));
        }

        protected Control GetEntity(int id)
        {
            var definition = Definition(id);
            if (definition == null)
            {
                return new LiteralControl("<p class=\"error\">" + PageOutput.E(PageOutput.Text("UnknownEntity", "The entity does not exist.")) + "</p>");
            }
            var attributes = Attributes(definition);
            var rows = Stubs.EntityData.Rows((string)definition["guid"]) ?? new List<JObject>();
            return new LiteralControl("<h3>" + PageOutput.E((string)definition["displayName"] ?? (string)definition["name"]) + "</h3>"
                + PageOutput.Table("entityRows", new[] { "Key" }.Concat(attributes), rows.Select(r =>
                    new object[] { PageOutput.Link(Request.Path + "?idEntity=" + id + "&idSurrogateKey=" + (int?)r["surrogateKey"], (int?)r["surrogateKey"]) }
                        .Concat(attributes.Select(a => (object)r[a]?.ToString())))));
        }

        /// <summary>The editor of the row whose text key (business key, else surrogate key as text) is given.</summary>
        protected Control EditEntity(int id, string key, int idParentEntity, int idParentKey)
        {
            var definition = Definition(id);
            var businessKey = (definition?["attributes"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(a => (bool?)a["businessKey"] == true);
            var row = (Stubs.EntityData.Rows((string)definition?["guid"] ?? "") ?? new List<JObject>())
                .FirstOrDefault(r => (businessKey != null && (string)r[(string)businessKey["name"]] == key) || Convert.ToString((int?)r["surrogateKey"]) == key);
            return Editor(definition, row == null ? 0 : (int?)row["surrogateKey"] ?? 0);
        }

        protected Control EditEntity(int id, int surrogateKey, int idParentEntity, int idParentKey)
        {
            return Editor(Definition(id), surrogateKey);
        }

        private Control Editor(JObject definition, int surrogateKey)
        {
            if (definition == null)
            {
                return new LiteralControl("<p class=\"error\">" + PageOutput.E(PageOutput.Text("UnknownEntity", "The entity does not exist.")) + "</p>");
            }
            var guid = (string)definition["guid"];
            var attributes = Attributes(definition);
            var message = "";
            if (Request.HttpMethod == "POST" && Request.Form["action"] == "save" && surrogateKey != 0)
            {
                var values = new JObject { ["surrogateKey"] = surrogateKey };
                foreach (var a in attributes.Where(a => Request.Form["attr_" + a] != null))
                {
                    values[a] = Request.Form["attr_" + a];
                }
                Stubs.EntityData.Save(guid, values);
                message = "<p class=\"message\">" + PageOutput.E(PageOutput.Text("Saved", "Saved.")) + "</p>";
            }
            var row = surrogateKey == 0 ? null : Stubs.EntityData.Row(guid, surrogateKey);
            if (row == null)
            {
                return new LiteralControl("<p class=\"error\">" + PageOutput.E(PageOutput.Text("UnknownRow", "The row does not exist.")) + "</p>");
            }
            return new LiteralControl(message + "<h3>" + PageOutput.E((string)definition["displayName"] ?? (string)definition["name"]) + " #" + surrogateKey + "</h3>"
                + "<form method=\"post\"><input type=\"hidden\" name=\"idEntity\" value=\"" + (int?)definition["id"] + "\"><input type=\"hidden\" name=\"idSurrogateKey\" value=\"" + surrogateKey + "\">"
                + string.Concat(attributes.Select(a => "<p><label>" + PageOutput.E(a) + " <input name=\"attr_" + PageOutput.E(a) + "\" value=\"" + PageOutput.E(row[a]?.ToString()) + "\"></label></p>"))
                + "<p><button type=\"submit\" name=\"action\" value=\"save\">Save</button></p></form>");
        }
    }
}
