// Stand-in for the missing product library PrireNor.Web.Services.Rest.ProcessesHandler.Facade: the
// processes facades of the REST handlers (process lists and tree, inbox data, case lists, versions,
// tasks and their durations, starting cases, the activity map) over the in-memory process engine
// (Stubs.ProcessEngine) and the seed data's applications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.Defs.WFES;
using PrireNor.WFES;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Process.Models;
using PrireNor.Web.Services.Rest.ApplicationHandler.Facade;
using PrireNor.Web.Services.Rest.CaseHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject;
using Prirenor.Injection.Attributes;
using Task = Prirenor.BusinessEntities.Processes.Task;
using Workflow = Prirenor.BusinessEntities.Processes.Workflow;
using ProcessInfo = PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject.ProcessInfo;

namespace PrireNor.Web.Services.Rest.ProcessesHandler.Facade
{
    public partial interface IProcessesHandlerFacade
    {
        string GetActivitiesAsJson(HttpContext context, string radNumber, string expirationDateMin, string expirationDateMax, bool? isFavorite, bool? mobileDevice, int? idWfClass, string taskStateColor, int page, int pageSize, string orderFieldName, string order, string orderType);
        Proccesses GetAllProcesses(HttpContext context, string taskState, bool onlyFavorites, int idCustomFolder, int idSimpleSmartFolder, int idWorkflow, bool myActivities, bool mobileDevice);
        CategoriesData GetProcessesTree(HttpContext context, int idApp, int idCategory, bool onlyProcess, bool mobileDevice);
        List<WFClassInfo> GetRecentProcesses(HttpContext context, int decreasePercent, int numberOfProcesses, bool onlyLastProcesses, bool mobileDevice);
        CustomizedColumnsDataInfo GetCustomizedColumnsDataInfo(HttpContext context, int idWFClass, string taskState, int page, int pageSize, string orderFieldName, string order, string group, string orderType, bool onlyFavorites, int idWorkflow, int idCase, string radNumber, bool mobileDevice);
        CustomizedColumnsData GetInboxData(HttpContext context, int idWFClass, string taskState, int page, int pageSize, string orderFieldName, string order, string group, string orderType, bool onlyFavorites, int idWorkflow, int idCase, string radNumber, bool mobileDevice);
        CasesList GetCases(HttpContext context, int page, int pageSize, int numberOfFields, int idWfClass);
        List<CApplicationVO> GetApplications(HttpContext context);
        List<CWorkflowClassVO> GetApplicationProcesses(HttpContext context, int idApp);
        VersionVO GetProcessVersion(HttpContext context, int idWFClass);
        List<TasksInfoVO> GetProcessTasks(HttpContext context, int idWfClass, string version, bool mobileDevice);
        List<Dictionary<string, string>> WorkflowClasses();
        List<Task> GetTasksByWorkflow(int idWorkflow);
        Workflow ModifyProcessDuration(int idWorkflow, int duration);
        Task ModifyTaskDuration(int idTask, int duration);
        Dictionary<ApplicationInfoVO, List<CategoryInfo>> OfflineProcessTree(HttpContext context, bool removeOnlineItems);
        StartedProcess StartProcess(HttpContext context, int idProcess, string entityMapping, int idParentCase);
        StartedProcess StartProcess(HttpContext context, int idProcess, string entityMapping, int idParentCase, int idOrganization);
        bool HasStartForm(Guid guidWFClass);
    }

    public partial interface IProcessesMapHandlerFacade
    {
        ActivityMapVO GetProcessMap(HttpContext context, string radNumber);
        ActivityMapNode GetActivitySumary(HttpContext context, Guid guidWorkItem);
        List<ActivityMapVO> GetSubProcessMap(HttpContext context, string radNumber);
    }

    public partial interface IProcessesDataHandlerFacade
    {
        CollectionsDataFiltered GetCaseData(HttpContext context, EnumCaseStateType caseStateType, PaginationInf pagination, string orderFieldName, string order, string orderType, int idWorkflow, int idCase, string taskState, bool mobileDevice);
        List<AssigneesAndEventsVO> AssigneesAndEvents(HttpContext context, string idCases);
    }

