/*
 * Turns the JSON parameter arrays sent to this REST layer into xpath-keyed hashtables, checks them
 * against a process form and its application entity, renders them to XML and passes that XML to
 * the process engine to create cases, save activities or advance tasks. It also offers
 * process-definition lookups, the current user's profile and a flattened process tree. Each write
 * goes through two passes: ValidateParameters converts the parameters without rebuilding and
 * compares the keys with the form's controls, then RebuildXPathsForXml clears the table, appends
 * the init context entries and converts again with rebuilding on. The rebuild pass gives
 * related-entity and file values their final xpath and shape before GenerateXml runs. Failures are
 * written to the event log and then rethrown or wrapped in an HttpException with a status code.
 */
using Prirenor.Injection;
using Prirenor.Injection.Attributes;
using PrireNor.Defs;
using PrireNor.Defs.Engine;
using PrireNor.Defs.Validations;
using PrireNor.Defs.WFES;
using PrireNor.Web.Services.Rest.ProcessesHandler.Facade;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.UserHandler.Facade;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using PrireNor.WFES;
using PrireNor.WFES.ProcessEngine;
using PrireNor.WFES.ProcessEngine.Entities;
using Newtonsoft.Json.Linq;
using Prirenor.UtilCommon.Logger.EventLogCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Prirenor.Metadata.Forms;
using PrireNor.Render.JQuery.Model.Controls;
using PrireNor.Render.JQuery.Metadata;
using System.Web.Security;
using System.Web.Security.AntiXss;
using PrireNor.PAL.Util;
using PrireNor.EntityManager;
using PrireNor.EntityManager.Util;
using NHibernate.Util;
using Prirenor.DA.Defs;
using Prirenor.BusinessEntities.Forms;
using System.Security.Cryptography;
using PrireNor.Authentication.Service;
using PrireNor.Authentication;
using PrireNor.Web.Interfaces.PAL;
using PrivaTo.Rest.oData.ValueObjects;
using PrivaTo.Rest.oData.Utils.Utils;

