// Stand-in for the missing product library PrireNor.Configuration.Web.Headers: the security, cache,
// CORS and cookie headers that every response gets before it is sent.
using System;
using System.Linq;
using System.Web;
using Prirenor.Injection.Attributes;
using Prirenor.Settings;

namespace PrireNor.Configuration.Web.Headers
{
    public partial interface IHeaderManagerService
    {
        void AddRequiredHeaders(HttpResponse response);

        void RemoveRequiredHeaders(HttpResponse response);

        void IncludeCacheControlHeaders(HttpRequest request, HttpResponse response);

        void AddSameSiteHeaders(HttpRequest request, HttpResponse response);

        void RemoveSameSiteHeaders(HttpRequest request, HttpResponse response);

        void AddCORSHeader(HttpRequest request, HttpResponse response);

        void AddXFrameHeader(HttpRequest request, HttpResponse response);

        void AddCharsetUft8ToStaticContent(HttpResponse response);

        void AddSameSiteStrictHeader(HttpResponse response, HttpRequest request);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class HeaderManagerService : IHeaderManagerService
    {
        private static readonly string[] StaticExtensions = { ".js", ".css", ".html", ".htm", ".png", ".gif", ".jpg", ".svg", ".woff", ".woff2" };

        public void AddRequiredHeaders(HttpResponse response)
        {
            response.Headers["X-Content-Type-Options"] = "nosniff";
            response.Headers["X-XSS-Protection"] = "1; mode=block";
        }

        public void RemoveRequiredHeaders(HttpResponse response)
        {
            response.Headers.Remove("Server");
            response.Headers.Remove("X-AspNet-Version");
            response.Headers.Remove("X-Powered-By");
        }

        /// <summary>Dynamic answers are not cached; static files keep the cache headers they have.</summary>
        public void IncludeCacheControlHeaders(HttpRequest request, HttpResponse response)
        {
            if (!IsStatic(request))
            {
                response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
                response.Headers["Pragma"] = "no-cache";
            }
        }

        /// <summary>
        /// Cookies get SameSite=None (and Secure) when the CookieSameSite setting says None. The
        /// attribute rides on the cookie's path, since Mono's HttpCookie has no SameSite.
        /// </summary>
        public void AddSameSiteHeaders(HttpRequest request, HttpResponse response)
        {
            if (string.Equals(CSettingsFactory.Settings["CookieSameSite"], "None", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string name in response.Cookies.AllKeys)
                {
                    SetSameSite(response.Cookies[name], "None");
                    response.Cookies[name].Secure = request.IsSecureConnection;
                }
            }
        }

        /// <summary>Over plain HTTP a SameSite=None cookie would be refused: it falls back to Lax.</summary>
        public void RemoveSameSiteHeaders(HttpRequest request, HttpResponse response)
        {
            if (request.IsSecureConnection)
            {
                return;
            }
            foreach (string name in response.Cookies.AllKeys)
            {
                var cookie = response.Cookies[name];
                if ((cookie.Path ?? string.Empty).EndsWith(SameSiteMarker + "None"))
                {
                    SetSameSite(cookie, "Lax");
                }
            }
        }

        /// <summary>Allows the request's origin when the CORSAllowedOrigins setting lists it (or is *).</summary>
        public void AddCORSHeader(HttpRequest request, HttpResponse response)
        {
            var origin = request.Headers["Origin"];
            var allowed = (CSettingsFactory.Settings["CORSAllowedOrigins"] ?? string.Empty)
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.Trim());
            if (!string.IsNullOrEmpty(origin) && allowed.Any(o => o == "*" || string.Equals(o, origin, StringComparison.OrdinalIgnoreCase)))
            {
                response.Headers["Access-Control-Allow-Origin"] = origin;
                response.Headers["Access-Control-Allow-Credentials"] = "true";
            }
        }

        public void AddXFrameHeader(HttpRequest request, HttpResponse response)
        {
            response.Headers["X-Frame-Options"] = CSettingsFactory.Settings["XFrameOptions"] ?? "SAMEORIGIN";
        }

        public void AddCharsetUft8ToStaticContent(HttpResponse response)
        {
            if (response.ContentType != null && response.ContentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
            {
                response.Charset = "utf-8";
            }
        }

        /// <summary>The session cookie is SameSite=Strict when the SessionCookieSameSiteStrict setting is true.</summary>
        public void AddSameSiteStrictHeader(HttpResponse response, HttpRequest request)
        {
            var cookie = response.Cookies.AllKeys.Contains("ASP.NET_SessionId") ? response.Cookies["ASP.NET_SessionId"] : null;
            if (cookie != null && CSettingsFactory.GetBoolean("SessionCookieSameSiteStrict", false))
            {
                SetSameSite(cookie, "Strict");
            }
        }

        private const string SameSiteMarker = "; SameSite=";

        private static void SetSameSite(HttpCookie cookie, string mode)
        {
            var path = cookie.Path ?? "/";
            var at = path.IndexOf(SameSiteMarker, StringComparison.Ordinal);
            cookie.Path = (at >= 0 ? path.Substring(0, at) : path) + SameSiteMarker + mode;
        }

        private static bool IsStatic(HttpRequest request)
        {
            var path = request.Path ?? string.Empty;
            return StaticExtensions.Any(e => path.EndsWith(e, StringComparison.OrdinalIgnoreCase));
        }
    }
}
