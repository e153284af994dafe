/*
 * Serves the query endpoints under rest/Queries: listing queries and query definitions, deleting a
 * cube, counting cases for an organization, a paginated case search, running a query form, and
 * exporting a query form's results as an Excel workbook. Each action first resolves the caller's
 * credential from the current HTTP context. Several then call the authorization facade with the
 * executing method's MethodInfo before fetching any data. The work itself goes to the query
 * handler facade, and the result comes back as serialized JSON or as workbook bytes. GetCases is
 * the only action that builds its query definition here, adding one filter per supplied
 * query-string value.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Defs;
using PrireNor.Defs.QueryEngine;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;
using PrireNor.Web.Interfaces.Forms.Model;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.QueryHandler.Facade;
using PrireNor.Web.Services.Rest.QueryHandler.Serializer;
using PrireNor.Web.Services.Rest.QueryHandler.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Web.Services.Rest.Base.ValueObject;
using Prirenor.Metadata;
using Prirenor.Metadata.Authorization;
using Prirenor.Settings;
using Prirenor.Web.RestServices.Framework.ValueObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NodeType = Prirenor.Web.RestServices.Framework.CoreEnums.NodeType;
using PrireNor.Web.Services.Rest.QueryHandler.Model.ValueObject;


namespace PrivaTo.Rest.Controllers.Query
{
    /// <summary>
    /// Query services
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Queries")]
    public class QueryController : ApiController
    {
        /// <summary>
        /// Every data operation in the controller goes through this facade; the controller only
        /// parses input, checks access and wraps the result.
        /// </summary>
        private readonly IQueryHandlerFacade _businessFacade;
        private readonly PrireNor.Authentication.Service.IAuthenticationService _authentication;
        private readonly IJsonQueryHandlerSerializer _serializer;
        /// <summary>
        /// Used only by GetCases, to list the workflow classes the user may view when no specific
        /// class was requested.
        /// </summary>
        private readonly IBLAuthorization _authorization;
        /// <summary>
        /// Performs the page and object authorization checks that GetCases, GetResult, GetQueryList
        /// and ExportToExcel run before doing any work.
        /// </summary>
        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        /// <summary>
        /// All five dependencies are supplied from outside and stored without null checks, so a
        /// missing one fails only when an action first uses it.
        /// </summary>
        public QueryController(IQueryHandlerFacade businessFacade, PrireNor.Authentication.Service.IAuthenticationService authentication, IJsonQueryHandlerSerializer serializer, IBLAuthorization authorization, IAuthorizationHandlerFacade authorizationFacade)
        {
            _businessFacade = businessFacade;
            _authentication = authentication;
            _serializer = serializer;
            _authorization = authorization;
            _authorizationFacade = authorizationFacade;
        }

        /// <summary>
        /// Get all queries
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route()]
        public JsonContent GetQueries()
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            var queries = _businessFacade.GetQuerys(credential, false);
            return new JsonContent(_serializer.Serialize(queries));
        }

        /// <summary>
        /// Delete a cube to query
        /// </summary>
        /// <param name="idCube">Id of the cube</param>
        /// <returns></returns>
        [HttpDelete]
        [Route("Cubes/{idCube}")]
        public DeleteCubeActionDummyResponse DeleteCube(int idCube)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            return _businessFacade.DeleteCube(credential, idCube);
        }


        /// <summary>
        /// Get number of cases embedded in an Organization (Organization/Cases)
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("Organization/Cases")]
        public JsonContent GetCasesByOrganization(string roles = "", string skills = "", string locations = "")
        {
            // The as-cast yields null if the credential is not a CCredential, and that null is
            // passed straight to the facade.
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as CCredential;
            // Null query-string values become empty strings; omitted parameters already default to
            // an empty string.
            var data = _businessFacade.GetTotalCasesByOrganization(credential, roles ?? string.Empty, skills ?? string.Empty, locations ?? string.Empty);

            // Only TotalRecords is returned, wrapped as a single value named totalCases.
            return new JsonContent(Controllers.ControllerUtil.Serializer.SerializeValue("totalCases", data.TotalRecords));
        }

        /// <summary>
        /// Find Cases paginated  (SearchCases)
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ViewCasesPortal)]
        [Route("SearchCases")]
        public JsonContent GetCases(
            // Parameters
            string i_processState = "Running"
            , int? h_idApp = -1
            , string i_users = "ALL"
            , bool eventAsTasks = true
            , int orderType = 1
            , string order = ""
            , string orderField = ""
            , string i_radNumber = ""
            , int? i_idWfClass = -1
            , string i_userFullname = ""
            , string i_userName = ""
            , string i_userPosition = ""
            , string i_from__creationDate = ""
            , string i_to__creationDate = ""
            , int? h_idWfClassAuth = 0
            , int? i_idCategory = 0
            , int? i_idApplication = 0
            // Pagination
            , int page = 1
            , int pageSize = 20
        )
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as CCredential;
            // The page check runs before the query is built, so an unauthorized caller gets no
            // results.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodInfo.GetCurrentMethod());
            QueryDefinition query = new CaseQueryDefinition();

            var pagInfo = new PaginationInfo(page, pageSize);
            // This endpoint allows up to 780 rows per page instead of the helper's default of 100;
            // for example, pageSize=20 passes, while 0 or 781 throws before any query is built.
            ValidateMaxPageSizePagination(pagInfo, 780);

            query.Configuration.Page = page;
            query.Configuration.PageSize = pagInfo.PageSize;
            // The run status and users filters are always applied, defaulting to Running and ALL
            // when the caller omits them.
            query.AddExactSearchParameter(EQueryEngineInternalParam.RunStatus, i_processState);
            query.AddExactSearchParameter(EQueryEngineInternalParam.Users, i_users);

            // Radnumber and EntityKey are requested as output columns for every case search.
            query.AddOutputXPaths(EQueryEngineInternalParam.Radnumber);
            query.AddOutputXPaths(EQueryEngineInternalParam.EntityKey);

            // Null ids are turned into -1 so the comparisons below treat a missing value the same
            // as "not given"; for example, the i_idWfClass <= 0 test further down would be false
            // for null.
            if (!h_idApp.HasValue)
            {
                h_idApp = -1;
            }

            if (!i_idWfClass.HasValue)
            {
                i_idWfClass = -1;
            }

            // -1 is the sentinel for "no application", so no AppId filter is added.
            if (h_idApp != -1)
            {
                query.AddExactSearchParameter(EQueryEngineInternalParam.AppId, h_idApp);
            }

            // Add order parameter
            if (!string.IsNullOrEmpty(order))
            {
                // The caller's order string is used as the parameter name itself, with orderType
                // as its value.
                query.AddExactSearchParameter(order, orderType);
            }

            // Add order field parameter
            if (!string.IsNullOrEmpty(orderField))
            {
                // The order field is also passed separately to GetCases below.
                query.AddExactSearchParameter("orden", orderField);
            }

            // Add rad number parameter
            if (!string.IsNullOrEmpty(i_radNumber))
            {
                query.AddExactSearchParameter(EQueryEngineInternalParam.Radnumber, i_radNumber);
            }

            // A positive class id filters on that class alone; zero, negative or missing falls
            // back to the classes the user is authorized to view.
            if (i_idWfClass > 0)
            {
                query.AddExactSearchParameter(EQueryEngineInternalParam.ClassId, i_idWfClass);
            }
            else
            {
                // The authorized-class lookup uses the user credential of a newly created CSite,
                // not the request credential resolved above.
                var site = (PrireNor.UI.WFBase.CSite)new PrireNor.UI.WFBiz.CSite();
                var items = _authorization.GetWfClassAuthorizedItems(site.oUser.Credential, AuthorizationPermissionType.View, AuthorizationObjectType.WorkflowClass, false, true);

                if (items != null && items.Count > 0)
                {
                    // The authorized ids are joined with commas, for example items 3 and 7 become
                    // "3,7". When the list is null or empty, no class filter is added.
                    query.AddExactOrNullSearchParameter(EQueryEngineInternalParam.ClassId, string.Join(",", items.ToArray()));
                }
            }

            // Add user fullname parameter
            if (!string.IsNullOrEmpty(i_userFullname))
            {
                // The full name uses an approximate match; the other user filters use exact
                // matches.
                query.AddApproxSearchParameter(EQueryEngineInternalParam.UserFullname, i_userFullname, true);
            }

            // Add user name parameter
            if (!string.IsNullOrEmpty(i_userName))
            {
                query.AddExactSearchParameter(EQueryEngineInternalParam.UserName, i_userName);
            }

            // Add user position parameter
            if (!string.IsNullOrEmpty(i_userPosition))
            {
                query.AddExactSearchParameter(EQueryEngineInternalParam.UserPositionId, i_userPosition);
            }

            // Add creation date parameter
            if (!string.IsNullOrEmpty(i_from__creationDate) && !string.IsNullOrEmpty(i_to__creationDate))
            {
                // Both dates give a closed range. Only one date gives a range with NullValue on
                // the missing side. Neither date adds no creation-date filter.
                query.AddBetweenParameter(EQueryEngineInternalParam.CreationDate, i_from__creationDate, i_to__creationDate);
            }
            else if (!string.IsNullOrEmpty(i_from__creationDate) && string.IsNullOrEmpty(i_to__creationDate))
            {
                query.AddBetweenParameter(EQueryEngineInternalParam.CreationDate, i_from__creationDate, NullRangeSearchParameter.NullValue);
            }
            else if (string.IsNullOrEmpty(i_from__creationDate) && !string.IsNullOrEmpty(i_to__creationDate))
            {
                query.AddBetweenParameter(EQueryEngineInternalParam.CreationDate, NullRangeSearchParameter.NullValue, i_to__creationDate);
            }

            // Add authorized workflow classes
            if (h_idWfClassAuth != null && h_idWfClassAuth > 0 && i_idWfClass <= 0)
            {
                query.AddExactSearchParameter(EQueryEngineInternalParam.ClassId, h_idWfClassAuth);
            }

            // Add category filter 
            if (i_idCategory != null && i_idCategory > 0)
            {
                query.AddExactSearchParameter(EQueryEngineInternalParam.CategoryId, i_idCategory);
            }

            // Filters by application
            if (i_idApplication > 0)
            {
                // If h_idApp was also supplied, a second AppId parameter is added alongside the
                // first.
                query.AddExactSearchParameter(EQueryEngineInternalParam.AppId, i_idApplication);
            }

            query.Configuration.AvoidPlans = true;

            // orderType reaches the facade both inside the query, when order is set, and as its
            // own argument.
            var dataCases = _businessFacade.GetCases(
                credential,
                query,
                pagInfo,
                eventAsTasks,
                orderField ?? string.Empty,
                orderType);

            // The credential is passed to the serializer along with the case data.
            return new JsonContent(_serializer.Serialize(dataCases, credential));

        }



        /// <summary>
        /// Execute query using Query Engine
        /// </summary>
        /// <param name="formData">Parameterss</param>
        /// <returns></returns>
        [HttpPost]
        [AuthorizationObject(AuthorizationObjectType.Query, AuthorizationPermissionType.Execute)]
        [Route("Search")]
        public JsonContent GetResult([FromBody] FormDataCollection formData)
        {

            #region parsing params
            // The query form GUID is required and is read before the other form values because the
            // object authorization check needs it.
            var queryFormGuid = WebApiUtil.GetFormValue(formData, "queryFormGuid", true, Guid.Empty);
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            // Authorization is validated against that specific query form before the remaining
            // parameters are parsed or the search runs.
            _authorizationFacade.ValidateObjectAuthorization(credential, MethodInfo.GetCurrentMethod(), queryFormGuid);

            var parameters = WebApiUtil.GetFormValue<string>(formData, "parameters", true);
            // When not posted, the row count defaults to 10 and the page number to 0.
            var numberOfRows = WebApiUtil.GetFormValue(formData, "numberOfRows", false, 10);
            var pageNumber = WebApiUtil.GetFormValue(formData, "pageNumber", false, 0);
            var entityGuid = WebApiUtil.GetFormValue(formData, "entityGuid", true, Guid.Empty);
            var searchType = WebApiUtil.GetFormValue(formData, "type", false, "ENTITIES");
            var includeAllUsers = WebApiUtil.GetFormValue(formData, "includeAllUsers", false, false);
            var onlyLocalResults = WebApiUtil.GetFormValue(formData, "onlyLocalResults", false, false);
            #endregion

            // Recompilation is enabled only when the setting is exactly "1"; any other value
            // leaves it off.
            var compileQueryEngineQueries = CSettingsFactory.Settings["RecompileQueryEngineQueries"] == "1";

            // returnQuerySQL is always true for this endpoint.
            var queryFormResponse = _businessFacade.Search(
                credential,
                queryFormGuid,
                numberOfRows,
                pageNumber,
                entityGuid,
                searchType,
                includeAllUsers,
                parameters,
                onlyLocalResults,
                compileQueryEngineQueries,
                returnQuerySQL: true);

            // The as-cast passes null to the serializer if the credential is not a CCredential.
            return new JsonContent(_serializer.Serialize(queryFormResponse, credential as CCredential));
        }

        /// <summary>
        /// Gets the query list (Definitions)
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ViewSearch)]
        [Route("Definitions")]
        public JsonContent GetQueryList()
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            // As in GetCases, the page check runs before the list is fetched.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodInfo.GetCurrentMethod());

            var queryList = _businessFacade.GetQueryList(credential);
            return new JsonContent(_serializer.Serialize(queryList));
        }

        /// <summary>
        /// Exports the search to excel.
        /// </summary>
        /// <param name="formData">The form data.</param>
        /// <returns></returns>
        [HttpPost]
        [AuthorizationObject(AuthorizationObjectType.Query, AuthorizationPermissionType.Execute)]
        [Route("ExportToExcel")]
        public ExcelContent ExportToExcel([FromBody]FormDataCollection formData)
        {

            #region parsing params
            var entityGuid = WebApiUtil.GetFormValue(formData, "entityGuid", true, Guid.Empty);
            // Unlike Search, the query form GUID is optional here and defaults to Guid.Empty, so
            // the authorization check below may receive an empty GUID.
            var queryFormGuid = WebApiUtil.GetFormValue(formData, "queryFormGuid", false, Guid.Empty);

            var searchType = WebApiUtil.GetFormValue(formData, "type", false, "ENTITIES");
            var includeAllUsers = WebApiUtil.GetFormValue(formData, "includeAllUsers", false, false);

            var parameters = WebApiUtil.GetFormValue<string>(formData, "parameters", true); //Gets a collection of parameters in JSON format
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            // Here the authorization check comes after all parameters are parsed, so a missing
            // required value fails before access is checked.
            _authorizationFacade.ValidateObjectAuthorization(credential, MethodInfo.GetCurrentMethod(), queryFormGuid);

            #endregion

            var excelStream = _businessFacade.SearchToExcel(
                credential,
                queryFormGuid,
                entityGuid,
                searchType,
                includeAllUsers,
                parameters);


            // The facade result is cast to AbstractBinaryStream, so any other type throws
            // InvalidCastException. The bytes are served under the fixed name Excel.xlsx with the
            // Open XML spreadsheet content type.
            return new ExcelContent(((AbstractBinaryStream)excelStream).Content, "Excel.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }

        /// <summary>
        /// Validates the max page size pagination.
        /// </summary>
        /// <param name="pagInfo">The pag information.</param>
        /// <param name="maxPageSize">Maximum size of the page.</param>
        /// <exception cref="System.Exception">
        /// A page must have at least 1 record..
        /// or
        /// $"You can enter up to {maxPageSize} results per page.")
        /// </exception>
        private void ValidateMaxPageSizePagination(PaginationInfo pagInfo, int maxPageSize = 100)
        {
            // Both bounds are inclusive, so valid sizes run from 1 to maxPageSize. With GetCases'
            // limit of 780, a size of 780 passes, while 781 throws "You can enter up to 780
            // results per page." A plain Exception is thrown, not a typed one.
            if (pagInfo.PageSize < 1)
            {
                throw new Exception("A page must have at least 1 record.");
            }

            if (pagInfo.PageSize > maxPageSize)
            {
                throw new Exception($"You can enter up to {maxPageSize} results per page.");
            }
        }
    }
}
