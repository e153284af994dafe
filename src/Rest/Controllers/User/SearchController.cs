using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.OAuth2.Enums;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Interfaces.Forms.Model;
using PrireNor.Web.Interfaces.User;
using Prirenor.Catalog;
using Prirenor.Injection;
using Prirenor.Metadata.Entities.Searches;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.WFES.Query;
using Newtonsoft.Json;
using PrireNor.Defs;
using Prirenor.Metadata;
using PrireNor.Authentication.CustomAttributes;
using System.Reflection;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using Prirenor.Metadata.Forms;
using System.Linq;

namespace PrivaTo.Rest.Controllers.User
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/CurrentUser/Searches")]
    public class SearchController : ApiController
    {
        private readonly ISearches _searches;
        private readonly ISearchesManager _searchesManager;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        public SearchController(ISearches searches, ISearchesManager searchesManager, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _authenticationService = authenticationService;
            _searches = searches;
            _searchesManager = searchesManager;
            _authorizationFacade = authorizationFacade;
        }

        /// <summary>
        /// Gets data for a search given the search Id.
        /// </summary>
        /// <param name="guidSearch">The Id of the search.</param>
        /// <param name="pag">is the pagination that is used to divide the results in pages.</param>
        /// <param name="pagSize">is the number of rows per page that is used to divide the results in pages.</param>
        /// <param name="onlyLocalResults">if true only the query formatter runs the search query on the DB server and creates the filters, otherwise runs the full in-memory query on the server replicating the local context database.</param>
        /// <returns>DataRowSet object with the results.</returns>
        [Route("{guidSearch:Guid}/Data")]
        public DataRowSet GetData(Guid guidSearch, [FromUri] string filters, [FromUri] int pag = 1, [FromUri] int pagSize = 10,
            Boolean calculateFilters = true, Boolean onlyLocalResults = false)
        {
            var credential = _authenticationService.LoadCredential(HttpContext.Current);

            // Filters arrive as a JSON array in the query string; a null or missing value yields a
            // null list, and malformed JSON throws before any search runs.
            List<ParameterVo> searchfilters = JsonConvert.DeserializeObject<List<ParameterVo>>(filters);

            // The saved search's Entity value is passed on as the template id for the data query.
            var templateId = _searches.GetSearchById(guidSearch, credential).Entity;

            // The false argument and TemplateType.Base with EQueryClass.Normal are fixed here, so
            // callers can only vary paging, filter calculation and onlyLocalResults. Paging
            // defaults to page 1 with 10 rows per page.
            var toReturn = _searchesManager.GetEntityDataByTemplate(templateId, searchfilters, pag, pagSize, credential,
                calculateFilters, false, TemplateType.Base, EQueryClass.Normal, onlyLocalResults);

            return toReturn.ConvertToRowSet();
        }

        /// <summary>Gets the searches.</summary>
        /// <returns>HttpResponseMessage with searches.</returns>
        [Route("")]
        [AuthorizedPages(AuthorizationPages.MySearches)]
        public IEnumerable<object> GetSearches()
        {
            var credential = _authenticationService.LoadCredential(HttpContext.Current);
            // Page authorization is checked explicitly against this method in addition to the
            // AuthorizedPages attribute; it must run before any searches are read.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            IEnumerable<MySearch> searches = _searches.GetMySearches(credential);
            // The saved searches are narrowed to the user's stakeholder context and materialized
            // once, so the projection below enumerates a fixed list.
            searches = ServiceLocator.GlobalLazyComponentForLegacyCode<IStakeholderContext>.Service.GetContextByStakeholder(credential, searches, Objects.Search).ToList();

            // The projection is lazy and is serialized by Web API after the method returns.
            return searches.Select(search => new
            {
                catalog = search.CatalogName,
                caption = search.DisplayName,
                entity = search.Entity,
                form = search.Form,
                objectType = search.Type,
                idObject = search.Id
            });
        }
    }
}