    /// <summary>Views of the engine's cases shared by the processes facades.</summary>
    internal static class ProcessViews
    {
        public static ICredential Credential(IAuthenticationService authentication, HttpContext context)
        {
            return authentication.GetCurrentCredential(context) ?? throw new UnauthorizedAccessException("No user is signed in.");
        }

        public static DateTime Due(Stubs.WorkItemRecord w)
        {
            return w.EntryDate.AddMinutes(Stubs.ProcessEngine.FindTask(w.TaskId)?.Duration ?? 0);
        }

        /// <summary>Red: overdue; Yellow: due within a day; Green: on time.</summary>
        public static string Color(Stubs.WorkItemRecord w)
        {
            var due = Due(w);
            return due < DateTime.Now ? "Red" : due < DateTime.Now.AddDays(1) ? "Yellow" : "Green";
        }

        /// <summary>The open cases with a pending workitem of the user (his inbox).</summary>
        public static IEnumerable<Tuple<Stubs.CaseRecord, Stubs.WorkItemRecord>> Inbox(int userId)
        {
            return Stubs.ProcessEngine.Cases(true).Where(c => c.IsOpen)
                .SelectMany(c => c.Pending.Where(w => w.AssigneeId == userId).Select(w => Tuple.Create(c, w)));
        }

        public static bool StateMatches(string taskState, Stubs.WorkItemRecord w)
        {
            if (string.IsNullOrEmpty(taskState) || string.Equals(taskState, "all", StringComparison.OrdinalIgnoreCase)) return true;
            return string.Equals(taskState, Color(w), StringComparison.OrdinalIgnoreCase);
        }

        public static CustomizedColumnsMetadataVO Columns()
        {
            var fields = new CustomizedColumnsMetadataVO();
            fields.Metadata["RADNUMBER"] = new MetadataVO { DisplayName = "Case number", DataType = "string", FieldValue = "RADNUMBER", FieldName = "radNumber", IsOrdered = true, Order = "asc", OrderValue = 1, FieldFilterDataType = "string" };
            fields.Metadata["PROCESS"] = new MetadataVO { DisplayName = "Process", DataType = "string", FieldValue = "PROCESS", FieldName = "process", OrderValue = 2, FieldFilterDataType = "string" };
            fields.Metadata["CREATION"] = new MetadataVO { DisplayName = "Creation date", DataType = "datetime", FieldValue = "CREATION", FieldName = "creationDate", OrderValue = 3, FieldFilterDataType = "datetime" };
            fields.Metadata["TASKS"] = new MetadataVO { DisplayName = "Activities", DataType = "workitems", FieldValue = "TASKS", FieldName = "workitems", OrderValue = 4 };
            fields.Attribs["radNumber"] = "string";
            fields.Attribs["process"] = "string";
            fields.Attribs["creationDate"] = "datetime";
            return fields;
        }

