/*
 * Serves read-only HTTP GET endpoints under rest/Application that return JSON for applications, a
 * category and process tree, and the workflow classes of one application. Each action gets the
 * caller's credentials from the current HTTP context and asks the application facade for data. Two
 * of the actions also run a page check through the authorization facade first. A private Serialize
 * overload then turns each result type into a JSONObject, which is wrapped in JsonContent. The
 * category tree is built recursively, and its outer shape depends on the GroupByApplication flag.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.Defs.WFES;
using Prirenor.Metadata;
using Prirenor.Metadata.Authorization;
using PrireNor.Web.Services.Rest.ApplicationHandler.Facade;
using PrireNor.OAuth2.CustomAttributes;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using System.Reflection;
using Prirenor.UtilCommon.JSON;

namespace PrivaTo.Rest.Controllers.Application
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Application")]
    public class ApplicationController : ApiController
    {
        private readonly IApplicationHandlerFacade _businessFacade;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        /// <summary>
        /// The three services are stored as given and are not checked for null here.
        /// </summary>
        public ApplicationController(IApplicationHandlerFacade businessFacade, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        [HttpGet]
        [Route]
        [AuthorizedPages(AuthorizationPages.BackOfficeApplicationProcess, AuthorizationPages.BackOfficeApplicationManegement)]
        public JsonContent GetApplications()
        {
            var credentials = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // This check comes before the data call, so if it throws, the facade is never queried.
            // The current method is passed so the check applies to this action.
            _authorizationFacade.ValidatePageAuthorizationAny(credentials, MethodBase.GetCurrentMethod());
            var applications = _businessFacade.GetApplications(credentials);
            return new JsonContent(this.Serialize(applications));
        }

        /// <summary>
        /// An empty list still yields {"type":"application","items":[]}, with one {id, displayName}
        /// object per application.
        /// </summary>
        private JSONObject Serialize(List<CApplicationVO> applications)
        {
            var payload = new JSONObject();
            var jApplications = new JSONArray();
            foreach (var application in applications)
            {
                var jApp = new JSONObject();
                jApp.put("id", application.Id);
                jApp.put("displayName", application.DisplayName);
                jApplications.put(jApp);
            }
            payload.put("type", "application");
            payload.put("items", jApplications);
            return payload;
        }

        [HttpGet]
        [Route("Category")]
        public JsonContent GetCategories(int idApp = -1, int idCategory = -1, bool filterStartEvent = true, string authorizationContext = null)
        {
            var credentials = _authenticationService.GetCurrentCredential(HttpContext.Current);
            var categories = _businessFacade.GetProcessesTree(credentials, idApp, idCategory, false, filterStartEvent, GetAuthorizationObjectType(authorizationContext));
            return new JsonContent(this.Serialize(categories));
        }

        /// <summary>
        /// Only the exact, case-sensitive text "BackOfficeCRUD" selects BackOfficeCRUD. Null, empty
        /// or any other text, such as "backofficecrud", falls back to Default.
        /// </summary>
        private AuthorizationObjectType GetAuthorizationObjectType(string authorizationContex)
        {
            if (!string.IsNullOrEmpty(authorizationContex))
            {
                if (AuthorizationObjectType.BackOfficeCRUD.ToString().Equals(authorizationContex))
                {
                    return AuthorizationObjectType.BackOfficeCRUD;
                }
            }
            return AuthorizationObjectType.Default;
        }

        /// <summary>
        /// Each ProcessTree entry contributes only its Value list, and keys are not written. With
        /// two entries holding categories a,b and c, grouping gives "processes":[[a,b],[c]], while
        /// no grouping gives the flat [a,b,c].
        /// </summary>
        private JSONObject Serialize(CategoriesData categories)
        {
            var payload = new JSONObject();
            var jProcesses = new JSONArray();
            foreach (var process in categories.ProcessTree)
            {
                var jProcess = new JSONArray();

                foreach (var childCategory in process.Value)
                {
                    var jCategory = new JSONObject();
                    // This builds the nested array before the fields are written. A null result
                    // means there are no usable children, so the key is left out.
                    var jSubCategory = this.CategoryObject(childCategory.ChildsCategory);
                    jCategory.put("id", childCategory.CategoryInfo.IdCategory);
                    jCategory.put("displayName", childCategory.CategoryInfo.DisplayName);
                    // At this top level, the value is written under "process" as IsWfClass itself.
                    // Nested levels instead use "isProcess" with a lower-case string.
                    jCategory.put("process", childCategory.CategoryInfo.IsWfClass);
                    jCategory.put("hasOfflineForm", childCategory.CategoryInfo.HasOfflineForm);

                    if (jSubCategory != null)
                    {
                        jCategory.put("subCategories", jSubCategory);
                    }

                    if(categories.GroupByApplication)
                    {
                        jProcess.put(jCategory);
                    }else
                    {
                        jProcesses.put(jCategory);
                    }
                };

                // The inner array is added even when it stays empty, so grouped output keeps one
                // slot per tree entry.
                if (categories.GroupByApplication)
                {
                    jProcesses.put(jProcess);
                }
            }

            payload.put("type", "processes");
            payload.put("processes", jProcesses);

            return payload;
        }

        /// <summary>
        /// Returns null for a null or empty list, and callers then omit "subCategories". Null
        /// elements are skipped, so a list holding only nulls gives an empty array, which is still
        /// attached. It recurses through CategoryInfoList to any depth.
        /// </summary>
        private JSONArray CategoryObject(List<CategoryInfo> catInfo)
        {
            var jArrayCategories = new JSONArray();

            if (catInfo == null) return null;
            if (catInfo.Count < 1) return null;

            foreach (var categoryInfo in catInfo)
            {
                if (categoryInfo != null)
                {
                    var jCategory = new JSONObject();
                    var jSubCategory = this.CategoryObject(categoryInfo.CategoryInfoList);

                    jCategory.put("idCategory", categoryInfo.IdCategory);
                    jCategory.put("idWorkflow", categoryInfo.IdWorkflow);
                    jCategory.put("categoryName", categoryInfo.DisplayName);
                    // Bool ToString gives "True" or "False", which is lowered to the string "true"
                    // or "false" rather than a JSON boolean.
                    jCategory.put("isProcess", categoryInfo.IsWfClass.ToString().ToLower());
                    jCategory.put("description", categoryInfo.Description);
                    jCategory.put("hasOfflineForm", categoryInfo.HasOfflineForm);

                    if (jSubCategory != null)
                    {
                        jCategory.put("subCategories", jSubCategory);
                    }

                    jArrayCategories.put(jCategory);
                }
            }
            return jArrayCategories;
        }

        [HttpGet]
        [Route("{idApp}/Process")]
        [AuthorizedPages(AuthorizationPages.BackOfficeApplicationProcess)]
        public JsonContent GetApplicationProcesses(int idApp)
        {
            var credentials = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Unlike GetApplications, this uses the single-page check, matching the one page on
            // its attribute.
            _authorizationFacade.ValidatePageAuthorization(credentials, MethodBase.GetCurrentMethod());
            var processes = _businessFacade.GetApplicationProcesses(credentials, idApp);
            return new JsonContent(this.Serialize(processes));
        }

        /// <summary>
        /// Uses the same "type":"processes" and "processes" keys as the category payload, but each
        /// item carries only idWFClass and displayName.
        /// </summary>
        private JSONObject Serialize(List<CWorkflowClassVO> processes)
        {
            var payload = new JSONObject();
            var jProcesses = new JSONArray();
            foreach (var process in processes)
            {
                var jProc = new JSONObject();
                jProc.put("idWFClass", process.WorkflowClassId);
                jProc.put("displayName", process.DisplayName);
                jProcesses.put(jProc);
            }
            payload.put("type", "processes");
            payload.put("processes", jProcesses);
            return payload;
        }
    }
}
