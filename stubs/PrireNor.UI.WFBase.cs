// Stand-in for the missing product library PrireNor.UI.WFBase: the base of the site's pages
// (System.Web.UI.Page) with the signed-in user, the user's culture and the last-error record.
using System;
using System.Globalization;
using System.Web;
using PrireNor.Authentication.Service;
using PrireNor.Cache;
using PrireNor.Defs;
using PrireNor.Organization;
using Prirenor.Diagnostics.Collector;
using Prirenor.Injection;

namespace PrireNor.UI.WFBase
{
    public partial class CSite : System.Web.UI.Page
    {
        /// <summary>When true the page does not check the Referer header (API-style callers).</summary>
        protected bool m_bIgnoreReferer;

        private PrireNor.BL.User.CUser _user;

        /// <summary>The signed-in user of this request (null when there is no session).</summary>
        public PrireNor.BL.User.CUser oUser
        {
            get
            {
                if (_user == null)
                {
                    var context = Context ?? HttpContext.Current;
                    var credential = context == null ? null
                        : ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>.Service.GetCurrentCredential(context);
                    if (credential != null)
                    {
                        _user = new PrireNor.BL.User.CUser(credential);
                    }
                }
                return _user;
            }
        }

        /// <summary>The culture of the signed-in user, else the culture of the request thread.</summary>
        public CultureInfo CurrencyCulture
        {
            get
            {
                var context = Context ?? HttpContext.Current;
                var user = oUser;
                if (user?.Credential != null && context != null)
                {
                    var culture = ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>.Service.GetCurrencyCulture(user.Credential, context);
                    if (culture != null)
                    {
                        return culture;
                    }
                }
                return CultureInfo.CurrentCulture;
            }
        }

        /// <summary>Writes the request's chrono counters to the diagnostics trace.</summary>
        public void LogChronoCounters()
        {
            foreach (var counter in CChrono.Counters)
            {
                System.Diagnostics.Trace.WriteLine("chrono " + counter.Key + ": " + counter.Value + "ms");
            }
        }

        /// <summary>
        /// Keeps the failure's HTTP status in the global cache (region "WKPL", key "LastException" +
        /// session id) for the error handler, then lets the page's error handling go on.
        /// </summary>
        protected override void OnError(EventArgs e)
        {
            var context = Context ?? HttpContext.Current;
            var exception = context?.Server.GetLastError();
            if (exception != null)
            {
                var known = exception as BaseHandlerException;
                BaseHandlerException.KeepAsLast(context, known?.StatusCode ?? (exception as HttpException)?.GetHttpCode() ?? 500,
                    known?.StatusDescription ?? exception.Message, exception);
            }
            base.OnError(e);
        }
    }
}

