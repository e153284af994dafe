/*
 * Returns the current user's suggested process shortcuts as JSON. The request loads the caller's
 * credential, fetches the suggested shortcuts, keeps only those that fit the user's stakeholder
 * context, and sorts them. It can add each shortcut's icon font, then writes the result with its
 * own indented, camel-case serializer.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Security.Principal;
using System.Web.Http;
using System.Web;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.Enums;
using PrireNor.Web.Interfaces.Entities;
using Prirenor.Catalog;
using Prirenor.Injection;
using Prirenor.Metadata.Cache;
using Prirenor.Metadata.Entities.Shortcuts;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Workportal.Images;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PrireNor.Defs;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.User;
using PrireNor.Authentication.CustomAttributes;
using System.Collections.Generic;

namespace PrivaTo.Rest.Controllers.User
{
    /// <summary>Controller to manage user shortcurts</summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
	[RoutePrefix("api/CurrentUser/Shortcuts")]
    public class ShortcutsNewController : ApiController
    {
        private readonly IAuthenticationService _authenticationService;
        private IMetadataManager _metadataManager;
        private ICacheManager _cacheManager;
        private ISuggested _suggested;

        // Class constructor
        public ShortcutsNewController(IMetadataManager metadataManager, ICacheManager cacheManager, IAuthenticationService authenticationService, ISuggested suggested)
        {
            _authenticationService = authenticationService;
            _metadataManager = metadataManager;
            _cacheManager = cacheManager;
            _suggested = suggested;
        }

        /// <summary>Gets the shortcuts.</summary>
        /// <returns>HttpResponseMessage with list of shortcuts</returns>
        [Route("")]
        public HttpResponseMessage GetShortCuts([FromUri] bool icon = false)
        {
            var credential = _authenticationService.LoadCredential(HttpContext.Current);

            IEnumerable<ProcessShortcut> shortCuts = _suggested.GetSuggested(credential);
            // Keeps only the shortcuts that fit the caller's stakeholder context. ToList runs the
            // filter once, here, so the sorting below does not run it again.
            shortCuts = ServiceLocator.GlobalLazyComponentForLegacyCode<IStakeholderContext>.Service.GetContextByStakeholder(credential, shortCuts, Objects.Shortcut).ToList();

            // OrderBy is stable, so the second sort sets the final order by category name, and
            // shortcuts in one category keep their display-name order. For example, B(X), A(Y),
            // C(X) becomes B, C in X, then A in Y. When icon is false, catalogIcon is null, so
            // font is null.
            List<object> response = shortCuts
                .OrderBy(i => i.DisplayName)
                .OrderBy(i => i.Classification.DisplayName)
                .Select(sc => new { sc, catalogIcon = icon ? this._metadataManager.GetIconByParentId(sc.Process, _cacheManager) : null })
                .Select(a => new
                {
                    catalog = a.sc.CatalogName,
                    caption = a.sc.DisplayName,
                    process = a.sc.Process,
                    category = new { caption = a.sc.Classification.DisplayName },
                    font = a.catalogIcon?.Font,
                    showConfirmation = a.sc.ShowConfirmation
                }).Cast<object>().ToList();

            // A new formatter is built for each call, so these settings touch only this response.
            // NullValueHandling.Ignore drops null members, such as font when no icon was asked
            // for.
            var formatter = new JsonMediaTypeFormatter();
            var json = formatter.SerializerSettings;
            json.Formatting = Formatting.Indented;
            json.NullValueHandling = NullValueHandling.Ignore;
            json.ContractResolver = new CamelCasePropertyNamesContractResolver();

            return Request.CreateResponse(HttpStatusCode.OK, response, formatter);
        }
    }
}
