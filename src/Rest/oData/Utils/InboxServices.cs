/*
 * Turns case and work-item query results from the case state manager into JSON arrays for inbox
 * and OData report responses. Results come in two shapes. One is JSON text with "headers", "rows"
 * and "totalRecords", which a GetCaseInformation overload parses before handing each row to a
 * token-builder delegate. The other is a DataSet with CASETABLE and, for task-level queries,
 * TASKTABLE. Each case token starts with basic case fields. Process entity data is then added
 * through GetProcessEntityInstanceGuid, which follows process definition guid to entity guid, then
 * to the surrogate key stored on the case's process instance, then to the instance guid. Work
 * items are attached per case, with the task's form layout only when business data is requested.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Prirenor.BusinessEntities.Processes;
using Prirenor.DataServices;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Forms;
using Prirenor.Metadata.Process.AdHoc;
using Prirenor.Metadata.Services;
using Prirenor.UtilCommon;
using Prirenor.WarmUp.Workflow.AdhocProcesses;
using PrireNor.Defs;
using PrireNor.Defs.Rest.ForwardReport.DataContract;
using PrireNor.Defs.WFES;
using PrireNor.EntityManager;
using PrireNor.Web.Interfaces.AdhocProcesses;
using PrireNor.Web.Interfaces.BL;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Forms.Model;
using PrireNor.Web.Interfaces.QueryEngine;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Interfaces.QueryEngine.Result;
using PrireNor.Web.Interfaces.User;
using PrireNor.Web.Services.Rest.ProcessesHandler.Facade;
// (nothing of PrireNor.Web.Services.Rest.Workflow.DataContract is used; that namespace would hide the type Workflow of the processes handler)
using PrireNor.WFES;
using PrireNor.WFES.Query;
using PrireNor.WFES.Query.Facade;
using PrireNor.Defs.QueryEngine;
using PrivaTo.Rest.oData.Utils.QueryEntity;
using PrivaTo.Rest.oData.Utils.Utils;
using PrivaTo.Rest.oData.ValueObjects;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BMetada = Prirenor.Metadata;
using Utils = PrivaTo.Rest.oData.Utils.Utils;

namespace PrivaTo.Rest.oData.Utils
{
    /// <summary>
    /// One instance per call scope; every field is an injected service set once in the constructor,
    /// so the class keeps no request data between calls.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.CallScope)]
    internal class InboxServices : IInboxServices
    {
        private readonly IProcessesHandlerFacade _businessFacade;
        /// <summary>
        /// Source of every case and activity query here, returned either as JSON text or as a
        /// QueryResultsHandler.
        /// </summary>
        private readonly ICaseStateManager _caseStateManager;
        private readonly IFormServices _formServices;
        private readonly IQueryFacade _queryFacade;
        /// <summary>
        /// Maps entity ids to guids and surrogate keys to instance guids, and reads attribute
        /// values of entity instances.
        /// </summary>
        private readonly PrireNor.Web.Interfaces.Entities.IEntityHelper _entityHelper;
        private readonly ISearchesManager _searchesManager;
        private readonly IJsonServices _jsons;
        /// <summary>
        /// Resolves a process definition guid to its process entity and to the attribute that links
        /// a case to its entity instance.
        /// </summary>
        private readonly IProcessDefinitionUtilServices _processDefinitionUtilServices;
        private readonly IDataContextUtilServices _dataContextUtilServices;
        private readonly ILiveProcessTaskService _liveProcessTaskService;
        private readonly BMetada.Interfaces.IMetadataManager _metadataManager;
        private readonly IFilesImagesHandler _filesImagesHandler;

        /// <summary>
        /// Only stores the services; nothing is called here, so a failing dependency shows up at
        /// first use.
        /// </summary>
        public InboxServices(IProcessesHandlerFacade processesHandlerFacade, ICaseStateManager caseStateManager,
            IFormServices formServices, IQueryFacade queryFacade, PrireNor.Web.Interfaces.Entities.IEntityHelper entityHelper,
            ISearchesManager searchesManager, IJsonServices jsons, IProcessDefinitionUtilServices processDefinitionUtilServices,
            IDataContextUtilServices dataContextUtilServices, ILiveProcessTaskService liveProcessTaskService, BMetada.Interfaces.IMetadataManager metadataManager, IFilesImagesHandler filesImagesHandler)
        {
            _businessFacade = processesHandlerFacade;
            _caseStateManager = caseStateManager;
            _formServices = formServices;
            _queryFacade = queryFacade;
            _entityHelper = entityHelper;
            _searchesManager = searchesManager;
            _jsons = jsons;
            _processDefinitionUtilServices = processDefinitionUtilServices;
            _dataContextUtilServices = dataContextUtilServices;
            _liveProcessTaskService = liveProcessTaskService;
            _metadataManager = metadataManager;
            _filesImagesHandler = filesImagesHandler;
        }

        /// <summary>
        /// Pages through cases matching a case number. A null or empty number returns an empty
        /// array with count 0 and runs no query. The skip offset becomes a 1-based page through
        /// getSkip, and top is passed unchanged as endIndex.
        /// </summary>
        public JArray SearchByCaseNumber(ICredential credential, string caseNumber, int skip, int top,
            out int count, bool allUsers)
        {
            // Validate parameters
            if (string.IsNullOrEmpty(caseNumber))
            {
                count = 0;
                return new JArray();
            }

            // Only the case number, paging and allUsers filter the query; totalRecordsNeeded is
            // true because GetCaseInformation reads totalRecords into count.
            var json = _caseStateManager.GetCasesAsJson(credential, caseNumber,
                processEntity: null,
                wfClassId: null,
                getSubprocesses: null,
                stateId: null,
                userName: null,
                startIndex: getSkip(top, skip),
                endIndex: top,
                groupBy: null,
                totalRecordsNeeded: true,
                allUsers: allUsers);

            // Business data is always on here, so each case gets "parameters" and
            // "@processEntityKey".
            return BuildCasesResponse(credential, json, out count, true);
        }
        public JArray GetPendingCases(ICredential credential, QueryDefinition queryDefinition, out int count, bool showBusinessData = true)
        {
            // Sets the flag on the caller's query definition itself, so it is still set after this
            // method returns.
            queryDefinition.Configuration.CasesOnlyForOData = true;
            var json = _caseStateManager.GetCasesAsJson(credential, queryDefinition);

            return BuildCasesResponse(credential, json, out count, showBusinessData);
        }
        /// <summary>
        /// Report variant whose row shape is driven by xpaths: "@"-prefixed xpaths pick case fields
        /// and the rest pick attributes of the process entity read through entity.
        /// </summary>
        public JArray GetCasesODataReportBusinessData(ICredential credential, QueryDefinition queryDefinition, PrireNor.EntityManager.CEntity entity, JArray xpaths, out int count, bool showBusinessData = true)
        {
            queryDefinition.Configuration.CasesOnlyForOData = true;
            var json = _caseStateManager.GetCasesAsJson(credential, queryDefinition);

            return BuildCasesResponse(credential, xpaths, entity, json, out count);
        }
        public JArray GetCasesODataReportBusinessData(ICredential credential, QueryDefinition queryDefinition, out int count, bool showBusinessData = true)
        {
            queryDefinition.Configuration.CasesOnlyForOData = true;
            var json = _caseStateManager.GetCasesAsJson(credential, queryDefinition);


            // Null xpaths and entity give each case the fixed basic fields plus its work items,
            // with no entity attributes.
            return BuildCasesResponse(credential, null, null, json, out count);
        }

        /// <summary>
        /// Queries by task when the definition filters on the "Workitem_Id" xpath, otherwise by
        /// case; the result is a DataSet rather than JSON.
        /// </summary>
        public JArray GetPendingCasesWithWorkitems(ICredential credential, QueryDefinition queryDefinition, out int count, bool showBusinessData = true)
        {
            var workitemId = queryDefinition.Parameters.FirstOrDefault(p => p.XPath == "Workitem_Id");
            var queryClass = EQueryClass.ByCase;
            if (workitemId != null)
            {
                queryClass = EQueryClass.ByTask;
            }
            var queryResult = _caseStateManager.GetCases(credential, queryClass, queryDefinition);
            return BuildCasesWithWorkitemsResponse(queryResult, out count, showBusinessData);
        }

        public JArray GetPendingActivities(ICredential credential, int skip, int top, int idCase, out int count)
        {
            var json = _caseStateManager.GetActivitiesAsJson(credential, null, null, null, null, null, userName: null,
                startIndex: getSkip(top, skip),
                endIndex: top,
                caseId: idCase);
            return BuildWorkItemsResponse(credential, json, out count);
        }

        /// <summary>
        /// Finds the process entity guid and surrogate key for a running case by filtering on
        /// Status "Running" and the case id and reading guidwfclass from the result. Throws
        /// ApplicationException when no row comes back.
        /// </summary>
        public void GetProcessEntityInformationFromIdCase(long idCase, ICredential credential, out Guid processEntityGuid,
            out long processSurrogateKeyValue)
        {
            QueryDefinition queryDefinition = new CaseQueryDefinition();
            queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.Status, "Running");
            queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.CaseId, idCase);
            queryDefinition.Configuration.CasesOnlyForOData = true;
            queryDefinition.Configuration.OnlyForOData = true;

            var json = _caseStateManager.GetCasesAsJson(credential, queryDefinition);
            JToken jsonCase = JObject.Parse(json);
            var headerTokens = jsonCase.SelectToken("headers") as JArray;
            var recordTokens = jsonCase.SelectToken("rows") as JArray;

            // Only the first returned row is used.
            if (recordTokens.Count > 0)
            {
                GetProcessEntityInstanceGuid((string)recordTokens[0][GetItemIndex(headerTokens, "guidwfclass")],
                    idCase, out processEntityGuid, out processSurrogateKeyValue);
                return;
            }
            throw new ApplicationException(String.Format("No records found for id: {0}", idCase));
        }

        /// <summary>
        /// Builds one token per CASETABLE row with its work items nested under "workitems". count
        /// is taken from queryResult.Count, not from the number of tokens added.
        /// </summary>
        public JArray BuildCasesWithWorkitemsResponse(QueryResultsHandler queryResult, out int count, bool showBusinessData = true)
        {
            count = queryResult.Count;
            var response = new JArray();
            var caseTable = queryResult.Data.Tables["CASETABLE"];
            // A single-table result (a by-case query) has no TASKTABLE, so work items are looked
            // for in CASETABLE itself; the guidTask column check below decides whether any are
            // built.
            var tasksTable = queryResult.Data.Tables.Count > 1 ? queryResult.Data.Tables["TASKTABLE"] : queryResult.Data.Tables["CASETABLE"];

            foreach (DataRow r in caseTable.Rows)
            {
                var idCase = Convert.ToInt64(r["IDCASE"]);
                Guid processEntityGuid;
                long processEntitySurrogateKey;
                var guid = GetProcessEntityInstanceGuid(r["GUIDWFCLASS"].ToString(), idCase,
                        out processEntityGuid, out processEntitySurrogateKey);

                // Compared as text, so only "1" means closed; any other value, including DBNull
                // (whose ToString is empty), counts as open.
                bool caseIsClosed = r["CASECLOSED"].ToString().Equals("1");
                var guidAdhocProcess = r["guidAdHocProcess"].ToString();
                // For a missing or non-DateTime column, getValue yields DateTime.MinValue, which
                // is then formatted like any other date.
                var caseToken = GetBasicCaseToken(idCase, getValue<string>(r, "RADNUMBER"), getValue<DateTime>(r, "CASCREATIONDATE"), getValue<DateTime>(r, "CASSOLUTIONDATE"), ProcessName(r), caseIsClosed);

                // DataTable.Select with the numeric case id, e.g. "idCase = 42", picks that case's
                // task rows.
                caseToken.Add("workitems", tasksTable.Columns.Contains("guidTask")
                    ? BuildActivityTokenWithWorkitems(tasksTable.Select(String.Format("idCase = {0}", idCase)), showBusinessData)
                    : new JArray());

                // Without business data the case carries only the surrogate key as a string; with
                // it, the instance guid. AddFirst puts the key property ahead of the other fields.
                if (!showBusinessData)
                {
                    caseToken.AddFirst(new JProperty("processEntityKeyId", processEntitySurrogateKey.ToString()));
                }
                else
                {
                    caseToken.AddFirst(new JProperty("@processEntityKey", guid));
                }

                response.Add(caseToken);
            }

            return response;
        }

        /// <summary>
        /// Returns the cell only when the column exists and the boxed value is a T. Otherwise it
        /// returns default(T): DBNull fails the type test, and so does a boxed int read as T=long,
        /// which gives 0.
        /// </summary>
        private T getValue<T>(DataRow dr, string key)
        {
            T value = default(T);
            if (dr.Table.Columns.Contains(key))
            {
                var o = dr[key];
                if (o != null && o is T)
                    value = (T)o;
            }
            return value;
        }

        /// <summary>
        /// Follows process definition guid to process entity guid, reads the case's surrogate key
        /// from the linking attribute of the process PV entity, then maps that key to the instance
        /// guid. On an empty processGuid both out values stay empty or 0. When the key value is
        /// null, processEntityGuid may be set while the return value is Guid.Empty.
        /// </summary>
        private Guid GetProcessEntityInstanceGuid(string processGuid, long idCase, out Guid processEntityGuid, out long processSurrogateKey)
        {
            processSurrogateKey = 0;
            processEntityGuid = Guid.Empty;
            if (!string.IsNullOrEmpty(processGuid))
            {
                // Guid.Parse throws FormatException on text that is not a guid.
                var processDefinitionGuid = Guid.Parse(processGuid);
                processEntityGuid = _entityHelper.GetEntityGuidFromId(_processDefinitionUtilServices.GetProcessEntityId(processDefinitionGuid));

                if (processEntityGuid != Guid.Empty)
                {
                    var processRelatedAttributeName = _processDefinitionUtilServices.GetPVToProcessRelatedAttributeName(processDefinitionGuid);
                    var processEntityId = _processDefinitionUtilServices.GetProcessPV(processDefinitionGuid).Value;
                    // Reads the attribute on the instance of the process PV entity identified by
                    // the case id.
                    var surrogateKeyValue = _entityHelper.GetEntityInstanceAttibValue(processEntityId, idCase, processRelatedAttributeName);

                    if (!UtilCommons.IsNull(surrogateKeyValue))
                    {
                        // Typecast to int64 to triggers an exception
                        processSurrogateKey = Convert.ToInt64(surrogateKeyValue);
                        // Looks up the instance guid within entity processEntityGuid by the
                        // surrogate key just read.
                        return _entityHelper.GetGuidById(processEntityGuid, processSurrogateKey);
                    }
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Builds work-item tokens from task rows. Task details come from a process task or an
        /// adhoc task. Rows whose task is not a user task give null and are left out.
        /// </summary>
        private JArray BuildActivityTokenWithWorkitems(DataRow[] drWorkitems, bool showBusinessData)
        {
            var response = new JArray();
            foreach (DataRow drWorkitem in drWorkitems)
            {
                var taskGuid = drWorkitem["guidTask"].ToString();
                var adhocTaskGuid = drWorkitem["guidAdHocTask"].ToString();
                var isUserTask = false;
                var formGuid = Guid.Empty;
                string taskName = null;
                string taskDisplayName = null;

                // The ref values keep their initial defaults when both guids are empty.
                GetTaskInfo(taskGuid, adhocTaskGuid, ref isUserTask, ref formGuid, ref taskName, ref taskDisplayName);

                // No process or adhoc task was found, so the row is treated as a plan activity:
                // its plan name serves as both names, it is forced to count as a user task so it
                // is kept, and formGuid stays Guid.Empty.
                if (string.IsNullOrEmpty(taskName))
                {
                    taskName = drWorkitem["activityPlanName"].ToString();
                    taskDisplayName = drWorkitem["activityPlanName"].ToString();
                    isUserTask = true;
                }
                // STATE is not the raw state; it is a color that Utils.GetTaskTypeColor derives
                // from the TaskState date.
                var activityItem = BuildActivityToken(isUserTask, formGuid, drWorkitem["idWorkItem"].ToString(), taskName, taskDisplayName,
                                                      Utils.Utils.GetTaskTypeColor((DateTime)drWorkitem["TaskState"]),
                                                      (DateTime)drWorkitem["wiEstimatedSolutionDate"],
                                                      showBusinessData: showBusinessData);
                if (activityItem != null)
                {
                    response.Add(activityItem);
                }
            }

            return response;
        }

        /// <summary>
        /// A process task guid takes precedence over an adhoc task guid. For an adhoc task,
        /// DisplayName fills both name outputs and the form is found through the task as its
        /// parent.
        /// </summary>
        private void GetTaskInfo(string taskGuid, string adhocTaskGuid, ref bool isUserTask, ref Guid formGuid, ref string taskName, ref string taskDisplayName)
        {
            if (!String.IsNullOrEmpty(taskGuid))
            {
                var task = _dataContextUtilServices.GetTask(Guid.Parse(taskGuid));
                taskName = task.Name;
                taskDisplayName = task.DisplayName;
                isUserTask = IsUserTask(task);
                if (task.IdForm.HasValue)
                {
                    formGuid = task.IdForm.Value;
                }
            }
            else if (!String.IsNullOrEmpty(adhocTaskGuid))
            {
                var adhocTaskId = Guid.Parse(adhocTaskGuid);
                var adhocTask = _liveProcessTaskService.GetTask(adhocTaskId);
                taskName = adhocTask.DisplayName;
                taskDisplayName = adhocTask.DisplayName;
                isUserTask = IsUserTask(adhocTask);
                formGuid = _formServices.GetFormGuidByParent(adhocTaskId);
            }
        }
        /// <summary>
        /// The method group binds to the four-argument BuildCaseToken, the one matching the
        /// delegate type.
        /// </summary>
        private JArray BuildCasesResponse(ICredential credential, string casesJson, out int count, bool showBusinessData)
        {
            return GetCaseInformation(credential, casesJson, out count, showBusinessData, BuildCaseToken);
        }
        /// <summary>
        /// The five-argument delegate type selects the xpath-driven BuildCaseToken overload.
        /// </summary>
        private JArray BuildCasesResponse(ICredential credential, JArray xpaths, PrireNor.EntityManager.CEntity entity, string casesJson, out int count)
        {


            return GetCaseInformation(credential, xpaths, casesJson, out count, entity, BuildCaseToken);
        }
        /// <summary>
        /// Goes through the three-argument GetCaseInformation, so work-item tokens never take a
        /// business-data flag.
        /// </summary>
        private JArray BuildWorkItemsResponse(ICredential credential, string activitiesJson, out int count)
        {
            return GetCaseInformation(credential, activitiesJson, out count, BuildActivityTokenForSpecificWorkItemService);
        }
        /// <summary>
        /// count is the query's totalRecords, the total across all pages, and is set only when
        /// "rows" exists; otherwise it stays 0. Rows whose builder returns null are skipped, so the
        /// array can be shorter than one page.
        /// </summary>
        private JArray GetCaseInformation(ICredential credential, string jsonFromQueryResult, out int count,
            bool showBusinessData, Func<ICredential, JArray, JToken, bool, JToken> BuildToken)
        {
            count = 0;
            var response = new JArray();
            JToken jsonCase = JObject.Parse(jsonFromQueryResult);
            var headerTokens = jsonCase.SelectToken("headers") as JArray;
            var recordTokens = jsonCase.SelectToken("rows") as JArray;
            if (recordTokens != null)
            {
                count = Convert.ToInt32(jsonCase.SelectToken("totalRecords").ToString());

                foreach (var r in recordTokens)
                {
                    var token = BuildToken(credential, headerTokens, r, showBusinessData);

                    if (token != null)
                    {
                        response.Add(token);
                    }
                }
            }

            return response;
        }
        /// <summary>
        /// Unlike the overload above, totalRecords is read before "rows" is checked, so it must be
        /// present even when there are no rows.
        /// </summary>
        private JArray GetCaseInformation(ICredential credential, string jsonFromQueryResult, out int count,
            Func<ICredential, JArray, JToken, JToken> BuildToken)
        {
            var response = new JArray();
            JToken jsonCase = JObject.Parse(jsonFromQueryResult);

            var headerTokens = jsonCase.SelectToken("headers") as JArray;
            var recordTokens = jsonCase.SelectToken("rows") as JArray;
            count = Convert.ToInt32(jsonCase.SelectToken("totalRecords").ToString());

            if (recordTokens != null)
            {

                foreach (var r in recordTokens)
                {
                    var token = BuildToken(credential, headerTokens, r);
                    if (token != null)
                    {
                        response.Add(token);
                    }
                }
            }

            return response;
        }
        /// <summary>
        /// Passes the same xpaths and entity to the builder for every row; counting and
        /// null-skipping work as in the other overloads.
        /// </summary>
        private JArray GetCaseInformation(ICredential credential, JArray xpaths, string jsonFromQueryResult, out int count,
          PrireNor.EntityManager.CEntity entity, Func<ICredential, JArray, JArray, JToken, PrireNor.EntityManager.CEntity, JToken> BuildToken)
        {
            var response = new JArray();
            JToken jsonCase = JObject.Parse(jsonFromQueryResult);

            var headerTokens = jsonCase.SelectToken("headers") as JArray;
            var recordTokens = jsonCase.SelectToken("rows") as JArray;
            count = Convert.ToInt32(jsonCase.SelectToken("totalRecords").ToString());

            if (recordTokens != null)
            {
                foreach (var r in recordTokens)
                {
                    var token = BuildToken(credential, headerTokens, xpaths, r, entity);
                    if (token != null)
                    {
                        response.Add(token);
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Matches header "fieldName" exactly and case-sensitively, e.g. "idcase". Returns -1 when
        /// no header matches, since FirstOrDefault then gives null.
        /// </summary>
        private int GetItemIndex(JArray headerTokens, string key)
        {
            return headerTokens.IndexOf(headerTokens.FirstOrDefault(f => f["fieldName"].ToString() == key));
        }

        /// <summary>
        /// The task is first found by its integer taskid, then looked up again by guid in
        /// GetTaskInfo to get its names, user-task flag and form. BuildActivityToken's default adds
        /// LAYOUT for user tasks.
        /// </summary>
        private JObject BuildActivityTokenForSpecificWorkItemService(ICredential credential, JArray headers, JToken r)
        {
            var isUserTask = false;
            var formGuid = Guid.Empty;
            var task = _dataContextUtilServices.GetTask((int)r[GetItemIndex(headers, "taskid")]);
            string taskName = null;
            string taskDisplayName = null;

            GetTaskInfo(task.Guid.ToString(), null, ref isUserTask, ref formGuid, ref taskName, ref taskDisplayName);

            return BuildActivityToken(isUserTask, formGuid, r[GetItemIndex(headers, "idworkitem")].ToString(),
                                         taskName, taskDisplayName,
                                         r[GetItemIndex(headers, "taskstate")].ToString(),
                                         (DateTime)r[GetItemIndex(headers, "wiestimatedsolutiondate")]);

        }

        /// <summary>
        /// Used for report work items: gives the current task label and the current user id and
        /// full name, and never a form layout.
        /// </summary>
        private JObject BuildActivityTokenForSpecificWorkItemServiceNoBusinessData(ICredential credential, JArray headers, JToken r)
        {
            var task = DataContext.Processes.GetTask((int)r[GetItemIndex(headers, "taskid")]);

            return BuildActivityToken(task, r[GetItemIndex(headers, "idworkitem")].ToString(),
                                         r[GetItemIndex(headers, "currenttask")].ToString(),
                                         r[GetItemIndex(headers, "taskstate")].ToString(),
                                         r[GetItemIndex(headers, "currentuser")].ToString(),
                                         r[GetItemIndex(headers, "currentfullname")].ToString(),
                                         (DateTime)r[GetItemIndex(headers, "wiestimatedsolutiondate")],
                                         showBusinessData: false);
        }

        /// <summary>
        /// Turns an item offset into a 1-based page number with integer division. skip 0 gives page
        /// 1, and skip 25 with top 10 gives 25/10+1 = 3, so an offset that is not a multiple of top
        /// falls to the page that contains it.
        /// </summary>
        private int getSkip(int top, int skip)
        {
            if (skip == 0) return 1;

            return (skip / top) + 1;
        }

        /// <summary>
        /// Returns null for non-user tasks, which every caller drops. Dates are written as
        /// "yyyy-MM-ddTHH:mm:ss" plus the UTC offset.
        /// </summary>
        private JObject BuildActivityToken(bool isUserTask, Guid taskFormId, string idWorkitem, string taskName,
            string taskDisplayName, string taskState, DateTime estimatedSolutionDate, bool showBusinessData = true)
        {
            JObject response = null;
            if (isUserTask)
            {
                if (showBusinessData)
                {
                    // LAYOUT is the form data for taskFormId, which is Guid.Empty when the task
                    // has no form.
                    response = JObject.FromObject(new
                    {
                        ID = Convert.ToInt64(idWorkitem),
                        LABEL = taskName,
                        NAME = taskDisplayName,
                        STATE = taskState,
                        ESTIMATEDSOLUTIONDATE = estimatedSolutionDate.ToString("yyyy-MM-ddTHH\\:mm\\:sszzz"),
                        LAYOUT = _formServices.GetFormData(taskFormId, true, null)
                    });
                }
                else
                {
                    response = JObject.FromObject(new
                    {
                        ID = Convert.ToInt64(idWorkitem),
                        LABEL = taskName,
                        NAME = taskDisplayName,
                        STATE = taskState,
                        ESTIMATEDSOLUTIONDATE = estimatedSolutionDate.ToString("yyyy-MM-ddTHH\\:mm\\:sszzz")
                    });

                }
            }
            return response;
        }

        /// <summary>
        /// A Task counts when its type is one of four web-form or back-user types; an AdhocTask
        /// counts when its type is UserTask or AdhocUserTask. Any other object, or null, gives
        /// false.
        /// </summary>
        private bool IsUserTask<T>(T genericTask)
        {

            if (genericTask is Task)
            {
                var task = genericTask as Task;
                return task.TaskType == TaskType.WebFormUserTask ||
                                   task.TaskType == TaskType.SystemBoundWebFormUserTask ||
                                   task.TaskType == TaskType.BackUser || task.TaskType == TaskType.UiBackUser;

            }
            var adhocTask = genericTask as AdhocTask;
            return adhocTask != null && (adhocTask.TaskType == AdhocTaskType.UserTask ||
                   adhocTask.TaskType == AdhocTaskType.AdhocUserTask);
        }

        /// <summary>
        /// Applies the same four task types as IsUserTask inline. A null task or a non-user task
        /// returns null.
        /// </summary>
        private JObject BuildActivityToken(Task task, string idWorkitem, string currentTask,
            string taskState, string idUser, string userName, DateTime estimatedSolutionDate, bool showBusinessData = true)
        {
            JObject response = null;
            var formGuid = Guid.Empty;

            if (task != null && (task.TaskType == TaskType.WebFormUserTask ||
                                 task.TaskType == TaskType.SystemBoundWebFormUserTask ||
                                 task.TaskType == TaskType.BackUser || task.TaskType == TaskType.UiBackUser))
            {
                if (task.IdForm != null)
                {
                    formGuid = task.IdForm.Value;
                }

                if (showBusinessData)
                {
                    response = JObject.FromObject(new
                    {
                        ID = Convert.ToInt64(idWorkitem),
                        LABEL = currentTask,
                        STATE = taskState,
                        USERID = idUser,
                        USERNAME = userName,
                        ESTIMATEDSOLUTIONDATE = estimatedSolutionDate.ToString("yyyy-MM-ddTHH\\:mm\\:sszzz"),
                        LAYOUT = _formServices.GetFormData(formGuid, true, null)
                    });
                }
                else
                {
                    response = JObject.FromObject(new
                    {
                        ID = Convert.ToInt64(idWorkitem),
                        LABEL = currentTask,
                        STATE = taskState,
                        USERID = idUser,
                        USERNAME = userName,
                        ESTIMATEDSOLUTIONDATE = estimatedSolutionDate.ToString("yyyy-MM-ddTHH\\:mm\\:sszzz"),
                    });
                }
            }

            return response;
        }

        /// <summary>
        /// idcase must fit in an Int32. A row with an empty guidwfclass returns null, and
        /// GetCaseInformation drops it.
        /// </summary>
        private JObject BuildCaseToken
            (ICredential credential, JArray headers, JToken r, bool showBusinessData)
        {
            var idCase = Convert.ToInt32(r[GetItemIndex(headers, "idcase")].ToString());
            var guidWfClass = r[GetItemIndex(headers, "guidwfclass")].ToString();

            // If the process is deleted all wfevents become null, and it throws an exception while getting value from null string
            if (String.IsNullOrEmpty(guidWfClass))
            {
                return null;
            }

            // Only the text "1" marks a closed case, as in the DataSet path.
            var caseIsClosed = GetItemValue(headers, r, "caseclosed").ToString().Equals("1");
            var caseToken = GetBasicCaseToken(idCase, GetItemValue(headers, r, "radnumber"),
                GetItemValue(headers, r, "cascreationdate"), GetItemValue(headers, r, "cassolutiondate"),
                GetItemValue(headers, r, "wfclsdisplayname"), caseIsClosed);
            // Adds the entity parameters and guid, or only the surrogate key, depending on
            // showBusinessData.
            AddProcessEntityParameters(credential, idCase, guidWfClass, caseToken, showBusinessData);
            return caseToken;
        }
        /// <summary>
        /// With null xpaths the token has the fixed basic fields and always includes work items.
        /// With xpaths it has only the requested "@" case fields. Entity attributes are added only
        /// when entity is not null.
        /// </summary>
        private JObject BuildCaseToken
            (ICredential credential, JArray headers, JArray xpaths, JToken r, PrireNor.EntityManager.CEntity entity)
        {
            var idCase = Convert.ToInt32(r[GetItemIndex(headers, "idcase")].ToString());
            var guidWfClass = r[GetItemIndex(headers, "guidwfclass")].ToString();

            // If the process is deleted all wfevents become null, and it throws an exception while getting value from null string
            if (String.IsNullOrEmpty(guidWfClass))
            {
                return null;
            }

            var caseIsClosed = GetItemValue(headers, r, "caseclosed").ToString().Equals("1");
            var caseToken = xpaths != null ?
            GetBasicCaseToken(idCase, xpaths, GetItemValue(headers, r, "radnumber"),
                GetItemValue(headers, r, "cascreationdate"), GetItemValue(headers, r, "cassolutiondate"),
                GetItemValue(headers, r, "wfclsdisplayname"), GetItemValue(headers, r, "guidwfclass"), caseIsClosed) :
          GetBasicCaseToken(idCase, GetItemValue(headers, r, "radnumber"),
                GetItemValue(headers, r, "cascreationdate"), GetItemValue(headers, r, "cassolutiondate"),
                GetItemValue(headers, r, "wfclsdisplayname"), caseIsClosed);
            if (entity != null)
                AddProcessEntityParameters(credential, idCase, guidWfClass, caseToken, xpaths, entity);

            // Work items are fetched when xpaths is null, even for a closed case, or when the case
            // is open and "@WorkItems" was requested. A closed case that asks for "@WorkItems"
            // gets none.
            var wis = xpaths == null || (!caseIsClosed && xpaths.Where(x => x["xpath"].ToString() == "@WorkItems").ToList().Count > 0);
            if (wis)
            {
                // Uses a fixed window from startIndex 0 to endIndex 100 with getAllStates set,
                // rather than the caller's paging.
                var workitems = _caseStateManager.GetActivitiesAsJson(credential, null, null, null, null, null, userName: null,
               startIndex: 0,
               endIndex: 100,
               caseId: idCase,
                  getAllStates: true
                   );
                JToken jsonActivityCase = JObject.Parse(workitems);
                var headerTokensWorkItems = jsonActivityCase.SelectToken("headers") as JArray;
                var workItemsTokens = jsonActivityCase.SelectToken("rows") as JArray;
                // "@WorkItems" is added only when at least one row comes back; otherwise the
                // property is absent.
                if (workItemsTokens.Count > 0)
                {
                    var workItems = new JArray();
                    foreach (var worktItem in workItemsTokens)
                    {
                        var token = BuildActivityTokenForSpecificWorkItemServiceNoBusinessData(credential, headerTokensWorkItems, worktItem);
                        if (token != null)
                        {
                            workItems.Add(token);
                        }
                    }
                    caseToken.Add("@WorkItems", workItems);
                }

            }
            return caseToken;
        }

        private void AddProcessEntityParameters(ICredential credential, int idCase, string guidWFClass, JObject caseToken)
        {
            long processEntitySurrogateKey;
            Guid processEntityGuid;
            EntityTemplateData entityDataResult = null;
            var instanceGuid = GetProcessEntityInstanceGuid(guidWFClass,
                idCase, out processEntityGuid, out processEntitySurrogateKey);
            if (instanceGuid != Guid.Empty)
            {
                // The filter JSON is built by concatenating the key, so a key of 42 gives
                // "value":[42].
                var customQuery = JsonConvert.DeserializeObject<List<ParameterVo>>("[{\"xpath\": \"id\", \"searchType\": \"exact\", \"value\":[" + processEntitySurrogateKey + "]}]");
                entityDataResult = _searchesManager.GetEntityDataByTemplate(processEntityGuid, customQuery, 1, 1, credential).CollectionsData.FirstOrDefault(d => d.SurrogateKey == processEntitySurrogateKey);
            }

            // "parameters" is an empty array when the instance was not resolved or not found, and
            // "@processEntityKey" can then be Guid.Empty.
            caseToken.Add("parameters", entityDataResult != null ? _jsons.GetEntityParametersDataFromTemplate(entityDataResult, Guid.Empty) : new JArray());
            caseToken.AddFirst(new JProperty("@processEntityKey", instanceGuid));
        }
        /// <summary>
        /// Runs the entity search only when business data is requested. Otherwise only
        /// "processEntityKeyId" is added, which is "0" when no surrogate key was resolved.
        /// </summary>
        private void AddProcessEntityParameters(ICredential credential, int idCase, string guidWFClass, JObject caseToken, bool showBusinessData)
        {
            long processEntitySurrogateKey;
            Guid processEntityGuid;
            EntityTemplateData entityDataResult = null;
            var instanceGuid = GetProcessEntityInstanceGuid(guidWFClass,
                idCase, out processEntityGuid, out processEntitySurrogateKey);
            if (instanceGuid != Guid.Empty && showBusinessData)
            {
                var customQuery = JsonConvert.DeserializeObject<List<ParameterVo>>("[{\"xpath\": \"id\", \"searchType\": \"exact\", \"value\":[" + processEntitySurrogateKey + "]}]");
                entityDataResult = _searchesManager.GetEntityDataByTemplate(processEntityGuid, customQuery, 1, 1, credential).CollectionsData.FirstOrDefault(d => d.SurrogateKey == processEntitySurrogateKey);
            }
            if (showBusinessData)
            {
                caseToken.Add("parameters", entityDataResult != null ? _jsons.GetEntityParametersDataFromTemplate(entityDataResult, Guid.Empty) : new JArray());
                caseToken.AddFirst(new JProperty("@processEntityKey", instanceGuid));
            }
            else
            {
                caseToken.AddFirst(new JProperty("processEntityKeyId", processEntitySurrogateKey.ToString()));
            }
        }
        /// <summary>
        /// Queries the process entity filtered on the case's surrogate key, with the non-"@" xpaths
        /// as outputs ("@" ones are case fields handled in GetBasicCaseToken). Fields from the
        /// first result row are added to caseToken, skipping columns whose xpath contains ".guid".
        /// "id" is prepended only when a row was found.
        /// </summary>
        private void AddProcessEntityParameters(ICredential credential, int idCase, string guidWFClass, JObject caseToken, JArray xpaths, PrireNor.EntityManager.CEntity entity)
        {
            Guid processEntityGuid;
            long processEntitySurrogateKey;
            var instanceGuid = GetProcessEntityInstanceGuid(guidWFClass,
                idCase, out processEntityGuid, out processEntitySurrogateKey);
            JsonSerializer serializer = new JsonSerializer();
            serializer.Converters.Add(new ODataQueryController.CustomDateConverter());

            var query = new EntityQueryDefinition(entity.Id);
            // The surrogate key is both filter and output, so its column can be recognised and
            // emitted as "PrirenorId".
            query.AddExactSearchParameter(entity.SurrogateKey, processEntitySurrogateKey);
            query.AddOutputXPaths(entity.SurrogateKey);

            foreach (var xpath in xpaths.Where(x => (!x["xpath"].ToString().Contains("@"))).ToList())
            {
                query.AddOutputXPaths((string)xpath["xpath"]);
            }

            // Runs as a by-activity query with invariant culture. The handler's current page is
            // set to the query's configured page before that page's data is read.
            QueryResultsHandler queryResult = _queryFacade.ExecuteQuery(EQueryClass.ByActivity, query, credential, CultureInformation.InvariantCulture());
            queryResult.CurrentPageNumber = query.Configuration.Page;

            List<List<Object>> data = queryResult.GetCurrentPageData();

            // Only the first result row is read, since the filter targets one instance.
            if (data.Count() > 0)
            {

                for (int i = 0; i < queryResult.QueryColumns.Count; i++)
                {
                    if (queryResult.QueryColumns[i].Xpath.IndexOf(".guid") == -1)
                    {

                        if ((string)queryResult.QueryColumns[i].Xpath == entity.SurrogateKey)
                        {
                            caseToken.Add("PrirenorId", processEntitySurrogateKey.ToString());
                            continue;
                        }

                        var xpath = (string)queryResult.QueryColumns[i].Xpath;
                        // Row values are offset by one from QueryColumns: element 0 of each row is
                        // not a column, so column i is at i + 1.
                        object value = data[0][i + 1];
                        // When the attribute holds uploaded files, the plain value is replaced by
                        // an array of objects with "fileName" and "data".
                        List<FileUploadRecordInfo> fileRecords = _filesImagesHandler.GetValueFromXPath(entity, processEntitySurrogateKey, xpath);

                        if (fileRecords.Count > 0)
                        {
                            var files = new JArray();

                            foreach (FileUploadRecordInfo record in fileRecords)
                            {
                                JProperty fileName = new JProperty("fileName", record.FileName);
                                JProperty fileData = new JProperty("data", record.FileData);

                                JObject jsonFile = new JObject();
                                jsonFile.Add(fileName);
                                jsonFile.Add(fileData);

                                files.Add(jsonFile);
                            }

                            value = files;
                        }

                        // DateTime values get the same offset format as the case dates; any other
                        // value is added as it is.
                        caseToken.Add(new JProperty(xpath, value.GetType() == typeof(DateTime) ? ((DateTime)value).ToString("yyyy-MM-ddTHH\\:mm\\:sszzz") : value));
                    }
                }

                caseToken.AddFirst(new JProperty("id", instanceGuid.ToString()));
            }

            return;
        }
        /// <summary>
        /// Returns null when the header is absent, otherwise the row cell at that header's
        /// position.
        /// </summary>
        private JToken GetItemValue(JArray headers, JToken token, string key)
        {
            var index = GetItemIndex(headers, key);
            if (index >= 0)
            {
                return token[index];
            }
            return null;
        }

        /// <summary>
        /// NAME falls back to an empty string. ESTIMATEDSOLUTIONDATE and SOLUTIONDATE share the
        /// solution date column, and which one is filled depends on the closed flag: an open case
        /// gets only ESTIMATEDSOLUTIONDATE, a closed one only SOLUTIONDATE. processName must not be
        /// null because ToString is called on it.
        /// </summary>
        private JObject GetBasicCaseToken(long idCase, JToken caseNumber, JToken creationDate,
            JToken solutionDate, JToken processName, bool caseIsClosed)
        {
            return JObject.FromObject(new
            {
                ID = idCase,
                NAME = caseNumber ?? String.Empty,
                CREATIONDATE = creationDate == null ? null : ((DateTime)creationDate).ToString("yyyy-MM-ddTHH\\:mm\\:sszzz"),
                ESTIMATEDSOLUTIONDATE = caseIsClosed ? null : solutionDate == null ? null : ((DateTime)solutionDate).ToString("yyyy-MM-ddTHH\\:mm\\:sszzz"),
                SOLUTIONDATE = !caseIsClosed ? null : solutionDate == null ? null : ((DateTime)solutionDate).ToString("yyyy-MM-ddTHH\\:mm\\:sszzz"),
                PROCESSNAME = processName.ToString(),
                CLOSED = caseIsClosed
            });
        }

        private JObject GetBasicCaseToken(long idCase, JArray xpaths, JToken caseNumber, JToken creationDate,
           JToken solutionDate, JToken processName, JToken guidwfclass, bool caseIsClosed)
        {
            dynamic caseResponse = new ExpandoObject();
            IDictionary<string, object> dictonary = caseResponse as IDictionary<string, object>;
            var result = xpaths.Where(x => x["xpath"].ToString().IndexOf("@") != -1 && x["xpath"].ToString() != "@WorkItems").ToList();
            foreach (var xpath in result)
            {
                switch (xpath["xpath"].ToString())
                {
                    case "@ProcessId":
                        dictonary.Add("@ProcessId", guidwfclass ?? String.Empty);
                        break;
                    case "@CaseRadNumber":
                        // "@CaseRadNumber" and "@CaseNumber" both take the radnumber value.
                        dictonary.Add("@CaseRadNumber", caseNumber ?? String.Empty);
                        break;
                    case "@CaseNumber":
                        dictonary.Add("@CaseNumber", caseNumber ?? String.Empty);
                        break;
                    case "@CreationDate":
                        dictonary.Add("@CreationDate", creationDate == null ? null : ((DateTime)creationDate).ToString("yyyy-MM-ddTHH\\:mm\\:sszzz"));
                        break;
                    case "@EstimatedSolutionDate":
                        dictonary.Add("@EstimatedSolutionDate", caseIsClosed ? null : solutionDate == null ? null : ((DateTime)solutionDate).ToString("yyyy-MM-ddTHH\\:mm\\:sszzz"));
                        break;
                    case "@SolutionDate":
                        dictonary.Add("@SolutionDate", !caseIsClosed ? null : solutionDate == null ? null : ((DateTime)solutionDate).ToString("yyyy-MM-ddTHH\\:mm\\:sszzz"));
                        break;
                    case "@ProcessName":
                        // The output key is "@processName" with a lowercase p, unlike the xpath
                        // that requests it.
                        dictonary.Add("@processName", processName.ToString());
                        break;
                    case "@Closed":
                        dictonary.Add("@Closed", caseIsClosed);
                        break;

                }
            }
            return JObject.FromObject(caseResponse);
        }

        /// <summary>
        /// With neither an adhoc guid nor a plan id, the process display name is used. With only an
        /// adhoc guid, the adhoc process definition's name is used. Any plan id gives the plan
        /// name, even when an adhoc guid is also present.
        /// </summary>
        private string ProcessName(DataRow drCaseRow)
        {
            var guidAdHocProcess = drCaseRow["guidAdHocProcess"].ToString();
            var idPlan = drCaseRow["idplan"].ToString();

            if (string.IsNullOrEmpty(guidAdHocProcess) && string.IsNullOrEmpty(idPlan))
            {
                return getValue<string>(drCaseRow, "WFCLSDISPLAYNAME");
            }

            if (string.IsNullOrEmpty(idPlan))
            {
                return CProcessDefinitionManager.GetAdhocProcessDefinition(Guid.Parse(guidAdHocProcess)).Name;
            }

            return getValue<string>(drCaseRow, "planname");
        }
    }
}
