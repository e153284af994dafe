// Stand-in for the missing product library PrireNor.Web.Services.Rest.CaseHandler.Facade: the case
// facade of the REST handlers (summary, workitems, events, assignees, logs of a case; creating,
// taking, releasing, reassigning and aborting) over the in-memory process engine
// (Stubs.ProcessEngine). Asynchronous executions and RPA jobs are kept in memory too (none run here).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.WFES;
using PrireNor.Web.Services.Rest.Base.ValueObject;
using PrireNor.Web.Services.Rest.CaseHandler.Model.ValueObject;
using Prirenor.Injection.Attributes;
using Prirenor.Interfaces.Jobs;
using Prirenor.UtilCommon.Scheduler.Interfaces;

namespace PrireNor.Web.Services.Rest.CaseHandler.Facade
{
    public partial interface ICaseHandlerFacade
    {
        CaseSummary GetCaseSummary(ICredential credential, int idCase, bool onlyUserWorkItems, bool eventAsTasks, bool mobileDevice, bool isAutoTesting);
        CaseSummary GetCaseSummary(ICredential credential, Guid guidCase, bool onlyUserWorkItems, bool eventAsTasks, bool mobileDevice, bool isAutoTesting);
        CaseTasks GetCaseTasks(ICredential credential, int idCase);
        CaseEvents GetCaseEvents(ICredential credential, int idCase, bool isAutoTesting);
        CaseSubprocesses GetCaseSubprocesses(ICredential credential, int idCase);
        List<Assignee> GetTaskAssignees(ICredential credential, int idCase, int idTask, string idActivity, string idAdhocTask, bool preview);
        List<Assignee> GetCaseAssignees(ICredential credential, int idCase, bool preview);
        WorkItems GetCurrentWorkItems(ICredential credential, int idCase, bool onlyRunningAsyncWorkItems, bool onlyUserWorkItems, bool eventAsTasks, bool mobileDevice, int fromTask, long fromWorkItemId, bool loadCompleteSubprocessesInfo, bool isAutoTesting);
        WorkItems GetCurrentWorkItems(ICredential credential, Guid guidCase, bool onlyRunningAsyncWorkItems, bool onlyUserWorkItems, bool eventAsTasks, bool mobileDevice, int fromTask, long fromWorkItemId);
        CAsynchExecutionDTO GetAsynchExecutionState(int idCase, long idAsynchWorkitem);
        WorkItems AddNewCase(ICredential credential, int idWfClass, int priority, string caseData, int idOrganization);
        Dictionary<string, bool> ReassignCases(ICredential credential, string users, string roles, string skills, string locations);
        Dictionary<string, bool> ReassignCases(ICredential credential, Dictionary<long, int> caseWorkitems, int idNewUser, bool onlyCurrent);
        ActivityResponse TakeOwnership(ICredential credential, int idCase, long idWorkitem);
        object TaskOptions(ICredential credential, int idCase, long idWorkitem);
        ActivityResponse ReleaseActivity(ICredential credential, int idCase, long idWorkitem);
        CaseActivityLogPageInfo GetCaseActivityLog(ICredential credential, int idCase, int page, int pageSize);
        CaseActivityDetailLogPageInfo GetCaseActivityDetailLog(ICredential credential, int idCase, long idWorkItemFrom, int page, int pageSize);
        CaseEntityLogPageInfo GetCaseEntityLog(ICredential credential, int idCase, int page, int pageSize);
        CaseEntityDetailLogPageInfo GetCaseEntityDetailLog(ICredential credential, int idCase, int idEntity, string userFullName, string attribDisplayName, int page, int pageSize);
        CaseUserLogPageInfo GetCaseUserLog(ICredential credential, int idCase, int page, int pageSize);
        CaseUserDetailLogPageInfo GetCaseUserDetailLog(ICredential credential, int idCase, int idUser, string entDisplayName, string attribDisplayName, int page, int pageSize);
        CaseAdminLogPageInfo GetCaseAdminLog(ICredential credential, int idCase, int page, int pageSize);
        FormsRenderVersion GetCaseFormsRenderVersion(ICredential credential, int idCase);
        FormsRenderVersion GetCaseFormsRenderVersion(ICredential credential, Guid guidCase);
        void CancelCasesByBlocks(ICredential credential, string idProcess, string reason);
        Dictionary<int, bool> AbortCases(ICredential credential, List<int> cases, string reason);
        bool UserCanCancelCase(ICredential credential, long idWorkItem);
        bool HasAccessToCase(ICredential credential, int idCase);
        bool HasAccessToCase(ICredential credential, string caseNumber);
        AsynchronousActivityData GetAsyncActivities(ICredential credential, int page, int pageSize);
        AsynchronousActivityData GetAsyncActivitiesByTask(ICredential credential, int page, int pageSize);
        CAsynchExecutionDTO getAsynchExecution(int idCase, long idWorkitem);
        Tuple<List<AsynchWiretry>, PaginationInfo> getAsynchExecutionLog(ICredential credential, int idCase, long idWorkitem, long idAsynchWorkitem, PaginationInfo paginationInfo);
        bool RetryNow(ICredential credential, int idCase, long idWorkitem, long idAsynchWorkitem);
        bool EnableAsynchExecutions(int idWfClass, int idTask);
        bool EnableMultipleAsynchExecution(string cases);
        AsynchronousRpaJobData GetAsyncRpaJobs(ICredential credential, int page, int pageSize);
        AsynchronousRpaJobData GetAsyncRpaJobsByTask(ICredential credential, int page, int pageSize);
        Dictionary<string, IJobSchedule> GetAsyncRpaJobScheduler(ICredential credential, int jobId);
        Dictionary<string, IJobStep> GetAsyncRpaJobSteps(ICredential credential, int jobId);
        DataTable GetAsyncRpaJobLogs(ICredential credential, int jobId);
        bool UpdateAsyncRpaJob(ICredential credential, JobInfo jobInfo);
        bool EnableAsyncRpaJobsByTask(int idWfClass, int idTask, DateTime runTime);
        bool EnableMultipleAsyncRpaJob(ICredential credential, string jobs);
        Dictionary<string, object> RetryRPAJob(long idJob);
        Dictionary<string, bool> SupportedLogsTypes();
        bool SaveAsynchWorkItemOffLine(int idWfClass, string caseCreationContext, int idWorkflow);
        List<transitionLog> TransitionLogByCase(int idCase, int idWorkflow);
        process Workitems(ICredential credential, int idCase, int idWorkflow, long idParentWorkItem);
        process Workitems(ICredential credential, Guid guidCase, int idWorkflow, long idParentWorkItem);
        List<usersAssignees> GetTrailUsers(int idCase, Guid guidTask);
        KeyValuePair<string, bool> ShareActivty(long idWorkItem);
    }

    /// <summary>An asynchronous execution (a workitem of an asynchronous task) kept in memory.</summary>
    public partial class AsynchExecutionRecord
    {
        public long Id { get; set; }
        public int IdCase { get; set; }
        public long IdWorkitem { get; set; }
        public int IdTask { get; set; }
        public int IdWfClass { get; set; }
        public string State { get; set; } = "Error";
        public string LastException { get; set; }
        public int Retries { get; set; }
        public bool Enabled { get; set; }
        public DateTime Created { get; set; } = DateTime.Now;
        public DateTime LastProcess { get; set; } = DateTime.Now;
        public List<AsynchWiretry> Log { get; } = new List<AsynchWiretry>();
    }