namespace PrireNor.UI.WFBase
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Web;
    using Newtonsoft.Json.Linq;
    using PrireNor.BL;
    using PrireNor.Defs;
    using Prirenor.Injection;
    using Prirenor.Metadata;

    /// <summary>A label of the site's pages (a plain WebControls label).</summary>
    public partial class CLabel : System.Web.UI.WebControls.Label
    {
    }

    /// <summary>An input button of the work portal's pages (a plain HTML input button).</summary>
    public partial class CWPHtmlInputButton : System.Web.UI.HtmlControls.HtmlInputButton
    {
    }

    /// <summary>
    /// The interface texts: seed.json "pageResources" (language -> key -> text) in the request's UI
    /// language, else English, else the same key in any group of "resources"; an unknown key gives
    /// null (callers such as ECMSimpleError tell resource keys from plain text by that).
    /// </summary>
    public partial class CResourceManager
    {
        private static readonly CResourceManager _rm = new CResourceManager();

        public static CResourceManager RM => _rm;

        public string GetString(string key)
        {
            return GetString(key, Thread.CurrentThread.CurrentUICulture);
        }

        public string GetString(string key, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }
            var language = (culture ?? CultureInfo.InvariantCulture).TwoLetterISOLanguageName;
            var pages = Stubs.SeedData.Root["pageResources"] as JObject;
            var text = (string)pages?[language]?[key] ?? (string)pages?["en"]?[key];
            if (text != null)
            {
                return text;
            }
            var groups = (Stubs.SeedData.Root["resources"] as JObject)?.Properties().Select(p => p.Value).OfType<JObject>();
            foreach (var group in groups ?? Enumerable.Empty<JObject>())
            {
                text = (string)group[language]?[key] ?? (string)group["en"]?[key];
                if (text != null)
                {
                    return text;
                }
            }
            return null;
        }
    }

    public static partial class HttpResponseExtensions
    {
        /// <summary>The HTTP status code set on the response so far.</summary>
        public static int GetStatusCode(this HttpResponse response)
        {
            return response.StatusCode;
        }
    }

    public partial class CSite
    {
        /// <summary>The page a request without a signed-in user is sent to.</summary>
        public const string LoginUrl = "~/App/Inicio/Login.aspx";

        /// <summary>Whether the page is for signed-in users only (error and sign-in pages say false).</summary>
        protected virtual bool RequiresSession => true;

        /// <summary>
        /// Sends a request without a signed-in user to the login page, with its URL to come back to; a
        /// signed-in user's page speaks the user's language (as the REST side's user-culture filter does).
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            if (RequiresSession && oUser == null)
            {
                Response.Redirect(LoginUrl + "?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl), true);
                return;
            }
            if (oUser != null)
            {
                Thread.CurrentThread.CurrentUICulture = CurrencyCulture;
            }
            base.OnPreInit(e);
        }

        private CBLGlobalization _globalization;

        /// <summary>Date conversion between the server's time zone and the signed-in user's.</summary>
        public CBLGlobalization oBLGlobalization =>
            _globalization ?? (_globalization = new CBLGlobalization(oUser?.Credential?.TimeZone));

        /// <summary>
        /// Lets the request go on when the signed-in user may open at least one of the pages (the
        /// business-layer authorization); otherwise ends it with 403 Forbidden.
        /// </summary>
        public void CheckUserAuthorization(params AuthorizationPages[] pages)
        {
            var credential = oUser?.Credential;
            var authorization = ServiceLocator.GlobalLazyComponentForLegacyCode<IBLAuthorization>.Service;
            if (credential != null && (pages == null || pages.Length == 0 || pages.Any(p => authorization.HasAccessToPage(credential, p))))
            {
                return;
            }
            Response.Clear();
            Response.StatusCode = 403;
            Response.ContentType = "text/plain";
            Response.Write("The user is not authorized to open this page (" + string.Join(", ", pages ?? new AuthorizationPages[0]) + ").");
            Response.End();
        }

        /// <summary>The integer of that query-string (else form) field; the default when absent or not an integer.</summary>
        public int ReadQFInt(string name, int defaultValue)
        {
            var text = Request.QueryString[name] ?? Request.Form[name];
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>The text of that query-string (else form) field; the default when absent.</summary>
        public string ReadQFString(string name, string defaultValue)
        {
            return Request.QueryString[name] ?? Request.Form[name] ?? defaultValue;
        }

        /// <summary>
        /// Ends the request with that status and the message as plain text (an HttpException thrown
        /// by page code would reach the client as 500 under Mono); returns the matching HttpException
        /// for a caller to throw when the response cannot be ended.
        /// </summary>
        public HttpException EndWithStatus(int status, string message)
        {
            Response.Clear();
            Response.StatusCode = status;
            Response.ContentType = "text/plain";
            Response.Write(message);
            Response.End();
            return new HttpException(status, message);
        }

        /// <summary>The text with its line breaks and tabs turned into spaces (for a one-line answer).</summary>
        protected string RemoveNewLineCharacter(string text)
        {
            return text == null ? null : System.Text.RegularExpressions.Regex.Replace(text, @"\r\n?|\n|\t", " ");
        }
    }
}

