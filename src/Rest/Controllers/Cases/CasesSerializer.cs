/*
 * Turns case-related results into JSON responses for REST controllers. Each public Serialize
 * overload or Serialize* method takes one result type, builds a tree of JSONObject and JSONArray
 * nodes, and wraps it in JsonContent. Paged grid results share one shape: a "rows" array of
 * positional arrays or objects, plus "records", "total" and "page" copied from the pagination
 * info. Several other lists use a "response" key instead. Case summaries and work item lists hand
 * each nested item to private Serialize overloads, which resolve localized display names through
 * the injected IResourceCatalog and format dates through one Util instance per serializer.
 * Serialize(WorkItems) stores the caller's credential on that Util before serializing its items,
 * so the instance carries state from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Prirenor.Injection.Attributes;
using Prirenor.Settings;
using Prirenor.UtilCommon.JSON;
using Prirenor.UtilCommon.Scheduler.Interfaces;

using PrireNor.Web.Interfaces.Entities.Model;

using PrivaTo.Rest.Controllers.ControllerUtil.Content;

using PrireNor.Defs;
using PrireNor.Defs.AppDomains.Interfaces;
using PrireNor.Defs.WFES;
using PrireNor.EntityManager.Util;
using PrireNor.WFES;
using PrireNor.Web.Services.Rest.Base.ValueObject;
using PrireNor.Web.Services.Rest.CaseHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.QueryHandler.ValueObject;
using PrireNor.Web.Services.Rest.QueryHandler.Util;
using PrireNor.BL.Item;
using PrireNor.Web.Services.Rest.CaseHandler.Constants;

namespace PrivaTo.Rest.Controllers.Cases
{
    using Util = PrireNor.Web.Services.Rest.QueryHandler.Util.Util;
    /// <summary>
    /// Registered with a transient lifetime, so each resolution of ICasesSerializer gets its own
    /// instance. Each instance also gets its own Util, including the credential that
    /// Serialize(WorkItems) stores on it.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Transient)]
    internal class CasesSerializer : ICasesSerializer
    {
        #region attributes
        /// <summary>
        /// Read once, when the type is first used, from the ShowFeedbackForAllAsyncWorkitems
        /// setting, and only the exact text "1" turns it on. When on, IsAsyncTask treats every
        /// asynchronous task as showing feedback even if the task's own ShowFeedback flag is false,
        /// which sets "isAsynch" to true in the work item JSON. Because the field is static, a
        /// later change to the setting is not seen by it.
        /// </summary>
        private static bool ASYNC_SHOW_FEEDBACK_ALWAYS = CSettingsFactory.Settings["ShowFeedbackForAllAsyncWorkitems"] == "1"; //Include or not asyn workitems with wait time
        /// <summary>
        /// Used only by the CWorkItemFlat serializer to look up localized DisplayName metadata for
        /// tasks and transitions by their Guid, passing the stored name as the last argument.
        /// </summary>
        private readonly IResourceCatalog _resourceCatalog;
        /// <summary>
        /// Date formatting helper used by every overload of this instance. Serialize(WorkItems)
        /// assigns its Credential, so the helper holds request-specific state for the rest of this
        /// instance's life.
        /// </summary>
        private readonly Util _util;
        #endregion

        #region constructor
        /// <summary>
        /// The resource catalog comes from injection, while the Util is created here, one per
        /// serializer instance, rather than being shared across instances.
        /// </summary>
        public CasesSerializer(IResourceCatalog resourceCatalog)
        {
            this._resourceCatalog = resourceCatalog;
            _util = new Util();
        }
        #endregion

        #region interface implementation

        /// <summary>
        /// Serialize a basicInfo of a case
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseAdminLogPageInfo result)
        {
            // Packs the page info and rows into DataPagedInfo and reads them back. The cast
            // requires result.Data to actually be a List<AdminLogInfo>; any other runtime type
            // makes it throw InvalidCastException.
            DataPagedInfo pagedData = new DataPagedInfo(result.PagInfo, result.Data);
            List<AdminLogInfo> data = (List<AdminLogInfo>)pagedData.Data;
            JSONObject response = new JSONObject();
            //verify if there is data to return
            if (data.Count == 0)
            {
                // An empty page returns a bare {} with no rows, records, total or page keys, so
                // consumers must treat all four as optional. The other paged log overloads behave
                // the same way.
                return new JsonContent(response);
            }

            JSONArray jarray = new JSONArray();

            foreach (AdminLogInfo caselog in data)
            {
                // Each log entry becomes a positional array: operation id, administrator, task,
                // additional text, entry date. Readers get values by position, not by name, so
                // reordering or inserting a column changes the meaning of every column after it.
                JSONArray current = new JSONArray();
                current.put(caselog.IdOperation);
                current.put(caselog.Administrator);
                current.put(caselog.Task);
                current.put(caselog.Aditional);
                // Admin log dates go through the no-globalization formatter, while the user and
                // entity detail logs below use FormatDateTime. Keep the matching formatter when
                // adding columns, or the date text will change form.
                current.put(_util.FormatDateTimeNoGlobalizationDate(caselog.DateEntry));
                jarray.put(current);
            }

            // The rows array plus the three pagination counters form the paged-grid shape that
            // most list overloads in this class repeat.
            response.put("rows", jarray);
            response.put("records", pagedData.PagInfo.TotalRecords);
            response.put("total", pagedData.PagInfo.TotalPages);
            response.put("page", pagedData.PagInfo.ActualPage);

            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a basicInfo of a case
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseUserDetailLogPageInfo pagedData)
        {
            // Unlike the admin log overload, the rows and page info are read straight from the
            // argument without a DataPagedInfo wrapper or cast.
            List<UserLogDetailInfo> data = pagedData.Data;
            JSONObject response = new JSONObject();
            //verify if there is data to return
            if (data.Count == 0)
            {
                return new JsonContent(response);
            }

            JSONArray jarray = new JSONArray();
            foreach (UserLogDetailInfo caselog in data)
            {
                // Columns are entity name, attribute name, new value and task name, then the entry
                // date formatted by FormatDateTime, five values per row.
                JSONArray current = new JSONArray();
                current.put(caselog.EntDisplayName);
                current.put(caselog.AttribDisplayName);
                current.put(caselog.AlNewValue);
                current.put(caselog.TskDisplayName);
                current.put(_util.FormatDateTime(caselog.EntryDate));
                jarray.put(current);
            }

            response.put("rows", jarray);
            response.put("records", pagedData.PagInfo.TotalRecords);
            response.put("total", pagedData.PagInfo.TotalPages);
            response.put("page", pagedData.PagInfo.ActualPage);

            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a basicInfo of a case
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseUserLogPageInfo pagedData)
        {
            List<UserLogInfo> data = pagedData.Data;
            JSONObject response = new JSONObject();
            //verify if there is data to return
            if (data.Count == 0)
            {
                return new JsonContent(response);
            }

            // HasDetails is read from the first row only and applied to every row. For example, if
            // data[0].HasDetails is false, every row starts with -1 even when a later row has
            // details. data[0] is read only after the empty check above, so the index is always in
            // range.
            bool hasDetails = data[0].HasDetails;
            JSONArray jarray = new JSONArray();
            foreach (UserLogInfo caselog in data)
            {
                JSONArray current = new JSONArray();
                if (hasDetails)
                {
                    current.put(caselog.IdUser);
                }
                else
                {
                    // Without details the first column is -1 rather than a user id, so the row
                    // keeps the same four columns as in the details case.
                    current.put(-1);
                }
                current.put(caselog.FullName);
                current.put(caselog.FullUserName);
                current.put(caselog.Position);
                jarray.put(current);
            }

            response.put("rows", jarray);
            response.put("records", pagedData.PagInfo.TotalRecords);
            response.put("total", pagedData.PagInfo.TotalPages);
            response.put("page", pagedData.PagInfo.ActualPage);

            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a basicInfo of a case
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseEntityDetailLogPageInfo pagedData)
        {
            // Rows carry six positional values: attribute, new value, task, user full name,
            // position name and the entry date from FormatDateTime.
            List<EntityDetailLogInfo> data = pagedData.Data;
            JSONObject response = new JSONObject();
            //verify if there is data to return
            if (data.Count == 0)
            {
                return new JsonContent(response);
            }

            JSONArray jarray = new JSONArray();
            foreach (EntityDetailLogInfo caselog in data)
            {
                JSONArray current = new JSONArray();
                current.put(caselog.AttribDisplayName);
                current.put(caselog.AlNewValue);
                current.put(caselog.TskDisplayName);
                current.put(caselog.FullName);
                current.put(caselog.PosName);
                current.put(_util.FormatDateTime(caselog.EntryDate));
                jarray.put(current);
            }

            response.put("rows", jarray);
            response.put("records", pagedData.PagInfo.TotalRecords);
            response.put("total", pagedData.PagInfo.TotalPages);
            response.put("page", pagedData.PagInfo.ActualPage);

            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a basicInfo of a case
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseEntityLogPageInfo pagedData)
        {
            List<EntityLogInfo> data = pagedData.Data;
            JSONObject response = new JSONObject();
            //verify if there is data to return
            if (data.Count == 0)
            {
                return new JsonContent(response);
            }

            // As in the user log overload, the first row's HasDetails decides for the whole page
            // whether the first column holds the entity id or -1.
            bool hasDetails = data[0].HasDetails;
            JSONArray jarray = new JSONArray();
            foreach (EntityLogInfo caselog in data)
            {
                JSONArray current = new JSONArray();
                if (hasDetails)
                {
                    current.put(caselog.IdEntity);
                }
                else
                {
                    current.put(-1);
                }

                // Every row has exactly two values, the id or -1 followed by the entity display
                // name.
                current.put(caselog.EntityDisplayName);
                jarray.put(current);
            }

            response.put("rows", jarray);
            response.put("records", pagedData.PagInfo.TotalRecords);
            response.put("total", pagedData.PagInfo.TotalPages);
            response.put("page", pagedData.PagInfo.ActualPage);

            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a basicInfo of a case
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseActivityDetailLogPageInfo pagedData)
        {
            // Activity detail rows have four positional values: entity name, attribute name, value
            // and the FormatDateTime entry date.
            List<CaseActivityDetailLogVO> data = pagedData.Data;
            JSONObject response = new JSONObject();
            //verify if there is data to return
            if (data.Count == 0)
            {
                return new JsonContent(response);
            }

            JSONArray jarray = new JSONArray();
            foreach (CaseActivityDetailLogVO caselog in data)
            {
                JSONArray current = new JSONArray();
                current.put(caselog.EntityName);
                current.put(caselog.AttribName);
                current.put(caselog.Value);

                current.put(_util.FormatDateTime(caselog.DateEntry));
                jarray.put(current);
            }

            response.put("rows", jarray);
            response.put("records", pagedData.PagInfo.TotalRecords);
            response.put("total", pagedData.PagInfo.TotalPages);
            response.put("page", pagedData.PagInfo.ActualPage);

            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a case entry log
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseActivityLogPageInfo pagedData)
        {
            List<CaseActivityLogVO> data = pagedData.Data;
            JSONObject response = new JSONObject();
            //verify if there is data to return
            if (data.Count == 0)
            {
                return new JsonContent(response);
            }

            JSONArray jarray = new JSONArray();
            foreach (CaseActivityLogVO caseActivitylog in data)
            {
                JSONArray current = new JSONArray();

                // Workitem id from
                if (caseActivitylog.HasDetails)
                {
                    // Here HasDetails is checked per row, unlike the user and entity log
                    // overloads. The id is sent as text, while the no-details value -1 stays a
                    // number, so the JSON type of the first column can differ from row to row.
                    current.put(caseActivitylog.IdWorkitemFrom.ToString());
                }
                else
                {
                    current.put(-1);
                }

                current.put(caseActivitylog.HeaderLogTaskFrom);     //Task From
                current.put(caseActivitylog.HeaderLogTaskTo);       //Task to
                current.put(caseActivitylog.HeaderLogUser);         //Administrator
                // The header entry date uses the no-globalization formatter, matching the admin
                // log rather than the detail logs.
                current.put(_util.FormatDateTimeNoGlobalizationDate(caseActivitylog.HeaderLogEntryDate));
                jarray.put(current);
            }

            response.put("rows", jarray);
            response.put("records", pagedData.PagInfo.TotalRecords);
            response.put("total", pagedData.PagInfo.TotalPages);
            response.put("page", pagedData.PagInfo.ActualPage);

            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a basicInfo of a case (subprocesses)
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseSubprocesses subProcs)
        {
            JSONObject response = new JSONObject();

            // The top-level idCase is written as text, while each subprocess idCase below is
            // passed in its own type.
            response.put("idCase", subProcs.IdCase.ToString());

            // Computed once before the loop: the distinct CustomizedFields lists of all
            // subprocesses, in order of first appearance. Their positions become both the keys
            // inside "CustFields" and the "idCustData" values, so both must come from this same
            // list.
            List<List<string>> customizedFields = this.GetCustomizedFields(subProcs.SubProcess);
            JSONArray jsubprocs = new JSONArray();
            foreach (SubprocessInfo subprocessInfo in subProcs.SubProcess)
            {
                JSONObject casejson = new JSONObject();
                casejson.put("idCase", subprocessInfo.IdCase);
                casejson.put("displayName", subprocessInfo.DisplayName);
                casejson.put("radNumber", subprocessInfo.RadNumber);
                casejson.put("isOpen", subprocessInfo.IsOpen.ToString().ToLower());

                if (subprocessInfo.CustomizedData.Count > 0)
                {
                    JSONArray customData = new JSONArray();
                    int i = 0;
                    foreach (var obj in subprocessInfo.CustomizedData)
                    {
                        // For each value, this loop finds the position of the first entry in
                        // customizedFields equal to this subprocess's field list. That list was
                        // built from these same subprocesses, so a match is found and the loop
                        // breaks before i reaches the count. The position is the same for every
                        // value of one subprocess. Example: A and B have fields [Name, Date] and C
                        // has [Amount], so customizedFields is [[Name, Date], [Amount]]. A and B
                        // then get idCustData 0 and C gets 1.
                        i = 0;
                        foreach (List<string> fields in customizedFields)
                        {
                            if (this.AreSameList(fields, subprocessInfo.CustomizedFields))
                            {
                                break;
                            }
                            i++;
                        }

                        object toShow = obj;
                        if (obj is DateTime)
                        {
                            // DateTime values are sent as their ToString text, so their format
                            // follows the current culture. Other values are added unchanged.
                            toShow = obj.ToString();
                        }

                        customData.put(toShow);
                    }

                    casejson.put("custData", customData);
                    casejson.put("idCustData", i);
                }
                else
                {
                    casejson.put("custData", new JSONArray());
                    // A subprocess without custom data still gets an empty custData array and an
                    // idCustData of -1, so every subprocess object has both keys.
                    casejson.put("idCustData", -1);
                }

                // Type entries are copied in their listed order, and an empty array is written
                // when there are none, so custDataTypes is always present.
                if (subprocessInfo.CustomizedDataTypes.Count > 0)
                {
                    JSONArray customTypeData = new JSONArray();
                    foreach (object type in subprocessInfo.CustomizedDataTypes)
                    {
                        customTypeData.put(type);
                    }

                    casejson.put("custDataTypes", customTypeData);
                }
                else
                {
                    casejson.put("custDataTypes", new JSONArray());
                }

                jsubprocs.put(casejson);
            }

            // parentProcess appears only when the case has a parent, so readers must treat that
            // key as optional. subProcesses and CustFields are always written.
            if (subProcs.ParentProcess != null)
            {
                JSONObject parentjson = new JSONObject();
                parentjson.put("idCase", subProcs.ParentProcess.IdCase);
                parentjson.put("displayName", subProcs.ParentProcess.DisplayName);
                response.put("parentProcess", parentjson);
            }

            response.put("subProcesses", jsubprocs);

            if (customizedFields.Count > 0)
            {
                JSONArray jcustomfield = new JSONArray();
                int cont = 0;
                foreach (List<string> fields in customizedFields)
                {
                    JSONObject jfield = new JSONObject();
                    JSONArray jcustomizedFields = new JSONArray();
                    foreach (string field in fields)
                    {
                        jcustomizedFields.put(field);
                    }
                    // Each CustFields entry is an object with one key, the list's position as
                    // text, for example {"0":["Name","Date"]} then {"1":["Amount"]}. That number
                    // is what a subprocess's idCustData refers to.
                    jfield.put(cont.ToString(), jcustomizedFields);
                    cont++;
                    jcustomfield.put(jfield);
                }
                response.put("CustFields", jcustomfield);
            }
            else
            {
                response.put("CustFields", new JSONArray());
            }

            // Passes the JSON text rather than the JSONObject, unlike the other overloads, so a
            // different JsonContent constructor is used here.
            return new JsonContent(response.ToString());
        }

        /// <summary>
        /// Serialize a basicInfo of a case (events)
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseEvents events)
        {
            JSONObject response = new JSONObject();

            response.put("idCase", events.IdCase);
            // The workflow id is written as text, while idCase keeps its own type.
            response.put("idWorkFlow", events.Workflow.ToString());

            JSONArray eventsJson = new JSONArray();
            foreach (EventInfo eventInfo in events.Events)
            {
                JSONObject eventJson = new JSONObject();

                // When IdTask is not positive, the ad hoc task Guid is sent in the same idTask
                // field as text. For example, IdTask 0 yields the Guid string, while IdTask 7
                // yields "7".
                eventJson.put("idTask", (eventInfo.IdTask > 0) ? eventInfo.IdTask.ToString() : eventInfo.GuidAdhocTask.ToString());
                eventJson.put("idWorkitem", eventInfo.IdWorkitem.ToString());
                eventJson.put("displayName", eventInfo.DisplayName);

                // idCase is added only for positive ids, so events without their own case omit the
                // key entirely.
                if (eventInfo.IdCase > 0)
                {
                    eventJson.put("idCase", eventInfo.IdCase);
                }
                JSONObject task = new JSONObject();
                // Each event is wrapped in an object whose single key is its display name, giving
                // entries such as {"Approve": {...}}. Two events with the same display name still
                // become two separate array elements.
                task.put(eventInfo.DisplayName, eventJson);

                eventsJson.put(task);
            }

            response.put("events", eventsJson);

            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a basicInfo of a case
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseSummary basicInfo, bool withGuid = false)
        {
            JSONObject response = new JSONObject();
            response.put("idCase", basicInfo.IdCase);
            response.put("caseNumber", basicInfo.CaseNumber);
            response.put("process", basicInfo.Process);
            response.put("processPath", basicInfo.ProcessPath ?? string.Empty);
            // Creation and solution dates go through the no-globalization date formatter with the
            // extra true argument, while the estimated date below uses the one-argument form.
            response.put("creationDate", _util.FormatDateNoGlobalizationDate(basicInfo.CreationDate, true));
            if (basicInfo.EstimatedSolutionDate.HasValue)
            {
                // estimatedSolutionDate is written only when it has a value that is not
                // DateTime.MinValue, so an unset date leaves the key out instead of sending a
                // formatted minimum date.
                if (!basicInfo.EstimatedSolutionDate.Value.Equals(DateTime.MinValue))
                {
                    response.put("estimatedSolutionDate", _util.FormatDateNoGlobalizationDate(basicInfo.EstimatedSolutionDate));
                }
            }
            response.put("solutionDate", _util.FormatDateNoGlobalizationDate(basicInfo.SolutionDate, true));
            // Several flags in this object are sent as lowercase "true"/"false" text, while
            // contextualized, isActivityPlan, isAdhocProcess and hasDiscussionsOrComment are
            // passed as bool values. Readers therefore see both forms.
            response.put("isOpen", basicInfo.IsOpen.ToString().ToLower());
            response.put("idParentCase", basicInfo.IdParentCase);
            response.put("idWorkflowParentCase", basicInfo.IdWorkflowParentCase);
            response.put("radNumberParentCase", basicInfo.RadNumberParentCase);
            response.put("isFavorite", basicInfo.IsFavorite.ToString().ToLower());
            response.put("guidFavorite", basicInfo.GuidFavorite);
            response.put("parentDisplayName", basicInfo.ParentDisplayName);
            response.put("canAccesToParentProcess", basicInfo.CanAccesToParentProcess.ToString().ToLower());
            response.put("isDelegatedCase", basicInfo.IsDelegatedCase.ToString().ToLower());
            response.put("abortReason", basicInfo.AbortReason);
            response.put("isAborted", basicInfo.IsAborted.ToString().ToLower());
            response.put("countEvents", basicInfo.CountEvents);
            response.put("countSubProcesses", basicInfo.CountSubProcesses);
            response.put("countAssigness", basicInfo.CountAssigness);
            JSONArray workitemArray = new JSONArray();
            foreach (WorkItemInfo workitem in basicInfo.CurrentState)
            {
                // Each current work item is serialized by the private WorkItemInfo overload and
                // nested as an object inside currentState.
                workitemArray.put(Serialize(workitem));
            }
            //Cambio para que salga en peticion de un caso el helpUrl de la tarea en el workitem 
            response.put("helpUrl", basicInfo.HelpUrl);
            response.put("hasGlobalForm", basicInfo.HasGlobalForm.ToString().ToLower());
            response.put("currentState", workitemArray);
            response.put("caseDescription", basicInfo.CaseDescription);
            if (basicInfo.CreatedBy != null)
            {
                // createdBy is added only when a creator exists. withGuid decides whether its
                // userId is the numeric id or the Guid from PrirenorIdUtil.
                response.put("createdBy", Serialize(basicInfo.CreatedBy, withGuid));
            }

            // idPlan is written only for a non-empty Guid, and always as text.
            if (basicInfo.IdPlan != Guid.Empty)
            {
                response.put("idPlan", basicInfo.IdPlan.ToString());
            }

            // idAdhocProcess is written only for ad hoc processes, while the isAdhocProcess flag
            // itself is always written further down.
            if (basicInfo.IsAdhocProcess)
            {
                response.put("idAdhocProcess", basicInfo.IdAdhocProcess.ToString());
            }

            response.put("isClosed", basicInfo.IsClosed.ToString().ToLower());
            response.put("contextualized", basicInfo.IsContextualized);
            response.put("isActivityPlan", basicInfo.IsActivityPlan);
            response.put("isAdhocProcess", basicInfo.IsAdhocProcess);
            // Nullable values such as idWorkFlow and hasAccessToCase are written only when they
            // have a value, leaving the keys absent otherwise.
            if (basicInfo.IdWorkFlow.HasValue)
            {
                response.put("idWorkFlow", basicInfo.IdWorkFlow);
            }

            if (basicInfo.HasAccessToCase.HasValue)
            {
                response.put("hasAccessToCase", basicInfo.HasAccessToCase);
            }

            response.put("hasDiscussionsOrComment", basicInfo.hasDiscussionsOrComment);
            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a basicInfo of a case (assignees)
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(List<Assignee> asignees, bool withGuid = false)
        {
            JSONObject response = new JSONObject();
            JSONArray assignees = new JSONArray();
            foreach (Assignee ass in asignees)
            {
                JSONObject assigneejson = new JSONObject();
                assigneejson.put("Name", ass.FullName);
                // PrirenorIdUtil.GetUser maps the assignee's IdUser to a Guid. It runs for every
                // assignee, but the Guid is sent only when withGuid is true; otherwise idUser is
                // the IdUser text.
                Guid iduser = PrirenorIdUtil.GetUser(ass.IdUser);
                assigneejson.put("idUser", withGuid ? iduser.ToString() : ass.IdUser.ToString());
                assigneejson.put("idWorkItem", ass.IdWorkitem.ToString());
                assigneejson.put("userName", ass.UserName);
                assigneejson.put("taskName", ass.TaskName);
                // Activity-based assignments carry idActivity and all others carry idTask, so
                // exactly one of the two keys appears per assignee.
                if (ass.IdActivity != Guid.Empty)
                {
                    assigneejson.put("idActivity", ass.IdActivity.ToString());
                }
                else
                {
                    assigneejson.put("idTask", ass.IdTask);
                }

                assigneejson.put("isEvent", ass.IsEvent.ToString().ToLower());
                assigneejson.put("isDelegator", ass.IsDelegator.ToString().ToLower());
                assignees.put(assigneejson);
            }

            response.put("assignees", assignees);
            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a basicInfo of a case
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(WorkItems workitems)
        {
            JSONObject response = new JSONObject();
            JSONArray workitemsArray = new JSONArray();
            // Must run before the loop. The credential is stored on the Util field and stays there
            // for later calls on this same serializer instance.
            _util.Credential = workitems.Credential;
            foreach (CWorkItemFlat workItem in workitems.CurrentWorkItems)
            {
                // Uses the private CWorkItemFlat overload, which adds localized names, the async
                // flag and milestone transitions for each work item.
                JSONObject workitemJson = this.Serialize(workItem);
                workitemsArray.put(workitemJson);
            }
            response.put("idCase", workitems.IdCase);
            response.put("idWorkFlow", workitems.IdWorkFlow);
            response.put("idWfClass", workitems.IdWFClass);
            response.put("radNumber", workitems.RadNumber);
            response.put("hasGlobalForm", workitems.HasGlobalForm.ToString().ToLower());
            response.put("formsRenderVersion", workitems.FormsRenderVersion);
            response.put("idCaseForGlobalForm", workitems.IdCaseForGlobalForm);
            response.put("msgTask", workitems.MsgTask);
            response.put("workItems", workitemsArray);
            response.put("isAssignationMethodEveryone", workitems.IsAssignationMethodEveryone);
            response.put("enabledReadOnlyForAsigneeToEveryone", workitems.EnabledReadOnlyForAsigneeToEveryone);
            response.put("currentUserIsCurrentAsignee", workitems.CurrentUserIsCurrentAsignee);
            response.put("canWorkOnThisTask", workitems.CanWorkOnThisTask);
            response.put("totalAssigneesCount", workitems.TotalAssigneesCount);

            JSONArray subprocs = new JSONArray();
            // OpenSubProc and its SubProcess list must be non-null here. Only the id and display
            // name of each open subprocess are sent, without the custom data that
            // Serialize(CaseSubprocesses) adds.
            foreach (SubprocessInfo subprocess in workitems.OpenSubProc.SubProcess)
            {
                JSONObject casejson = new JSONObject();
                casejson.put("idCase", subprocess.IdCase);
                casejson.put("displayName", subprocess.DisplayName);
                subprocs.put(casejson);
            }
            response.put("subProcesses", subprocs);

            return new JsonContent(response);

        }

        /// <summary>
        /// Null text fields of the asynchronous execution state become empty strings, so every key
        /// is present and holds a string. The work item id is sent as text.
        /// </summary>
        public JsonContent Serialize(CAsynchExecutionDTO asynchState)
        {
            JSONObject json = new JSONObject();
            json.put("idCase", asynchState.IdCase);
            json.put("idTask", asynchState.IdTask);
            json.put("wfClassDisplayname", asynchState.WfClassDisplayName);
            json.put("idWorkItem", asynchState.IdWorkitem.ToString());
            json.put("radNumber", (asynchState.RadicationNumber == null ? "" : asynchState.RadicationNumber));
            json.put("taskName", (asynchState.TaskDisplayName == null ? "" : asynchState.TaskDisplayName));
            json.put("errorMessage", (asynchState.LastException == null ? "" : asynchState.LastException));
            json.put("state", (asynchState.State == null ? "" : asynchState.State));
            return new JsonContent(json);
        }

        /// <summary>
        /// Serialize a basicInfo of a case
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(string operation, Dictionary<int, bool> elements)
        {
            // Keys are turned into strings and the call goes to the string-keyed overload, so
            // integer and string keys give the same output. For example, {5: true} with operation
            // "deleted" becomes {"response":[{"idCase":"5","deleted":true}]}.
            var result = elements.ToDictionary(element => element.Key.ToString(), element => element.Value);

            return this.Serialize(operation, result);
        }

        /// <summary>
        /// Serialize a basicInfo of a case (Unsequenced, etc.)
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(string operation, Dictionary<string, bool> response)
        {
            JSONObject respJson = new JSONObject();
            JSONArray casesjarray = new JSONArray();
            foreach (var element in response)
            {
                JSONObject json = new JSONObject();
                var elementKey = Convert.ToString(element.Key);

                if (elementKey.StartsWith("[Prefix:"))
                {
                    // Keys starting with "[Prefix:" lose everything up to and including the first
                    // ']' before being sent as idCase. For example, "[Prefix:A]123" becomes "123",
                    // while a key such as "42" is sent unchanged.
                    json.put("idCase", elementKey.Remove(0, elementKey.IndexOf(']') + 1));
                }
                else
                {
                    json.put("idCase", elementKey);
                }
                // The operation name becomes the property name of each element's boolean outcome,
                // so every element has idCase plus one property named after the operation.
                json.put(operation, element.Value);
                casesjarray.put(json);
            }
            respJson.put("response", casesjarray);
            return new JsonContent(respJson);
        }

        /// <summary>
        /// Values that are not List&lt;int&gt; are copied under their own key. Each List&lt;int&gt;
        /// value has its integers appended to the cancelCases array, which is created once before
        /// the loop, and that array is stored under the list's key.
        /// </summary>
        public JsonContent SerializeCancelledCases(Dictionary<string, object> response)
        {
            JSONObject respJson = new JSONObject();

            JSONArray cancelCases = new JSONArray();

            foreach (var element in response)
            {
                if (!(element.Value is List<int>))
                {
                    respJson.put(element.Key, element.Value);
                }
                else
                {
                    ((List<int>)response[element.Key]).ForEach(v => { cancelCases.Add(v); });
                    respJson.put(element.Key, cancelCases);
                }
            }
            return new JsonContent(respJson);
        }

        public JsonContent Serialize(Dictionary<string, bool> response, string operation)
        {
            JSONObject responseJson = new JSONObject();
            JSONObject values = new JSONObject();
            foreach (var element in response)
            {
                // Values are written as lowercase "true"/"false" text inside an object named after
                // the operation, for example {"close": {"12": "true"}}.
                values.put(element.Key, element.Value.ToString().ToLower());
            }
            responseJson.put(operation, values);

            return new JsonContent(responseJson);
        }

        /// <summary>
        /// includeWorkitemInformation picks between two row shapes. One is a detailed row per
        /// asynchronous work item with retries and dates. The other is a per-task row with display
        /// names, ids and a count.
        /// </summary>
        public JsonContent Serialize(AsynchronousActivityData result, bool includeWorkitemInformation)
        {
            #region Variables
            JSONObject response = new JSONObject();
            JSONArray rows = new JSONArray();
            #endregion

            #region Assign columns
            foreach (AsynchronousActivity act in result.Data)
            {
                JSONObject item = new JSONObject();

                if (includeWorkitemInformation)
                {
                    item.put("idAsynchWorkitem", act.AsynchWorkItem);
                    // Null text fields become empty strings only in the detailed shape. The other
                    // shape writes TskDisplayName and WfClsDisplayName as they are.
                    item.put("radNumber", act.RadNumber != null ? act.RadNumber : "");
                    item.put("idCase", act.Case);
                    item.put("idWorkItem", act.WorkItem.ToString());
                    item.put("tskDisplayName", act.TskDisplayName != null ? act.TskDisplayName : "");
                    item.put("wfClsDisplayName", act.WfClsDisplayName != null ? act.WfClsDisplayName : "");
                    item.put("tskName", act.TskName != null ? act.TskName : "");
                    item.put("awCurrentRetries", act.AwCurrentRetries);
                    // Dates use the culture-dependent ToString and are then lowercased, so an
                    // "AM"/"PM" marker, for example, appears as "am"/"pm".
                    item.put("creationDate", act.CreationDate.ToString().ToLowerInvariant());
                    item.put("lastProcessDate", act.LastProcessDate.ToString().ToLowerInvariant());
                    item.put("idWfClass", act.WfClass);
                    item.put("idApplication", act.Application);
                }
                else
                {
                    item.put("tskDisplayName", act.TskDisplayName);
                    item.put("wfClsDisplayName", act.WfClsDisplayName);
                    item.put("idWfClass", act.WfClass);
                    item.put("idTask", act.Task);
                    item.put("count", act.Count);
                }

                rows.put(item);
            }

            var headers = result.Headers;
            JSONArray jsonHeaders = new JSONArray();
            if (headers != null)
            {
                foreach (ColumnsData col in headers)
                {
                    JSONObject item = new JSONObject();
                    item.put("DisplayName", col.DisplayName);
                    item.put("Type", col.Type);
                    jsonHeaders.put(item);
                }
            }
            #endregion

            // The rows array and pagination counters follow the paged-grid shape; the page numbers
            // come from result.PagInfo.
            response.put("rows", rows);
            response.put("records", result.PagInfo.TotalRecords);
            response.put("total", result.PagInfo.TotalPages);
            response.put("page", result.PagInfo.ActualPage);

            return new JsonContent(response);
        }

        public JsonContent SerializeRpaRetry(Dictionary<string, object> response)
        {
            // executed is true only when the "result" key exists and holds true, and that value
            // must be a boxed bool or the cast throws. message is the rpaMessage text, an empty
            // string when that entry is null, and the text "false" when the key is missing.
            bool result = response.ContainsKey("result") && (bool)response["result"];
            var message = response.ContainsKey("rpaMessage") ? (response["rpaMessage"] is null ? "" : response["rpaMessage"].ToString()) : "false";
            JSONObject json = new JSONObject();
            json.put("executed", result);
            json.put("message", message);
            return new JsonContent(json);
        }


        public JsonContent SerializeJobLogs(DataTable response, PaginationInfo paginationInfo)
        {
            JSONObject respJson = new JSONObject();
            JSONArray jobsArray = new JSONArray();
            // Walks page positions while paginationInfo.hasRecords reports a record for position
            // i. It reads the DataTable row at the index that currentIndex returns for that
            // position, so the table may hold more rows than the page sends.
            for (int i = 0; paginationInfo.hasRecords(i); i++)
            {
                JSONObject json = new JSONObject();
                DataRow dataRow = response.Rows[paginationInfo.currentIndex(i)];
                json.put("id", Convert.ToInt32(dataRow["idJobLog"]));
                // jobExecutionDate must hold a DateTime for the cast to work. It is sent as
                // culture-dependent text, lowercased.
                json.put("executionDate", ((DateTime)dataRow["jobExecutionDate"]).ToString().ToLowerInvariant());
                json.put("executionResult", Convert.ToString(dataRow["jobExecutionResult"]));
                json.put("executionMessage", Convert.ToString(dataRow["jobExecutionMessage"]));
                jobsArray.put(json);
            }
            respJson.put("response", jobsArray);
            respJson.put("records", paginationInfo.TotalRecords);
            respJson.put("total", paginationInfo.TotalPages);
            respJson.put("page", paginationInfo.ActualPage);
            return new JsonContent(respJson);
        }

        /// <summary>
        /// Dictionary keys are not written. Each schedule's own Id is sent, in the dictionary's
        /// enumeration order.
        /// </summary>
        public JsonContent Serialize(Dictionary<string, IJobSchedule> response)
        {
            JSONObject respJson = new JSONObject();
            JSONArray jobsArray = new JSONArray();
            foreach (var element in response)
            {
                JSONObject json = new JSONObject();
                json.put("id", element.Value.Id);
                json.put("name", element.Value.Name);
                json.put("recurring", element.Value.Recurring);
                json.put("occurs", element.Value.Occurs);
                json.put("startDate", element.Value.StartDate.ToString().ToLowerInvariant());
                json.put("type", element.Value.ScheduleType);
                jobsArray.put(json);
            }
            respJson.put("response", jobsArray);
            return new JsonContent(respJson);
        }

        /// <summary>
        /// As with schedules, only the step values are serialized and the dictionary keys are
        /// dropped.
        /// </summary>
        public JsonContent Serialize(Dictionary<string, IJobStep> response)
        {
            JSONObject respJson = new JSONObject();
            JSONArray jobsArray = new JSONArray();
            foreach (var element in response)
            {
                JSONObject json = new JSONObject();
                json.put("id", element.Value.Id);
                json.put("name", element.Value.Name);
                json.put("description", element.Value.Description);
                json.put("code", element.Value.Code);
                jobsArray.put(json);
            }
            respJson.put("response", jobsArray);
            return new JsonContent(respJson);
        }

        public JsonContent Serialize(AsynchronousRpaJobData result, bool includeWorkitemInformation)
        {
            #region Variables
            JSONObject response = new JSONObject();
            JSONArray rows = new JSONArray();
            #endregion

            #region Assign columns
            foreach (AsynchronousRpaJob act in result.Data)
            {
                JSONObject item = new JSONObject();


                // The detailed shape lists each RPA job with its case, work item and dates. The
                // other shape maps TaskName and ProcessName to tskDisplayName and
                // wfClsDisplayName, giving the same keys as the asynchronous activity summary
                // rows.
                if (includeWorkitemInformation)
                {
                    item.put("id", act.Id);
                    item.put("name", act.Name);
                    item.put("idCase", act.Case);
                    item.put("idWorkItem", act.WorkItem);
                    item.put("creationDate", act.CreationDate.ToString().ToLowerInvariant());
                    item.put("enabled", act.Enabled);
                    item.put("radNumber", act.RadNumber);
                    item.put("taskName", act.TaskName);
                    item.put("processName", act.ProcessName);
                    // Both dates are culture-dependent ToString text, lowercased like the other
                    // job dates in this class.
                    item.put("lastProcessDate", act.LastProccessDate.ToString().ToLowerInvariant());
                    item.put("type", act.Type);
                }
                else
                {
                    item.put("tskDisplayName", act.TaskName);
                    item.put("wfClsDisplayName", act.ProcessName);
                    item.put("idWfClass", act.IdWfClass);
                    item.put("idTask", act.IdTask);
                    item.put("count", act.Count);
                }

                rows.put(item);
            }
            #endregion

            response.put("rows", rows);
            response.put("records", result.PagInfo.TotalRecords);
            response.put("total", result.PagInfo.TotalPages);
            response.put("page", result.PagInfo.ActualPage);

            return new JsonContent(response);
        }

        /// <summary>
        /// Produces a single-property object whose name is the pair's key and whose value is the
        /// boolean.
        /// </summary>
        public JsonContent Serialize(KeyValuePair<string, bool> result)
        {
            JSONObject response = new JSONObject();
            response.put(result.Key, result.Value);
            return new JsonContent(response);
        }


        /// <summary>
        /// Serializes the specified result.
        /// </summary>
        /// <param name="result">if set to <c>true</c> [result].</param>
        /// <returns>JSON content</returns>
        public JsonContent Serialize(bool result)
        {
            // Uses the same "executed" key as the RPA retry response, without a message.
            JSONObject response = new JSONObject();
            response.put("executed", result);
            return new JsonContent(response);
        }

        /// <summary>
        /// Serializes the specified asynch wiretry.
        /// </summary>
        /// <param name="asynchWiretry">The asynch wiretry.</param>
        /// <param name="pagination">The pagination.</param>
        /// <returns>JSON of asynch wiretry data.</returns>
        public JsonContent Serialize(List<AsynchWiretry> asynchWiretry, PaginationInfo pagination)
        {
            JSONObject response = new JSONObject();
            JSONArray jarray = new JSONArray();
            foreach (AsynchWiretry retry in asynchWiretry)
            {
                JSONObject items = new JSONObject();
                items.put("idAsynchWIRetry", retry.IdAsynchWIRetry);
                items.put("idAsynchWorkitem", retry.IdAsynchWorkitem);
                items.put("awrMessage", retry.AwrMessage);
                items.put("awrRetryDate", _util.FormatDateTime(retry.AwrRetryDate));
                jarray.put(items);
            }

            // The list goes under "response" instead of "rows". The pagination values come from
            // the separate argument, not from the list, so they need not match its length.
            response.put("response", jarray);
            response.put("records", pagination.TotalRecords);
            response.put("total", pagination.TotalPages);
            response.put("page", pagination.ActualPage);

            return new JsonContent(response);
        }

        /// <summary>
        /// Serialize a basicInfo of a case (Unsequenced, etc.)
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(CaseTasks tasks)
        {
            JSONObject response = new JSONObject();

            // idCase and each idWorkitem are sent as text, while idTask keeps its own type.
            response.put("idCase", tasks.IdCase.ToString());

            JSONArray tasksArray = new JSONArray();
            foreach (TaskInfo task in tasks.Tasks)
            {
                JSONObject taskJson = new JSONObject();
                taskJson.put("idTask", task.IdTask);
                taskJson.put("displayName", task.DisplayName);
                taskJson.put("idWorkitem", task.IdWorkitem.ToString());
                tasksArray.put(taskJson);
            }
            response.put("tasks", tasksArray);

            return new JsonContent(response);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Serializes the specified work item information.
        /// </summary>
        /// <param name="workItemInfo">The work item information.</param>
        /// <returns>JSON content</returns>
        private JSONObject Serialize(WorkItemInfo workItemInfo)
        {
            JSONObject response = new JSONObject();
            // Written as lowercase text, like isEvent and allowsReassign below, while
            // allowReleaseActivity, canShareActivity and isShared are passed as bool values.
            response.put("assignToCurrentUser", workItemInfo.AssignToCurrentUser.ToString().ToLower());
            // A DateTime.MinValue estimated date means no date, so the key is left out rather than
            // formatted.
            if (!workItemInfo.EstimatedSolutionDate.Equals(DateTime.MinValue))
            {
                response.put("estimatedSolutionDate", _util.FormatDateNoGlobalizationDate(workItemInfo.EstimatedSolutionDate));
            }
            response.put("isEvent", workItemInfo.IsEvent.ToString().ToLower());
            response.put("allowReleaseActivity", workItemInfo.AllowReleaseActivity);

            // An activity-based work item sends idActivity and the activity name. A task-based one
            // sends idTask, state, colorState, helpUrl and, if present, tskDescription instead, so
            // displayName appears only for activities.
            if (workItemInfo.Activity != null)
            {
                response.put("idActivity", workItemInfo.Activity.Guid.ToString());
                response.put("displayName", workItemInfo.Activity.Name);
            }
            else
            {
                response.put("idTask", workItemInfo.IdTask);
                response.put("state", workItemInfo.CurrentState);
                response.put("colorState", workItemInfo.ColorState);

                //cambio para que en el caso el workitem muestre el helpURL de la tarea
                response.put("helpUrl", workItemInfo.TskHelpUrl);

                // The description is added only when it has visible text, and Environment.NewLine
                // sequences are replaced with two spaces.
                if (!string.IsNullOrWhiteSpace(workItemInfo.TskDescription))
                {
                    response.put("tskDescription", workItemInfo.TskDescription.Replace(Environment.NewLine, "  "));//Remove "new line" text such as \n\r to prevent serialization error 
                }
            }

            response.put("idWorkItem", workItemInfo.IdWorkitem.ToString());
            // idCase is written only for positive ids, as in the events overload.
            if (workItemInfo.IdCase > 0)
            {
                response.put("idCase", workItemInfo.IdCase);
            }
            response.put("allowsReassign", workItemInfo.AllowsReassign.ToString().ToLower());

            if (!workItemInfo.EntryDateWorkItem.Equals(DateTime.MinValue))
            {
                response.put("entryDateWorkItem", _util.FormatDateNoGlobalizationDate(workItemInfo.EntryDateWorkItem));
            }
            // An empty Guid becomes an empty string, so guidWorkItem is always present and always
            // text.
            response.put("guidWorkItem", (workItemInfo.GuidWorkItem != Guid.Empty) ? workItemInfo.GuidWorkItem.ToString() : "");
            response.put("canShareActivity", workItemInfo.CanShareActivity);
            response.put("isShared", workItemInfo.IsShared);

            return response;
        }

        /// <summary>
        /// Serializes the specified created by.
        /// </summary>
        /// <param name="createdBy">The created by.</param>
        /// <returns>JSON content</returns>
        private JSONObject Serialize(CreatedBy createdBy, bool withGuid = false)
        {
            JSONObject response = new JSONObject();
            response.put("userName", createdBy.UserName);
            response.put("Name", createdBy.Name);
            // Same mapping as for assignees: the Guid is computed every time but sent only when
            // withGuid is true; otherwise userId is the raw id.
            Guid iduser = PrirenorIdUtil.GetUser(createdBy.Id);
            if (withGuid)
            {
                response.put("userId", iduser.ToString());
            }
            else
            {
                response.put("userId", createdBy.Id);
            }
            return response;
        }

        /// <summary>
        /// Validates of the subprocess are similar in their customiced fields
        /// </summary>
        /// <param name="SubProcess">The Subprocesses.</param>
        /// <returns>List of different customized fields.</returns>
        private List<List<string>> GetCustomizedFields(List<SubprocessInfo> SubProcess)
        {
            // Collects the distinct field lists in order of first appearance, comparing them with
            // ContainsList and AreSameList. An empty subprocess list yields an empty result, which
            // makes CustFields an empty array.
            List<List<string>> listCustomizedFields = new List<List<string>>();
            if (SubProcess.Count > 0)
            {
                foreach (var subprocessInfo in SubProcess)
                {
                    if (!this.ContainsList(listCustomizedFields, subprocessInfo.CustomizedFields))
                    {
                        listCustomizedFields.Add(subprocessInfo.CustomizedFields);
                    }
                }
            }
            return listCustomizedFields;
        }

        /// <summary>
        /// A linear search using AreSameList, so "contains" means the same strings in the same
        /// order, not the same list object.
        /// </summary>
        private bool ContainsList(List<List<string>> container, List<string> fields)
        {
            foreach (List<string> list in container)
            {
                if (AreSameList(list, fields))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// validates if two list are the same
        /// </summary>
        /// <param name="container">First list.</param>
        /// <param name="fields">Second list.</param>
        /// <returns>True if are similar List</returns>
        private bool AreSameList(List<string> container, List<string> fields)
        {
            // Lists of different length differ at once. Otherwise strings are compared position by
            // position with ordinal, case-sensitive equality, so ["a","b"] and ["b","a"] differ,
            // and so do ["a"] and ["A"].
            if (container.Count != fields.Count)
            {
                return false;
            }
            int i = 0;
            foreach (var e in container)
            {
                if (e != fields[i])
                {
                    return false;
                }
                i++;
            }
            return true;
        }

        /// <summary>
        /// Serializes the specified work item.
        /// </summary>
        /// <param name="wi">The wi.</param>
        /// <returns>JSON content</returns>
        private JSONObject Serialize(CWorkItemFlat workItem)
        {
            JSONObject casejson = new JSONObject();
            casejson.put("idWorkItem", workItem.Id.ToString());
            casejson.put("idCase", workItem.IdCase);
            // Three cases decide which ids are sent. Activities send idActivity. Ad hoc tasks send
            // the ad hoc task and process ids with the task type. All other tasks send idTask,
            // idWorkFlow and the task type.
            if (workItem.Task.TaskType == ETaskType.ACTIVITY)
            {
                casejson.put("idActivity", workItem.Task.IdActivity.ToString());
            }
            else if (workItem.Task.IdAdhocTask.HasValue)
            {
                casejson.put("idAdhocTask", workItem.Task.IdAdhocTask.ToString());
                casejson.put("idAdhocWorkFlow", workItem.IdAdHocProcess.ToString());
                casejson.put("taskType", workItem.Task.TaskType.ToString());
            }
            else
            {
                casejson.put("idTask", workItem.Task.Id);
                casejson.put("idWorkFlow", workItem.IdWorkflow);
                casejson.put("taskType", workItem.Task.TaskType.ToString());
            }

            /*Resolving multi language*/
            String taskDisplayName = _resourceCatalog.GetStringMetadata(workItem.Task.Guid, "DisplayName", workItem.Task.DisplayName);
            // The display name comes from the catalog's DisplayName metadata for the task's Guid,
            // with the stored task name passed as the last argument.
            casejson.put("displayName", taskDisplayName);

            // Unlike the WorkItemInfo overload, the estimated date is always written here, even
            // when it is DateTime.MinValue.
            casejson.put("estimatedSolutionDate", _util.FormatDateNoGlobalizationDate(workItem.EstimatedSolutionDate));
            // Sent as lowercase text, and decided by the global setting and the task's own flags
            // in IsAsyncTask.
            casejson.put("isAsynch", this.IsAsyncTask(workItem).ToString().ToLower());
            casejson.put("mobileAccess", workItem.Task.MobileAccess);
            casejson.put("isOfflineForm", workItem.isOfflineForm);
            casejson.put("forceOffline", workItem.forceOffline);

            // dataChangesetVersion is written only when a changeset value exists.
            if (workItem.dataChangeset.HasValue)
            {
                casejson.put("dataChangesetVersion", workItem.dataChangeset);
            }

            // Transitions are listed only for milestone tasks that have at least one transition;
            // other tasks have no "transitions" key.
            if (workItem.Task.TaskType == ETaskType.MILESTONE && workItem.Task.Transitions.Count > 0)
            {
                JSONArray transitionsArray = new JSONArray();
                foreach (CTransition transition in workItem.Task.Transitions)
                {
                    JSONObject transitionJson = new JSONObject();
                    /*Resolving multi language*/
                    string transitionDisplayName;
                    // A transition with a blank name takes its label from its target task. That
                    // task is loaded by TaskIdTo through a new CItemWFBiz and localized by its own
                    // Guid, which adds one lookup per unnamed transition.
                    if (transition.DisplayName.Trim().Length == 0)
                    {
                        CItemWFBiz item = new CItemWFBiz();
                        CTask transitionTask = item.GetTaskInfo(transition.TaskIdTo);
                        transitionDisplayName = _resourceCatalog.GetStringMetadata(transitionTask.Guid, "DisplayName", transitionTask.DisplayName);
                    }
                    else
                    {
                        // A named transition is localized through the catalog using its own
                        // TransGuid.
                        transitionDisplayName = _resourceCatalog.GetStringMetadata(transition.TransGuid, "DisplayName", transition.DisplayName);
                    }

                    transitionJson.put("transitionId", transition.Id);
                    transitionJson.put("transitionName", transitionDisplayName);
                    // isDefaultOption is sent as lowercase "true"/"false" text.
                    transitionJson.put("isDefaultOption", transition.IsDefaultOption.ToString().ToLower());
                    transitionsArray.put(transitionJson);
                }
                casejson.put("transitions", transitionsArray);
            }

            return casejson;
        }


        #region Util methods
        /// <summary>
        /// Validates if the task is an asychn task
        /// </summary>
        /// <param name="wi">workitem to validate</param>
        /// <returns>if its an asynch taskn</returns>
        private bool IsAsyncTask(CWorkItem wi)
        {
            if (wi.Task.IsAsynchTask)
            {
                if (ASYNC_SHOW_FEEDBACK_ALWAYS || wi.Task.ShowFeedback)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsAsyncTask(CWorkItemFlat wi)
        {
            // Returns true only when the task is asynchronous and either the global setting or the
            // task's ShowFeedback flag is on. For example, an asynchronous task with ShowFeedback
            // false is reported as asynchronous only when the setting is "1"; a synchronous task
            // is always false.
            if (wi.Task.IsAsynchTask)
            {
                if (ASYNC_SHOW_FEEDBACK_ALWAYS || wi.Task.ShowFeedback)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion


        /// <summary>
        /// Serialize a basicInfo of a case (Unsequenced, etc.)
        /// </summary>
        /// <param name="result">Object containing data of the operation</param>
        /// <returns>JSONString</returns>
        public JsonContent Serialize(string operation, List<Tuple<string, bool>> response)
        {
            JSONObject respJson = new JSONObject();
            JSONArray casesjarray = new JSONArray();
            // Same output shape as the string-keyed dictionary overload, but ids are sent as given
            // without prefix removal. Because a list has no unique keys, the same idCase may
            // appear more than once.
            foreach (var element in response)
            {
                JSONObject json = new JSONObject();
                json.put("idCase", element.Item1);
                json.put(operation, element.Item2);
                casesjarray.put(json);
            }
            respJson.put("response", casesjarray);
            return new JsonContent(respJson);
        }
        #endregion
    }
}