namespace PrivaTo.Rest.oData.Utils
{
    /// <summary>
    /// Registered as the singleton default implementation of IWorkflowServices, so one instance
    /// serves every request; per-call state lives only in locals and in the hashtables passed
    /// between methods, while the fields below hold injected collaborators that are set once in the
    /// constructor.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    class WorkflowServices : IWorkflowServices
    {
        private readonly IUserHandlerFacade _userFacade;
        private readonly IProcessEngineManager _processEngineManager;
        private readonly IEventLogService _eventLogService;
        private readonly IFormFacade _formFacade;
        private readonly IProcessesHandlerFacade _processesHandlerFacade;
        private readonly IXPathsToXml _xpathsToXml;
        private readonly IBACEntityManagerUtilServices _entityManagerUtilService;
        private readonly IFormServices _formServices;
        private readonly ITypeFieldUtil _typeFieldUtil;
        private readonly InputValidation.ISecurityInputValidatorFactory _securityInputValidatorFactory;
        private readonly IAuthenticationService _authentication;
        private readonly IWorkflowServicesUtility _workflowServicesUtility;

        public WorkflowServices(IUserHandlerFacade userFacade,
            IProcessEngineManager processEngine,
            IEventLogService eventLogService,
            IFormFacade formFacade,
            IProcessesHandlerFacade processesHandlerFacade,
            IXPathsToXml xpathsToXml,
            IBACEntityManagerUtilServices entityManagerUtilService,
            IFormServices formServices,
            ITypeFieldUtil typeFieldUtil,
            InputValidation.ISecurityInputValidatorFactory securityInputValidatorFactory,
            IAuthenticationService authentication,
            IWorkflowServicesUtility workflowServicesUtility)
        {
            _userFacade = userFacade;
            _processEngineManager = processEngine;
            _eventLogService = eventLogService;
            _formFacade = formFacade;
            _processesHandlerFacade = processesHandlerFacade;
            _xpathsToXml = xpathsToXml;
            _entityManagerUtilService = entityManagerUtilService;
            _formServices = formServices;
            _typeFieldUtil = typeFieldUtil;
            _securityInputValidatorFactory = securityInputValidatorFactory;
            _authentication = authentication;
            _workflowServicesUtility = workflowServicesUtility;
        }

        /// <summary>
        /// Puts calls to the static process managers behind IWorkflowServicesUtility, which
        /// WorkflowServices receives by injection and uses for process queries and definition
        /// lookups.
        /// </summary>
        [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
        public class WorkFlowServicesUtility : IWorkflowServicesUtility
        {
            public ArrayList GetProcesses(CProcessFilters filters)
            {
                return CProcessManager.getProcesses(filters);
            }

            public ArrayList GetAllProcessDefinitionList(PrireNor.Authentication.CCredential credential, EStatus status)
            {
                return CProcessDefinitionManager.getAllProcessDefinitionList(null, EStatus.enabled);
            }

            /// <summary>
            /// Looks the definition up by workflow class guid with null as the first argument; a
            /// null result is turned into an error by WorkflowServices.GetProcessDefinition.
            /// </summary>
            public CProcessDefinition GetProcessDefinition(Guid processId)
            {
                return CProcessDefinitionManager.getProcessDefinitionByWfClassGuid(null, processId);
            }
        }

        #region IWorkflowServices Members

        /// <summary>
        /// Lists only opened processes for the caller's domain and user name, filtered by case id
        /// and process name, with empty strings for three filters and DateTime.MinValue for all
        /// four dates; credential must not be null because its Domain and UserName are read
        /// directly.
        /// </summary>
        public ArrayList GetCases(string processName, PrireNor.Defs.ICredential credential, string idCase) 
        {
            var filters = new CProcessFilters(credential.Domain,
                                              credential.UserName,
                                              idCase,
                                              string.Empty,
                                              string.Empty,
                                              string.Empty,
                                              processName,
                                              DateTime.MinValue,
                                              DateTime.MinValue,
                                              DateTime.MinValue,
                                              DateTime.MinValue,
                                              EProcessStatus.opened);

            return _workflowServicesUtility.GetProcesses(filters); ;
        }

        public int GetProcessEntityId(Guid idWfClass, ICredential credential)
        {
            return _processEngineManager.GetProcessEntityId(idWfClass, credential);
        }

        public ArrayList GetProcessDefinitionList()
        {
            return _workflowServicesUtility.GetAllProcessDefinitionList(null, EStatus.enabled);
        }

        /// <summary>
        /// When a credential for another user is passed, the caller must first pass the
        /// administration-users page check; the tree is then read from the root (-1, -1) without
        /// the modifiable or startable limits and flattened into a list of process entries from
        /// every nested category.
        /// </summary>
        public List<TreeCategory> GetProcessByUser(ICredential requestedUserCredential = null)
        {
            var processesByCategoryList = new List<TreeCategory>();
            validatePermissionCredential(requestedUserCredential);
            var categoryCollection = _processesHandlerFacade.GetProcessesTree(HttpContext.Current, -1 , -1, onlyModifiables: false, onlyStartables: false, credential: requestedUserCredential);
            searchProcessByUser(processesByCategoryList, categoryCollection, requestedUserCredential);
            return processesByCategoryList;
        }

        /// <summary>
        /// A missing definition is reported like any other failure: it is logged and rethrown as an
        /// HttpException with status 500 that carries the original message, so a caller cannot tell
        /// not-found from other errors by status code.
        /// </summary>
        public CProcessDefinition GetProcessDefinition(Guid processId)
        {
            try
            {
                var process = _workflowServicesUtility.GetProcessDefinition(processId);

                if (process == null)
                {
                    throw new Exception(string.Format("Process with id '{0}' was not found", processId));
                }

                return process;
            }
            catch (Exception exception)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", exception.Message + "\r\n" + exception.StackTrace);
                throw new HttpException(500, exception.Message, exception);
            }
        }

        /// <summary>
        /// Calls the static manager directly rather than through the utility, and returns whatever
        /// it yields, null included, with no logging.
        /// </summary>
        public CProcessDefinition GetProcessDefinitionByProcessIdWithoutException(Guid processId)
        {
            return CProcessDefinitionManager.getProcessDefinitionByWfClassGuid(null, processId);
        }

        /// <summary>
        /// Any failure, whether from the lookup, a null Category or Application, or an Application
        /// that is not a CApplicationVO, ends as a 500 with the category message; a lookup failure
        /// is logged once inside GetProcessDefinition and again here.
        /// </summary>
        public Guid GetProcessDefinitionApplicationGuid(Guid processId)
        {
            try
            {
                return ((CApplicationVO)GetProcessDefinition(processId).Category.Application).Guid;
            }
            catch (Exception exception)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", exception.Message + "\r\n" + exception.StackTrace);
                throw new HttpException(500, string.Format("Process with id '{0}' does not belong to a category or application", processId), exception);
            }
        }

