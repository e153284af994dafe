/*
 * Serves application lists and category trees for case-security screens, filtered by what a given
 * user may see. GetApplications loads the credential of the idUser in the query string and lists
 * that user's applications. GetCategories builds the process tree with the calling user's
 * credential. SerializeCaseSecurity then drops process categories for which the facade reports no
 * case-security data for idUser. Child categories become nested JSON through the recursive
 * CategoryObject, and each response carries a "type" marker next to its array.
 */
using Prirenor.UtilCommon.JSON;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.Defs.WFES;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.ApplicationHandler.Model;
using PrireNor.Web.Services.Rest.ApplicationHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.CaseSecurity.Facade;
using PrireNor.Web.Services.Rest.CaseSecurity.Model;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using System.Web.Http;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Metadata.Authorization;
using System;
using JsonContent = PrivaTo.Rest.Controllers.ControllerUtil.Content.JsonContent;

namespace PrivaTo.Rest.Controllers.CaseSecurity
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("Api/CaseSecurity")]
    public class CaseSecurityController : ApiController
    {
        /// <summary>
        /// Source of applications, the process tree and the case-security lookup.
        /// </summary>
        private readonly ICaseSecurityHandlerFacade _businessFacade;
        /// <summary>
        /// Supplies both the caller's credential and, for GetApplications, a credential loaded by
        /// user id.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;

        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        public CaseSecurityController(ICaseSecurityHandlerFacade businessFacade, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        [HttpGet]
        [Route("Applications")]
        public JsonContent GetApplications([FromUri] int idUser)
        {
            // The credential is loaded for idUser from the query, not for the caller, so the
            // application list reflects that user.
            ICredential credsValidation = _authenticationService.LoadCredentialNoValidateUserIsDisable(idUser);
            List<CApplicationVO> applications = _businessFacade.GetApplications(credsValidation);

            return new JsonContent(Serialize(applications));
        }

        [HttpGet]
        [Route("Applications/{idApplication}/Categories")]
        public JsonContent GetCategories(int idApplication, [FromUri] int idUser, int idCategory = -1)
        {
            // These fixed flags, together with the null origin type (which maps to
            // ProcessAuthorization), are the only tree options this route uses; only idApplication
            // and idCategory vary.
            bool sortBySpecificationCategory = true;
            string originAuthorizationType = null;
            bool getFullProcessInformation = true;

            // The tree is built for the calling user (credsHashed.UserId), while idUser is used
            // only later to filter processes by case security.
            var credsHashed = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // The facade result is cast directly, so any other returned type raises
            // InvalidCastException. When idCategory is omitted from the query, -1 is passed.
            CategoriesData categories = (CategoriesData)_businessFacade.GetProcessesTree(credsHashed, idApplication, idCategory, false, sortBySpecificationCategory, GetAuthorizationObjectType(originAuthorizationType), credsHashed.UserId, getFullProcessInformation, true);
            return new JsonContent(SerializeCaseSecurity(categories,idUser));
        }

        private JSONObject Serialize(CategoriesData categories)
        {
            JSONObject resp = new JSONObject();
            JSONArray applicationsObject = new JSONArray();

            foreach (var application in categories.ProcessTree)
            {
                JSONArray processesObject = new JSONArray();

                foreach (TreeCategory category in application.Value)
                {
                    JSONObject subCategoriesObject = new JSONObject();
                    JSONArray categoriesArray = CategoryObject(category.ChildsCategory);

                    subCategoriesObject.put("id", category.CategoryInfo.IdCategory);
                    subCategoriesObject.put("displayName", category.CategoryInfo.DisplayName);
                    subCategoriesObject.put("process", category.CategoryInfo.IsWfClass);
                    subCategoriesObject.put("hasOfflineForm", category.CategoryInfo.HasOfflineForm);

                    if (categoriesArray != null)
                    {
                        subCategoriesObject.put("subCategories", categoriesArray);
                    }

                    if (categories.GroupByApplication)
                    {
                        processesObject.put(subCategoriesObject);
                    }
                    else
                    {
                        applicationsObject.put(subCategoriesObject);
                    }
                }
            }

            resp.put("type", "processes");
            resp.put("processes", applicationsObject);

            return resp;
        }

        /// <summary>
        /// Collects category ids across every application in the tree for the case-security lookup.
        /// Top-level categories are added when flagged IsWfClass, and ids from ChildsCategory are
        /// added in the nested loop.
        /// </summary>
        private List<int> mapToIntList(CategoriesData catData) {            
            List<int> myList = new List<int>(); ;

            foreach (var application in catData.ProcessTree)
            {                
                foreach (TreeCategory category in application.Value)
                {
                    if (category.CategoryInfo.IsWfClass) {
                        myList.Add(category.CategoryInfo.IdCategory);    
                    }    
                    if (category.ChildsCategory != null) {
                        foreach (CategoryInfo icategory in category.ChildsCategory)
                        {
                            if (category.CategoryInfo.IsWfClass) {
                                myList.Add(icategory.IdCategory);                           
                            } 
                        }
                    }                
                }
            }
            return myList;
        }

        /// <summary>
        /// Emits {"type":"processes","processes":[...]} where each entry has id, displayName,
        /// process, hasOfflineForm and optionally subCategories.
        /// </summary>
        private JSONObject SerializeCaseSecurity(CategoriesData categories, int idUser)
        {
            JSONObject resp = new JSONObject();
            JSONArray applicationsObject = new JSONArray();

            foreach (var application in categories.ProcessTree)
            {
                JSONArray processesObject = new JSONArray();

                foreach (TreeCategory category in application.Value)
                {                   
                    JSONArray categoriesArray = CategoryObject(category.ChildsCategory);
                    JSONObject subCategoriesObject = new JSONObject();

                    // Validate if category is WFClass 
                    IEnumerable<long> processWithData = GetProcessesWithCaseSecurity(idUser,mapToIntList(categories));

                    // There are three cases. A process category is kept only when its id is among
                    // those with case-security data. A non-process category is always kept. A
                    // process category without data becomes null and is dropped.
                    if (category.CategoryInfo.IsWfClass && ValidateAuthorization(processWithData,category))
                    {
                        subCategoriesObject.put("id", category.CategoryInfo.IdCategory);
                        subCategoriesObject.put("displayName", category.CategoryInfo.DisplayName);
                        subCategoriesObject.put("process", category.CategoryInfo.IsWfClass);
                        subCategoriesObject.put("hasOfflineForm", category.CategoryInfo.HasOfflineForm);
                    }
                    else if (!category.CategoryInfo.IsWfClass)
                    {
                        subCategoriesObject.put("id", category.CategoryInfo.IdCategory);
                        subCategoriesObject.put("displayName", category.CategoryInfo.DisplayName);
                        subCategoriesObject.put("process", category.CategoryInfo.IsWfClass);
                        subCategoriesObject.put("hasOfflineForm", category.CategoryInfo.HasOfflineForm);
                    }
                    else
                    {
                        subCategoriesObject = null;
                    }

                    // The null check stops subCategories from being attached to a dropped
                    // category.
                    if (categoriesArray != null && subCategoriesObject != null)
                    {
                        subCategoriesObject.put("subCategories", categoriesArray);
                    }

                    if (categories.GroupByApplication)
                    {
                        processesObject.put(subCategoriesObject);
                    }
                    else if(subCategoriesObject != null)
                    {
                        applicationsObject.put(subCategoriesObject);
                    }
                }
            }

            resp.put("type", "processes");
            resp.put("processes", applicationsObject);

            return resp;
        }

        /// <summary>
        /// IdCategory is an int and is widened to long for Contains, so id 42 matches a returned
        /// 42L.
        /// </summary>
        private bool ValidateAuthorization(IEnumerable<long> processWithData, TreeCategory category){
            return processWithData.Contains(category.CategoryInfo.IdCategory);
        }

        /// <summary>
        /// Thin pass-through so the facade call can be made with the id list built by mapToIntList.
        /// </summary>
        private IEnumerable<long> GetProcessesWithCaseSecurity(int idUser, List<int> idProcess)
        {
            return _businessFacade.GetProcessesWithCaseSecurity(idUser,idProcess);
        }

        /// <summary>
        /// Returns null for a null or empty list so callers omit the "subCategories" key. A
        /// non-empty list whose entries are all null still returns an empty array.
        /// </summary>
        private JSONArray CategoryObject(List<CategoryInfo> catInfo)
        {
            JSONArray resp = new JSONArray();

            if (catInfo == null)
            {
                return null;
            }
            else if (catInfo.Count < 1)
            {
                return null;
            }

            foreach (CategoryInfo info in catInfo)
            {
                if (info != null)
                {
                    JSONObject subCategoryObject = new JSONObject();
                    // Recurses through CategoryInfoList, so the JSON nesting depth follows the
                    // category tree depth.
                    JSONArray categoriesArray = CategoryObject(info.CategoryInfoList);

                    subCategoryObject.put("idCategory", info.IdCategory);
                    subCategoryObject.put("idWorkflow", info.IdWorkflow);
                    subCategoryObject.put("categoryName", info.DisplayName);
                    // isProcess is sent as the lowercase string "true" or "false", unlike the
                    // boolean "process" field on top-level entries.
                    subCategoryObject.put("isProcess", info.IsWfClass.ToString().ToLower());
                    subCategoryObject.put("description", info.Description);
                    subCategoryObject.put("hasOfflineForm", info.HasOfflineForm);

                    if (categoriesArray != null)
                    {
                        subCategoryObject.put("subCategories", categoriesArray);
                    }

                    resp.put(subCategoryObject);
                }
            }

            return resp;
        }

        /// <summary>
        /// Obtain an AuthorizationObjectType depending type string
        /// </summary>
        /// <param name="authorizationContex">Authorization Context</param>
        /// <returns>AuthorizationObjectType</returns>
        private Prirenor.Metadata.Authorization.AuthorizationObjectType GetAuthorizationObjectType(string authorizationContex)
        {
            // The comparison is exact and case-sensitive: only "CaseAuthorization" selects case
            // authorization. Null, empty or any other text, such as "caseauthorization", falls
            // back to ProcessAuthorization.
            if (!string.IsNullOrEmpty(authorizationContex))
            {
                if (Prirenor.Metadata.Authorization.AuthorizationObjectType.CaseAuthorization.ToString().Equals(authorizationContex))
                {
                    return Prirenor.Metadata.Authorization.AuthorizationObjectType.CaseAuthorization;
                }
            }
            return Prirenor.Metadata.Authorization.AuthorizationObjectType.ProcessAuthorization;
        }

        /// <summary>
        /// Emits {"type":"application","items":[{"id","displayName"}, ...]}; a null list throws in
        /// the foreach.
        /// </summary>
        private JSONObject Serialize(List<CApplicationVO> applications)
        {
            JSONObject resp = new JSONObject();
            JSONArray json = new JSONArray();

            foreach (CApplicationVO app in applications)
            {
                JSONObject appo = new JSONObject();

                appo.put("id", app.Id);
                appo.put("displayName", app.DisplayName);
                json.put(appo);
            }

            resp.put("type", "application");
            resp.put("items", json);

            return resp;
        }

        private bool ValidateRequest(RevokeRequest request)
        {
            return request.IdUserSource != 0;// if is != 0 then is valid
        }

        private bool ValidateRequest(TransferRequest request)
        {
            bool zerosZero = request.IdUserSource > 0 && request.IdUserTarget > 0;
            bool different = request.IdUserSource != request.IdUserTarget;

            return zerosZero && different;
        }
    }
}
