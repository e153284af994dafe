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

        private CUser _user;

        /// <summary>The signed-in user of this request (null when there is no session).</summary>
        public CUser oUser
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
                        _user = new CUser(credential);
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
            if (exception != null && context.Session != null)
            {
                var status = (exception as HttpException)?.GetHttpCode() ?? 500;
                CCacheManager.GlobalCache.Add("WKPL", "LastException" + context.Session.SessionID,
                    exception as BaseHandlerException ?? new BaseHandlerException(status, exception.Message, exception));
            }
            base.OnError(e);
        }
    }
}
