/*
 * Serves the published theme under api/Theme, reading it from a process-wide cache and loading it
 * from metadata on a miss. Both endpoints go through GetCurrentThemeFromCache, which returns None
 * when nothing is cached and no theme is published. The current-theme endpoint then falls back to
 * an empty JSON object. The logo endpoint allows anonymous access and returns only a logo field,
 * which it omits when the theme has no logo.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using Prirenor.Metadata;
using Prirenor.Metadata.Workportal.Themes;
using Newtonsoft.Json.Linq;
using LanguageExt;
using static LanguageExt.Prelude;
using PrireNor.Cache;
using Prirenor.Catalog.Interfaces;
using PrireNor.OAuth2.CustomAttributes;
using Prirenor.Metadata.Interfaces;

namespace PrivaTo.Rest.Controllers.Util
{
    [AllowUserAuthenticated]
    [RoutePrefix("api/Theme")]
    [AllowOAuth2]
    public class ThemeController : ApiController
    {
        private readonly IMetadataManager _metadataManager;
        private readonly ICatalogQLClientServices _catalogQLClientServices;
        public ThemeController(IMetadataManager metadataManager, ICatalogQLClientServices catalogQLClientServices)
        {
            _metadataManager = metadataManager;
            _catalogQLClientServices = catalogQLClientServices;
        }

        [Route("Current")]
        public HttpResponseMessage GetCurrentTheme()
        {
            var currentTheme = GetCurrentThemeFromCache().IfNone(new JObject());

            return Request.CreateResponse(HttpStatusCode.OK, currentTheme);
        }

        [AllowAnonymous]
        [Route("Current/Logo")]
        public HttpResponseMessage GetCurrentThemeLogo()
        {
            var response = new JObject();
            // The cached object is cast to Theme here, so anything stored under this cache key
            // must be a Theme or the cast throws.
            GetCurrentThemeFromCache().IfSome(ct =>
            {
                if (((Theme)ct).Logo != null)
                {
                    response.Add("logo", ((Theme)ct).Logo);
                }
            });
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        private Option<object> GetCurrentThemeFromCache()
        {
            var currentTheme = CCacheManager.GlobalCache.GetData("THM", "CurrentTheme");
            if (currentTheme == null)
            {
                //Get theme 
                currentTheme = _metadataManager.GetByTag<Theme>("published = 'true'", LoadType.FullLoad).FirstOrDefault();
                if (currentTheme == null)
                {
                    return None;
                }
                // Only a found theme is cached. While no theme is published, every call repeats
                // the metadata query.
                CCacheManager.GlobalCache.Add("THM", "CurrentTheme", currentTheme);
            }
            return Optional(currentTheme);
        }
    }
}