    /// <summary>An RPA job of a case kept in memory, with its schedules, steps and log.</summary>
    public partial class RpaJobRecord
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int IdCase { get; set; }
        public long IdWorkitem { get; set; }
        public int IdTask { get; set; }
        public int IdWfClass { get; set; }
        public bool Enabled { get; set; }
        public DateTime Created { get; set; } = DateTime.Now;
        public DateTime LastProcess { get; set; } = DateTime.Now;
        public DateTime NextRunTime { get; set; } = DateTime.Now;
        public string Type { get; set; } = "RPA";
        public List<Tuple<DateTime, string, string>> Log { get; } = new List<Tuple<DateTime, string, string>>();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CaseHandlerFacade : ICaseHandlerFacade
    {
        private static readonly object _asyncLock = new object();
        private static readonly List<AsynchExecutionRecord> _asynch = LoadAsynch();
        private static readonly List<RpaJobRecord> _rpaJobs = LoadRpaJobs();

        /// <summary>seed.json "asynchExecutions": {id, case, workitem, state, error, retries}.</summary>
        private static List<AsynchExecutionRecord> LoadAsynch()
        {
            return Stubs.SeedData.Array("asynchExecutions").OfType<JObject>().Select(o =>
            {
                var wi = Stubs.ProcessEngine.FindWorkItem((long?)o["workitem"] ?? 0);
                var rec = wi != null ? Stubs.ProcessEngine.FindCase(wi.CaseId) : null;
                var a = new AsynchExecutionRecord
                {
                    Id = (long?)o["id"] ?? 0,
                    IdCase = (int?)o["case"] ?? wi?.CaseId ?? 0,
                    IdWorkitem = wi?.Id ?? 0,
                    IdTask = wi?.TaskId ?? 0,
                    IdWfClass = rec?.ProcessId ?? 0,
                    State = (string)o["state"] ?? "Error",
                    LastException = (string)o["error"],
                    Retries = (int?)o["retries"] ?? 0,
                    Created = wi?.EntryDate ?? DateTime.Now,
                    LastProcess = wi?.EntryDate.AddMinutes(5) ?? DateTime.Now
                };
                for (var i = 1; i <= a.Retries; i++)
                {
                    a.Log.Add(new AsynchWiretry { IdAsynchWIRetry = i, IdAsynchWorkitem = a.Id, AwrMessage = a.LastException, AwrRetryDate = a.Created.AddMinutes(i) });
                }
                return a;
            }).ToList();
        }

        /// <summary>seed.json "rpaJobs": {id, name, case, workitem, enabled}.</summary>
        private static List<RpaJobRecord> LoadRpaJobs()
        {
            return Stubs.SeedData.Array("rpaJobs").OfType<JObject>().Select(o =>
            {
                var wi = Stubs.ProcessEngine.FindWorkItem((long?)o["workitem"] ?? 0);
                var rec = wi != null ? Stubs.ProcessEngine.FindCase(wi.CaseId) : null;
                var job = new RpaJobRecord
                {
                    Id = (int?)o["id"] ?? 0,
                    Name = (string)o["name"],
                    IdCase = (int?)o["case"] ?? wi?.CaseId ?? 0,
                    IdWorkitem = wi?.Id ?? 0,
                    IdTask = wi?.TaskId ?? 0,
                    IdWfClass = rec?.ProcessId ?? 0,
                    Enabled = (bool?)o["enabled"] ?? false,
                    Created = wi?.EntryDate ?? DateTime.Now,
                    LastProcess = wi?.EntryDate.AddMinutes(10) ?? DateTime.Now,
                    NextRunTime = wi?.EntryDate.AddHours(1) ?? DateTime.Now
                };
                job.Log.Add(Tuple.Create(job.LastProcess, "Failed", (string)o["error"] ?? "The bot did not finish."));
                return job;
            }).ToList();
        }
        private static readonly HashSet<int> _cancelledByBlocks = new HashSet<int>();

        #region helpers

        private static bool IsAdmin(ICredential credential)
        {
            return credential != null && Stubs.ProcessEngine.UserHasRole(credential.UserId, "Admin");
        }

        private static Stubs.CaseRecord CaseOf(Guid guidCase)
        {
            return Stubs.ProcessEngine.FindCase(guidCase) ?? throw new KeyNotFoundException("The case " + guidCase + " does not exist.");
        }

        private static string UserName(int id) => Stubs.Users.FindById(id)?.Login;

        private static string FullName(int id) => Stubs.Users.FindById(id)?.FullName;

        private static string TaskName(int idTask) => Stubs.ProcessEngine.FindTask(idTask)?.DisplayName ?? "";

        private static T Page<T, TRow>(IEnumerable<TRow> rows, int page, int pageSize) where T : CaseLogPageInfo<TRow>, new()
        {
            var all = rows.ToList();
            var pag = new PaginationInfo(page, pageSize, all.Count);
            return new T { PagInfo = pag, Data = all.Skip(pag.Skip).Take(pag.PageSize).ToList() };
        }

        private static Tuple<List<TRow>, PaginationInfo> Page<TRow>(IEnumerable<TRow> rows, int page, int pageSize)
        {
            var all = rows.ToList();
            var pag = new PaginationInfo(page, pageSize, all.Count);
            return Tuple.Create(all.Skip(pag.Skip).Take(pag.PageSize).ToList(), pag);
        }

        private static WorkItemInfo WorkItemInfoOf(Stubs.WorkItemRecord wi, int userId)
        {
            var task = Stubs.ProcessEngine.FindTask(wi.TaskId);
            var estimated = wi.EntryDate.AddMinutes(task?.Duration ?? 0);
            return new WorkItemInfo
            {
                AssignToCurrentUser = wi.AssigneeId == userId,
                EstimatedSolutionDate = estimated,
                IsEvent = false,
                AllowReleaseActivity = wi.Taken && wi.AssigneeId == userId,
                IdTask = wi.TaskId,
                CurrentState = wi.Status,
                ColorState = estimated < DateTime.Now ? "Red" : "Green",
                TskHelpUrl = "",
                TskDescription = task?.Description,
                IdWorkitem = wi.Id,
                IdCase = wi.CaseId,
                AllowsReassign = true,
                EntryDateWorkItem = wi.EntryDate,
                GuidWorkItem = wi.Guid,
                CanShareActivity = false,
                IsShared = wi.Shared
            };
        }

        private static CaseSummary SummaryOf(Stubs.CaseRecord rec, ICredential credential, bool onlyUserWorkItems)
        {
            var process = Stubs.ProcessEngine.FindProcess(rec.ProcessId);
            var parent = rec.ParentCaseId > 0 ? Stubs.ProcessEngine.FindCase(rec.ParentCaseId) : null;
            var creator = Stubs.Users.FindById(rec.CreatorId);
            var userId = credential?.UserId ?? 0;
            var pending = rec.Pending.Where(w => !onlyUserWorkItems || w.AssigneeId == userId).ToList();
            var estimated = rec.Pending.Select(w => (DateTime?)w.EntryDate.AddMinutes(Stubs.ProcessEngine.FindTask(w.TaskId)?.Duration ?? 0)).Max();
            return new CaseSummary
            {
                IdCase = rec.Id,
                CaseNumber = rec.RadNumber,
                Process = process?.DisplayName,
                ProcessPath = process != null ? "Sales/" + process.DisplayName : "",
                CreationDate = rec.Created,
                EstimatedSolutionDate = estimated,
                SolutionDate = rec.Closed,
                IsOpen = rec.IsOpen,
                IdParentCase = rec.ParentCaseId,
                IdWorkflowParentCase = parent?.WorkflowId ?? 0,
                RadNumberParentCase = parent?.RadNumber ?? "",
                ParentDisplayName = parent != null ? Stubs.ProcessEngine.FindProcess(parent.ProcessId)?.DisplayName : "",
                CanAccesToParentProcess = parent != null && (Stubs.ProcessEngine.IsParticipant(parent, userId) || IsAdmin(credential)),
                AbortReason = rec.AbortReason ?? "",
                IsAborted = rec.IsAborted,
                CountEvents = rec.IsOpen ? Stubs.CaseViews.ProcessEvents(rec.ProcessId).Count : 0,
                CountSubProcesses = Stubs.ProcessEngine.Cases().Count(c => c.ParentCaseId == rec.Id),
                CountAssigness = rec.Pending.Select(w => w.AssigneeId).Where(a => a > 0).Distinct().Count(),
                CurrentState = pending.Select(w => WorkItemInfoOf(w, userId)).ToList(),
                HelpUrl = "",
                CaseDescription = process?.DisplayName + " " + rec.RadNumber,
                CreatedBy = new CreatedBy { Id = rec.CreatorId, UserName = creator?.Login, Name = creator?.FullName },
                IsClosed = !rec.IsOpen,
                IdWorkFlow = rec.WorkflowId,
                HasAccessToCase = credential == null ? (bool?)null : (Stubs.ProcessEngine.IsParticipant(rec, userId) || IsAdmin(credential)),
                hasDiscussionsOrComment = Stubs.CaseResourceStore.HasAny(rec.Id)
            };
        }

        private static WorkItems WorkItemsOf(Stubs.CaseRecord rec, ICredential credential, bool onlyUserWorkItems, int fromTask, long fromWorkItemId)
        {
            var userId = credential?.UserId ?? 0;
            var pending = rec.Pending.Where(w => !onlyUserWorkItems || w.AssigneeId == userId)
                .Where(w => fromTask <= 0 || w.TaskId == fromTask)
                .Where(w => fromWorkItemId <= 0 || w.Id >= fromWorkItemId)
                .ToList();
            var subprocesses = Stubs.ProcessEngine.Cases().Where(c => c.ParentCaseId == rec.Id && c.IsOpen).ToList();
            var result = new WorkItems
            {
                Credential = credential,
                CurrentWorkItems = pending.Select(w => new CWorkItemFlat(w)).ToList(),
                IdCase = rec.Id,
                IdWorkFlow = rec.WorkflowId,
                IdWFClass = rec.ProcessId,
                RadNumber = rec.RadNumber,
                HasGlobalForm = false,
                FormsRenderVersion = 2,
                IdCaseForGlobalForm = rec.Id,
                MsgTask = rec.IsOpen ? (pending.Count == 0 ? "There are no activities of the case for you." : "") : "The case is " + rec.Status.ToLowerInvariant() + ".",
                CurrentUserIsCurrentAsignee = rec.Pending.Any(w => w.AssigneeId == userId),
                CanWorkOnThisTask = pending.Any(w => w.AssigneeId == userId),
                TotalAssigneesCount = rec.Pending.Select(w => w.AssigneeId).Where(a => a > 0).Distinct().Count(),
                OpenSubProc = new CaseSubprocesses
                {
                    IdCase = rec.Id,
                    SubProcess = subprocesses.Select(c => new SubprocessInfo { IdCase = c.Id, DisplayName = Stubs.ProcessEngine.FindProcess(c.ProcessId)?.DisplayName, RadNumber = c.RadNumber, IsOpen = c.IsOpen }).ToList()
                }
            };
            return result;
        }

        private static ActivityResponse Response(Stubs.WorkItemRecord wi, string message)
        {
            return new ActivityResponse
            {
                Success = true,
                Message = message,
                IdCase = wi.CaseId,
                IdWorkitem = wi.Id,
                AssignedUser = Stubs.Users.FindById(wi.AssigneeId)?.Guid ?? Guid.Empty
            };
        }

        private static Stubs.WorkItemRecord WorkItemOfCase(int idCase, long idWorkitem)
        {
            var wi = Stubs.ProcessEngine.FindWorkItem(idWorkitem);
            if (wi == null || wi.CaseId != idCase) throw new KeyNotFoundException("The workitem " + idWorkitem + " does not belong to the case " + idCase + ".");
            return wi;
        }

        #endregion

        public CaseSummary GetCaseSummary(ICredential credential, int idCase, bool onlyUserWorkItems, bool eventAsTasks, bool mobileDevice, bool isAutoTesting)
        {
            PrireNor.Web.Interfaces.AdhocProcesses.LiveProcessCase liveCase;
            if (PrireNor.Web.Interfaces.AdhocProcesses.LiveProcessState.Cases.TryGetValue(idCase, out liveCase))
            {
                var summary = LiveSummaryOf(liveCase, credential);
                var rec = Stubs.ProcessEngine.FindCase(idCase);
                if (rec != null) summary.CurrentState = SummaryOf(rec, credential, onlyUserWorkItems).CurrentState;
                return summary;
            }
            return SummaryOf(Stubs.ProcessEngine.GetCase(idCase), credential, onlyUserWorkItems);
        }

        /// <summary>The summary of a case of a live (ad hoc) process, which the live-process state keeps.</summary>
        private static CaseSummary LiveSummaryOf(PrireNor.Web.Interfaces.AdhocProcesses.LiveProcessCase liveCase, ICredential credential)
        {
            Prirenor.Metadata.Process.AdHoc.AdhocProcess process;
            PrireNor.Web.Interfaces.AdhocProcesses.LiveProcessState.Processes.TryGetValue(liveCase.ProcessId, out process);
            var creator = Stubs.Users.FindById(liveCase.Creator);
            var isOpen = !string.Equals(liveCase.Status, "Closed", StringComparison.OrdinalIgnoreCase);
            return new CaseSummary
            {
                IdCase = liveCase.IdCase,
                CaseNumber = liveCase.IdCase.ToString(),
                Process = process?.DisplayName,
                ProcessPath = process?.DisplayName ?? "",
                CreationDate = liveCase.Created,
                SolutionDate = liveCase.Closed,
                IsOpen = isOpen,
                IsClosed = !isOpen,
                RadNumberParentCase = "",
                ParentDisplayName = "",
                AbortReason = "",
                HelpUrl = "",
                CaseDescription = process?.DisplayName + " " + liveCase.IdCase,
                CreatedBy = new CreatedBy { Id = liveCase.Creator, UserName = creator?.Login, Name = creator?.FullName },
                IsAdhocProcess = true,
                IdAdhocProcess = liveCase.ProcessId,
                HasAccessToCase = credential == null ? (bool?)null : (liveCase.Creator == credential.UserId || IsAdmin(credential))
            };
        }

        public CaseSummary GetCaseSummary(ICredential credential, Guid guidCase, bool onlyUserWorkItems, bool eventAsTasks, bool mobileDevice, bool isAutoTesting)
        {
            return SummaryOf(CaseOf(guidCase), credential, onlyUserWorkItems);
        }

        /// <summary>The tasks the case went through and is at (one per workitem).</summary>
        public CaseTasks GetCaseTasks(ICredential credential, int idCase)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            return new CaseTasks
            {
                IdCase = rec.Id,
                Tasks = rec.WorkItems.Select(w => new TaskInfo { IdTask = w.TaskId, DisplayName = TaskName(w.TaskId), IdWorkitem = w.Id }).ToList()
            };
        }