namespace PrireNor.UI.WFBase
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using PrireNor.Authentication.Service;
    using PrireNor.BL;
    using PrireNor.Defs;
    using PrireNor.Organization;
    using Prirenor.Injection;
    using Prirenor.Metadata;

    /// <summary>The site's button (a plain WebControls button).</summary>
    public partial class CButton : System.Web.UI.WebControls.Button
    {
    }

    /// <summary>The base of the site's user controls (a plain UserControl).</summary>
    public partial class BaseUserControl : System.Web.UI.UserControl
    {
    }

    /// <summary>Writes pieces of the site's HTML into a page.</summary>
    public partial class CHtmlHelper
    {
        private readonly CSite _page;

        public CHtmlHelper(CSite page)
        {
            _page = page;
        }

        /// <summary>Puts a location bar (where the user is) at the top of the page's form, else of the page.</summary>
        public void RenderLocation(string location)
        {
            var bar = "<div class=\"location\">" + HttpUtility.HtmlEncode(location ?? "") + "</div>";
            var body = _page.Form == null ? _page.Controls.OfType<LiteralControl>().FirstOrDefault(l => l.Text.IndexOf("<body", StringComparison.OrdinalIgnoreCase) >= 0) : null;
            if (body != null)
            {
                // Markup with a body but no form: the bar goes right after <body>.
                var at = body.Text.IndexOf('>', body.Text.IndexOf("<body", StringComparison.OrdinalIgnoreCase)) + 1;
                body.Text = body.Text.Substring(0, at) + bar + body.Text.Substring(at);
                return;
            }
            var target = (Control)_page.Form ?? _page;
            target.Controls.AddAt(0, new LiteralControl(bar));
        }
    }

    public partial class CSite
    {
        /// <summary>An administration page: only users who may open the Admin page may open it.</summary>
        protected bool m_bIsAdminPage;

        /// <summary>The interface texts.</summary>
        public CResourceManager RM => CResourceManager.RM;

        /// <summary>The page itself, for its request readers (A.ReadQFInt ...).</summary>
        public CSite A => this;

        private CHtmlHelper _h;

        /// <summary>The HTML writer of the page.</summary>
        public CHtmlHelper H => _h ?? (_h = new CHtmlHelper(this));

        public IAuthenticationService AuthenticationService => ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>.Service;

        public IBLAuthorization oBLAuthorization => ServiceLocator.GlobalLazyComponentForLegacyCode<IBLAuthorization>.Service;

        private CBLConfiguration _configuration;

        public CBLConfiguration oBLConfiguration => _configuration ?? (_configuration = new CBLConfiguration());

        private CBLApplication _application;

        public CBLApplication oBLApplication => _application ?? (_application = new CBLApplication());

        private COrganizationManager _organizationManager;

        public COrganizationManager oOrganizationManager => _organizationManager ?? (_organizationManager = new COrganizationManager());

        /// <summary>The signed-in user (a CUser), or null.</summary>
        public object GetUserObject()
        {
            return oUser;
        }

        /// <summary>The integer of the field (query string, else form), else of the alternate field; the default when neither holds one.</summary>
        public int ReadQFInt(string name, int defaultValue, string alternateName)
        {
            var value = ReadQFInt(name, int.MinValue);
            if (value == int.MinValue && !string.IsNullOrEmpty(alternateName))
            {
                value = ReadQFInt(alternateName, int.MinValue);
            }
            return value == int.MinValue ? defaultValue : value;
        }

        /// <summary>The text of the field (query string, else form), else of the alternate field; the default when neither is there.</summary>
        public string ReadQFString(string name, string defaultValue, string alternateName)
        {
            var value = ReadQFString(name, null);
            if (value == null && !string.IsNullOrEmpty(alternateName))
            {
                value = ReadQFString(alternateName, null);
            }
            return value ?? defaultValue;
        }

        /// <summary>The page's title: its resource text (the key is the page class's name), else that name.</summary>
        protected virtual string PageTitle
        {
            get
            {
                var type = GetType();
                while (type.Namespace == "ASP" && type.BaseType != null)
                {
                    type = type.BaseType;
                }
                var text = RM.GetString(type.Name);
                return string.IsNullOrEmpty(text) ? type.Name : text;
            }
        }

        /// <summary>The page's header: its title and the signed-in user.</summary>
        public string GetHeader()
        {
            var user = oUser?.Credential;
            return "<div class=\"header\"><span class=\"title\">" + HttpUtility.HtmlEncode(PageTitle) + "</span>"
                + (user == null ? "" : " <span class=\"user\">" + HttpUtility.HtmlEncode(user.FullName + " (" + user.Domain + "\\" + user.UserName + ")") + "</span>")
                + "</div>";
        }

        /// <summary>An administration page (m_bIsAdminPage) ends with 403 for a user who may not open the Admin page.</summary>
        protected override void OnInit(EventArgs e)
        {
            if (m_bIsAdminPage)
            {
                CheckUserAuthorization(AuthorizationPages.Admin);
            }
            base.OnInit(e);
        }
    }
}
