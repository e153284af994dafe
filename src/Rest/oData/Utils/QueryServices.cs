/*
 * Serves case query forms over REST: it lists the forms a credential may use, returns one form's
 * search parameters, and runs a search on it. Permission is the presence of the form's Guid among
 * the case queries that the facade returns for the credential; if it is absent, the call raises
 * HTTP 403. A search deserializes JSON criteria and walks the form's controls with
 * CorrectSearchTypeAndValues as a callback. Through a shared object array, that callback fills
 * search types, converts related-entity values, moves each matched criterion into a result list,
 * and records required and unmatched xpaths. Those xpath lists are validated before the search
 * runs and its rows are shaped into a JSON response.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;
using PrireNor.Defs;
using PrireNor.Defs.Validations;
using PrireNor.Render.JQuery.Metadata;
using PrireNor.Render.JQuery.Model.Controls;
using PrireNor.Web.Interfaces.Forms;
using PrireNor.Web.Interfaces.Forms.Model;
using PrireNor.Web.Interfaces.Forms.QueryForms;
using PrireNor.Web.Interfaces.PAL;
using PrireNor.Web.Services.Rest.QueryHandler.Facade;
using Prirenor.MD.Services.QueryForm.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData.Utils
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class QueryServices : IQueryServices
    {
        private readonly IQueryHandlerFacade _queryFormsFacade;
        private readonly IFormServices _formService;
        private readonly IQueryFormsManager _queryFormsManager;
        private readonly IInboxServices _inboxServices;
        private readonly IBACEntityManagerUtilServices _entityManagerUtil;

        public QueryServices(IQueryHandlerFacade queryFormsFacade, IFormServices formService, IQueryFormsManager queryFormsManager, IInboxServices inboxServices, IBACEntityManagerUtilServices entityManagerUtil)
        {
            _queryFormsFacade = queryFormsFacade;
            _formService = formService;
            _queryFormsManager = queryFormsManager;
            _inboxServices = inboxServices;
            _entityManagerUtil = entityManagerUtil;
        }
        /// <summary>
        /// Return queries that user has rights under the specified security parameters
        /// </summary>
        /// <param name="credential"></param>
        /// <returns></returns>        
        public JArray GetAvailableQueryCases(ICredential credential)
        {
            //Instance of jarray
            var queryCases = new JArray();

            //Get query cases list
            var queryCasesList = _queryFormsFacade.GetQueriesByType(credential, QueryFormType.Case);
            // Appends one {id, displayName} object per case-type query to the array, which is then
            // returned.
            BrowseQueryCaseList(queryCasesList, queryCases);
            //Return
            return queryCases;
        }

        /// <summary>
        /// Returns the per-column parameters defined in a query to apply a search on them
        /// </summary>
        /// <param name="credential">Who asks for form</param>
        /// <param name="queryFormId">id of the query form</param>
        /// <returns>JArray with the search component metadata for each column available in the form to search upon them</returns>
        public JArray GetQueryParameters(ICredential credential,
            Guid queryFormId)
        {
            //Get query cases list
            var queryCases = _queryFormsFacade.GetQueriesByType(credential, QueryFormType.Case);
            // A form is allowed only if its Guid appears among the case queries returned for this
            // credential.
            var userHasrightsOnSpecifiedQueryForm = queryCases.FirstOrDefault(qc => qc.GuidForm == queryFormId) != null;

            if (userHasrightsOnSpecifiedQueryForm)
            {
                return _formService.GetFormData(queryFormId, true);
            }

            //the user has no permissions on specified form
            throw new HttpException(403, "User is not authorized to view this information");
        }

        /// <summary>
        /// Gets the query cases searched by a specified query form.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="queryFormId">The query form identifier.</param>
        /// <param name="parameters">JSON parameters array that are expected to be search criteria</param>
        /// <param name="numberOfRows">The number of rows.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <returns></returns>
        public JArray ExecuteQueryFormSearch(ICredential credential
            , Guid queryFormId, string parameters, int numberOfRows, int pageNumber, out int count, bool includeRecompileOption, bool showDisabledInstances)
        {
            JArray result;

            //Get query cases list
            var queryCases = _queryFormsFacade.GetQueriesByType(credential, QueryFormType.Case);
            var userHasrightsOnSpecifiedQueryForm = queryCases.FirstOrDefault(qc => qc.GuidForm == queryFormId) != null;

            if (userHasrightsOnSpecifiedQueryForm)
            {
                // The form is known to be in the list at this point, so FirstOrDefault cannot
                // return null here.
                Guid contextEntityGuid = queryCases.FirstOrDefault(qc => qc.GuidForm == queryFormId).GuidContextEntity;
                var queryCaseForm = new MetadataService().GetFormByGuid(queryFormId.ToString());

                ControlProperty includeAllUsersCP = queryCaseForm.Properties.FirstOrDefault(p => p.Name == "includeAllUsers");
                // When the form has no "includeAllUsers" property, the search is limited as if the
                // value were false.
                bool includeAllUsers = includeAllUsersCP != null ? Convert.ToBoolean(includeAllUsersCP.Definition) : false;
               
                // Deserialize params and get search criterias
                var parametersArray = JsonConvert.DeserializeObject<List<ParameterVo>>(parameters);

                // Starts with every submitted xpath except "id". The browse callback removes each
                // xpath that matches a form control, so the entries left over are criteria the
                // form does not define.
                var forbiddenXpaths = parametersArray.Select(p => p.Xpath).Where(x => x != "id").ToList();
                var requiredXPaths = new List<string>();
                var resultParameterVos = new List<ParameterVo>();

                // The array's order must match the index reads in CorrectSearchTypeAndValues: 0
                // entity, 1 submitted criteria, 2 forbidden, 3 required, 4 matched criteria, 5
                // wildcard flag. Passing true here keeps a search type of None instead of forcing
                // ContainsMask.
                _formService.BrowseFormElements(queryCaseForm.ChildControls, string.Empty,
                    new object[] { queryCaseForm.XmlDefinition.Entity, parametersArray, forbiddenXpaths, requiredXPaths, resultParameterVos, true }, CorrectSearchTypeAndValues);

                // This runs only after browsing has finished, so both lists reflect every control
                // on the form.
                _formService.ValidateRequiredAndForbiddenFields(forbiddenXpaths, requiredXPaths);

                // Only the criteria that matched a form control, with types and values already
                // corrected, reach the search.
                var queryResultsHandler = _queryFormsManager.SearchCasesWithAvoidPlanAndLiveProcesses(numberOfRows, pageNumber, contextEntityGuid,
                    includeAllUsers, resultParameterVos, credential, includeRecompileOption, showDisabledInstances, true);

                result = _inboxServices.BuildCasesWithWorkitemsResponse(queryResultsHandler, out count, true);
            }
            else
            {
                //the user has no permissions on specified form
                throw new HttpException(403, "User is not authorized to execute this query");
            }

            return result;
        }

        /// <summary>
        /// Called once per form control. It returns false when the control has no xpath property
        /// and true otherwise, whether or not a criterion matched. It changes the lists inside the
        /// parameters array in place.
        /// </summary>
        public bool CorrectSearchTypeAndValues(object[] parameters, BasicControl render, string contextXPath, Guid? entityGuid = null)
        {
            // The entity value is converted through ToString, so it must print as a valid Guid or
            // Guid.Parse throws.
            var contextEntityGuid = Guid.Parse(parameters[0].ToString());
            var parametersArray = parameters[1] as List<ParameterVo>;
            var forbiddenXpaths = parameters[2] as List<string>;
            var requiredXPaths = parameters[3] as List<string>;
            var resultParameterVos = parameters[4] as List<ParameterVo>;
            // The wildcard flag is false when the array has five or fewer entries or slot 5 is
            // null.
            bool correctSearchAllowWildcards = parameters.Length > 5 && parameters[5] != null ? (bool)parameters[5] : false;

            // The property name is compared with the lowercased enum name, so the form must store
            // it in lowercase.
            ControlProperty xpathCp = render.Properties.FirstOrDefault(p => p.Name == MetadataPropertyType.xpath.ToString().ToLower());
            if (xpathCp == null)
            {
                return false;
            }

            var xpath = xpathCp.Definition;

            // This has to run before the matched criterion is removed from parametersArray below.
            // Otherwise a required field that was supplied would look missing.
            HandleRequiredXPaths(render, parametersArray, requiredXPaths, xpath);

            HandleForbiddenXPaths(forbiddenXpaths, xpath);

            ParameterVo paramVo = parametersArray.FirstOrDefault(p => p.Xpath == xpath);

            if (paramVo != null)
            {
                // Xpaths starting with "@" keep their search type and value unchanged but are
                // still moved to the result list.
                if (!paramVo.Xpath.StartsWith("@"))
                {
                    if (paramVo.SearchType == ComparisonType.None)
                    {
                        paramVo.SearchType = (ComparisonType)System.Enum.Parse(typeof(ComparisonType), _formService.GetSearchTypeForQueryForms(render as RenderControl), true);
                        // With wildcards not allowed, a control that also reports None falls back
                        // to ContainsMask; with them allowed, None is kept.
                        if (paramVo.SearchType == ComparisonType.None && !correctSearchAllowWildcards)
                        {
                            paramVo.SearchType = ComparisonType.ContainsMask;
                        }
                    }

                    CorrectGuidOrBKValue(contextEntityGuid, paramVo);
                }
                // Removing the criterion from the source list stops later controls with the same
                // xpath from matching it again.
                ExtractFromSourceListToDestinyList(parametersArray, resultParameterVos, paramVo);
            }
            return true;
        }

        /// <summary>
        /// Converts a value only when the xpath points to a related entity. With exactly one
        /// business-key attribute, the value is resolved as that key to an instance id. With zero
        /// or several, the value must be a Guid string, which is mapped to the entity id, and
        /// Guid.Parse throws otherwise.
        /// </summary>
        private void CorrectGuidOrBKValue(Guid contextEntityGuid, ParameterVo paramVo)
        {
            if (_entityManagerUtil.HasAttribRelatedEntity(contextEntityGuid, paramVo.Xpath))
            {
                var relatedEntityGuid = _entityManagerUtil.GetEntityGuid(contextEntityGuid, paramVo.Xpath);
                var bizKeysAttributes = _entityManagerUtil.GetBizKeyAttributesNames(relatedEntityGuid);
                if (bizKeysAttributes.Count == 1)
                {
                    paramVo.Value =
                        _entityManagerUtil.GetEntityInstanceIdFromBusinessKeyValue(
                            relatedEntityGuid, bizKeysAttributes[0], paramVo.Value);
                }
                else
                {
                    paramVo.Value = _entityManagerUtil.GetEntityIdByGuid(relatedEntityGuid, Guid.Parse(paramVo.Value.ToString()));
                }
            }
        }

        private static void ExtractFromSourceListToDestinyList(List<ParameterVo> parameterVos, List<ParameterVo> resultParameterVos, ParameterVo paramVo)
        {
            parameterVos.Remove(paramVo);
            resultParameterVos.Add(paramVo);
        }

        private static void HandleForbiddenXPaths(List<string> forbiddenXpaths, string xpath)
        {
            // Removing the xpath marks the criterion as backed by a form control. Remove drops
            // only the first occurrence, so a repeated xpath stays listed once per extra copy.
            if (forbiddenXpaths.Contains(xpath))
            {
                forbiddenXpaths.Remove(xpath);
            }
        }

        private void HandleRequiredXPaths(BasicControl render, List<ParameterVo> parameters, List<string> requiredXPaths, string xpath)
        {
            ControlProperty requiredCp = render.Properties.FirstOrDefault(p => p.Name == "required");
            // A control counts as required only when its "required" property parses as true, and
            // it is listed only when no submitted criterion has its xpath. bool.Parse throws if
            // the text is not "true" or "false".
            if (requiredCp != null && bool.Parse(requiredCp.Definition) && parameters.FirstOrDefault(p => p.Xpath == xpath) == null)
            {
                requiredXPaths.Add(xpath);
            }
        }

        private void BrowseQueryCaseList(List<PrireNor.Web.Services.Rest.QueryHandler.Model.ValueObject.Node> queryCasesList, JArray queryCases)
        {
            foreach (var query in queryCasesList)
            {
                // Entries that are not case queries are skipped even though the list was requested
                // by case type.
                if (query.QueryType != QueryFormType.Case)
                {
                    continue;
                }
                queryCases.Add(JObject.FromObject(new
                {
                    id = query.GuidForm,
                    displayName = query.DisplayName
                }));
            }
        }
    }
}