        /// <summary>
        /// Reads the user from the current HttpContext; any failure is logged and replaced by a 500
        /// with a fixed message.
        /// </summary>
        public UserVO GetUserProfile()
        {
            try
            {
                var user = _userFacade.GetCurrentUser(HttpContext.Current);
                return user;
            }
            catch (Exception exception)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", exception.Message + "\r\n" + exception.StackTrace);
                throw new HttpException(500, "Could not retrieve user information.", exception);
            }
        }

       /// <summary>
        /// Trigger next on activity at runtime
        /// </summary>
        public CProcessStateVO DoNext(ICredential credential, Guid processGuid, Guid formGuid, int idCase, int idTask, JToken parameters)
        {
            try
            {
                // DoNext passes no init context, so the init table stays empty and the rebuild
                // appends nothing to the parameters.
                var accumulatedContext = new Hashtable();
                var initAccumulatedContext = new Hashtable();

                // Throws an HttpException with status 400 when required fields are missing or
                // fields the form does not have were sent; it leaves the first-pass values in
                // accumulatedContext.
                var applicationEntity = ValidateParameters(processGuid, formGuid, accumulatedContext, parameters);
                // Clears the first-pass entries and converts the parameters again with rebuilding
                // on, so entity and file values reach the XML in their final form.
                RebuildXPathsForXml(accumulatedContext, initAccumulatedContext, parameters, applicationEntity);

                var documentXml = _xpathsToXml.GenerateXml(accumulatedContext);
                return _processEngineManager.DoNext(credential, idCase, idTask, documentXml);
            }
            catch (Exception exception)
            {
                // The exception is rethrown unchanged, so a 400 from validation or a 500 from
                // xpath resolution keeps its status code.
                _eventLogService.WriteErrorInEventLog("PrireNor", exception.Message + "\r\n" + exception.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Follows the same two-pass path as DoNext, but saves the activity identified by
        /// workItemId instead of advancing a task.
        /// </summary>
        public CProcessStateVO SaveActivity(ICredential credential, Guid processGuid, Guid formGuid, System.Int32 idCase, System.Int64 workItemId, JToken parameters)
        {
            try
            {
                var accumulatedContext = new Hashtable();
                var initAccumulatedContext = new Hashtable();

                var applicationEntity = ValidateParameters(processGuid, formGuid, accumulatedContext, parameters);
                RebuildXPathsForXml(accumulatedContext, initAccumulatedContext, parameters, applicationEntity);

                var documentXml = _xpathsToXml.GenerateXml(accumulatedContext);
                return _processEngineManager.SaveActivity(credential, idCase, (long)workItemId, documentXml);
            }
            catch (Exception exception)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", exception.Message + "\r\n" + exception.StackTrace);
                throw;
            }
        }
        
        /// <summary>
        /// Validation runs outside the try, so a 400 for missing or forbidden fields reaches the
        /// caller with no retry; accumulatedContext is filled in place, and the parameters JArray
        /// is changed in place when init context entries are appended to it.
        /// </summary>
        public Case CreateCase(Guid processId, ICredential credential, Hashtable accumulatedContext, Hashtable initAccumulatedContext, JToken parameters)
        {
            var formId = _processEngineManager.GetStartFormId(processId);
            var applicationEntity = ValidateParameters(processId, formId, accumulatedContext, parameters);

            try
            {
                RebuildXPathsForXml(accumulatedContext, initAccumulatedContext, parameters, applicationEntity);

                var documentXml = _xpathsToXml.GenerateXml(accumulatedContext);
                return _processEngineManager.CreateCase(processId, credential, documentXml);
            }
            catch
            {
                // If the rebuild or case creation fails, the parameters (with any init context
                // entries already appended) are converted straight into accumulatedContext, on top
                // of whatever the failed attempt left there, and creation is tried once more. A
                // failure on this second try reaches the caller.
                AddXPathsToAccumulatedContext(applicationEntity, accumulatedContext, parameters, true);
                var documentXml = _xpathsToXml.GenerateXml(accumulatedContext);
                return _processEngineManager.CreateCase(processId, credential, documentXml);
            }
        }

        /// <summary>
        /// Same two passes and single retry as the overload above, with organizationIdNewCase
        /// passed to the engine on both attempts.
        /// </summary>
        public Case CreateCase(Guid processId, ICredential credential, Hashtable accumulatedContext, Hashtable initAccumulatedContext, JToken parameters, int organizationIdNewCase)
        {
            var formId = _processEngineManager.GetStartFormId(processId);
            var applicationEntity = ValidateParameters(processId, formId, accumulatedContext, parameters);

            try
            {
                RebuildXPathsForXml(accumulatedContext, initAccumulatedContext, parameters, applicationEntity);

                var documentXml = _xpathsToXml.GenerateXml(accumulatedContext);
                return _processEngineManager.CreateCase(processId, credential, documentXml, organizationIdNewCase);
            }
            catch
            {
                AddXPathsToAccumulatedContext(applicationEntity, accumulatedContext, parameters, true);
                var documentXml = _xpathsToXml.GenerateXml(accumulatedContext);
                return _processEngineManager.CreateCase(processId, credential, documentXml, organizationIdNewCase);
            }
        }

        /// <summary>
        /// Worked example: missing fields "a" and "b" build ", a, b", Remove(0, 2) trims it to "a,
        /// b", and the message reads "Required Fields 'a, b' were not sent. "; forbidden keys are
        /// joined with ", " in the Hashtable's own key order, and both parts go into one 400.
        /// </summary>
        private CEntity ValidateParameters(Guid processId, Guid formGuid, Hashtable accumulatedContext, JToken parameters)
        {
            var applicationEntity = GetApplicationEntityFromProcessId(processId);
            // The first pass converts and input-validates the values but does not rebuild, so keys
            // stay as sent, which is what the form controls' xpaths are compared with.
            AddXPathsToAccumulatedContext(applicationEntity, accumulatedContext, parameters, false);

            var reallyValid = ValidateForbiddenAndRequiredFields(formGuid, accumulatedContext, out var missingRequiredFields, out var forbiddenFields);

            if (!reallyValid)
            {
                string missingFieldsMessage = string.Empty, forbiddenFieldsMessage = string.Empty;
                if (missingRequiredFields.Count > 0)
                {
                    missingRequiredFields.ForEach(f => missingFieldsMessage += ", " + f);
                    missingFieldsMessage = missingFieldsMessage.Remove(0, 2);

                    missingFieldsMessage = "Required Fields '" + EncodeExceptionMessage(missingFieldsMessage) + "' were not sent. ";
                }

                if (forbiddenFields.Count > 0)
                {
                    forbiddenFieldsMessage = string.Join(", ", forbiddenFields.Keys.Cast<object>().Select(x => x.ToString()).ToArray());
                    forbiddenFieldsMessage = "Forbidden '" + EncodeExceptionMessage(forbiddenFieldsMessage) + "' Fields were sent. ";
                }

                throw new HttpException(400, missingFieldsMessage + forbiddenFieldsMessage);
            }

            return applicationEntity;
        }

        /// <summary>
        /// The clear matters: without it, the first-pass entries would stay next to the rebuilt
        /// ones, for example a related entity under both its sent xpath and the xpath extended with
        /// its business key.
        /// </summary>
        private void RebuildXPathsForXml(Hashtable accumulatedContext, Hashtable initAccumulatedContext, JToken parameters, CEntity applicationEntity)
        {
            accumulatedContext.Clear();
            var parametersWithInitAccumulatedContext = AddInitAccumulatedContextToParameters(initAccumulatedContext, parameters);
            AddXPathsToAccumulatedContext(applicationEntity, accumulatedContext, parametersWithInitAccumulatedContext, true);
        }

        /// <summary>
        /// Each init context key must be a string; it becomes an {xpath, value} object added to the
        /// same JArray that is returned. When parameters is not a JArray the cast yields null, and
        /// with an empty init table that null is returned, so the conversion that follows adds
        /// nothing.
        /// </summary>
        private JToken AddInitAccumulatedContextToParameters(Hashtable initAccumulatedContext, JToken parameters)
        {
            var arrayParameters = parameters as JArray;
            foreach (string item in initAccumulatedContext.Keys)
            {
                var keyValue = new { xpath = item, value = initAccumulatedContext[item] };
                var jObject = JObject.FromObject(keyValue);
                arrayParameters.Add(jObject);
            }

            return arrayParameters;
        }

        /// <summary>
        /// Walks the tree depth-first: items marked as workflow classes are collected in the order
        /// met, and every other item is a category whose children are fetched with one more facade
        /// call for the same credential and searched the same way.
        /// </summary>
        private void searchProcessByUser(List<TreeCategory> processesByCategoryList, CategoriesData categories, ICredential credential)
        {
            foreach (var category in categories.ProcessTree)
            {
                foreach (var item in category.Value)
                {
                    if (item.CategoryInfo.IsWfClass)
                    {
                        processesByCategoryList.Add(item);
                    }
                    else
                    {
                        var childrenCats = _processesHandlerFacade.GetProcessesTree(HttpContext.Current, -1, item.CategoryInfo.IdCategory, false, false, credential);
                        searchProcessByUser(processesByCategoryList, childrenCats, credential);
                    }
                }
            }
        }

        /// <summary>
        /// forbiddenFields starts as a shallow copy of every sent key, and the form walk removes
        /// each key that a control claims, so whatever is left was sent but does not appear on the
        /// form. With Guid.Empty no form is browsed, so validation passes only when no parameters
        /// were converted.
        /// </summary>
        private bool ValidateForbiddenAndRequiredFields(Guid formGuid, Hashtable accumulatedContext, out List<string> missingRequiredFields, out Hashtable forbiddenFields)
        {
            missingRequiredFields = new List<string>();
            forbiddenFields = new Hashtable();
            forbiddenFields = (Hashtable)accumulatedContext.Clone();


            if (formGuid != Guid.Empty)
            {
                var formRender = new MetadataService().GetFormByGuid(formGuid.ToString());
                // The state array hands the three tables to both callbacks by position: 0 is the
                // sent values, 1 the missing-field list and 2 the forbidden table; the grid
                // callback reads an optional prefix at index 3.
                _formServices.BrowseFormElements(
                    formRender.ChildControls,
                    String.Empty,
                    new object[] { accumulatedContext, missingRequiredFields, forbiddenFields },
                    ApplyForbiddenAndMissingFieldAction,
                    ForbiddenAndMissingFieldJoinGridAction);
            }

            return missingRequiredFields.Count == 0 && forbiddenFields.Count == 0;
        }

        /// <summary>
        /// Called for each form control; a control without an xpath property is left alone and
        /// false is returned. Example: context "Order" and definition "Total" give "Order.Total". A
        /// sent key is removed from the forbidden set, and an absent key is recorded as missing
        /// only when the control is required.
        /// </summary>
        private bool ApplyForbiddenAndMissingFieldAction(object[] parameters, BasicControl render, string contextXPath, Guid? entityGuid = null)
        {
            var accumulatedContext = parameters[0] as Hashtable;
            var missingRequiredFields = parameters[1] as List<string>;
            var forbiddenFields = parameters[2] as Hashtable;


            ControlProperty propertyxPath = render.Properties.FirstOrDefault(p => p.Name == MetadataPropertyType.xpath.ToString().ToLower());
            if (propertyxPath == null)
            {
                return false;
            }

            ControlProperty             propertyRequired = render.Properties.FirstOrDefault(p => p.Name == "required");

            var xpath = string.IsNullOrEmpty(contextXPath) ? propertyxPath.Definition : contextXPath + "." + propertyxPath.Definition;

            var required = IsRequired(propertyRequired, xpath);

            if (accumulatedContext.ContainsKey(xpath))
            {
                forbiddenFields.Remove(xpath);
            }
            else if (required)
            {
                missingRequiredFields.Add(xpath);
            }

            return true;
        }

        /// <summary>
        /// Only a literal boolean is accepted, parsed by bool.TryParse, which ignores case; any
        /// other definition throws ArgumentException, which escapes validation as an error other
        /// than the 400 for field checks.
        /// </summary>
        private static bool IsRequired(ControlProperty controlPropertyRequired, string xpath)
        {
            if (controlPropertyRequired == null) return false;

            if (!bool.TryParse(controlPropertyRequired.Definition, out var required))
            {
                throw new ArgumentException($"Cannot evaluate boolean expression for required constraint of xpath {xpath}, only boolean values are supported");
            }

            return required;
        }

        /// <summary>
        /// For a grid control the optional prefix from index 3 builds the xpath. If the grid was
        /// sent, its key leaves the forbidden set, and when its value is the List&lt;Hashtable&gt;
        /// made from "rows", each row is checked in turn against the grid's child controls. That
        /// check uses the row as the context and an empty prefix, while the missing list and
        /// forbidden table stay shared.
        /// </summary>
        private void ForbiddenAndMissingFieldJoinGridAction(object[] parameters, ContainerControl container, BasicControl render)
        {
            var accumulatedContext = parameters[0] as Hashtable;
            var forbiddenFields = parameters[2] as Hashtable;
            string joinedXPath = "";
            if (parameters.Length == 4)
            {
                joinedXPath = parameters[3] as string;
            }

            ControlProperty propertyxPath = render.Properties.FirstOrDefault(p => p.Name == MetadataPropertyType.xpath.ToString().ToLower());
            var xpath = string.IsNullOrEmpty(joinedXPath) ? propertyxPath.Definition : joinedXPath + "." + propertyxPath.Definition;
            if (accumulatedContext.ContainsKey(xpath))
            {
                forbiddenFields.Remove(xpath);
                if (accumulatedContext[xpath] is List<Hashtable> rows)
                {
                    foreach (var item in rows)
                    {
                        object[] parametersRecursive = { item, parameters[1], parameters[2] };
                        _formServices.BrowseFormElements(
                            container.ChildControls,
                            String.Empty,
                            parametersRecursive,
                            ApplyForbiddenAndMissingFieldAction,
                            ForbiddenAndMissingFieldJoinGridAction);
                    }
                }
            }
        }

        /// <summary>
        /// A parameter that is not a JArray, or an empty array, adds nothing; each element must be
        /// an object with an "xpath" entry.
        /// </summary>
        private void AddXPathsToAccumulatedContext(CEntity contextEntity, Hashtable accumulatedContext, JToken parameters, bool rebuildXPathsForXml)
        {
            var arrayToken = parameters as JArray;
            if (arrayToken != null && arrayToken.Count > 0)
            {
                arrayToken.ToList().ForEach(token => AddTokenValues(contextEntity, token, accumulatedContext, rebuildXPathsForXml));
            }
        }

        /// <summary>
        /// The xpath is passed by ref because conversion may extend it, and the final key is the
        /// one stored; when two tokens end on the same key, the later value replaces the earlier
        /// one.
        /// </summary>
        private void AddTokenValues(CEntity contextEntity, JToken token, Hashtable accumulatedContext, bool rebuildXPathsForXml)
        {
            var xpath = ((JValue)token["xpath"]).ToString();
            var tokenValue = ConvertToPropperType(contextEntity, ref xpath, token, rebuildXPathsForXml);
            if (accumulatedContext.ContainsKey(xpath))
            {
                accumulatedContext[xpath] = tokenValue;
            }
            else
            {
                accumulatedContext.Add(xpath, tokenValue);
            }
            
        }

        /// <summary>
        /// If the xpath names a collection, contextEntity is switched by ref to the collection's
        /// right entity and each "rows" element becomes one Hashtable of its converted "columns".
        /// Otherwise the scalar value is read, input-validated, optionally rebuilt and optionally
        /// typed. A missing "value" leaves the empty string.
        /// </summary>
        private object ConvertToPropperType(CEntity contextEntity, ref string xpath, JToken token, bool rebuildXPathsForXml)
        {
            object tokenValue = string.Empty;
            
            if (ElementIsCollection(ref contextEntity, xpath))
            {
                var tokenRows = token["rows"];
                var rows = new List<Hashtable>();
                tokenRows.ToList().ForEach(t => AddTokenRows(contextEntity, t, rows, rebuildXPathsForXml));
                tokenValue = rows;
            }
            else
            {
                var attribute = BACEntityManagerUtil.GetEMAttXPath(contextEntity, xpath);
                var attribType = GetAttribType(contextEntity, xpath);
                
                if(token["value"] != null)
                {
                    // A JSON date is written as year-month-dayThour:minute:second with two-digit
                    // fields after the year and no fractional part or offset, and it is returned
                    // at once, so the validation, rebuild and type steps below do not apply to it.
                    if (token["value"].Type == JTokenType.Date)
                    {

                        DateTime date = (DateTime)token["value"];
                        tokenValue = String.Format("{0}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}", date.Year.ToString(), date.Month, date.Day, date.Hour, date.Minute, date.Second);
                        return tokenValue;
                    }

                    // A string value is reformatted the same way only when the attribute's type
                    // text contains "date" in any case and the string parses as a date; otherwise
                    // it is kept as sent.
                    if (!string.IsNullOrEmpty(attribType) && attribType.ToLower().Contains("date"))
                    {
                        DateTime dateTime;
                        if (DateTime.TryParse(((JValue)token["value"]).ToString(), out dateTime))
                        {
                            tokenValue = String.Format("{0}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}", dateTime.Year.ToString(), dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
                        }
                        else
                        {
                            tokenValue = ((JValue)token["value"]).ToString();
                        }
                    }
                    else
                    {
                        tokenValue = ((JValue)token["value"]).ToString();
                    }
                }

                // Validation runs on the value as sent and the original xpath, before any rebuild
                // changes either.
                this.ExecuteInputValidation(xpath, attribute, tokenValue, token);
                
                // Only the rebuild pass changes keys or replaces values, which keeps the first
                // pass's keys comparable with the form.
                if (rebuildXPathsForXml)
                {
                    EvaluateIfXPathIsEntityAndRetrievePropperValue(attribute, ref xpath, ref tokenValue);
                    EvaluateIfXPathIsFile(attribute, ref xpath, token, ref tokenValue);
                }

                // An optional "type" entry asks _typeFieldUtil for a typed value; if that
                // conversion throws, the string or file list is returned unchanged.
                try
                {
                    var type = token["type"];
                    if (type != null)
                    {
                        var typeAsString = type.ToString();
                        return _typeFieldUtil.GetValue(tokenValue, typeAsString);
                    }
                    else
                    {
                        return tokenValue;
                    }
                }
                catch
                {
                    return tokenValue;
                }
            }

            return tokenValue;
        }

        /// <summary>
        /// The checks are tried in order, and the first that applies is the only one run: a
        /// related-entity attribute, then a file attribute, then a regular check by attribute type;
        /// a null attribute falls through to the regular check with the text validator.
        /// </summary>
        private void ExecuteInputValidation(string xpath, CAttribute attribute, object tokenValue, JToken token)
        {
            if(HasRelatedEntity(attribute))
            {
                this.ExecuteInputValidationRelatedEntity(xpath, attribute, tokenValue);
                return;
            }

            if (IsFile(attribute))
            {
                this.ExecuteInputValidationFiles(xpath, attribute, token);
                return;
            }

            this.ExecuteInputValidationRegular(xpath, attribute, tokenValue);
        }

        private void ExecuteInputValidationRegular(string xpath, CAttribute attribute, object tokenValue)
        {
            InputValidation.ISecurityInputValidator validator = _securityInputValidatorFactory.GetInstance((attribute == null ? EDataType.vbText : attribute.Type));
            IsValidateValue(xpath, tokenValue, validator);
        }

        /// <summary>
        /// Each element of the "files" array has its "data" checked by the Files validator; no
        /// "files" entry means nothing is checked here.
        /// </summary>
        private void ExecuteInputValidationFiles(string xpath, CAttribute attribute, JToken token)
        {
            InputValidation.ISecurityInputValidator validator = _securityInputValidatorFactory.GetInstance(EDataType.Files);

            // FileUpload cannot send value by JToken so the conversion is not performed in method ConvertToPropperType
            if (token != null)
            {
                var filesToken = token.SelectToken("files");

                if (filesToken == null)
                    return;

                filesToken.ForEach(file =>  IsValidateValue(xpath, file?.SelectToken("data"), validator));
            }
        }

        private void ExecuteInputValidationRelatedEntity(string xpath, CAttribute attribute, object tokenValue)
        {
            InputValidation.ISecurityInputValidator validator = _securityInputValidatorFactory.GetInstance(EDataType.vbText);
            ValidateAttributeType(xpath, attribute, tokenValue, validator);
        }

        /// <summary>
        /// Checks the value against the attribute itself rather than only the value; a rejected
        /// value throws ArgumentException naming the xpath.
        /// </summary>
        private static void ValidateAttributeType(string xpath, CAttribute attribute, object tokenValue, InputValidation.ISecurityInputValidator securityInputValidator)
        {
            if (!securityInputValidator.IsValidateAttribute(attribute, tokenValue))
            {
                throw new ArgumentException("The given value is not valid for " + xpath);
            }
        }
        private static void IsValidateValue(string xpath, object tokenValue, InputValidation.ISecurityInputValidator securityInputValidator)
        {
            if (!securityInputValidator.IsValidateValue(tokenValue))
            {
                throw new ArgumentException("The given value is not valid for " + xpath);
            }
        }

        /// <summary>
        /// Any lookup failure yields an empty string, so the date handling in ConvertToPropperType
        /// just does not apply to that value.
        /// </summary>
        private string GetAttribType(CEntity contextEntity, string xpath)
        {

            try
            {
                var attributeTypeString = _entityManagerUtilService.GetAttribTypeAsString(contextEntity.GuidEnt, xpath);
                return attributeTypeString;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true when the xpath resolves to a fact, and then replaces contextEntity by ref
        /// with the fact's right entity so rows are resolved against it; a resolution failure
        /// becomes a 500 with the HTML-encoded xpath.
        /// </summary>
        private bool ElementIsCollection(ref CEntity contextEntity, string xpath)
        {
            try
            {
                var collection = BACEntityManagerUtil.GetEMFactXPath(contextEntity, xpath);
                if (collection != null)
                {
                    contextEntity = collection.RightEntity;
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                throw new HttpException(500, "Error to resolve the xpath: " + EncodeExceptionMessage(xpath), exception);
            }
        }

        /// <summary>
        /// Each row token needs a "columns" array; the row's columns are converted against the
        /// given entity, and the row is added to the list in the order sent.
        /// </summary>
        private void AddTokenRows(CEntity contextEntity, JToken tokenRow, List<Hashtable> rows, bool rebuildXPathsForXml)
        {
            var row = new Hashtable();
            var tokenColumns = tokenRow.SelectToken("columns");
            tokenColumns.ToList().ForEach(t => AddTokenValues(contextEntity, t, row, rebuildXPathsForXml));
            rows.Add(row);
        }

        /// <summary>
        /// On the rebuild pass a file attribute's value is replaced by one FileUploadRecordInfo per
        /// "files" element, taken from its "fileName" and "data"; a file xpath with no "files"
        /// entry is answered with a 404.
        /// </summary>
        private void EvaluateIfXPathIsFile(CAttribute attribute, ref string xpath, JToken token, ref object tokenValue)
        {
            if(IsFile(attribute))
            {
                if (token["files"] != null)
                {
                    var files = new List<FileUploadRecordInfo>();
                    foreach(var file in (JArray)token["files"])
                    {
                        var fileUploadRecord = new FileUploadRecordInfo();
                        fileUploadRecord.FileName = ((JValue)file["fileName"]).ToString();
                        fileUploadRecord.FileData = ((JValue)file["data"]).ToString();
                        files.Add(fileUploadRecord);                        
                    }
                    tokenValue = files;
                }
                else
                {
                    throw new HttpException(404, "XPath " + EncodeExceptionMessage(xpath) + " is a file and requires a 'files' sibbling property");
                }
            }
        }

        /// <summary>
        /// An attribute counts as a file when its attribute type is a file upload or when it is
        /// displayed as one; a null attribute never does.
        /// </summary>
        private static bool IsFile(CAttribute attribute)
        {
            if (attribute == null)
                return false;

            return attribute.AttributeType.IsFileUpload || attribute.DisplayType == RenderType.FileUpload;
        }

        /// <summary>
        /// With exactly one business key the value is kept and the xpath is extended, for example
        /// "Customer" with key "Code" becomes "Customer.Code". Otherwise the value becomes a
        /// "-key::" reference: a guid is mapped to the related entity's local id, and any other
        /// value is used as it is, so "42" becomes "-key::42".
        /// </summary>
        private void EvaluateIfXPathIsEntityAndRetrievePropperValue(CAttribute attribute, ref string xpath, ref object tokenValue)
        {
            if (HasRelatedEntity(attribute))
            {
                var relatedEntity = attribute.RelatedEntity;
                if (HasOneBizKey(relatedEntity))
                {
                    var attributeName = relatedEntity.BizKeyAttributes[0].Name;
                    xpath = xpath + "." + attributeName;
                }
                else
                {
                    if (Guid.TryParse(tokenValue.ToString(), out Guid guidKey))
                    {
                        var localId = PrirenorIdUtil.GetIdByGuid(relatedEntity.GuidEnt, guidKey);
                        tokenValue = $"-key::{localId}";
                    }
                    else
                    {
                        tokenValue = $"-key::{tokenValue}";
                    }
                }
            }
        }

        private static bool HasRelatedEntity(CAttribute attribute)
        {
            return attribute?.RelatedEntity != null;
        }

        private static bool HasOneBizKey(CEntity relatedEntity)
        {
            // Exactly one key is needed; a null entity or key array compares as not equal to 1 and
            // gives false.
            return relatedEntity?.BizKeyAttributes?.Length == 1;
        }

        /// <summary>
        /// The entity comes from the process definition's process value, so an unknown processId
        /// fails here with the 500 from GetProcessDefinition before any parameter is read.
        /// </summary>
        private CEntity GetApplicationEntityFromProcessId(Guid processId)
        {
            var process = GetProcessDefinition(processId);
            return CEntityManager.GetEntity(process.GetProcessPV().Value);
        }

        /// <summary>
        /// Used wherever request-supplied field names or xpaths go into an HttpException message.
        /// </summary>
        private static string EncodeExceptionMessage(string message)
        {
            // A null message becomes an empty string before encoding.
            // HttpUtility: Mono, the host here, has no AntiXssEncoder.
            return HttpUtility.HtmlEncode(message ?? "");
        }

        /// <summary>
        /// Only a call made for another user's credential is checked: the current caller's page
        /// access must include the administration-users page, compared by string form, or a 401 is
        /// thrown; with a null credential no check runs.
        /// </summary>
        private void validatePermissionCredential(ICredential credential)
        {
            if (credential != null)
            {
                var currentCredential = _authentication.GetCurrentCredential(HttpContext.Current);
                var currentCredentialAccess = ServiceLocator.GlobalLazyComponentForLegacyCode<IBLAuthorization>.Service.GetPageAccess(currentCredential).ToArray();
                var access = currentCredentialAccess.Exists(p => p.ToString().Equals(Prirenor.Metadata.AuthorizationPages.Administration_users.ToString()));
                if (!access)
                {
                    throw new HttpException(401, string.Format("You don't have access"));
                }
            }
        }

        #endregion
    }
}