        public CaseEvents GetCaseEvents(ICredential credential, int idCase, bool isAutoTesting)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            var current = rec.Pending.FirstOrDefault();
            return new CaseEvents
            {
                IdCase = rec.Id,
                Workflow = rec.WorkflowId,
                Events = rec.IsOpen
                    ? Stubs.CaseViews.ProcessEvents(rec.ProcessId).Select(e => new EventInfo { IdTask = e.Item1, DisplayName = e.Item3, IdWorkitem = current?.Id ?? 0, IdCase = rec.Id }).ToList()
                    : new List<EventInfo>()
            };
        }

        public CaseSubprocesses GetCaseSubprocesses(ICredential credential, int idCase)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            var parent = rec.ParentCaseId > 0 ? Stubs.ProcessEngine.FindCase(rec.ParentCaseId) : null;
            return new CaseSubprocesses
            {
                IdCase = rec.Id,
                SubProcess = Stubs.ProcessEngine.Cases().Where(c => c.ParentCaseId == rec.Id)
                    .Select(c => new SubprocessInfo
                    {
                        IdCase = c.Id,
                        DisplayName = Stubs.ProcessEngine.FindProcess(c.ProcessId)?.DisplayName,
                        RadNumber = c.RadNumber,
                        IsOpen = c.IsOpen,
                        CustomizedFields = new List<string> { "Created" },
                        CustomizedData = new List<object> { c.Created },
                        CustomizedDataTypes = new List<object> { "DateTime" }
                    }).ToList(),
                ParentProcess = parent == null ? null : new SubprocessInfo { IdCase = parent.Id, DisplayName = Stubs.ProcessEngine.FindProcess(parent.ProcessId)?.DisplayName, RadNumber = parent.RadNumber, IsOpen = parent.IsOpen }
            };
        }

        private static Assignee AssigneeOf(Stubs.WorkItemRecord w, ICredential credential)
        {
            return new Assignee
            {
                IdUser = w.AssigneeId,
                FullName = FullName(w.AssigneeId),
                UserName = UserName(w.AssigneeId),
                IdWorkitem = w.Id,
                TaskName = TaskName(w.TaskId),
                IdTask = w.TaskId,
                IsEvent = false,
                IsDelegator = false
            };
        }

        public List<Assignee> GetTaskAssignees(ICredential credential, int idCase, int idTask, string idActivity, string idAdhocTask, bool preview)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            return rec.Pending.Where(w => w.TaskId == idTask && w.AssigneeId > 0).Select(w => AssigneeOf(w, credential)).ToList();
        }

        public List<Assignee> GetCaseAssignees(ICredential credential, int idCase, bool preview)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            var list = rec.Pending.Where(w => w.AssigneeId > 0).Select(w => AssigneeOf(w, credential)).ToList();
            return preview ? list.Take(3).ToList() : list;
        }

        public WorkItems GetCurrentWorkItems(ICredential credential, int idCase, bool onlyRunningAsyncWorkItems, bool onlyUserWorkItems, bool eventAsTasks, bool mobileDevice, int fromTask, long fromWorkItemId, bool loadCompleteSubprocessesInfo, bool isAutoTesting)
        {
            return WorkItemsOf(Stubs.ProcessEngine.GetCase(idCase), credential, onlyUserWorkItems, fromTask, fromWorkItemId);
        }

        public WorkItems GetCurrentWorkItems(ICredential credential, Guid guidCase, bool onlyRunningAsyncWorkItems, bool onlyUserWorkItems, bool eventAsTasks, bool mobileDevice, int fromTask, long fromWorkItemId)
        {
            return WorkItemsOf(CaseOf(guidCase), credential, onlyUserWorkItems, fromTask, fromWorkItemId);
        }

        private static CAsynchExecutionDTO Dto(AsynchExecutionRecord a)
        {
            var rec = Stubs.ProcessEngine.FindCase(a.IdCase);
            return new CAsynchExecutionDTO
            {
                IdCase = a.IdCase,
                IdTask = a.IdTask,
                WfClassDisplayName = rec != null ? Stubs.ProcessEngine.FindProcess(rec.ProcessId)?.DisplayName : null,
                IdWorkitem = a.IdWorkitem,
                RadicationNumber = rec?.RadNumber,
                TaskDisplayName = TaskName(a.IdTask),
                LastException = a.LastException,
                State = a.State
            };
        }

        /// <summary>The asynchronous execution of the workitem (none of the seed tasks is asynchronous, so
        /// a workitem reports that it has no asynchronous execution pending).</summary>
        public CAsynchExecutionDTO GetAsynchExecutionState(int idCase, long idAsynchWorkitem)
        {
            lock (_asyncLock)
            {
                var a = _asynch.FirstOrDefault(x => x.Id == idAsynchWorkitem || (idAsynchWorkitem <= 0 && x.IdCase == idCase));
                if (a != null) return Dto(a);
            }
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            var wi = rec.Pending.FirstOrDefault();
            return new CAsynchExecutionDTO
            {
                IdCase = rec.Id,
                IdTask = wi?.TaskId ?? 0,
                IdWorkitem = wi?.Id ?? 0,
                WfClassDisplayName = Stubs.ProcessEngine.FindProcess(rec.ProcessId)?.DisplayName,
                RadicationNumber = rec.RadNumber,
                TaskDisplayName = wi != null ? TaskName(wi.TaskId) : "",
                State = "NoAsynchExecution"
            };
        }

        public CAsynchExecutionDTO getAsynchExecution(int idCase, long idWorkitem)
        {
            lock (_asyncLock)
            {
                var a = _asynch.FirstOrDefault(x => x.IdCase == idCase && x.IdWorkitem == idWorkitem);
                if (a != null) return Dto(a);
            }
            var wi = WorkItemOfCase(idCase, idWorkitem);
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            return new CAsynchExecutionDTO
            {
                IdCase = idCase,
                IdTask = wi.TaskId,
                IdWorkitem = wi.Id,
                WfClassDisplayName = Stubs.ProcessEngine.FindProcess(rec.ProcessId)?.DisplayName,
                RadicationNumber = rec.RadNumber,
                TaskDisplayName = TaskName(wi.TaskId),
                State = "NoAsynchExecution"
            };
        }

        /// <summary>Creates a case of the process for the user (the case data is kept with the case).</summary>
        public WorkItems AddNewCase(ICredential credential, int idWfClass, int priority, string caseData, int idOrganization)
        {
            var rec = Stubs.ProcessEngine.StartCase(idWfClass, credential.UserId, 0, null, priority, caseData, idOrganization);
            return WorkItemsOf(rec, credential, true, -1, -1);
        }

        /// <summary>Reassigns the pending workitems of the users given ({"users":[{"idUser":..,"idNewUser":..}]}
        /// or [{"idUser":..,"idNewUser":..}]): each user's workitems go to the new user.</summary>
        public Dictionary<string, bool> ReassignCases(ICredential credential, string users, string roles, string skills, string locations)
        {
            var result = new Dictionary<string, bool>();
            var token = JToken.Parse(string.IsNullOrWhiteSpace(users) ? "[]" : users);
            var items = token is JObject o ? (o["users"] as JArray ?? new JArray()) : (JArray)token;
            foreach (var item in items.OfType<JObject>())
            {
                var from = (int?)item["idUser"] ?? -1;
                var to = (int?)item["idNewUser"] ?? (int?)item["idTargetUser"] ?? -1;
                foreach (var rec in Stubs.ProcessEngine.Cases().Where(c => c.IsOpen))
                {
                    foreach (var wi in rec.Pending.Where(w => w.AssigneeId == from).ToList())
                    {
                        try
                        {
                            Stubs.ProcessEngine.Reassign(wi.Id, to, credential.UserId);
                            result[rec.Id.ToString()] = true;
                        }
                        catch (Exception)
                        {
                            result[rec.Id.ToString()] = false;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>Reassigns each workitem (key) of its case (value) to the new user.</summary>
        public Dictionary<string, bool> ReassignCases(ICredential credential, Dictionary<long, int> caseWorkitems, int idNewUser, bool onlyCurrent)
        {
            var result = new Dictionary<string, bool>();
            foreach (var pair in caseWorkitems)
            {
                var ok = false;
                try
                {
                    var wi = WorkItemOfCase(pair.Value, pair.Key);
                    if (!onlyCurrent || wi.AssigneeId == credential.UserId || IsAdmin(credential))
                    {
                        Stubs.ProcessEngine.Reassign(wi.Id, idNewUser, credential.UserId);
                        ok = true;
                    }
                }
                catch (Exception)
                {
                    ok = false;
                }
                result[pair.Value.ToString()] = ok;
            }
            return result;
        }

        public ActivityResponse TakeOwnership(ICredential credential, int idCase, long idWorkitem)
        {
            var wi = WorkItemOfCase(idCase, idWorkitem);
            var task = Stubs.ProcessEngine.FindTask(wi.TaskId);
            if (wi.Taken && wi.AssigneeId != credential.UserId)
            {
                return new ActivityResponse { Success = false, Message = "The activity was taken by " + FullName(wi.AssigneeId) + ".", IdCase = idCase, IdWorkitem = idWorkitem, AssignedUser = Stubs.Users.FindById(wi.AssigneeId)?.Guid ?? Guid.Empty };
            }
            if (wi.AssigneeId != credential.UserId && !Stubs.ProcessEngine.UserHasRole(credential.UserId, task?.Role))
            {
                return new ActivityResponse { Success = false, Message = "You may not work on this activity.", IdCase = idCase, IdWorkitem = idWorkitem, AssignedUser = Stubs.Users.FindById(wi.AssigneeId)?.Guid ?? Guid.Empty };
            }
            return Response(Stubs.ProcessEngine.Take(idWorkitem, credential.UserId), "The activity was taken.");
        }

        public object TaskOptions(ICredential credential, int idCase, long idWorkitem)
        {
            var wi = WorkItemOfCase(idCase, idWorkitem);
            var mine = wi.AssigneeId == credential.UserId;
            return new
            {
                idCase,
                idWorkItem = idWorkitem,
                idTask = wi.TaskId,
                canTakeOwnership = wi.IsPending && !(wi.Taken && mine),
                canReleaseActivity = wi.IsPending && wi.Taken && mine,
                canReassign = wi.IsPending && (mine || IsAdmin(credential)),
                canShareActivity = false,
                isShared = wi.Shared
            };
        }

        public ActivityResponse ReleaseActivity(ICredential credential, int idCase, long idWorkitem)
        {
            var wi = WorkItemOfCase(idCase, idWorkitem);
            if (!wi.Taken || wi.AssigneeId != credential.UserId)
            {
                return new ActivityResponse { Success = false, Message = "The activity was not taken by you.", IdCase = idCase, IdWorkitem = idWorkitem, AssignedUser = Stubs.Users.FindById(wi.AssigneeId)?.Guid ?? Guid.Empty };
            }
            return Response(Stubs.ProcessEngine.Release(idWorkitem, credential.UserId), "The activity was released.");
        }

        public CaseActivityLogPageInfo GetCaseActivityLog(ICredential credential, int idCase, int page, int pageSize)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            return Page<CaseActivityLogPageInfo, CaseActivityLogVO>(rec.Log.Select(l => new CaseActivityLogVO
            {
                HasDetails = l.WorkItemId > 0,
                IdWorkitemFrom = l.WorkItemId,
                HeaderLogTaskFrom = l.TaskFromId > 0 ? TaskName(l.TaskFromId) : "",
                HeaderLogTaskTo = l.TaskToId > 0 ? TaskName(l.TaskToId) : "",
                HeaderLogUser = FullName(l.UserId),
                HeaderLogEntryDate = l.Date
            }), page, pageSize);
        }

        public CaseActivityDetailLogPageInfo GetCaseActivityDetailLog(ICredential credential, int idCase, long idWorkItemFrom, int page, int pageSize)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            var process = Stubs.ProcessEngine.FindProcess(rec.ProcessId);
            var entityName = EntityName(process?.EntityGuid ?? Guid.Empty);
            return Page<CaseActivityDetailLogPageInfo, CaseActivityDetailLogVO>(rec.Log.Where(l => l.WorkItemId == idWorkItemFrom)
                .SelectMany(l => rec.Mapping.Select(m => new CaseActivityDetailLogVO { EntityName = entityName, AttribName = m.Key, Value = Convert.ToString(m.Value), DateEntry = l.Date })), page, pageSize);
        }

        private static string EntityName(Guid entityGuid)
        {
            var entity = Stubs.SeedData.Array("entities").FirstOrDefault(e => (string)e["guid"] == entityGuid.ToString());
            return (string)entity?["displayName"] ?? (string)entity?["name"] ?? "";
        }

        private static int EntityId(Guid entityGuid)
        {
            var entity = Stubs.SeedData.Array("entities").FirstOrDefault(e => (string)e["guid"] == entityGuid.ToString());
            return (int?)entity?["id"] ?? 0;
        }

        public CaseEntityLogPageInfo GetCaseEntityLog(ICredential credential, int idCase, int page, int pageSize)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            var process = Stubs.ProcessEngine.FindProcess(rec.ProcessId);
            var rows = new List<EntityLogInfo>();
            if (process != null && process.EntityGuid != Guid.Empty)
            {
                rows.Add(new EntityLogInfo { HasDetails = rec.Mapping.Count > 0, IdEntity = EntityId(process.EntityGuid), EntityDisplayName = EntityName(process.EntityGuid) });
            }
            return Page<CaseEntityLogPageInfo, EntityLogInfo>(rows, page, pageSize);
        }

        public CaseEntityDetailLogPageInfo GetCaseEntityDetailLog(ICredential credential, int idCase, int idEntity, string userFullName, string attribDisplayName, int page, int pageSize)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            var creator = FullName(rec.CreatorId);
            var first = rec.WorkItems.FirstOrDefault();
            return Page<CaseEntityDetailLogPageInfo, EntityDetailLogInfo>(rec.Mapping
                .Where(m => string.IsNullOrEmpty(attribDisplayName) || m.Key.IndexOf(attribDisplayName, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(m => string.IsNullOrEmpty(userFullName) || (creator ?? "").IndexOf(userFullName, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(m => new EntityDetailLogInfo { AttribDisplayName = m.Key, AlNewValue = Convert.ToString(m.Value), TskDisplayName = first != null ? TaskName(first.TaskId) : "", FullName = creator, PosName = "", EntryDate = rec.Created }), page, pageSize);
        }

        public CaseUserLogPageInfo GetCaseUserLog(ICredential credential, int idCase, int page, int pageSize)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            var ids = rec.Log.Select(l => l.UserId).Concat(rec.WorkItems.Where(w => !w.IsPending && w.AssigneeId > 0).Select(w => w.AssigneeId)).Distinct();
            return Page<CaseUserLogPageInfo, UserLogInfo>(ids.Select(id => Stubs.Users.FindById(id)).Where(u => u != null)
                .Select(u => new UserLogInfo { HasDetails = true, IdUser = u.Id, FullName = u.FullName, FullUserName = u.DomainAndLogin, Position = string.Join(", ", u.Roles) }), page, pageSize);
        }

        public CaseUserDetailLogPageInfo GetCaseUserDetailLog(ICredential credential, int idCase, int idUser, string entDisplayName, string attribDisplayName, int page, int pageSize)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            return Page<CaseUserDetailLogPageInfo, UserLogDetailInfo>(rec.Log.Where(l => l.UserId == idUser)
                .Select(l => new UserLogDetailInfo { EntDisplayName = "Case", AttribDisplayName = l.Operation, AlNewValue = l.Detail ?? (l.TaskToId > 0 ? TaskName(l.TaskToId) : ""), TskDisplayName = l.TaskFromId > 0 ? TaskName(l.TaskFromId) : "", EntryDate = l.Date })
                .Where(r => string.IsNullOrEmpty(attribDisplayName) || r.AttribDisplayName.IndexOf(attribDisplayName, StringComparison.OrdinalIgnoreCase) >= 0), page, pageSize);
        }

        public CaseAdminLogPageInfo GetCaseAdminLog(ICredential credential, int idCase, int page, int pageSize)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            return Page<CaseAdminLogPageInfo, AdminLogInfo>(rec.Log.Where(l => l.Operation == "Reassign" || l.Operation == "Abort" || l.Operation == "Invalidate")
                .Select(l => new AdminLogInfo { IdOperation = l.Operation, Administrator = FullName(l.UserId), Task = l.TaskFromId > 0 ? TaskName(l.TaskFromId) : "", Aditional = l.Detail ?? "", DateEntry = l.Date }), page, pageSize);
        }

        public FormsRenderVersion GetCaseFormsRenderVersion(ICredential credential, int idCase)
        {
            return new FormsRenderVersion { IdCase = Stubs.ProcessEngine.GetCase(idCase).Id, RenderVersion = 2 };
        }

        public FormsRenderVersion GetCaseFormsRenderVersion(ICredential credential, Guid guidCase)
        {
            return new FormsRenderVersion { IdCase = CaseOf(guidCase).Id, RenderVersion = 2 };
        }

        /// <summary>Aborts every open case of the process (idProcess: the process id), as an invalidation.</summary>
        public void CancelCasesByBlocks(ICredential credential, string idProcess, string reason)
        {
            int processId;
            if (!int.TryParse(idProcess, out processId)) return;
            foreach (var rec in Stubs.ProcessEngine.Cases().Where(c => c.ProcessId == processId && c.IsOpen))
            {
                Stubs.ProcessEngine.Abort(rec.Id, credential.UserId, string.IsNullOrEmpty(reason) ? "Invalidated" : reason);
                lock (_asyncLock) { _cancelledByBlocks.Add(rec.Id); }
            }
        }

        public Dictionary<int, bool> AbortCases(ICredential credential, List<int> cases, string reason)
        {
            var result = new Dictionary<int, bool>();
            foreach (var id in cases)
            {
                try
                {
                    Stubs.ProcessEngine.Abort(id, credential.UserId, reason);
                    result[id] = true;
                }
                catch (Exception)
                {
                    result[id] = false;
                }
            }
            return result;
        }

        /// <summary>The assignee of the workitem, an administrator or the case's creator may cancel it.</summary>
        public bool UserCanCancelCase(ICredential credential, long idWorkItem)
        {
            var wi = Stubs.ProcessEngine.FindWorkItem(idWorkItem);
            if (wi == null) return false;
            var rec = Stubs.ProcessEngine.GetCase(wi.CaseId);
            return wi.AssigneeId == credential.UserId || rec.CreatorId == credential.UserId || IsAdmin(credential);
        }

        public bool HasAccessToCase(ICredential credential, int idCase)
        {
            var rec = Stubs.ProcessEngine.FindCase(idCase);
            return rec != null && credential != null && (Stubs.ProcessEngine.IsParticipant(rec, credential.UserId) || IsAdmin(credential));
        }

        public bool HasAccessToCase(ICredential credential, string caseNumber)
        {
            int id;
            var rec = Stubs.ProcessEngine.FindCaseByRadNumber(caseNumber) ?? (int.TryParse(caseNumber, out id) ? Stubs.ProcessEngine.FindCase(id) : null);
            return rec != null && HasAccessToCase(credential, rec.Id);
        }

        private static AsynchronousActivity Activity(AsynchExecutionRecord a)
        {
            var rec = Stubs.ProcessEngine.FindCase(a.IdCase);
            var process = rec != null ? Stubs.ProcessEngine.FindProcess(rec.ProcessId) : null;
            var task = Stubs.ProcessEngine.FindTask(a.IdTask);
            return new AsynchronousActivity
            {
                AsynchWorkItem = a.Id,
                RadNumber = rec?.RadNumber,
                Case = a.IdCase,
                WorkItem = a.IdWorkitem,
                TskDisplayName = task?.DisplayName,
                WfClsDisplayName = process?.DisplayName,
                TskName = task?.Name,
                AwCurrentRetries = a.Retries,
                CreationDate = a.Created,
                LastProcessDate = a.LastProcess,
                WfClass = a.IdWfClass,
                Application = process?.ApplicationId ?? 0,
                Task = a.IdTask,
                Count = 1
            };
        }

        /// <summary>The asynchronous executions in error (none unless an asynchronous task fails).</summary>
        public AsynchronousActivityData GetAsyncActivities(ICredential credential, int page, int pageSize)
        {
            List<AsynchronousActivity> all;
            lock (_asyncLock) { all = _asynch.Where(a => a.State == "Error").Select(Activity).ToList(); }
            var paged = Page(all, page, pageSize);
            return new AsynchronousActivityData { Data = paged.Item1, PagInfo = paged.Item2, Headers = new List<ColumnsData> { new ColumnsData { DisplayName = "Case", Type = "int" }, new ColumnsData { DisplayName = "Task", Type = "string" } } };
        }

        public AsynchronousActivityData GetAsyncActivitiesByTask(ICredential credential, int page, int pageSize)
        {
            List<AsynchronousActivity> all;
            lock (_asyncLock)
            {
                all = _asynch.Where(a => a.State == "Error").GroupBy(a => new { a.IdWfClass, a.IdTask })
                    .Select(g => { var act = Activity(g.First()); act.Count = g.Count(); return act; }).ToList();
            }
            var paged = Page(all, page, pageSize);
            return new AsynchronousActivityData { Data = paged.Item1, PagInfo = paged.Item2 };
        }

        public Tuple<List<AsynchWiretry>, PaginationInfo> getAsynchExecutionLog(ICredential credential, int idCase, long idWorkitem, long idAsynchWorkitem, PaginationInfo paginationInfo)
        {
            List<AsynchWiretry> all;
            lock (_asyncLock)
            {
                all = _asynch.Where(a => (idAsynchWorkitem <= 0 || a.Id == idAsynchWorkitem) && (idCase <= 0 || a.IdCase == idCase) && (idWorkitem <= 0 || a.IdWorkitem == idWorkitem))
                    .SelectMany(a => a.Log).ToList();
            }
            var pag = paginationInfo ?? new PaginationInfo();
            return Page(all, pag.ActualPage, pag.PageSize);
        }

        public bool RetryNow(ICredential credential, int idCase, long idWorkitem, long idAsynchWorkitem)
        {
            lock (_asyncLock)
            {
                var a = _asynch.FirstOrDefault(x => x.Id == idAsynchWorkitem || (x.IdCase == idCase && x.IdWorkitem == idWorkitem));
                if (a == null) return false;
                a.Retries++;
                a.LastProcess = DateTime.Now;
                a.Log.Add(new AsynchWiretry { IdAsynchWIRetry = a.Log.Count + 1, IdAsynchWorkitem = a.Id, AwrMessage = "Retry requested by " + credential.UserName, AwrRetryDate = DateTime.Now });
                return true;
            }
        }

        public bool EnableAsynchExecutions(int idWfClass, int idTask)
        {
            lock (_asyncLock)
            {
                var list = _asynch.Where(a => a.IdWfClass == idWfClass && a.IdTask == idTask).ToList();
                list.ForEach(a => { a.Enabled = true; a.State = "Pending"; });
                return list.Count > 0;
            }
        }

        /// <summary>Enables the executions of the cases given ({"cases":[{"idCase":..}]}).</summary>
        public bool EnableMultipleAsynchExecution(string cases)
        {
            var ids = CaseIds(cases);
            lock (_asyncLock)
            {
                var list = _asynch.Where(a => ids.Contains(a.IdCase)).ToList();
                list.ForEach(a => { a.Enabled = true; a.State = "Pending"; });
                return list.Count > 0;
            }
        }

        private static HashSet<int> CaseIds(string cases)
        {
            var ids = new HashSet<int>();
            if (string.IsNullOrWhiteSpace(cases)) return ids;
            var token = JToken.Parse(cases);
            var items = token is JObject o ? (o["cases"] as JArray ?? new JArray()) : (JArray)token;
            foreach (var item in items)
            {
                var id = item is JObject jo ? (int?)jo["idCase"] ?? (int?)jo["id"] : (int?)item;
                if (id.HasValue) ids.Add(id.Value);
            }
            return ids;
        }

        private static AsynchronousRpaJob Job(RpaJobRecord j)
        {
            var rec = Stubs.ProcessEngine.FindCase(j.IdCase);
            return new AsynchronousRpaJob
            {
                Id = j.Id,
                Name = j.Name,
                Case = j.IdCase,
                WorkItem = j.IdWorkitem,
                CreationDate = j.Created,
                Enabled = j.Enabled,
                RadNumber = rec?.RadNumber,
                TaskName = TaskName(j.IdTask),
                ProcessName = Stubs.ProcessEngine.FindProcess(j.IdWfClass)?.DisplayName,
                LastProccessDate = j.LastProcess,
                Type = j.Type,
                IdWfClass = j.IdWfClass,
                IdTask = j.IdTask,
                Count = 1,
                NextRunTime = j.NextRunTime
            };
        }

        public AsynchronousRpaJobData GetAsyncRpaJobs(ICredential credential, int page, int pageSize)
        {
            List<AsynchronousRpaJob> all;
            lock (_asyncLock) { all = _rpaJobs.Select(Job).ToList(); }
            var paged = Page(all, page, pageSize);
            return new AsynchronousRpaJobData { Data = paged.Item1, PagInfo = paged.Item2 };
        }

        public AsynchronousRpaJobData GetAsyncRpaJobsByTask(ICredential credential, int page, int pageSize)
        {
            List<AsynchronousRpaJob> all;
            lock (_asyncLock)
            {
                all = _rpaJobs.GroupBy(j => new { j.IdWfClass, j.IdTask }).Select(g => { var job = Job(g.First()); job.Count = g.Count(); return job; }).ToList();
            }
            var paged = Page(all, page, pageSize);
            return new AsynchronousRpaJobData { Data = paged.Item1, PagInfo = paged.Item2 };
        }

        private static RpaJobRecord JobOf(int jobId)
        {
            lock (_asyncLock) { return _rpaJobs.FirstOrDefault(j => j.Id == jobId) ?? throw new KeyNotFoundException("The job " + jobId + " does not exist."); }
        }

        public Dictionary<string, IJobSchedule> GetAsyncRpaJobScheduler(ICredential credential, int jobId)
        {
            var job = JobOf(jobId);
            return new Dictionary<string, IJobSchedule> { ["1"] = new JobSchedule { Id = 1, Name = job.Name, Recurring = false, Occurs = "Once", StartDate = job.NextRunTime, ScheduleType = "OneTime" } };
        }

        public Dictionary<string, IJobStep> GetAsyncRpaJobSteps(ICredential credential, int jobId)
        {
            var job = JobOf(jobId);
            return new Dictionary<string, IJobStep> { ["1"] = new JobStep { Id = 1, Name = job.Name, Description = "Runs the bot of task " + TaskName(job.IdTask), Code = "RPA" } };
        }

        public DataTable GetAsyncRpaJobLogs(ICredential credential, int jobId)
        {
            var job = JobOf(jobId);
            var table = new DataTable("JobLog");
            table.Columns.Add("idJobLog", typeof(int));
            table.Columns.Add("jobExecutionDate", typeof(DateTime));
            table.Columns.Add("jobExecutionResult", typeof(string));
            table.Columns.Add("jobExecutionMessage", typeof(string));
            var i = 0;
            lock (_asyncLock)
            {
                foreach (var entry in job.Log) table.Rows.Add(++i, entry.Item1, entry.Item2, entry.Item3);
            }
            return table;
        }

        public bool UpdateAsyncRpaJob(ICredential credential, JobInfo jobInfo)
        {
            lock (_asyncLock)
            {
                var job = _rpaJobs.FirstOrDefault(j => j.Id == jobInfo.Id);
                if (job == null) return false;
                job.Enabled = jobInfo.Enabled;
                job.NextRunTime = jobInfo.NextRunTime;
                job.Log.Add(Tuple.Create(DateTime.Now, "Updated", "Updated by " + credential.UserName));
                return true;
            }
        }

        public bool EnableAsyncRpaJobsByTask(int idWfClass, int idTask, DateTime runTime)
        {
            lock (_asyncLock)
            {
                var list = _rpaJobs.Where(j => j.IdWfClass == idWfClass && j.IdTask == idTask).ToList();
                list.ForEach(j => { j.Enabled = true; j.NextRunTime = runTime; });
                return list.Count > 0;
            }
        }

        /// <summary>Enables the jobs given ({"jobs":[{"id":..}]} or [ids]).</summary>
        public bool EnableMultipleAsyncRpaJob(ICredential credential, string jobs)
        {
            var ids = new HashSet<int>();
            if (!string.IsNullOrWhiteSpace(jobs))
            {
                var token = JToken.Parse(jobs);
                var items = token is JObject o ? (o["jobs"] as JArray ?? new JArray()) : (JArray)token;
                foreach (var item in items)
                {
                    var id = item is JObject jo ? (int?)jo["id"] : (int?)item;
                    if (id.HasValue) ids.Add(id.Value);
                }
            }
            lock (_asyncLock)
            {
                var list = _rpaJobs.Where(j => ids.Contains(j.Id)).ToList();
                list.ForEach(j => j.Enabled = true);
                return list.Count > 0;
            }
        }

        public Dictionary<string, object> RetryRPAJob(long idJob)
        {
            lock (_asyncLock)
            {
                var job = _rpaJobs.FirstOrDefault(j => j.Id == idJob);
                if (job == null) return new Dictionary<string, object> { ["result"] = false, ["rpaMessage"] = "The job " + idJob + " does not exist." };
                job.Enabled = true;
                job.NextRunTime = DateTime.Now;
                job.Log.Add(Tuple.Create(DateTime.Now, "Retry", "Retry requested"));
                return new Dictionary<string, object> { ["result"] = true, ["rpaMessage"] = null };
            }
        }

        public Dictionary<string, bool> SupportedLogsTypes()
        {
            return new Dictionary<string, bool> { ["ActivityLog"] = true, ["EntityLog"] = true, ["UserLog"] = true, ["AdminLog"] = true, ["RpaLog"] = true };
        }

        /// <summary>Keeps an offline-worked activity as an asynchronous execution to run (the case context given).</summary>
        public bool SaveAsynchWorkItemOffLine(int idWfClass, string caseCreationContext, int idWorkflow)
        {
            var rec = Stubs.ProcessEngine.FindCase(idWorkflow);
            if (rec == null || rec.ProcessId != idWfClass) return false;
            var wi = rec.Pending.FirstOrDefault();
            if (wi == null) return false;
            lock (_asyncLock)
            {
                _asynch.Add(new AsynchExecutionRecord { Id = _asynch.Count + 1, IdCase = rec.Id, IdWorkitem = wi.Id, IdTask = wi.TaskId, IdWfClass = idWfClass, State = "Pending", Enabled = true, LastException = caseCreationContext });
            }
            return true;
        }

        public List<transitionLog> TransitionLogByCase(int idCase, int idWorkflow)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            return rec.Log.Where(l => l.TaskFromId > 0 || l.TaskToId > 0).Select(l => new transitionLog
            {
                idWorkItemFrom = l.WorkItemId,
                idWorkItemTo = rec.WorkItems.Where(w => w.TaskId == l.TaskToId && w.Id >= l.WorkItemId).Select(w => w.Id).FirstOrDefault(),
                idTaskFrom = l.TaskFromId,
                idTaskTo = l.TaskToId,
                taskFrom = l.TaskFromId > 0 ? TaskName(l.TaskFromId) : "",
                taskTo = l.TaskToId > 0 ? TaskName(l.TaskToId) : "",
                user = FullName(l.UserId),
                operation = l.Operation,
                date = l.Date
            }).ToList();
        }

        private static usersAssignees UserAssignee(int id)
        {
            var user = Stubs.Users.FindById(id);
            return new usersAssignees { idUser = id, userName = user?.Login, userDomain = user?.Domain, fullName = user?.FullName, posDisplayName = user != null ? string.Join(", ", user.Roles) : "", areaDisplayName = user != null ? string.Join(", ", user.Groups) : "", locDisplayName = "" };
        }

        private static process ProcessOf(Stubs.CaseRecord rec, long idParentWorkItem)
        {
            var proc = Stubs.ProcessEngine.FindProcess(rec.ProcessId);
            return new process
            {
                idProcess = rec.ProcessId,
                idWorkFlow = rec.WorkflowId,
                subProcessType = rec.ParentCaseId > 0 ? "SubProcess" : "Process",
                radicationNumber = rec.RadNumber,
                currentCase = rec.Id,
                nameProcess = proc?.DisplayName,
                parentCase = rec.ParentCaseId,
                pathWorkItems = rec.WorkItems.Where(w => idParentWorkItem <= 0 || w.Id > idParentWorkItem).Select(w =>
                {
                    var task = Stubs.ProcessEngine.FindTask(w.TaskId);
                    return new pathWorkItem
                    {
                        idWorkitem = w.Id,
                        idTask = w.TaskId,
                        idTaskType = 1,
                        nameTask = task?.DisplayName,
                        guidTask = task?.Guid ?? Guid.Empty,
                        wiClosed = !w.IsPending,
                        wiState = w.Status,
                        wiEntryDate = w.EntryDate.ToString("yyyy-MM-ddTHH:mm:ss"),
                        wiEstimatedSolutionDate = w.EntryDate.AddMinutes(task?.Duration ?? 0).ToString("yyyy-MM-ddTHH:mm:ss"),
                        usersAssignees = w.AssigneeId > 0 ? new List<usersAssignees> { UserAssignee(w.AssigneeId) } : new List<usersAssignees>()
                    };
                }).ToList()
            };
        }

        public process Workitems(ICredential credential, int idCase, int idWorkflow, long idParentWorkItem)
        {
            return ProcessOf(Stubs.ProcessEngine.GetCase(idCase), idParentWorkItem);
        }

        public process Workitems(ICredential credential, Guid guidCase, int idWorkflow, long idParentWorkItem)
        {
            return ProcessOf(CaseOf(guidCase), idParentWorkItem);
        }

        /// <summary>The users that had workitems of the task (by guid) in the case.</summary>
        public List<usersAssignees> GetTrailUsers(int idCase, Guid guidTask)
        {
            var rec = Stubs.ProcessEngine.GetCase(idCase);
            var task = Stubs.ProcessEngine.FindTask(guidTask);
            return rec.WorkItems.Where(w => task == null || w.TaskId == task.Id).Select(w => w.AssigneeId).Where(a => a > 0).Distinct().Select(UserAssignee).ToList();
        }

        /// <summary>Switches the sharing of the activity; answers {"isShared": new state}.</summary>
        public KeyValuePair<string, bool> ShareActivty(long idWorkItem)
        {
            lock (Stubs.ProcessEngine.Lock)
            {
                var wi = Stubs.ProcessEngine.FindWorkItem(idWorkItem) ?? throw new KeyNotFoundException("The workitem " + idWorkItem + " does not exist.");
                wi.Shared = !wi.Shared;
                return new KeyValuePair<string, bool>("isShared", wi.Shared);
            }
        }
    }
}