        /// <summary>The inbox rows of the user, filtered and paged (key: the case's state; value: its columns).</summary>
        public static void Fill(int userId, int idWFClass, string taskState, int page, int pageSize, int idWorkflow, int idCase, string radNumber,
            Dictionary<KeyStateVO, Dictionary<string, object>> data, List<int> allCases)
        {
            var rows = Stubs.ProcessEngine.Cases(true)
                .Where(c => c.IsOpen && c.Pending.Any(w => w.AssigneeId == userId && StateMatches(taskState, w)))
                .Where(c => idWFClass <= 0 || c.ProcessId == idWFClass)
                .Where(c => idWorkflow <= 0 || c.WorkflowId == idWorkflow)
                .Where(c => idCase <= 0 || c.Id == idCase)
                .Where(c => string.IsNullOrEmpty(radNumber) || c.RadNumber.IndexOf(radNumber, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(c => c.Id).ToList();
            if (page < 1) page = 1;
            if (pageSize < 1) pageSize = 10;
            var totalPages = (rows.Count + pageSize - 1) / pageSize;
            allCases.AddRange(rows.Select(c => c.Id));
            foreach (var c in rows.Skip((page - 1) * pageSize).Take(pageSize))
            {
                var mine = c.Pending.Where(w => w.AssigneeId == userId).ToList();
                var process = Stubs.ProcessEngine.FindProcess(c.ProcessId);
                var key = new KeyStateVO
                {
                    IdCase = c.Id,
                    IsAdhocProcess = process?.IsLive == true,
                    IdAdhocProcess = process?.IsLive == true ? process.Guid : (Guid?)null,
                    IdWfClass = c.ProcessId,
                    IdWorkFlow = c.WorkflowId,
                    TaskState = mine.Select(Color).FirstOrDefault() ?? "Green",
                    IsOpen = c.IsOpen,
                    IsAborted = c.IsAborted,
                    GuidFavorite = "",
                    CurrentPage = page,
                    TotalPages = totalPages
                };
                data[key] = new Dictionary<string, object>
                {
                    ["radNumber"] = c.RadNumber,
                    ["process"] = process?.DisplayName,
                    ["creationDate"] = c.Created,
                    ["workitems"] = mine.Select(w => new TasksInfoVO
                    {
                        IdTask = w.TaskId,
                        TaskName = Stubs.ProcessEngine.FindTask(w.TaskId)?.DisplayName,
                        ColorState = Color(w),
                        IdWorkitem = w.Id,
                        WorkItemState = w.Status,
                        DateTime = Due(w)
                    }).ToList()
                };
            }
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ProcessesHandlerFacade : IProcessesHandlerFacade
    {
        private readonly IAuthenticationService _authentication;
        private readonly ApplicationHandlerFacade _applications = new ApplicationHandlerFacade();

        public ProcessesHandlerFacade(IAuthenticationService authentication)
        {
            _authentication = authentication;
        }

        private ICredential Credential(HttpContext context) => ProcessViews.Credential(_authentication, context);

        /// <summary>The user's pending activities, filtered and paged, as JSON {activities, total, page, pageSize}.</summary>
        public string GetActivitiesAsJson(HttpContext context, string radNumber, string expirationDateMin, string expirationDateMax, bool? isFavorite, bool? mobileDevice, int? idWfClass, string taskStateColor, int page, int pageSize, string orderFieldName, string order, string orderType)
        {
            var credential = Credential(context);
            DateTime min, max;
            var hasMin = DateTime.TryParse(expirationDateMin, out min);
            var hasMax = DateTime.TryParse(expirationDateMax, out max);
            var items = ProcessViews.Inbox(credential.UserId)
                .Where(x => string.IsNullOrEmpty(radNumber) || x.Item1.RadNumber.IndexOf(radNumber, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(x => !idWfClass.HasValue || idWfClass.Value <= 0 || x.Item1.ProcessId == idWfClass.Value)
                .Where(x => string.IsNullOrEmpty(taskStateColor) || ProcessViews.StateMatches(taskStateColor, x.Item2))
                .Where(x => !hasMin || ProcessViews.Due(x.Item2) >= min)
                .Where(x => !hasMax || ProcessViews.Due(x.Item2) <= max)
                .Where(x => isFavorite != true)
                .Select(x => new
                {
                    idCase = x.Item1.Id,
                    radNumber = x.Item1.RadNumber,
                    idWorkItem = x.Item2.Id,
                    idTask = x.Item2.TaskId,
                    taskName = Stubs.ProcessEngine.FindTask(x.Item2.TaskId)?.DisplayName,
                    idWfClass = x.Item1.ProcessId,
                    processName = Stubs.ProcessEngine.FindProcess(x.Item1.ProcessId)?.DisplayName,
                    entryDate = x.Item2.EntryDate,
                    expirationDate = ProcessViews.Due(x.Item2),
                    taskState = ProcessViews.Color(x.Item2),
                    isFavorite = false
                }).ToList();
            if (string.Equals(orderFieldName, "expirationDate", StringComparison.OrdinalIgnoreCase))
            {
                items = (string.Equals(order, "desc", StringComparison.OrdinalIgnoreCase) ? items.OrderByDescending(i => i.expirationDate) : items.OrderBy(i => i.expirationDate)).ToList();
            }
            if (page < 1) page = 1;
            if (pageSize < 1) pageSize = 10;
            return JsonConvert.SerializeObject(new { activities = items.Skip((page - 1) * pageSize).Take(pageSize), total = items.Count, page, pageSize });
        }

        public Proccesses GetAllProcesses(HttpContext context, string taskState, bool onlyFavorites, int idCustomFolder, int idSimpleSmartFolder, int idWorkflow, bool myActivities, bool mobileDevice)
        {
            var credential = Credential(context);
            var inbox = ProcessViews.Inbox(credential.UserId).Where(x => ProcessViews.StateMatches(taskState, x.Item2)).ToList();
            var result = new Proccesses { TaskState = taskState ?? "all" };
            if (onlyFavorites) return result;
            foreach (var p in Stubs.ProcessEngine.Processes().Where(p => idWorkflow <= 0 || p.Id == idWorkflow))
            {
                var count = inbox.Count(x => x.Item1.ProcessId == p.Id);
                if (myActivities && count == 0) continue;
                var app = Stubs.SeedData.Array("applications").OfType<JObject>().FirstOrDefault(a => (int?)a["id"] == p.ApplicationId);
                var category = (app?["categories"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(c => (c["processes"] as JArray ?? new JArray()).Any(id => (int)id == p.Id));
                result.WorkFlow.Add(new ProcessInfo
                {
                    IdWorkFlow = p.Id,
                    GuidWFClass = p.Guid,
                    Name = p.DisplayName,
                    Path = ((string)app?["displayName"] ?? "") + "/" + ((string)category?["name"] ?? ""),
                    Count = count,
                    Category = (string)category?["name"],
                    CategoryId = category != null ? Stubs.ProcessEngine.StableGuid("category", (int)category["id"]) : Guid.Empty,
                    Icon = "",
                    SpriteUrl = "",
                    SpritePosititon = "",
                    GuidFavorite = ""
                });
            }
            return result;
        }

        public CategoriesData GetProcessesTree(HttpContext context, int idApp, int idCategory, bool onlyProcess, bool mobileDevice)
        {
            var credential = Credential(context);
            return _applications.GetProcessesTree(credential, idApp, idCategory, !onlyProcess && idApp == -1, false, Prirenor.Metadata.Authorization.AuthorizationObjectType.ProcessAuthorization);
        }

        private static WFClassInfo Info(Stubs.ProcessRecord p) => new WFClassInfo { IdWFClass = p.Id, DisplayName = p.DisplayName, RenderVersion = 2 };

        /// <summary>The processes the user most recently started cases of (most recent first).</summary>
        public List<WFClassInfo> GetRecentProcesses(HttpContext context, int decreasePercent, int numberOfProcesses, bool onlyLastProcesses, bool mobileDevice)
        {
            var credential = Credential(context);
            return Stubs.ProcessEngine.Cases().Where(c => c.CreatorId == credential.UserId)
                .OrderByDescending(c => c.Created).Select(c => c.ProcessId).Distinct()
                .Take(numberOfProcesses > 0 ? numberOfProcesses : int.MaxValue)
                .Select(id => Stubs.ProcessEngine.FindProcess(id)).Where(p => p != null).Select(Info).ToList();
        }

        public CustomizedColumnsDataInfo GetCustomizedColumnsDataInfo(HttpContext context, int idWFClass, string taskState, int page, int pageSize, string orderFieldName, string order, string group, string orderType, bool onlyFavorites, int idWorkflow, int idCase, string radNumber, bool mobileDevice)
        {
            var credential = Credential(context);
            var result = new CustomizedColumnsDataInfo { Credential = credential, Fields = ProcessViews.Columns() };
            if (!onlyFavorites) ProcessViews.Fill(credential.UserId, idWFClass, taskState, page, pageSize, idWorkflow, idCase, radNumber, result.Data, result.AllCases);
            return result;
        }

        public CustomizedColumnsData GetInboxData(HttpContext context, int idWFClass, string taskState, int page, int pageSize, string orderFieldName, string order, string group, string orderType, bool onlyFavorites, int idWorkflow, int idCase, string radNumber, bool mobileDevice)
        {
            var credential = Credential(context);
            var result = new CustomizedColumnsData { Credential = credential, Fields = ProcessViews.Columns() };
            if (!onlyFavorites) ProcessViews.Fill(credential.UserId, idWFClass, taskState, page, pageSize, idWorkflow, idCase, radNumber, result.Data, result.AllCases);
            return result;
        }

        public CasesList GetCases(HttpContext context, int page, int pageSize, int numberOfFields, int idWfClass)
        {
            var credential = Credential(context);
            var rows = ProcessViews.Inbox(credential.UserId).Where(x => idWfClass <= 0 || x.Item1.ProcessId == idWfClass).OrderBy(x => x.Item1.Id).ToList();
            if (page < 1) page = 1;
            if (pageSize < 1) pageSize = 10;
            var result = new CasesList { Page = page, TotalPages = (rows.Count + pageSize - 1) / pageSize };
            foreach (var x in rows.Skip((page - 1) * pageSize).Take(pageSize))
            {
                var columns = new Dictionary<string, object> { ["Creator"] = Stubs.Users.FindById(x.Item1.CreatorId)?.FullName, ["Created"] = x.Item1.Created };
                result.Cases.Add(new CasesReturn
                {
                    IdCase = x.Item1.Id,
                    IdWorkitem = x.Item2.Id,
                    IdTask = x.Item2.TaskId,
                    DueDate = ProcessViews.Due(x.Item2),
                    ProcessName = Stubs.ProcessEngine.FindProcess(x.Item1.ProcessId)?.DisplayName,
                    ActivityName = Stubs.ProcessEngine.FindTask(x.Item2.TaskId)?.DisplayName,
                    CustomizedColumns = numberOfFields >= 0 ? columns.Take(numberOfFields).ToDictionary(p => p.Key, p => p.Value) : columns,
                    GuidFavorite = "",
                    IdWfClass = x.Item1.ProcessId
                });
            }
            return result;
        }

        public List<CApplicationVO> GetApplications(HttpContext context)
        {
            return _applications.GetApplications(Credential(context));
        }

        public List<CWorkflowClassVO> GetApplicationProcesses(HttpContext context, int idApp)
        {
            var credential = Credential(context);
            return idApp == -1
                ? _applications.GetApplications(credential).SelectMany(a => _applications.GetApplicationProcesses(credential, a.Id)).ToList()
                : _applications.GetApplicationProcesses(credential, idApp);
        }

        public VersionVO GetProcessVersion(HttpContext context, int idWFClass)
        {
            var processes = Stubs.ProcessEngine.Processes().Where(p => idWFClass <= 0 || p.Id == idWFClass).ToList();
            if (idWFClass > 0 && processes.Count == 0) throw new KeyNotFoundException("The process " + idWFClass + " does not exist.");
            return new VersionVO { IdWFClass = idWFClass, Version = processes.Select(p => p.Version.ToString() + ".0").Distinct().ToList() };
        }

        public List<TasksInfoVO> GetProcessTasks(HttpContext context, int idWfClass, string version, bool mobileDevice)
        {
            return Stubs.ProcessEngine.Processes()
                .Where(p => (idWfClass <= 0 || p.Id == idWfClass) && (string.IsNullOrEmpty(version) || p.Version.ToString() + ".0" == version || p.Version.ToString() == version))
                .SelectMany(p => p.Tasks).Select(t => new TasksInfoVO { IdTask = t.Id, TaskName = t.DisplayName }).ToList();
        }

        public List<Dictionary<string, string>> WorkflowClasses()
        {
            return Stubs.ProcessEngine.Processes().Select(p => new Dictionary<string, string>
            {
                ["idWFClass"] = p.Id.ToString(),
                ["guidWFClass"] = p.Guid.ToString(),
                ["name"] = p.Name,
                ["displayName"] = p.DisplayName
            }).ToList();
        }

        public List<Task> GetTasksByWorkflow(int idWorkflow)
        {
            var process = Stubs.ProcessEngine.GetProcess(idWorkflow);
            return process.Tasks.Select(Task.From).ToList();
        }

        public Workflow ModifyProcessDuration(int idWorkflow, int duration)
        {
            if (duration <= 0) throw new ArgumentOutOfRangeException(nameof(duration), "The duration must be positive.");
            var process = Stubs.ProcessEngine.GetProcess(idWorkflow);
            lock (Stubs.ProcessEngine.Lock) { process.Duration = duration; }
            return new Workflow { Id = process.Id, Name = process.Name, EstimatedDuration = process.Duration };
        }

        public Task ModifyTaskDuration(int idTask, int duration)
        {
            if (duration <= 0) throw new ArgumentOutOfRangeException(nameof(duration), "The duration must be positive.");
            var task = Stubs.ProcessEngine.FindTask(idTask) ?? throw new KeyNotFoundException("The task " + idTask + " does not exist.");
            lock (Stubs.ProcessEngine.Lock) { task.Duration = duration; }
            return Task.From(task);
        }

        /// <summary>The applications and their processes (none of the seed processes has an offline form, so
        /// removeOnlineItems leaves no process).</summary>
        public Dictionary<ApplicationInfoVO, List<CategoryInfo>> OfflineProcessTree(HttpContext context, bool removeOnlineItems)
        {
            var credential = Credential(context);
            var tree = _applications.GetProcessesTree(credential, -1, -1, true, false, Prirenor.Metadata.Authorization.AuthorizationObjectType.ProcessAuthorization);
            var result = new Dictionary<ApplicationInfoVO, List<CategoryInfo>>();
            foreach (var node in tree.ProcessTree)
            {
                var categories = node.Value.Select(t => t.CategoryInfo).ToList();
                if (removeOnlineItems)
                {
                    categories.ForEach(c => c.CategoryInfoList = (c.CategoryInfoList ?? new List<CategoryInfo>()).Where(p => p.HasOfflineForm).ToList());
                }
                result[new ApplicationInfoVO { Id = node.Key.Id, AppName = node.Key.DisplayName }] = categories;
            }
            return result;
        }

        /// <summary>entityMapping: JSON [{"Xpath": "...", "SurrogateKey": [..]}] or {"xpath": key}.</summary>
        private static Dictionary<string, object> Mapping(string entityMapping)
        {
            var map = new Dictionary<string, object>();
            if (string.IsNullOrWhiteSpace(entityMapping)) return map;
            var token = JToken.Parse(entityMapping);
            if (token is JArray array)
            {
                foreach (var item in array.OfType<JObject>())
                {
                    var xpath = (string)(item["Xpath"] ?? item["xpath"]);
                    var keys = item["SurrogateKey"] ?? item["surrogateKey"];
                    if (xpath == null) continue;
                    map[xpath] = keys is JArray k ? (k.Count == 1 ? (object)(int)k[0] : k.Select(v => (int)v).ToList()) : (object)(int?)keys;
                }
            }
            else if (token is JObject obj)
            {
                foreach (var p in obj.Properties()) map[p.Name] = p.Value.Type == JTokenType.Integer ? (object)(int)p.Value : p.Value.ToString();
            }
            return map;
        }

        public StartedProcess StartProcess(HttpContext context, int idProcess, string entityMapping, int idParentCase)
        {
            return StartProcess(context, idProcess, entityMapping, idParentCase, -1);
        }

        public StartedProcess StartProcess(HttpContext context, int idProcess, string entityMapping, int idParentCase, int idOrganization)
        {
            var credential = Credential(context);
            var process = Stubs.ProcessEngine.GetProcess(idProcess);
            var hasStartForm = HasStartForm(process.Guid);
            var rec = Stubs.ProcessEngine.StartCase(process.Id, credential.UserId, idParentCase, Mapping(entityMapping), 10, null, idOrganization);
            var workItems = new CaseHandler.Facade.CaseHandlerFacade().GetCurrentWorkItems(credential, rec.Id, true, true, false, false, -1, -1, false, false);
            return new StartedProcess { HasStartForm = hasStartForm, IdProcess = process.Id, WorkItems = workItems };
        }

        public bool HasStartForm(Guid guidWFClass)
        {
            if (guidWFClass == Guid.Empty) throw new ArgumentNullException(nameof(guidWFClass), "The workflow is required.");
            return new PrireNor.WFES.ProcessEngine.ProcessEngineManager().HasStartForm(guidWFClass) != PrireNor.WFES.ProcessEngine.Entities.TypeForm.None;
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ProcessesMapHandlerFacade : IProcessesMapHandlerFacade
    {
        private static ActivityMapNode Node(Stubs.WorkItemRecord w)
        {
            return new ActivityMapNode
            {
                IdWorkItem = w.Id,
                GuidWorkItem = w.Guid,
                IdTask = w.TaskId,
                TaskName = Stubs.ProcessEngine.FindTask(w.TaskId)?.DisplayName,
                State = w.Status,
                Assignee = Stubs.Users.FindById(w.AssigneeId)?.FullName,
                EntryDate = w.EntryDate,
                SolutionDate = w.SolutionDate
            };
        }

        private static ActivityMapVO Map(Stubs.CaseRecord rec)
        {
            var process = Stubs.ProcessEngine.FindProcess(rec.ProcessId);
            return new ActivityMapVO
            {
                IdCase = rec.Id,
                RadNumber = rec.RadNumber,
                ProcessName = process?.DisplayName,
                Tasks = process?.Tasks.Select(t => t.DisplayName).ToList() ?? new List<string>(),
                Activities = rec.WorkItems.Select(Node).ToList()
            };
        }

        public ActivityMapVO GetProcessMap(HttpContext context, string radNumber)
        {
            var rec = Stubs.ProcessEngine.FindCaseByRadNumber(radNumber) ?? throw new KeyNotFoundException("The case " + radNumber + " does not exist.");
            return Map(rec);
        }

        public ActivityMapNode GetActivitySumary(HttpContext context, Guid guidWorkItem)
        {
            var wi = Stubs.ProcessEngine.FindWorkItem(guidWorkItem) ?? throw new KeyNotFoundException("The workitem " + guidWorkItem + " does not exist.");
            return Node(wi);
        }

        public List<ActivityMapVO> GetSubProcessMap(HttpContext context, string radNumber)
        {
            var rec = Stubs.ProcessEngine.FindCaseByRadNumber(radNumber) ?? throw new KeyNotFoundException("The case " + radNumber + " does not exist.");
            return Stubs.ProcessEngine.Cases().Where(c => c.ParentCaseId == rec.Id).Select(Map).ToList();
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ProcessesDataHandlerFacade : IProcessesDataHandlerFacade
    {
        private readonly IAuthenticationService _authentication;

        public ProcessesDataHandlerFacade(IAuthenticationService authentication)
        {
            _authentication = authentication;
        }

        public CollectionsDataFiltered GetCaseData(HttpContext context, EnumCaseStateType caseStateType, PaginationInf pagination, string orderFieldName, string order, string orderType, int idWorkflow, int idCase, string taskState, bool mobileDevice)
        {
            var credential = ProcessViews.Credential(_authentication, context);
            var parameters = new PrireNor.Web.Interfaces.BL.CaseStateParamsVO(pagination, orderFieldName, null, order, false, idWorkflow, idCase, caseStateType, taskState, mobileDevice, false);
            return new PrireNor.Web.Interfaces.BL.CaseStateManager().GetMyCaseData(credential, parameters);
        }

        /// <summary>idCases: comma-separated case ids, or a JSON array of them.</summary>
        public List<AssigneesAndEventsVO> AssigneesAndEvents(HttpContext context, string idCases)
        {
            var credential = ProcessViews.Credential(_authentication, context);
            var text = (idCases ?? "").Trim();
            IEnumerable<string> parts = text.StartsWith("[") ? JArray.Parse(text).Select(t => (string)t) : text.Split(',', ';');
            var manager = new PrireNor.Web.Interfaces.BL.CaseStateManager();
            return parts.Select(p => int.TryParse((p ?? "").Trim(), out var id) ? id : 0).Where(id => id > 0 && Stubs.ProcessEngine.FindCase(id) != null)
                .Select(id => manager.GetUsers(credential, id)).ToList();
        }
    }
}

namespace PrireNor.Web.Services.Rest.ProcessesHandler.Facade
{
    public partial interface IProcessesHandlerFacade
    {
        /// <summary>The process tree of the user given (the caller when null).</summary>
        CategoriesData GetProcessesTree(HttpContext context, int idApp, int idCategory, bool onlyModifiables, bool onlyStartables, ICredential credential);
    }

    public partial class ProcessesHandlerFacade
    {
        public CategoriesData GetProcessesTree(HttpContext context, int idApp, int idCategory, bool onlyModifiables, bool onlyStartables, ICredential credential)
        {
            var user = credential ?? Credential(context);
            return _applications.GetProcessesTree(user, idApp, idCategory, idApp == -1, false, Prirenor.Metadata.Authorization.AuthorizationObjectType.ProcessAuthorization);
        }
    }
}
