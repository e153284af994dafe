// Stand-in for the missing product library PrireNor.Configuration.Web.Uri: the protocol the application
// is reached with (appSetting Protocol, else the current request's, else http).
using System;
using System.Web;
using Prirenor.Injection.Attributes;

namespace PrireNor.Configuration.Web.Uri
{
    public partial interface IUriService
    {
        string GetProtocol();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class UriService : IUriService
    {
        public string GetProtocol()
        {
            var configured = Prirenor.Settings.CSettingsFactory.Settings["Protocol"];
            if (!string.IsNullOrEmpty(configured))
            {
                return configured.TrimEnd(':', '/');
            }
            var request = HttpContext.Current?.Request;
            if (request != null)
            {
                var forwarded = request.Headers["X-Forwarded-Proto"];
                if (!string.IsNullOrEmpty(forwarded))
                {
                    return forwarded;
                }
                return request.IsSecureConnection ? "https" : request.Url.Scheme;
            }
            return "http";
        }
    }
}
