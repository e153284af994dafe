/*
 * Turns process, case, category, task and workflow value objects into JSON responses for the REST
 * process controllers. Each public Serialize overload builds a tree of JSONObject and JSONArray
 * nodes and wraps it in a JsonContent. The two customized-columns overloads first call the private
 * metadata overload to get a base object holding "columnTitle", then add rows, paging and the list
 * of all case ids to it. They also rewrite line breaks and tabs in the final text. CategoryObject
 * recursively renders category trees for the category overloads. The resource catalog is used only
 * when serializing a started process, and the quick-action manager only when case rows carry task
 * ids.
 */
using System;
using System.Collections.Generic;
using Prirenor.Configuration;
using Prirenor.Injection.Attributes;
using Prirenor.Settings;
using Prirenor.UtilCommon.JSON;
using PrireNor.BL.Item;
using PrireNor.BPU.ProcessManager;
using PrireNor.WFES;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model;
using PrireNor.Web.Services.Rest.QueryHandler.Util;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject;
using Prirenor.BusinessEntities.Processes;
using PrireNor.Defs.WFES;
using QuickActionUtil = Prirenor.CaseResources.QuickActions.Util;
using PrireNor.Web.Services.Rest.CaseHandler.Model.ValueObject;
using Prirenor.Injection;
using PrireNor.Defs.AppDomains.Interfaces;
using PrireNor.Web.Interfaces.QuickAction;
using SummarietPattern = System.Text.RegularExpressions.Regex;
using System.Runtime.Caching;
using System.Web;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace PrivaTo.Rest.Controllers.Processes
{
    using Util = PrireNor.Web.Services.Rest.QueryHandler.Util.Util;
    /// <summary>
    /// Implements IProcessSerializer interface
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.HttpRequestScope)]
    class ProcessSerializer : IProcessSerializer
    {
        /// <summary>
        /// Used only by the started-process overload, to resolve display names for tasks and
        /// transitions.
        /// </summary>
        private readonly IResourceCatalog _resourceCatalog;
        /// <summary>
        /// Asked for quick-action definitions only when the customized-columns rows have produced
        /// at least one positive task id.
        /// </summary>
        private readonly IQuickActionManager _quickActionsFacade;
        /// <summary>
        /// Read once, when the type is first initialized, and shared by every instance and request.
        /// It is true only when the setting is exactly "1". When true, IsAsyncTask reports every
        /// asynchronous task as asynchronous, whatever the task's own ShowFeedback flag says.
        /// </summary>
        private static bool ASYNC_SHOW_FEEDBACK_ALWAYS = CSettingsFactory.Settings["ShowFeedbackForAllAsyncWorkitems"] == "1";
        /// <summary>
        /// The attribute above makes this the default IProcessSerializer, created once per HTTP
        /// request, so both dependencies are supplied per request by the injection container.
        /// </summary>
        public ProcessSerializer(IResourceCatalog resourceCatalog, IQuickActionManager quickActionsFacade)
        {
            this._resourceCatalog = resourceCatalog;
            this._quickActionsFacade = quickActionsFacade;
        }
        
        /// <summary>
        /// Builds {"workflows": {"taskState": ..., "workflow": [...]}}, with one object per entry
        /// of processes.WorkFlow, kept in enumeration order. Ids, the count and the category guid
        /// are sent as strings. IsFavorite becomes the lowercase text "true" or "false", not a JSON
        /// boolean.
        /// </summary>
        public JsonContent Serialize(Proccesses processes)
        {

            // create JSON return
            JSONObject jsonResult = new JSONObject();
            JSONObject workflow = new JSONObject();
            JSONArray workflowsList = new JSONArray();

            foreach (var processInfo in processes.WorkFlow)
            {
                JSONObject workflowFields = new JSONObject();
                // ToString keeps the id a string on the wire, so clients compare it as text.
                workflowFields.put("idworkflow", processInfo.IdWorkFlow.ToString());
                workflowFields.put("guidWFClass", processInfo.GuidWFClass.ToString());
                workflowFields.put("name", processInfo.Name);
                workflowFields.put("path", processInfo.Path);
                workflowFields.put("count", processInfo.Count.ToString());
                // bool.ToString gives "True" or "False"; lowercasing turns it into "true" or
                // "false", but the value stays a string.
                workflowFields.put("isFavorite", processInfo.IsFavorite.ToString().ToLower());
                workflowFields.put("icon", processInfo.Icon);
                workflowFields.put("category", processInfo.Category);
                workflowFields.put("guidCategory", processInfo.CategoryId.ToString());
                workflowFields.put("spriteUrl", processInfo.SpriteUrl);
                workflowFields.put("spritePosition", processInfo.SpritePosititon);
                workflowFields.put("guidFavorite", processInfo.GuidFavorite);
                // add processInfo to JSONArray
                workflowsList.put(workflowFields);
            }
            // add value to JSON
            workflow.put("taskState", processes.TaskState.Trim());
            // The array is attached only after the loop, so an empty WorkFlow still yields an
            // empty "workflow" array rather than a missing key.
            workflow.put("workflow", workflowsList);
            jsonResult.put("workflows", workflow);

            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Produces the case grid for customized columns. The column header comes from the private
        /// metadata Serialize. Each KeyStateVO key in Data becomes one row, and its field values
        /// appear in dictionary order as a positional "fields" array. While building rows it
        /// collects positive task ids, so quick actions can be attached once at the end. The result
        /// is {"cases": {columnTitle, quickActions?, rows, page, totalPages, lstIdCases}},
        /// post-processed as text before returning.
        /// </summary>
        public JsonContent Serialize(CustomizedColumnsData customizedColumnsData)
        {
            // This is the invariant culture's date format, so the combined pattern is "MM/dd/yyyy
            // HH:mm". TryParseExact below expects list values in this exact layout.
            var regional = new System.Globalization.CultureInfo(CultureInfo.InvariantCulture.LCID).DateTimeFormat;
            var dateTimeFormat = regional.ShortDatePattern + " " + regional.ShortTimePattern;
            // The request credential travels with this Util instance into every FormatDate call in
            // this method.
            var util = new Util
            {
                Credential = customizedColumnsData.Credential
            };

            // Holds only "columnTitle" for now; rows, paging, quick actions and case ids are put
            // onto this same object further down.
            JSONObject auxSerializedObject = Serialize(customizedColumnsData.Fields);

            JSONObject objAux = new JSONObject();
            JSONArray cases = new JSONArray();


            // Both stay 0 when Data is empty; otherwise each row overwrites them, so the last
            // row's paging values are what get sent.
            int currentPage = 0;
            int totalPages = 0;

            // Shared across all rows and fields of this call. After the first value fails the
            // exact parse, every later datetime list value skips TryParseExact and goes straight
            // to Convert.ToDateTime.
            bool isDateTimeValueParsed = true;
            // A HashSet, so a task id that appears in many rows is sent to the quick-action lookup
            // only once.
            HashSet<int> listIdTasks = new HashSet<int>();
            // Row order in "rows" follows the enumeration order of Data. The key carries the
            // row-level flags, and the value maps column keys to raw values.
            foreach (KeyValuePair<KeyStateVO, Dictionary<string, object>> item in customizedColumnsData.Data)
            {
                JSONObject caseInfo = new JSONObject();

                JSONArray fields = new JSONArray();

                // The value's runtime type picks the branch, checked in order: int, DateTime, task
                // list, string list, then anything else.
                foreach (KeyValuePair<string, object> field in item.Value)
                {
                    // Add value of field to fields array
                    if (field.Value is Int32)
                    {
                        // Integers go in as numbers, not strings.
                        fields.put(Convert.ToInt32(field.Value));
                    }
                    else
                        if (field.Value is DateTime)
                        {
							// DateTime values arrive boxed, and Convert.ToDateTime unboxes them.
							DateTime dateValue = Convert.ToDateTime(field.Value);
                            bool hasTime = true;
                            // A value at exactly midnight (all time parts zero) is treated as
                            // date-only, so FormatDate receives hasTime false. A value at 00:00:01
                            // still counts as having a time.
                            if (dateValue.Hour == 0 && dateValue.Minute == 0 && dateValue.Second == 0 && dateValue.Millisecond == 0)
                            {
                                hasTime = false;
                            }
							fields.put(util.FormatDate(dateValue,hasTime));
                        }
                        else
                            if (field.Value is List<TasksInfoVO>)
                            {
                                var lStftasksInfo = field.Value as List<TasksInfoVO>;
                                JSONArray workitems = new JSONArray();
                                JSONObject jsonworkitem = new JSONObject();
                                // For a closed case, the task list is ignored. One placeholder
                                // work item is sent instead, carrying the case's TaskState with
                                // empty names and zero ids, so the column still shows the case
                                // state.
                                if (!item.Key.IsOpen)
                                {
                                    var workItem = new JSONObject();
                                    workItem.put("TaskName", "");
                                    workItem.put("State", item.Key.TaskState);
                                    workItem.put("idTask", 0);
                                    workItem.put("idWorkItem", 0);
                                    workItem.put("estimatedSolutionDate", "");
                                    workitems.put(workItem);
                                }
                                else
                                {
                                    // In an open case, one entry is made per work item. "State"
                                    // carries the item's colour state, and the work item id is
                                    // sent as a string.
                                    foreach (TasksInfoVO workItem in lStftasksInfo)
                                    {
                                        var obJwork = new JSONObject();
                                        obJwork.put("TaskName", workItem.TaskName);
                                        obJwork.put("State", workItem.ColorState);
                                        obJwork.put("idWorkItem", workItem.IdWorkitem.ToString());
                                        obJwork.put("workItemState", workItem.WorkItemState);
                                        // Only positive task ids are emitted and collected. Items
                                        // with 0 or a negative id get no "idTask" key and trigger
                                        // no quick-action lookup.
                                        if (workItem.IdTask > 0)
                                        {
                                            obJwork.put("idTask", workItem.IdTask);
                                            listIdTasks.Add(workItem.IdTask);
                                        }

                                        // DateTime here is nullable; when it has no value,
                                        // "estimatedSolutionDate" is left out rather than sent
                                        // empty.
                                        if (workItem.DateTime != null) { 
                                            obJwork.put("estimatedSolutionDate",
                                                util.FormatDate(workItem.DateTime.Value));
                                        }
                                        workitems.put(obJwork);
                                    }
                                }
                                jsonworkitem.put("workitems", workitems);

                                // The task column becomes an object {"workitems": [...]} inside
                                // the positional fields array.
                                fields.put(jsonworkitem);
                            }
                            else
                                if (field.Value is List<string>)
                                {
                                    // A string-list column becomes {columnKey: [values]}. Empty or
                                    // null strings are passed through unchanged, so positions in
                                    // the list are kept.
                                    var lStfSting = field.Value as List<string>;
                                    JSONArray dataTimeLst = new JSONArray();
                                    var obJwork = new JSONObject();
                                    foreach (string str in lStfSting)
                                    {
                                        var valueS = str;
                                        if (!string.IsNullOrEmpty(valueS))
                                        {
                                            // Values are reformatted only when the column's
                                            // attribute, matched case-insensitively, is
                                            // "datetime"; any other column type is emitted as raw
                                            // strings.
                                            if (customizedColumnsData.Fields.Attribs.ContainsKey(field.Key)
                                                && string.Compare(customizedColumnsData.Fields.Attribs[field.Key].ToString(), "datetime", true) == 0)
                                            {
                                                DateTime dateValue;
                                                if (isDateTimeValueParsed)
                                                {
                                                    // An exact parse against "MM/dd/yyyy HH:mm" handles
                                                    // the expected layout. A value with seconds, or in
                                                    // another layout, fails here and falls back to
                                                    // Convert.ToDateTime under the current culture. If
                                                    // that also cannot parse the string, it throws
                                                    // FormatException and the whole serialization fails.
                                                    if (!DateTime.TryParseExact(str, dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                                                    {
                                                        isDateTimeValueParsed = false;
                                                        dateValue = Convert.ToDateTime(str);
                                                    }

                                                }
                                                else
                                                {
                                                    // Reached for every datetime value after the first
                                                    // failed exact parse in this call, even in later
                                                    // rows.
                                                    dateValue = Convert.ToDateTime(str);
                                                }

                                                // The list entry is replaced by the user-formatted
                                                // date; the other strings keep their original text.
                                                valueS = util.FormatDate(dateValue);
                                            }

                                            dataTimeLst.put(valueS);
                                        }
                                        else
                                            dataTimeLst.put(valueS);
                                    }
                                    obJwork.put(field.Key, dataTimeLst);
                                    fields.put(obJwork);
                                }
                                else
                                {
                                    var value = field.Value;
                                    // A database null becomes an empty string, so the grid cell
                                    // shows blank instead of a JSON null or a DBNull object.
                                    if (value is DBNull) value = "";
                                    fields.put(value);
                                }
                }

                // These row-level properties come from the key, not from the field dictionary. The
                // booleans favorite, open and aborted are lowercase strings, while contextualized,
                // activity-plan, adhoc and new are passed as the raw values.
                caseInfo.put("id", item.Key.IdCase);
                caseInfo.put("idWFClass", item.Key.IdWfClass);
                caseInfo.put("idWorkFlow", item.Key.IdWorkFlow);
                caseInfo.put("taskState", item.Key.TaskState);
                caseInfo.put("isFavorite", item.Key.IsFavorite.ToString().ToLower());
                caseInfo.put("guidFavorite", item.Key.GuidFavorite);
                caseInfo.put("isOpen", item.Key.IsOpen.ToString().ToLower());
                caseInfo.put("isAborted", item.Key.IsAborted.ToString().ToLower());
                caseInfo.put("contextualized", item.Key.IsContextualized);
                caseInfo.put("isActivityPlan", item.Key.IsActivityPlan);
                // The null-conditional operator sends null when there is no adhoc process id, and
                // otherwise its text.
                caseInfo.put("idAdhocProcess", item.Key.IdAdhocProcess?.ToString());
                caseInfo.put("isAdhocProcess", item.Key.IsAdhocProcess);
                caseInfo.put("isNew", item.Key.IsNew);

                currentPage = item.Key.CurrentPage;
                totalPages = item.Key.TotalPages;

                caseInfo.put("fields", fields);
                cases.put(caseInfo);

            }

            // Skips the quick-action call entirely when no row had a positive task id, for example
            // when every case is closed.
            if (listIdTasks.Count > 0)
                AddQuickActionDefinitions(auxSerializedObject, listIdTasks);

            // add value to JSON
            auxSerializedObject.put("rows", cases);
            // Paging comes from the last row processed (see the initialization above); with no
            // rows both stay 0.
            auxSerializedObject.put("page", currentPage);
            auxSerializedObject.put("totalPages", totalPages);

            objAux.put("cases", auxSerializedObject);

            // allCases
            var allCases = new JSONArray();

            // A null AllCases still yields an empty "lstIdCases" array, so clients always find the
            // key.
            if (customizedColumnsData.AllCases != null)
            {
                //Adding idCases
                foreach (int idCase in customizedColumnsData.AllCases)
                {
                    allCases.put(idCase);
                }
            }

            auxSerializedObject.put("lstIdCases", allCases);

            // Works on the final JSON text. A raw CR LF pair becomes the two characters backslash
            // and n, a remaining raw LF becomes the same, and each raw tab becomes four spaces.
            // The .NET replacement string treats backslash literally, so "\\n" here inserts a
            // backslash and an n, not a newline.
            string replacedCarriage = SummarietPattern.Replace(objAux.ToString(), "\\r\\n", "\\n");
            string replacedBreak = SummarietPattern.Replace(replacedCarriage, "\\n", "\\n");
            string repalcedTab = SummarietPattern.Replace(replacedBreak, "\\t", "    ");

            return new JsonContent(repalcedTab);
        }

        /// <summary>
        /// Puts "quickActions" on the grid object only when the manager returns a non-empty array,
        /// so clients see either a populated list or no key at all.
        /// </summary>
        private void AddQuickActionDefinitions(JSONObject objAux, HashSet<int> listIdTask)
        {
            JSONArray resultQuickActions = _quickActionsFacade.GetActionsByListIdTask(listIdTask);
            if (resultQuickActions.Length > 0)
                objAux.put("quickActions", resultQuickActions);
        }
        /// <summary>
        /// Renders the category tree. With GroupByApplication, each ProcessTree entry becomes an
        /// application object whose "subCategories" holds its top-level categories. Without it, all
        /// top-level categories from every application go into one flat "category" array. Nested
        /// categories come from the recursive CategoryObject.
        /// </summary>
        public JsonContent Serialize(CategoriesData categoriesData)
        {

            // create JSON return
            JSONObject jsonResult = new JSONObject();

            var workflowsList = new JSONArray();
            foreach (var nodeTreeCategory in categoriesData.ProcessTree)
            {
                var categories = new JSONArray();

                foreach (var treeCategory in nodeTreeCategory.Value)
                {
                    var aux = new JSONObject();
                    // Computed up front; it returns null for a missing or empty child list, which
                    // is what decides below whether "subCategories" is written.
                    var childCategories = CategoryObject(treeCategory.ChildsCategory);
                    aux.put("idCategory", treeCategory.CategoryInfo.IdCategory);
                    aux.put("categoryName", treeCategory.CategoryInfo.DisplayName);
                    // Adhoc processes always report isProcess as the string "true" and also expose
                    // their category guid. Other categories derive isProcess from IsWfClass and
                    // never carry "guidCategory".
                    if (treeCategory.CategoryInfo.IsAdhocProcess)
                    {
                        aux.put("guidCategory", treeCategory.CategoryInfo.GuidCategory.ToString());
                        aux.put("isAdhocProcess", treeCategory.CategoryInfo.IsAdhocProcess);
                        aux.put("isProcess", "true");
                    }
                    else
                    {
                        aux.put("isProcess", treeCategory.CategoryInfo.IsWfClass.ToString().ToLower());
                        aux.put("isAdhocProcess", false);
                    }
                    // Always an empty string; no description is read from the category.
                    aux.put("description", "");
                    aux.put("renderVersion", treeCategory.CategoryInfo.RenderVersion);
                    aux.put("hasOfflineForm", treeCategory.CategoryInfo.HasOfflineForm);
                    aux.put("forceOffline", treeCategory.CategoryInfo.ForceOffline);

                    if (childCategories != null)
                    {
                        aux.put("subCategories", childCategories);
                    }

                    // Grouping mode decides where the item lands: in the per-application list or
                    // directly in the top-level list.
                    if (categoriesData.GroupByApplication)
                    {
                        categories.put(aux);
                    }
                    else
                    {
                        workflowsList.put(aux);
                    }
                }

                // In grouped mode an application object is emitted even when it has no categories,
                // giving an empty "subCategories" array.
                if (categoriesData.GroupByApplication)
                {
                    var caseInfoApps = new JSONObject();
                    caseInfoApps.put("appName", nodeTreeCategory.Key.AppName);
                    caseInfoApps.put("appId", nodeTreeCategory.Key.Id);
                    caseInfoApps.put("spriteUrl", nodeTreeCategory.Key.SpriteUrl);
                    caseInfoApps.put("spritePosition", nodeTreeCategory.Key.SpritePosititon);
                    caseInfoApps.put("subCategories", categories);
                    workflowsList.put(caseInfoApps);
                }

            }

            jsonResult.put("category", workflowsList);

            // "totalApps" is added only for a negative ParentCategory; it counts the ProcessTree
            // entries, one per application, whatever the grouping mode.
            if (categoriesData.ParentCategory < 0)
            {
                jsonResult.put("totalApps", categoriesData.ProcessTree.Count);
            }
            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Emits {"processes": [...]} with one object per workflow class in list order;
        /// "description" is always empty.
        /// </summary>
        public JsonContent Serialize(List<WFClassInfo> wfClasses)
        {
            JSONObject jsonResult = new JSONObject();
            JSONArray jlProcesses = new JSONArray();
            foreach (var wfClass in wfClasses)
            {
                JSONObject caseInfo = new JSONObject();
                caseInfo.put("idWFClass", wfClass.IdWFClass);
                caseInfo.put("displayName", wfClass.DisplayName);
                caseInfo.put("description", "");
                caseInfo.put("renderVersion", wfClass.RenderVersion);
                caseInfo.put("hasOfflineForm", wfClass.HasOfflineForm);
                caseInfo.put("forceOffline", wfClass.ForceOffline);
                jlProcesses.put(caseInfo);
            }

            jsonResult.put("processes", jlProcesses);
            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Builds the same envelope and text post-processing as the CustomizedColumnsData overload.
        /// Here each field becomes a self-describing object with Value, DisplayName, DataType and
        /// isRadNumber. It also skips the closed-case placeholder, the datetime-attribute check and
        /// the quick-action lookup. The descriptive metadata is matched to fields purely by
        /// position.
        /// </summary>
        public JsonContent Serialize(CustomizedColumnsDataInfo customizedColumnsDataInfo)
        {
            var util = new Util
            {
                Credential = customizedColumnsDataInfo.Credential
            };
            JSONObject auxSerializedObject = Serialize(customizedColumnsDataInfo.Fields);

            JSONObject objAux = new JSONObject();
            JSONArray cases = new JSONArray();

            int currentPage = default(Int32);
            int totalPages = default(Int32);

            foreach (KeyValuePair<KeyStateVO, Dictionary<string, object>> item in customizedColumnsDataInfo.Data)
            {
                JSONObject caseInfo = new JSONObject();

                JSONArray fields = new JSONArray();

                // Position counter, so the i-th field in the row is paired with the i-th metadata
                // entry.
                int i = 0;
                foreach (KeyValuePair<string, object> field in item.Value)
                {
                    // Get index object
                    MetadataVO metadataObject = GetMetadataObject(customizedColumnsDataInfo.Fields, i);

                    // Add value of field to fields array
                    if (field.Value is Int32)
                    {
                        var auxRes = new JSONObject();
                        auxRes.put("Value", Convert.ToInt32(field.Value));
                        auxRes.put("DisplayName", metadataObject.DisplayName);
                        auxRes.put("DataType", metadataObject.DataType);
                        // True only when FieldValue equals "RADNUMBER" exactly (case-sensitive),
                        // sent as the string "true" or "false".
                        auxRes.put("isRadNumber", (metadataObject.FieldValue == "RADNUMBER").ToString().ToLower());

                        fields.put(auxRes);
                    }
                    else
                        if (field.Value is List<string>)
                        {
                            var lStfSting = field.Value as List<string>;
                            JSONArray dataTimeLst = new JSONArray();
                            var auxRow = new JSONObject();
                            auxRow.put("DisplayName", metadataObject.DisplayName);
                            auxRow.put("DataType", metadataObject.DataType);
                            foreach (string str in lStfSting)
                            {
                                DateTime dateValue;
                                // Any string that DateTime.TryParse accepts under the current
                                // culture is reformatted as a date, whatever the column's type;
                                // the rest are sent unchanged.
                                if (DateTime.TryParse(str, out dateValue))
                                {
                                    dataTimeLst.put(util.FormatDate(dateValue));
                                }
                                else
                                {
                                    dataTimeLst.put(str);
                                }

                            }
                            auxRow.put("Value", dataTimeLst);
                            auxRow.put("isRadNumber", (metadataObject.FieldValue == "RADNUMBER".ToString(CultureInfo.InvariantCulture).ToLower()));
                            fields.put(auxRow);
                        }
                        else
                            if (field.Value is DateTime)
                            {
                                JSONObject auxDate = new JSONObject();
                                auxDate.put("Value", util.FormatDate(Convert.ToDateTime(field.Value)));
                                auxDate.put("DisplayName", metadataObject.DisplayName);
                                auxDate.put("DataType", metadataObject.DataType);
                                auxDate.put("isRadNumber", (metadataObject.FieldValue == "RADNUMBER").ToString().ToLower());
                                fields.put(auxDate);
                            }
                            else
                                if (field.Value is List<TasksInfoVO>)
                                {
                                    var lStftasksInfo = field.Value as List<TasksInfoVO>;
                                    JSONArray workitems = new JSONArray();
                                    JSONObject jsonworkitem = new JSONObject();
                                    // Every work item is listed regardless of whether the case is
                                    // open, and task ids are emitted but not collected for quick
                                    // actions.
                                    foreach (TasksInfoVO workItem in lStftasksInfo)
                                    {
                                        var obJwork = new JSONObject();
                                        obJwork.put("TaskName", workItem.TaskName);
                                        obJwork.put("State", workItem.ColorState);
                                        obJwork.put("idWorkItem", workItem.IdWorkitem.ToString());
                                        obJwork.put("workItemState", workItem.WorkItemState);
                                        if (workItem.IdTask > 0)
                                        {
                                            obJwork.put("idTask", workItem.IdTask);
                                        }
                                        workitems.put(obJwork);
                                    }
                                    jsonworkitem.put("workitems", workitems);

                                    fields.put(jsonworkitem);
                                }
                                else
                                {
                                    JSONObject valueJObject = new JSONObject();
                                    var value = field.Value;
                                    // As in the other grid overload, a database null is sent as an
                                    // empty string.
                                    if (value is DBNull) value = "";
                                    valueJObject.put("Value", value);
                                    valueJObject.put("DisplayName", metadataObject.DisplayName);
                                    valueJObject.put("DataType", metadataObject.DataType);
                                    valueJObject.put("isRadNumber", (metadataObject.FieldValue == "RADNUMBER").ToString().ToLower());
                                    fields.put(valueJObject);
                                }
                    i++;
                }

                caseInfo.put("id", item.Key.IdCase);
                caseInfo.put("idWFClass", item.Key.IdWfClass);
                caseInfo.put("idWorkFlow", item.Key.IdWorkFlow);
                caseInfo.put("taskState", item.Key.TaskState);
                caseInfo.put("isFavorite", item.Key.IsFavorite.ToString().ToLower());
                caseInfo.put("guidFavorite", item.Key.GuidFavorite);
                caseInfo.put("contextualized", item.Key.IsContextualized);
                caseInfo.put("isActivityPlan", item.Key.IsActivityPlan);
                caseInfo.put("idAdhocProcess", item.Key.IdAdhocProcess?.ToString());
                caseInfo.put("isAdhocProcess", item.Key.IsAdhocProcess);
                caseInfo.put("isNew", item.Key.IsNew);

                // Last row wins for paging; with no rows both stay at their default of 0.
                currentPage = item.Key.CurrentPage;
                totalPages = item.Key.TotalPages;

                caseInfo.put("fields", fields);
                cases.put(caseInfo);

            }

            // add value to JSON
            auxSerializedObject.put("rows", cases);
            auxSerializedObject.put("page", currentPage);
            auxSerializedObject.put("totalPages", totalPages);

            objAux.put("cases", auxSerializedObject);

            // allCases
            var allCases = new JSONArray();

            // Null AllCases still yields an empty "lstIdCases" array.
            if (customizedColumnsDataInfo.AllCases != null)
            {
                //Adding idCases
                foreach (int idCase in customizedColumnsDataInfo.AllCases)
                {
                    allCases.put(idCase);
                }
            }

            auxSerializedObject.put("lstIdCases", allCases);

            // Same text rewrite as the other grid: raw CR LF and LF become a literal backslash-n,
            // and tabs become four spaces.
            var replacedCarriage = SummarietPattern.Replace(objAux.ToString(), "\\r\\n", "\\n");
            var replacedBreak = SummarietPattern.Replace(replacedCarriage, "\\n", "\\n");
            var repalcedTab = SummarietPattern.Replace(replacedBreak, "\\t", "    ");

            return new JsonContent(repalcedTab);
        }



        /// <summary>
        /// Serialized object into valid JSON structure
        /// </summary>
        public JsonContent Serialize(CasesList casesList)
        {
            // Unlike the grid overloads, this Util has no credential set before FormatDate is
            // called.
            var util = new Util();
            JSONObject auxSerializedObject = new JSONObject();
            JSONArray cases = new JSONArray();
            auxSerializedObject.put("page", casesList.Page);
            auxSerializedObject.put("totalPages", casesList.TotalPages);
            // Each case becomes a positional array that clients read by index: idCase, work item
            // id as string, idTask, formatted due date, process name, activity name, custom-column
            // pairs, an empty slot, guidFavorite, isFavorite, idWfClass. Inserting or reordering
            // entries shifts every later index.
            foreach (CasesReturn objWorkItem in casesList.Cases)
            {
                JSONArray objAux = new JSONArray();
                objAux.put(objWorkItem.IdCase);
                objAux.put(objWorkItem.IdWorkitem.ToString());
                objAux.put(objWorkItem.IdTask);
                objAux.put(util.FormatDate(objWorkItem.DueDate));
                objAux.put(objWorkItem.ProcessName);
                objAux.put(objWorkItem.ActivityName);

                JSONArray values = new JSONArray();
                foreach (KeyValuePair<string, object> data in objWorkItem.CustomizedColumns)
                {
                    JSONArray auxlstValues = new JSONArray();
                    //** DateTime
                    object result = data.Value;
                    if (result is DateTime)
                    {
                        result = util.FormatDate(Convert.ToDateTime(result));
                    }

                    if (result is List<string>)
                    {
                        result = SerializeObject((List<string>)result);
                    }

                    // Each custom column is a two-element array [key, value], so column names
                    // travel with the values.
                    auxlstValues.put(data.Key);
                    auxlstValues.put(result);
                    values.put(auxlstValues);
                }
                objAux.put(values);

                objAux.put(""); //add string when asynChTask or tasks under contextualized proccess
                objAux.put(objWorkItem.GuidFavorite);
                objAux.put(objWorkItem.IsFavorite);
                objAux.put(objWorkItem.IdWfClass);

                cases.put(objAux);
            }

            auxSerializedObject.put("elements", cases);

            // No line-break or tab rewriting is applied here, unlike the grid overloads.
            var jsonValue = new JsonContent(auxSerializedObject);

            return jsonValue;
        }

        /// <summary>
        /// Emits {"type": "application", "items": [{id, DisplayName}]} in list order.
        /// </summary>
        public JsonContent Serialize(List<CApplicationVO> applications)
        {
            var jsonResult = new JSONObject();
            var applicationList = new JSONArray();
            foreach (var application in applications)
            {
                var applicationFields = new JSONObject();
                applicationFields.put("id", application.Id);
                applicationFields.put("DisplayName", application.DisplayName);
                applicationList.put(applicationFields);
            }
            jsonResult.put("type", "application");
            jsonResult.put("items", applicationList);
            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Variant of the category tree for typed item lists. The caller's label becomes "type",
        /// items use the "id" and "DisplayName" keys, and adhoc processes get no special handling.
        /// It also omits renderVersion, forceOffline and totalApps.
        /// </summary>
        public JsonContent Serialize(string label, CategoriesData categoriesData)
        {
            // create JSON return
            JSONObject jsonResult = new JSONObject();

            var workflowsList = new JSONArray();
            foreach (var nodeTreeCategory in categoriesData.ProcessTree)
            {
                var categories = new JSONArray();

                foreach (var treeCategory in nodeTreeCategory.Value)
                {
                    var aux = new JSONObject();
                    var childCategories = CategoryObject(treeCategory.ChildsCategory);
                    aux.put("id", treeCategory.CategoryInfo.IdCategory);
                    aux.put("DisplayName", treeCategory.CategoryInfo.DisplayName);
                    aux.put("isProcess", treeCategory.CategoryInfo.IsWfClass.ToString().ToLower());
                    aux.put("hasOfflineForm", treeCategory.CategoryInfo.HasOfflineForm);

                    if (childCategories != null)
                        aux.put("subCategories", childCategories);

                    // The grouping flag decides whether the item nests under its application or
                    // goes straight into "items".
                    if (categoriesData.GroupByApplication) // Add to childs categories
                        categories.put(aux);
                    else // Add to principal category
                        workflowsList.put(aux);
                }

                // Grouped mode wraps each application's categories in an object with its id and
                // name; an application with no categories still appears with an empty list.
                if (categoriesData.GroupByApplication)
                {
                    var appInfo = new JSONObject();
                    appInfo.put("id", nodeTreeCategory.Key.Id);
                    appInfo.put("DisplayName", nodeTreeCategory.Key.AppName);
                    appInfo.put("subCategories", categories);
                    workflowsList.put(appInfo);
                }
            }
            jsonResult.put("type", label);
            jsonResult.put("items", workflowsList);
            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Emits {"processes": [{idWFClass, displayName}]} in list order.
        /// </summary>
        public JsonContent Serialize(List<CWorkflowClassVO> processes)
        {
            JSONObject jsonResult = new JSONObject();
            JSONArray jlProcesses = new JSONArray();
            foreach (var vo in processes)
            {
                JSONObject caseInfo = new JSONObject();
                caseInfo.put("idWFClass", vo.WorkflowClassId);
                caseInfo.put("displayName", vo.DisplayName);
                jlProcesses.put(caseInfo);
            }

            jsonResult.put("processes", jlProcesses);
            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Copies version.Version into a "versions" array in enumeration order, alongside the class
        /// id.
        /// </summary>
        public JsonContent Serialize(VersionVO version)
        {
            JSONObject jsonResult = new JSONObject();
            JSONArray jaVersions = new JSONArray();
            foreach (var v in version.Version)
            {
                jaVersions.put(v);
            }
            jsonResult.put("versions", jaVersions);
            jsonResult.put("idWFClass", version.IdWFClass);
            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Emits only the id and name of each task under "tasks".
        /// </summary>
        public JsonContent Serialize(List<TasksInfoVO> taskInfo)
        {
            JSONObject jsonResult = new JSONObject();
            JSONArray jaTask = new JSONArray();
            foreach (var tasks in taskInfo)
            {
                JSONObject caseData = new JSONObject();
                caseData.put("idTask", tasks.IdTask);
                caseData.put("taskName", tasks.TaskName);
                jaTask.put(caseData);
            }

            jsonResult.put("tasks", jaTask);
            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Each dictionary becomes one object with its own keys copied as-is, so entries in the
        /// array may carry different key sets.
        /// </summary>
        public JsonContent Serialize(List<Dictionary<string, string>> processes)
        {
            JSONObject jsonResult = new JSONObject();
            JSONArray jlProcesses = new JSONArray();
            foreach (Dictionary<string, string> tagElm in processes)
            {
                JSONObject jElm = new JSONObject();
                foreach (KeyValuePair<string, string> tagEntry in tagElm)
                {
                    jElm.put(tagEntry.Key, tagEntry.Value);
                }
                jlProcesses.put(jElm);
            }

            jsonResult.put("processes", jlProcesses);

            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Lists tasks under "Tasks". The TaskType enum is sent as its integer value via
        /// Convert.ToInt32, and the guid as a string.
        /// </summary>
        public JsonContent Serialize(List<Task> lTasks)
        {
            var lTasksJson = new JSONArray();
            var reultTask = new JSONObject();

            foreach (Task task in lTasks)
            {
                var aux = new JSONObject();
                aux.put("id", task.Id);
                aux.put("name", task.DisplayName);
                aux.put("description", task.Description);
                aux.put("duration", task.Duration);
                aux.put("idTaskType", Convert.ToInt32(task.TaskType));
                aux.put("guid", task.Guid.ToString());

                lTasksJson.put(aux);
            }

            reultTask.put("Tasks", lTasksJson);

            return new JsonContent(reultTask);
        }

        /// <summary>
        /// Only the id and estimated duration come from the workflow; name and description are
        /// always empty strings.
        /// </summary>
        public JsonContent Serialize(Workflow workflow)
        {
            var jsonResult = new JSONObject();
            var reltWorkflow = new JSONObject();

            reltWorkflow.put("id", workflow.Id);
            reltWorkflow.put("name", "");
            reltWorkflow.put("description", "");
            reltWorkflow.put("duration", workflow.EstimatedDuration);

            jsonResult.put("workflow", reltWorkflow);

            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Wraps one task's id, name, description and duration under "task".
        /// </summary>
        public JsonContent Serialize(Task task)
        {
            var jsonResult = new JSONObject();
            var reltTask = new JSONObject();

            reltTask.put("id", task.Id);
            reltTask.put("name", task.DisplayName);
            reltTask.put("description", task.Description);
            reltTask.put("duration", task.Duration);

            jsonResult.put("task", reltTask);

            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// The top level is a JSON array with one object per application key. Its categories go
        /// under "categories", and CategoryObject recursively adds "subCategories" where a category
        /// has children. Null category entries are skipped.
        /// </summary>
        public JsonContent Serialize(Dictionary<ApplicationInfoVO, List<CategoryInfo>> applications)
        {
            var jsonResult = new JSONArray();

            foreach (var application in applications)
            {
                var categoryInfo = application.Value;
                var categoryList = new JSONArray();
                var appInfo = new JSONObject();
                var aux = application.Key;
                foreach (var category in categoryInfo)
                {
                    if (category == null) continue;
                    var categoryInfoItem = new JSONObject();
                    var childCategories = CategoryObject(category.CategoryInfoList);
                    categoryInfoItem.put("idCategory", category.IdCategory);
                    categoryInfoItem.put("IdWorkflow", category.IdWorkflow);
                    categoryInfoItem.put("categoryName", category.DisplayName);
                    categoryInfoItem.put("isProcess", category.IsWfClass.ToString().ToLower());
                    categoryInfoItem.put("hasOfflineForm", category.HasOfflineForm);
                    categoryInfoItem.put("forceOffline", category.ForceOffline);

                    if (childCategories != null)
                        categoryInfoItem.put("subCategories", childCategories);

                    categoryList.put(categoryInfoItem);
                }
                appInfo.put("appName", aux.AppName);
                appInfo.put("appId", aux.Id);
                appInfo.put("categories", categoryList);
                jsonResult.put(appInfo);
            }
            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// When WorkItems is null, only hasStartForm, idProcess and an empty "caseInfo" object are
        /// sent. Otherwise "caseInfo" describes the started case: one object per current work item
        /// (with transitions for intermediate events), case-level flags, and the open
        /// sub-processes.
        /// </summary>
        public JsonContent Serialize(PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject.StartedProcess startedProcess)
        {
            var jsonResult = new JSONObject();
            jsonResult.put("hasStartForm", startedProcess.HasStartForm);
            jsonResult.put("idProcess", startedProcess.IdProcess);
            if (startedProcess.WorkItems is null)
            {
                jsonResult.put("caseInfo", new JSONObject());
            }
            else
            {
                var util = new Util();
                var caseInfoJson = new JSONObject();
                var currentWorkItems = new JSONArray();
                foreach (var workItem in startedProcess.WorkItems.CurrentWorkItems)
                {
                    var workItemJson = new JSONObject();
                    workItemJson.put("idWorkItem", workItem.Id.ToString());
                    workItemJson.put("idCase", workItem.IdCase);
                    workItemJson.put("idTask", workItem.Task.Id);
                    workItemJson.put("idWorkFlow", workItem.IdWorkflow);
                    // The display name is resolved through the resource catalog by the task's
                    // guid, with the task's stored DisplayName passed as the third argument.
                    var displaynameTask = _resourceCatalog.GetStringMetadata(workItem.Task.Guid, "DisplayName", workItem.Task.DisplayName);
                    workItemJson.put("displayName", displaynameTask);
                    workItemJson.put("estimatedSolutionDate", util.FormatDate(workItem.EstimatedSolutionDate));
                    // See IsAsyncTask: a task is reported as asynchronous only when feedback is
                    // enabled for it, and this is sent as a lowercase string.
                    workItemJson.put("isAsynch", IsAsyncTask(workItem).ToString().ToLower());
                    workItemJson.put("taskType", workItem.Task.TaskType.ToString());
                    // Transitions are listed only for intermediate-event tasks that have at least
                    // one; other work items carry no "transitions" key.
                    if (workItem.Task.TaskType == ETaskType.IntermediateEvent && workItem.Task.Transitions.Count > 0)
                    {
                        var transitionsJson = new JSONArray();
                        foreach (var transition in workItem.Task.Transitions)
                        {
                            var transitionJson = new JSONObject();
                            string transitionName;
                            // A whitespace-only or empty transition name counts as blank. The name
                            // is then taken from the target task, loaded by TaskIdTo through a new
                            // CItemWFBiz and resolved through the catalog like the task names
                            // above.
                            if (transition.DisplayName.Trim().Length == 0)
                            {
                                var itemProvider = new CItemWFBiz();
                                var task = itemProvider.GetTaskInfo(transition.TaskIdTo);
                                transitionName = _resourceCatalog.GetStringMetadata(task.Guid, "DisplayName", task.DisplayName);

                            }
                            else
                                transitionName = _resourceCatalog.GetStringMetadata(transition.TransGuid, "DisplayName", transition.DisplayName);
                            transitionJson.put("transitionId", transition.Id);
                            transitionJson.put("transitionName", transitionName);
                            transitionJson.put("isDefaultOption", transition.IsDefaultOption.ToString().ToLower());
                            transitionsJson.put(transitionJson);
                        }
                        workItemJson.put("transitions", transitionsJson);
                    }
                    currentWorkItems.put(workItemJson);
                }
                caseInfoJson.put("idCase", startedProcess.WorkItems.IdCase);
                caseInfoJson.put("idWorkFlow", startedProcess.WorkItems.IdWorkFlow);
                caseInfoJson.put("radNumber", startedProcess.WorkItems.RadNumber);
                caseInfoJson.put("hasGlobalForm", startedProcess.WorkItems.HasGlobalForm.ToString().ToLower());
                caseInfoJson.put("formsRenderVersion", startedProcess.WorkItems.FormsRenderVersion);
                caseInfoJson.put("idCaseForGlobalForm", startedProcess.WorkItems.IdCaseForGlobalForm);
                caseInfoJson.put("msgTask", startedProcess.WorkItems.MsgTask);
                caseInfoJson.put("workItems", currentWorkItems);
                var subProcesses = new JSONArray();
                // Every open sub-process of the case is listed by id and display name; with none,
                // "subProcesses" is an empty array.
                foreach (var item in startedProcess.WorkItems.OpenSubProc.SubProcess)
                {
                    var subProcess = new JSONObject();
                    subProcess.put("idCase", item.IdCase);
                    subProcess.put("displayName", item.DisplayName);
                    subProcesses.put(subProcess);
                }
                caseInfoJson.put("subProcesses", subProcesses);
                jsonResult.put("caseInfo", caseInfoJson);
            }
            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Serializes a MetadataVO into a JSON object
        /// </summary>
        /// <returns></returns>
        private JSONObject Serialize(PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject.CustomizedColumnsMetadataVO lstFields)
        {
            // create columnTitle property ( columnTitle )
            var resultJSONArray = new JSONArray();

            var resultJSONObject = new JSONObject();
            foreach (var fieldData in lstFields.Metadata)
            {
                var auxMetaData = fieldData.Value;

                var metadata = new JSONObject();
                metadata.put("displayName", auxMetaData.DisplayName);
                metadata.put("type", auxMetaData.DataType);
                metadata.put("orderFieldName", auxMetaData.FieldValue);
                metadata.put("isOrdered", auxMetaData.IsOrdered.ToString().ToLower());
                metadata.put("isFiltered", auxMetaData.IsFiltered.ToString().ToLower());
                metadata.put("orderType", auxMetaData.Order);
                metadata.put("order", auxMetaData.OrderValue);
                metadata.put("idAttrib", auxMetaData.IdAttrib);
                metadata.put("fieldName", auxMetaData.FieldName);
                metadata.put("isParametricField", auxMetaData.IsParametricField.ToString().ToLower());
                metadata.put("countRecords", auxMetaData.CountRecords);
                // Uses Alias as the filter name when FieldFilterName is null.
                metadata.put("fieldFilterName", auxMetaData.FieldFilterName ?? auxMetaData.Alias);
                metadata.put("fieldFilterDataType", auxMetaData.FieldFilterDataType);
                // The null-conditional operator sends null when there is no entity guid.
                metadata.put("entityGuid", auxMetaData.EntityGuid?.ToString());

                resultJSONArray.put(metadata);
            }

            resultJSONObject.put("columnTitle", resultJSONArray);

            return resultJSONObject;
        }

        /// <summary>
        /// Serialized object into valid JSON structure
        /// </summary>
        private JSONArray CategoryObject(List<CategoryInfo> catInfo)
        {
            var lTreeCategoryJSon = new JSONArray();

            if (catInfo == null) { return null; }

            if (catInfo.Count < 1) { return null; }

            foreach (var category in catInfo)
            {
                if (category == null) continue;
                var aux = new JSONObject();
                // The recursion runs before this node's fields are written, and its null result
                // means the node is a leaf.
                var childCategories = CategoryObject(category.CategoryInfoList);
                aux.put("idCategory", category.IdCategory);
                aux.put("IdWorkflow", category.IdWorkflow);
                aux.put("categoryName", category.DisplayName);
                aux.put("isProcess", category.IsWfClass.ToString().ToLower());
                aux.put("description", "");
                aux.put("hasOfflineForm", category.HasOfflineForm);
                aux.put("forceOffline", category.ForceOffline);

                if (childCategories != null)
                    aux.put("subCategories", childCategories);

                lTreeCategoryJSon.put(aux);
            }

            return lTreeCategoryJSon;
        }

        /// <summary>
        /// Walks the metadata values in enumeration order and returns the one at the given
        /// position. For example, index 2 returns the third value. Past the end it returns
        /// default(MetadataVO). Each call is a linear scan, so a row of n fields costs on the order
        /// of n squared steps.
        /// </summary>
        private MetadataVO GetMetadataObject(PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject.CustomizedColumnsMetadataVO lstFields, int index)
        {
            int i = 0;
            foreach (var fieldData in lstFields.Metadata.Values)
            {
                if (index == i)
                {
                    return fieldData;
                }
                ++i;
            }

            return default(MetadataVO);
        }

        /// <summary>
        /// Returns null for a null or empty list, so an empty string-list column is sent as null
        /// rather than as an empty array.
        /// </summary>
        private JSONArray SerializeObject(List<string> elements)
        {
            var lTreeCategoryJSon = new JSONArray();

            if (elements == null) { return null; }

            if (elements.Count < 1) { return null; }

            foreach (var el in elements)
            {
                lTreeCategoryJSon.Add(el);
            }

            return lTreeCategoryJSon;
        }

        /// <summary>
        /// A work item counts as asynchronous only if its task is asynchronous and feedback is
        /// shown, either for all asynchronous work items by the static setting or for this task by
        /// its ShowFeedback flag. Asynchronous tasks without feedback return false.
        /// </summary>
        private bool IsAsyncTask(CWorkItem wi)
        {
            if (wi.Task.IsAsynchTask)
            {
                if (ASYNC_SHOW_FEEDBACK_ALWAYS || (wi.Task.ShowFeedback))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as the CWorkItem overload, applied to the flat work-item type.
        /// </summary>
        private bool IsAsyncTask(CWorkItemFlat wi)
        {
            if (wi.Task.IsAsynchTask)
            {
                if (ASYNC_SHOW_FEEDBACK_ALWAYS || (wi.Task.ShowFeedback))
                    return true;
            }
            return false;
        }


    }
}
