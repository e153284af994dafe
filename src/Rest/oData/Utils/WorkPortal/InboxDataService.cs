/*
 * Builds the JSON rows that the work portal shows for the inbox and for the case list.
 * GetInboxData and GetCases get a QueryDefinition from the builder, and GetInboxCommon narrows it
 * by workflow class. The private GetCases then adds the columns that serialization depends on,
 * runs the query, matches the configured custom columns to result columns and rejects filters or
 * orderings on columns that are not returned. Serialize turns each row of the current page into a
 * JObject. The builder's letTheFrameworkDoTheJob flag decides whether count is read from the query
 * result or left at -1, and each duplicate row skipped during serialization lowers count by one.
 */
using PrireNor.WFES;
using PrireNor.WFES.ProcessEngine;
using PrireNor.WFES.Query;
using PrireNor.WFES.Query.Facade;
using PrireNor.Web.Interfaces.AdhocProcesses;
using PrireNor.Web.Interfaces.QueryEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Authentication;
using PrireNor.Defs;
using PrireNor.Defs.QueryEngine;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Interfaces.QueryEngine.Result;
using PrireNor.Web.Services.Rest.QueryHandler.Util;
using Prirenor.Injection.Attributes;
using PrivaTo.Rest.oData.Exceptions;
using PrivaTo.Rest.oData.Utils;
using PrivaTo.Rest.oData.Utils.Utils;
using Prirenor.Metadata.Workportal.CustomColumns;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData.Utils.WorkPortal
{
    /// <summary>
    /// Registered as a singleton, so one instance serves every caller; the fields are only assigned
    /// in the constructor.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class InboxDataService : IInboxDataService
    {
        private IQueryDefinitionBuilder _queryDefinitionBuilder;
        private ICustomColumnsService _customColumnsService;
        private IWorkflowServices _workflowServices;
        private PrireNor.Web.Interfaces.QueryEngine.IQueryFacade _queryFacade;
        private IQueryResultHandlerService _queryResultHandlerService;
        private ILiveProcessTaskService _liveProcessTaskService;
        private IProcessEngineManager _processEngineManager;

        /// <summary>
        /// List of common columns like id, Case_Id and indexer columns that needs to be in all queries
        /// </summary>
        private readonly List<string> AlwaysAvailableXPaths = new List<string>
        {
            "IDCASE", "Case_Id", "IDWORKITEM", "Workitem_Id", "WFClass_Id", "Case_State", "Case_CurrentUser_Id",
            "Case_CurrentTask_State", "Case_CreatorUser_UserName", "Case_Previous_Id", "orden"
        };

        /// <summary>
        /// Inject QueryFacade for case, inbox or folders
        /// </summary>
        public InboxDataService(IQueryDefinitionBuilder queryDefinitionBuilder,
            ICustomColumnsService customColumnsService,
            IWorkflowServices workflowServices,
            PrireNor.Web.Interfaces.QueryEngine.IQueryFacade queryFacade,
            IQueryResultHandlerService queryHandlerService,
            ILiveProcessTaskService liveProcessTaskService,
            IProcessEngineManager processEngineManager)
        {
            _queryDefinitionBuilder = queryDefinitionBuilder;
            _customColumnsService = customColumnsService;
            _workflowServices = workflowServices;
            _queryFacade = queryFacade;
            _queryResultHandlerService = queryHandlerService;
            _liveProcessTaskService = liveProcessTaskService;
            _processEngineManager = processEngineManager;
        }

        #region  Inbox Methods

        /// <summary>
        /// Get user cases
        /// </summary>
        public JArray GetInboxData(ICredential credential,
            Guid? processId,
            bool bringValuesForDefaultColumns,
            string filter,
            string orderby,
            int skip,
            int top,
            out bool letTheFrameworkDoTheJob,
            out int count)
        {
            // The builder sets letTheFrameworkDoTheJob; when it comes back true, the total is not
            // computed here and count stays -1 unless the process filter empties the result.
            QueryDefinition queryDefinition =
                _queryDefinitionBuilder.GetQueryDefinitionInbox(filter, orderby, skip, top,
                    out letTheFrameworkDoTheJob, credential);

            return GetInboxCommon(credential, processId, bringValuesForDefaultColumns, ref letTheFrameworkDoTheJob,
                out count, queryDefinition, EQueryClass.Inbox);
           
        }

        /// <summary>
        /// Same flow as GetInboxData but with the cases query class and an optional list of process
        /// GUID strings; each string goes through Guid.Parse, so a malformed one throws
        /// FormatException.
        /// </summary>
        public JArray GetCases(ICredential credential, Guid? processId, bool bringValuesForDefaultColumns, string filter, string orderby, int skip,
            int top, out bool letTheFrameworkDoTheJob, out int count, List<string> guidProcessesToFilter = null)
        {
            QueryDefinition queryDefinition = _queryDefinitionBuilder.GetQueryDefinitionCasesDefault(filter, orderby, skip, top, out letTheFrameworkDoTheJob, credential);

            return GetInboxCommon(credential, processId, bringValuesForDefaultColumns, ref letTheFrameworkDoTheJob, out count, queryDefinition, EQueryClass.Cases, guidProcessesToFilter);
        }

        private JArray GetInboxCommon(ICredential credential, Guid? processId, bool bringValuesForDefaultColumns, ref bool letTheFrameworkDoTheJob, out int count, QueryDefinition queryDefinition, EQueryClass queryClass, List<string> guidProcessesToFilter = null)
        {
            // -1 marks the count as not computed; only the early empty returns below and the
            // GetTotalCount call change it.
            count = -1;
            if (processId != null)
            {
                CProcessDefinition processDefinition = _workflowServices.GetProcessDefinition((Guid)processId);
                // Narrows the query to the workflow class of the given process by adding an exact
                // WFCLASSID parameter.
                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.WFCLASSID, processDefinition.WorkflowClassId);
            }

            if (guidProcessesToFilter != null)
            {
                // A single process GUID that resolves to no definition yields an empty result with
                // count 0, rather than running an unfiltered query. With several GUIDs, unknown
                // ones are skipped one by one, and if all are unknown the result is empty as well.
                if (guidProcessesToFilter.Count == 1 &&
                    _workflowServices.GetProcessDefinitionByProcessIdWithoutException(Guid.Parse(guidProcessesToFilter.First())) == null)
                {
                    count = 0;
                    return new JArray();
                }

                bool anyProcessFound = false;
                foreach (string guidProcessToFilter in guidProcessesToFilter)
                {
                    CProcessDefinition processDefinition =
                        _workflowServices.GetProcessDefinitionByProcessIdWithoutException(Guid.Parse(guidProcessToFilter));
                    if (processDefinition != null)
                    {
                        anyProcessFound = true;
                        // Adds one WFCLASSID parameter per known process, on top of any parameter
                        // already added for processId.
                        queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.WFCLASSID,
                            processDefinition.WorkflowClassId);
                    }
                }

                // An empty list fails the Count > 0 test, so it runs the query with no narrowing
                // by process rather than returning an empty result.
                if (!anyProcessFound && guidProcessesToFilter.Count > 0)
                {
                    count = 0;
                    return new JArray();
                }
            }
            return GetCases(credential, queryDefinition, processId, bringValuesForDefaultColumns, ref count, ref letTheFrameworkDoTheJob,
                queryClass);
        }

        /// <summary>
        /// Runs the query and serializes it; count and letTheFrameworkDoTheJob come in by reference
        /// so the total and the duplicate adjustments made in Serialize reach the public caller.
        /// </summary>
        private JArray GetCases(ICredential credential, QueryDefinition queryDefinition, Guid? processId,
            bool bringValuesForDefaultColumns, ref int count, ref bool letTheFrameworkDoTheJob, EQueryClass queryClass)
        {
            // Must run before ExecuteQuery, because Serialize finds idcase, guidadhocprocess,
            // idplan and the other columns by field name; a missing column gives index -1, and
            // row[-1] on a List throws ArgumentOutOfRangeException.
            AddOutputXPaths(queryDefinition, queryClass);

            // Both culture arguments are invariant, so values come back without user-specific
            // culture formatting.
            QueryResultsHandler querySet = _queryFacade.ExecuteQuery(queryClass, queryDefinition, credential, CultureInformation.InvariantCulture(), CultureInformation.InvariantCulture());

            if (!letTheFrameworkDoTheJob)
            {
                // Only when the builder did not take over paging is the total row count read from
                // the result set.
                count = _queryResultHandlerService.GetTotalCount(querySet);
            }

            CustomColumn customColumnCase = GetCustomColumns(processId, bringValuesForDefaultColumns);
            var queryEngineColumnsResult = _queryResultHandlerService.GetAllOutputColumns(querySet);
            queryEngineColumnsResult.ForEach(c => c.OutputOrder = 1);
            var fieldNames = new List<Tuple<string,string>>();
            foreach (CustomizedColumnResult ccr in customColumnCase.Columns)
            {
                // The match key is the internal column name if set, else the attribute XPath, else
                // the display name; for example, a column with no internal column and an attribute
                // with XPath X is matched by X.
                string key = ccr.InternalColumn != null ? ccr.InternalColumn.ToString()
                             : ccr.Attribute != null ? ccr.Attribute.Xpath
                               : ccr.DisplayName;

                // The cases query never gets IDTASK as an output column, because AddOutputXPaths
                // adds it only for the inbox, so the IdTask column is left out of case lists.
                if(queryClass == EQueryClass.Cases && key.Equals("IdTask"))
                {
                    continue;
                }
                // A custom column with no matching result column yields null and is dropped
                // without error.
                Tuple<string, string> fieldName = GetFieldName(queryEngineColumnsResult, key);

                if (fieldName != null)
                {
                    fieldNames.Add(fieldName);
                }
            }

            // Tuple equality compares both items, so two custom columns that resolve to the same
            // result column produce a single output field.
            fieldNames = fieldNames.Distinct().ToList();

            // Runs before serialization, so a request that filters or orders on a column missing
            // from the response fails with FilterNotAllowedException and returns no rows.
            ValidateFilterColumnsArePartOfResponseColumns(queryDefinition, fieldNames);
            // Serialize reads only the current page of the handler, so page 1 is selected first.
            _queryResultHandlerService.SetCurrentPage(querySet, 1);
         
            // serialize
            return Serialize(credential, queryClass, querySet, queryEngineColumnsResult, fieldNames, ref count);
        }

        /// <summary>
        /// Every query parameter must either be in AlwaysAvailableXPaths after stripping T_ and S_,
        /// or map through GetQueryEngineInternalParam to the field name or XPath of a selected
        /// column; for example, Case_RadNumber maps to radnumber and passes only if a radnumber
        /// column was chosen.
        /// </summary>
        private void ValidateFilterColumnsArePartOfResponseColumns(QueryDefinition queryDefinition, List<Tuple<string,string>> fieldNames)
        {
            foreach (QueryParameter queryDefinitionParameter in queryDefinition.Parameters)
            {
                string queryParameterXpath = queryDefinitionParameter.XPath;
                if (!AllowXPathAlways(ref queryParameterXpath)
                    && !fieldNames.Exists(
                        f => GetQueryEngineInternalParam(queryParameterXpath) == f.Item2 ||
                        (GetQueryEngineInternalParam(queryParameterXpath) == f.Item1) ))
                {
                    // Swaps the internal names for the column names the client sees before
                    // building the error message.
                    if (queryParameterXpath == "IDTASK")
                    {
                        queryParameterXpath = "TaskDisplayName";
                    }
                    else if (queryParameterXpath == "IdProcess")
                    {
                        queryParameterXpath = "ProcessDisplayName";
                    }

                    throw new FilterNotAllowedException("Filter or order '" + queryParameterXpath +
                                                        "' is not valid since it is not part of the response items");
                }
            }
        }

        /// <summary>
        /// xPath is passed by reference, so the caller's variable keeps the stripped value and uses
        /// it both in the column check and in the error message; for example, T_Case_Id becomes
        /// Case_Id and returns true.
        /// </summary>
        private bool AllowXPathAlways(ref string xPath)
        {
            if (xPath.StartsWith("T_") || xPath.StartsWith("S_"))
            {
                xPath = xPath.Replace("T_", "").Replace("S_", "");
            }
            return AlwaysAvailableXPaths.Contains(xPath);
        }

        /// <summary>
        /// Builds one JObject per row of the current page, with metadata properties prefixed by @
        /// followed by one property per matched field.
        /// </summary>
        private JArray Serialize(ICredential credential, EQueryClass queryClass, QueryResultsHandler handler, List<ResultColumnMetadata> queryEngineColumns, List<Tuple<string,string>> fieldNames, ref int count)
        {
            JArray arrayResult = new JArray();

            Util jsonUtil = new Util();
            // The credential must be a CCredential; any other ICredential implementation makes
            // this cast throw InvalidCastException.
            jsonUtil.Credential = (CCredential)credential;

            CCredential cred = (CCredential)credential;
            foreach (var row in _queryResultHandlerService.GetCurrentPageData(handler))
            {
                // Stays -1 for an inbox process row whose task type cell is DBNull, and stays -1
                // in case lists, where no task type is read.
                int idTaskType = -1;
                int idWorkflow = 0;
                // Determine the type of the process.
                bool hasSummaryForm;
                Guid processId;
                // Fills processId and hasSummaryForm for live processes and plans; for ordinary
                // processes both are recomputed below from the workflow columns.
                ProcesType processType = GetProcessType(queryEngineColumns, row, out processId, out hasSummaryForm);

                int idWorkitemIndex = GetItemIndex(queryEngineColumns, "idworkitem");
                int idCaseIndex = GetItemIndex(queryEngineColumns, "idcase");
                // The idcase cell must hold a number, since Convert.ToInt32 throws
                // InvalidCastException on DBNull.
                int idCase = Convert.ToInt32(row[idCaseIndex]);
                int id = GetRowId(queryClass, row, idWorkitemIndex, idCase);

                //There is a bug in buissnes logic where if the user has two liveprocesses in the same case, the case is repeated
                if (arrayResult.Exists(e => e["id"].ToString() == id.ToString()))
                {
                    // Keeps the reported total in step with the rows actually emitted; the
                    // decrement is applied even when count is still -1.
                    count--;
                    continue;
                }

                // Index of the case state column, read at the end of each row for @CaseState.
                int idCaseState = GetItemIndex(queryEngineColumns, "idcasestate");

                if (processType == ProcesType.Process)
                {
                    // For ordinary processes, the workflow id is read from the row and its
                    // definition is looked up once per row to get HasSummaryForm, while the
                    // process GUID comes from the guidwfclass cell.
                    idWorkflow = Convert.ToInt32(row[GetItemIndex(queryEngineColumns, "idworkflow")]);
                    hasSummaryForm = CProcessDefinitionManager.GetExactProcessDefinition(cred, idWorkflow).HasSummaryForm;
                    object guidWfClass = row[GetItemIndex(queryEngineColumns, "guidwfclass")];
                    processId = new Guid(guidWfClass.ToString());
                }

                JObject item = new JObject();
                // id is the work item id for the inbox and the case id for case lists (see
                // GetRowId); duplicates are detected on this value.
                item.Add("id", id);
                item.Add("@IdCase", idCase);
                item.Add("@GuidProcess", processId);
                item.Add("@ProcessType", processType.ToString());
                item.Add("@IdWorkFlow", idWorkflow);
                item.Add("@HasSummaryForm", hasSummaryForm);

                // Only inbox rows carry the work item id and task type properties.
                if (queryClass == EQueryClass.Inbox)
                {
                    item.Add("@IdWorkItem", id);
                    int idTaskTypeIndex = GetItemIndex(queryEngineColumns, "idtasktype");

                    object taskType = row[idTaskTypeIndex];
                    if (taskType != DBNull.Value)
                    {
                        idTaskType = Convert.ToInt32(taskType);
                    }

                    // Special case because taskType is null when the row is a case
                    if (processType != ProcesType.Process)
                        idTaskType = 0;

                    item.Add("@IdTaskType", idTaskType);
                }

                arrayResult.Add(item);
                // For each element at fieldnames meta-data we get the index of it in the result.
                foreach (Tuple<string, string> itemField in fieldNames)
                {
                    object value = null;
                    // The index is -1 when the query returned no such column, and the value then
                    // stays null unless a branch below replaces it.
                    int index = GetItemIndex(queryEngineColumns, itemField.Item1);

                    if (index >= 0)
                    {
                        value = row[index];
                    }

                    //THIS IS KINDA HARDCODED
                    if (itemField.Item1 == "wfclsdisplayname" && processType == ProcesType.Liveprocess)
                    {
                        // For live processes, the display name is replaced with the Name of the ad
                        // hoc process definition found from the row's GUID.
                        HandleLiveProcessesProperties(queryEngineColumns, row, ref value, "guidadhocprocess", GetLiveProcessProcessName);
                    }
                    if (itemField.Item1 == "wfclsdisplayname" && processType == ProcesType.Plan)
                    {
                        // For plans, the display name comes from the planname column when the
                        // result includes it.
                        index = GetItemIndex(queryEngineColumns, "planname");
                        if (index >= 0)
                        {
                            value = row[index];
                        }
                    }

                    // In the inbox, the current task of a live process is replaced with the
                    // display name of the live task found by its GUID.
                    if (queryClass == EQueryClass.Inbox && itemField.Item1 == "currenttask")
                    {
                        if (processType == ProcesType.Liveprocess)
                        {
                            HandleLiveProcessesProperties(queryEngineColumns, row, ref value, "guidadhoctask", GetLiveProcessTaskName);
                        }
                    }

                    // Fields that GetFieldNameMatch renames get an @-prefixed friendly name, and
                    // the others use their XPath; for example, radnumber becomes @CaseNumber,
                    // while a custom attribute keeps its XPath as the key.
                    string fieldName = GetFieldNameMatch(itemField.Item1);
                    if (fieldName != itemField.Item1)
                    {
                        fieldName = "@" + fieldName;
                    }
                    else
                    {
                        fieldName = itemField.Item2;
                    }

                    // When the field is @ExpirationDate and the task type is 12, the property is
                    // written with a null value instead of the row value.
                    if (fieldName != "@ExpirationDate" || idTaskType != 12)
                    {
                        if (value is DateTime)
                        {
                            DateTime date = Convert.ToDateTime(value);
                            bool hoursMinutesSeconds = true;
                            // A time of exactly 00:00:00.000 is treated as a date-only value and
                            // formatted without hours, minutes and seconds.
                            if (date.Hour == 0 && date.Minute == 0 && date.Second == 0 && date.Millisecond == 0)
                            {
                                hoursMinutesSeconds = false;
                            }

                            value = jsonUtil.FormatDate(date, hoursMinutesSeconds);

                        }

                        // JObject.Add throws ArgumentException if the item already has a property
                        // with this name.
                        item.Add(fieldName, new JValue(value));
                    }
                    else
                    {
                        item.Add(fieldName, null);
                    }
                }

                // @TaskState is written only when the expiry column is part of the output.
                if (queryEngineColumns.Exists(c => c.FieldName == "wiestimatedsolutiondate"))
                {
                    // A cell that does not hold a DateTime, such as DBNull, is read as null.
                    item.Add("@TaskState", (row[GetItemIndex(queryEngineColumns, "wiestimatedsolutiondate")] as DateTime?).GetTaskTypeColor());
                }
                // Every row reads the case state cell, and its string form is converted by
                // GetCaseState.
                item.Add("@CaseState", (row[idCaseState]).ToString().GetCaseState());
            }

            return arrayResult;
        }

        /// <summary>
        /// Helpfull function that gets the row id used in fragmented and not fragmented view
        /// </summary>
        /// <param name="queryClass"></param>
        /// <param name="row"></param>
        /// <param name="idWorkitemIndex"></param>
        /// <param name="idCase"></param>
        /// <returns></returns>
        private static int GetRowId(EQueryClass queryClass, List<object> row, int idWorkitemIndex, int idCase)
        {
            // Case lists key rows by case id and the inbox by work item id, so in the inbox one
            // case can appear once per work item.
            if (queryClass == EQueryClass.Cases)
                return idCase;
            return Convert.ToInt32(row[idWorkitemIndex]);
        }

        /// <summary>
        /// Checks guidadhocprocess first, then idplan; the first non-empty cell decides the type,
        /// and a row with neither is an ordinary process. DBNull.ToString() returns an empty
        /// string, so DBNull counts as empty, and a non-empty cell must parse as a Guid.
        /// </summary>
        private ProcesType GetProcessType(List<ResultColumnMetadata> queryEngineColumns, List<object> row, out Guid processId, out bool hasSummaryForm)
        {
            processId = Guid.Empty;
            hasSummaryForm = false;

            // Liveprocesses
            int guidIndex = GetItemIndex(queryEngineColumns, "guidadhocprocess");
            if (row[guidIndex] != null && !row[guidIndex].ToString().Equals(""))
            {
                processId = Guid.Parse(row[guidIndex].ToString());
                hasSummaryForm = true;
                return ProcesType.Liveprocess;
            }

            // Plans
            guidIndex = GetItemIndex(queryEngineColumns, "idplan");
            if (row[guidIndex] != null && !row[guidIndex].ToString().Equals(""))
            {
                processId = Guid.Parse(row[guidIndex].ToString());
                hasSummaryForm = false;
                return ProcesType.Plan;
            }

            return ProcesType.Process;
        }

        /// <summary>
        /// When the column exists, the current value is replaced by that column's raw cell, and the
        /// callback result replaces it only if the cell's string form is non-empty. An empty GUID
        /// cell therefore leaves the empty cell as the value; if the column is absent, the value is
        /// not changed.
        /// </summary>
        private void HandleLiveProcessesProperties(List<ResultColumnMetadata> queryEngineColumns, List<object> row, ref object rowValue, string fieldName, Func<string, object> getLiveProcessValue)
        {
            ResultColumnMetadata liveProcessColumnInfo =
                    queryEngineColumns.FirstOrDefault(mc => mc.FieldName == fieldName);

            if (liveProcessColumnInfo != null)
            {
                int id = queryEngineColumns.IndexOf(liveProcessColumnInfo);
                rowValue = row[id];
                string guid = Convert.ToString(rowValue);
                if (guid != string.Empty)
                {
                    rowValue = getLiveProcessValue(guid);
                }
            }
        }

        /// <summary>
        /// Looks up the ad hoc process definition by GUID and returns its name.
        /// </summary>
        private object GetLiveProcessProcessName(string guid)
        {
            return CProcessDefinitionManager.GetAdhocProcessDefinition(Guid.Parse(guid)).Name;
        }

        /// <summary>
        /// Looks up the live process task by GUID and returns its display name.
        /// </summary>
        private object GetLiveProcessTaskName(string guid)
        {
            return _liveProcessTaskService.GetTask(Guid.Parse(guid)).DisplayName;
        }

        /// <summary>
        /// The flag selects the default column set; otherwise the per-process configuration is
        /// used, and processId may be null.
        /// </summary>
        private CustomColumn GetCustomColumns(Guid? processId, bool bringValuesForDefaultColumns)
        {
            if (bringValuesForDefaultColumns)
            {
                return _customColumnsService.GetDefaultCustomColumns();
            }

            return _customColumnsService.GetCustomColumns(processId);
        }

        /// <summary>
        /// Adds the identifier and type columns that GetProcessType, GetRowId and Serialize read by
        /// field name; the inbox also gets the work item, task, user, location and plan columns.
        /// </summary>
        private void AddOutputXPaths(QueryDefinition def, EQueryClass queryClass)
        {
            def.AddOutputXPaths(EQueryEngineInternalParam.CASEID);
            def.AddOutputXPaths(EQueryEngineInternalParam.IDWFCLASS);
            def.AddOutputXPaths(EQueryEngineInternalParam.WFCLASSID);
            def.AddOutputXPaths(EQueryEngineInternalParam.GUIDADHOCPROCESS);
            def.AddOutputXPaths(EQueryEngineInternalParam.IDPLAN);
            def.AddOutputXPaths(EQueryEngineInternalParam.CURRENTTASK);
            def.AddOutputXPaths(EQueryEngineInternalParam.GUIDADHOCTASK);

            if (queryClass == EQueryClass.Inbox)
            {
                def.AddOutputXPaths(EQueryEngineInternalParam.IDTASK);
                def.AddOutputXPaths(EQueryEngineInternalParam.IDWORKITEM);
                def.AddOutputXPaths(EQueryEngineInternalParam.WIEXPIRYDATE);
                def.AddOutputXPaths(EQueryEngineInternalParam.FULLNAME);
                def.AddOutputXPaths(EQueryEngineInternalParam.USERNAME);
                def.AddOutputXPaths(EQueryEngineInternalParam.IDTASKTYPE);
                def.AddOutputXPaths(EQueryEngineInternalParam.LOCATIONNAME);
                def.AddOutputXPaths(EQueryEngineInternalParam.IDWORKITEMSTATE);
                def.AddOutputXPaths(EQueryEngineInternalParam.PLANNAME);
            }
        }

        /// <summary>
        /// Get the field name from the QueryEngine meta-data to match our name.
        /// all internal column should go here.
        /// </summary>
        private Tuple<string, string> GetFieldName(List<ResultColumnMetadata> columns, string key)
        {
            ResultColumnMetadata column = null;
            foreach (ResultColumnMetadata resultColumnMetadata in columns)
            {
                string fieldName = GetFieldNameMatch(resultColumnMetadata.FieldName);
                if(fieldName == key || 
                    (key.Equals("Process") && fieldName.Equals("ProcessDisplayName")) ||
                    (key.Equals("IdTask") && fieldName.Equals("TaskDisplayName")))
                {
                    column = resultColumnMetadata;
                    break;
                }
            }

            column = column ?? columns.FirstOrDefault(mc => GetFieldNameMatch(mc.Xpath) == key);
            column = column ?? columns.FirstOrDefault(mc => GetFieldNameMatch(mc.DisplayName) == key);

            if (column != null)
            {
                return new Tuple<string,string>(column.FieldName, column.Xpath);
            }
            return null;
        }

        private int GetItemIndex(List<ResultColumnMetadata> columns, string key)
        {
            // The match is exact and case-sensitive; when nothing matches, IndexOf(null) returns
            // -1 because the list holds no null entries.
            ResultColumnMetadata queryEngineColumnObj = columns.FirstOrDefault(mc => mc.FieldName == key);

            return columns.IndexOf(queryEngineColumnObj);
        }

        private string GetFieldNameMatch(string fieldName)
        {
            // Unknown names come back unchanged, and Serialize relies on this to tell renamed
            // internal fields, which get the @ prefix, from attribute fields, which use their
            // XPath.
            switch (fieldName)
            {
                case "radnumber":
                    return "CaseNumber";
                case "wfclsdisplayname":
                    return "ProcessDisplayName";
                case "cascreationdate":
                    return "CreationDate";
                case "cassolutiondate":
                    return "SolutionDate";
                case "IDTASK":
                case "currenttask":
                    return "TaskDisplayName";
                case "baworkflowpath":
                    return "Category";
                case "currentlocation":
                    return "CurrentUserLocation";
                case "currentfullname":
                    return "CurrentUserFullName";
                case "currentusername":
                    return "CurrentUserUsername";
                case "wiestimatedsolutiondate":
                    return "ExpirationDate";
                default:
                    return fieldName;
            }
        }

        private string GetQueryEngineInternalParam(string queryParameterXPath)
        {
            // Accepts two spellings for each filterable internal column and returns the query
            // engine field name; for example, both Case_CurrentTask_DisplayName and IDTASK give
            // currenttask, which GetFieldNameMatch later shows as TaskDisplayName.
            switch (queryParameterXPath)
            {
                case "Case_RadNumber":
                case "RADNUMBER":
                    return "radnumber";
                case "Case_CreationDate":
                case "CREATIONDATE":
                    return "cascreationdate";
                case "Case_SolutionDate":
                case "SOLUTIONDATE":
                    return "cassolutiondate";
                case "IdProcess":
                case "IDWFCLASS":
                    return "wfclsdisplayname";
                case "Case_CurrentTask_ExpiryDate":
                case "EXPIRYDATE":
                    return "wiestimatedsolutiondate";
                case "Case_CurrentTask_DisplayName":
                case "IDTASK":
                    return "currenttask";
                default:
                    return queryParameterXPath;
            }
        }
        #endregion
    }
}
