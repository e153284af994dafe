// Stand-in for the missing product library PrireNor.Web.Interfaces.BL: the case state manager (a
// case's events and people, the user's case lists, the offline tasks) over the in-memory process
// engine (Stubs.ProcessEngine).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrireNor.Defs;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Process.Models;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.BL
{
    /// <summary>What a case list asks for: page, order, filters, the kind of list and the task state.</summary>
    public partial class CaseStateParamsVO
    {
        public CaseStateParamsVO(PaginationInf pagination, string orderField, string filters, string orderType, bool calculateFilters,
            int idWorkflow, int idCase, EnumCaseStateType caseStateType, string taskState, bool mobileDevice, bool onlyFavorites)
        {
            Pagination = pagination ?? new PaginationInf();
            OrderField = orderField;
            Filters = filters;
            OrderType = orderType;
            CalculateFilters = calculateFilters;
            IdWorkflow = idWorkflow;
            IdCase = idCase;
            CaseStateType = caseStateType;
            TaskState = taskState;
            MobileDevice = mobileDevice;
            OnlyFavorites = onlyFavorites;
        }

        public PaginationInf Pagination { get; set; }
        public string OrderField { get; set; }
        public string Filters { get; set; }
        public string OrderType { get; set; }
        public bool CalculateFilters { get; set; }
        public int IdWorkflow { get; set; }
        public int IdCase { get; set; }
        public EnumCaseStateType CaseStateType { get; set; }
        public string TaskState { get; set; }
        public bool MobileDevice { get; set; }
        public bool OnlyFavorites { get; set; }
    }

    public partial interface ICaseStateManager
    {
        /// <summary>The events the user can trigger in the case (the process's events while it is open).</summary>
        List<CaseEventVO> GetEvents(ICredential credential, int caseId);

        /// <summary>The creator and the assignees of the case's workitems.</summary>
        AssigneesAndEventsVO GetUsers(ICredential credential, int caseId);

        /// <summary>The user's pending workitems of processes that can be worked offline, as JSON.</summary>
        string GetOfflineCasesAsJson(ICredential credential);

        /// <summary>A page of the user's case list (My activities / My pendings).</summary>
        CollectionsDataFiltered GetMyCaseData(ICredential credential, CaseStateParamsVO parameters);
    }

    /// <summary>The workflow engine's business facade.</summary>
    public partial interface IBLWFES
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class BLWFES : IBLWFES
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CaseStateManager : ICaseStateManager
    {
        /// <summary>The process's events (seed "events" of the process) while the case is open.</summary>
        public List<CaseEventVO> GetEvents(ICredential credential, int caseId)
        {
            var rec = Stubs.ProcessEngine.GetCase(caseId);
            if (!rec.IsOpen) return new List<CaseEventVO>();
            return Stubs.CaseViews.ProcessEvents(rec.ProcessId)
                .Select(e => new CaseEventVO { IdEvent = e.Item1, Name = e.Item2, DisplayName = e.Item3, IdCase = rec.Id })
                .ToList();
        }

        public AssigneesAndEventsVO GetUsers(ICredential credential, int caseId)
        {
            var rec = Stubs.ProcessEngine.GetCase(caseId);
            var creator = Stubs.Users.FindById(rec.CreatorId);
            var result = new AssigneesAndEventsVO
            {
                IdCase = rec.Id,
                CreatedBy = new CaseUserVO { IdUser = rec.CreatorId, UserName = creator?.Login, FullName = creator?.FullName },
                Events = GetEvents(credential, caseId)
            };
            foreach (var wi in rec.Pending.Where(w => w.AssigneeId > 0))
            {
                var user = Stubs.Users.FindById(wi.AssigneeId);
                var task = Stubs.ProcessEngine.FindTask(wi.TaskId);
                result.Assignees.Add(new CaseAssigneeVO
                {
                    IdUser = wi.AssigneeId,
                    UserName = user?.Login,
                    FullName = user?.FullName,
                    IdTask = wi.TaskId,
                    TaskDisplayName = task?.DisplayName,
                    IdWorkitem = wi.Id
                });
            }
            return result;
        }

        public string GetOfflineCasesAsJson(ICredential credential)
        {
            var items = Stubs.ProcessEngine.Cases().Where(c => c.IsOpen)
                .SelectMany(c => c.Pending.Where(w => w.AssigneeId == credential.UserId).Select(w => new { c, w }))
                .Select(x =>
                {
                    var process = Stubs.ProcessEngine.FindProcess(x.c.ProcessId);
                    var task = Stubs.ProcessEngine.FindTask(x.w.TaskId);
                    return new
                    {
                        idCase = x.c.Id,
                        radNumber = x.c.RadNumber,
                        idWorkItem = x.w.Id,
                        idTask = x.w.TaskId,
                        taskName = task?.DisplayName,
                        idWfClass = x.c.ProcessId,
                        processName = process?.DisplayName,
                        entryDate = x.w.EntryDate
                    };
                }).ToList();
            return JsonConvert.SerializeObject(new { cases = items });
        }

        public CollectionsDataFiltered GetMyCaseData(ICredential credential, CaseStateParamsVO parameters)
        {
            var userId = credential.UserId;
            var cases = Stubs.ProcessEngine.Cases().Where(c => c.IsOpen);
            if (parameters.CaseStateType == EnumCaseStateType.MyPendings)
            {
                cases = cases.Where(c => c.CreatorId == userId && c.Pending.All(w => w.AssigneeId != userId));
            }
            else if (parameters.CaseStateType == EnumCaseStateType.MyActivities)
            {
                cases = cases.Where(c => c.Pending.Any(w => w.AssigneeId == userId));
            }
            if (parameters.IdCase > 0) cases = cases.Where(c => c.Id == parameters.IdCase);
            if (parameters.IdWorkflow > 0) cases = cases.Where(c => c.WorkflowId == parameters.IdWorkflow);

            var rows = cases.OrderBy(c => c.Id).Select(c => Stubs.CaseViews.CaseRow(c, userId)).ToList();
            if (!string.IsNullOrEmpty(parameters.OrderField) && rows.Count > 0 && rows[0].ContainsKey(parameters.OrderField))
            {
                var desc = string.Equals(parameters.OrderType, "desc", StringComparison.OrdinalIgnoreCase);
                rows = (desc ? rows.OrderByDescending(r => Convert.ToString(r[parameters.OrderField])) : rows.OrderBy(r => Convert.ToString(r[parameters.OrderField]))).ToList();
            }
            var page = parameters.Pagination;
            return new CollectionsDataFiltered
            {
                Page = page.Page,
                PageSize = page.PageSize,
                TotalRecords = rows.Count,
                Rows = rows.Skip((page.Page - 1) * page.PageSize).Take(page.PageSize).ToList()
            };
        }
    }
}

namespace PrireNor.Web.Interfaces.BL
{
    using System;
    using Prirenor.Injection.Attributes;

    /// <summary>Server/client date conversion by the user's time zone.</summary>
    public partial interface IGlobalization
    {
        /// <summary>The server's local date expressed in the time zone (TimeZoneInfo id); unchanged when the zone is empty or unknown.</summary>
        DateTime ServerDateToClientDateWithCulture(DateTime serverDate, string timeZone);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class Globalization : IGlobalization
    {
        public DateTime ServerDateToClientDateWithCulture(DateTime serverDate, string timeZone)
        {
            if (string.IsNullOrEmpty(timeZone))
            {
                return serverDate;
            }
            try
            {
                var zone = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
                var local = serverDate.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(serverDate, DateTimeKind.Local) : serverDate;
                return TimeZoneInfo.ConvertTime(local, zone);
            }
            catch (TimeZoneNotFoundException)
            {
                return serverDate;
            }
            catch (InvalidTimeZoneException)
            {
                return serverDate;
            }
        }
    }
}

namespace PrireNor.Web.Interfaces.BL
{
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.Defs;
    using PrireNor.Web.Interfaces.Entities.Model;

    public partial interface ICaseStateManager
    {
        /// <summary>The cases whose process entity instance is one of the given ones: [{idCase, radNumber, guidEntity, surrogateKey, status}].</summary>
        List<object> GetCasesBySurrogatedKeys(List<EntityIds> ids, ICredential credential);
    }

    public partial class CaseStateManager
    {
        public List<object> GetCasesBySurrogatedKeys(List<EntityIds> ids, ICredential credential)
        {
            var wanted = ids ?? new List<EntityIds>();
            return Stubs.ProcessEngine.Cases()
                .Select(c => new { c, p = Stubs.ProcessEngine.FindProcess(c.ProcessId) })
                .Where(x => x.p != null && wanted.Any(i => i.GuidEntity == x.p.EntityGuid && i.SurrogateKey == x.c.SurrogateKey))
                .Select(x => (object)new { idCase = x.c.Id, radNumber = x.c.RadNumber, guidEntity = x.p.EntityGuid, surrogateKey = x.c.SurrogateKey, status = x.c.Status })
                .ToList();
        }
    }
}

namespace PrireNor.Web.Interfaces.BL
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using PrireNor.Defs;
    using PrireNor.WFES.Query;
    using PrireNor.Web.Interfaces.QueryEngine.Model;
    using PrireNor.Web.Interfaces.QueryEngine.Result;

    public partial interface ICaseStateManager
    {
        /// <summary>The cases (as {headers, rows, totalRecords} JSON) the filters select; startIndex is the page, endIndex the page size.</summary>
        string GetCasesAsJson(ICredential credential, string caseNumber, object processEntity = null, int? wfClassId = null, bool? getSubprocesses = null,
            int? stateId = null, string userName = null, int startIndex = 1, int endIndex = 0, string groupBy = null, bool totalRecordsNeeded = true, bool allUsers = false);

        /// <summary>The cases a query definition selects, as {headers, rows, totalRecords} JSON.</summary>
        string GetCasesAsJson(ICredential credential, QueryDefinition queryDefinition);

        /// <summary>The pending (or, with getAllStates, all) workitems, as {headers, rows, totalRecords} JSON.</summary>
        string GetActivitiesAsJson(ICredential credential, string radNumber, int? wfClassId, int? taskId, int? stateId, string groupBy,
            string userName = null, int startIndex = 1, int endIndex = 0, int? caseId = null, bool getAllStates = false);

        /// <summary>The cases (and their pending workitems) a query definition selects.</summary>
        QueryResultsHandler GetCases(ICredential credential, EQueryClass queryClass, QueryDefinition queryDefinition);
    }

    public partial class CaseStateManager
    {
        private static readonly string[] CaseHeaders = { "idcase", "guidwfclass", "caseclosed", "radnumber", "cascreationdate", "cassolutiondate", "wfclsdisplayname", "idcasestate" };

        private static readonly string[] ActivityHeaders = { "idcase", "idworkitem", "taskid", "taskstate", "currenttask", "currentuser", "currentfullname", "wiestimatedsolutiondate" };

        public string GetCasesAsJson(ICredential credential, string caseNumber, object processEntity = null, int? wfClassId = null, bool? getSubprocesses = null,
            int? stateId = null, string userName = null, int startIndex = 1, int endIndex = 0, string groupBy = null, bool totalRecordsNeeded = true, bool allUsers = false)
        {
            var cases = Stubs.ProcessEngine.Cases()
                .Where(c => string.IsNullOrEmpty(caseNumber) || c.RadNumber == caseNumber)
                .Where(c => wfClassId == null || c.ProcessId == wfClassId)
                .Where(c => allUsers || credential == null || Stubs.ProcessEngine.IsParticipant(c, credential.UserId))
                .ToList();
            return Json(CaseHeaders, cases.Select(CaseRow), startIndex, endIndex);
        }

        public string GetCasesAsJson(ICredential credential, QueryDefinition queryDefinition)
        {
            var ids = PrireNor.Web.Interfaces.QueryEngine.QueryFacade.CaseIds(queryDefinition, credential);
            var cases = Stubs.ProcessEngine.Cases().Where(c => ids.Contains(c.Id)).ToList();
            return Json(CaseHeaders, cases.Select(CaseRow), (int)Math.Ceiling(queryDefinition.Configuration.Page), queryDefinition.Configuration.PageSize);
        }

        public string GetActivitiesAsJson(ICredential credential, string radNumber, int? wfClassId, int? taskId, int? stateId, string groupBy,
            string userName = null, int startIndex = 1, int endIndex = 0, int? caseId = null, bool getAllStates = false)
        {
            var rows = new List<object[]>();
            foreach (var c in Stubs.ProcessEngine.Cases())
            {
                if ((caseId != null && c.Id != caseId) || (!string.IsNullOrEmpty(radNumber) && c.RadNumber != radNumber) || (wfClassId != null && c.ProcessId != wfClassId))
                {
                    continue;
                }

                foreach (var w in c.WorkItems.Where(w => getAllStates || w.IsPending))
                {
                    var task = Stubs.ProcessEngine.FindTask(w.TaskId);
                    if (task == null || (taskId != null && task.Id != taskId))
                    {
                        continue;
                    }

                    var user = Stubs.Users.FindById(w.AssigneeId);
                    rows.Add(new object[] { c.Id, w.Id, task.Id, w.Status, task.DisplayName, user?.Login, user?.FullName, w.EntryDate.AddMinutes(task.Duration) });
                }
            }

            return Json(ActivityHeaders, rows, startIndex, endIndex);
        }

        public QueryResultsHandler GetCases(ICredential credential, EQueryClass queryClass, QueryDefinition queryDefinition)
        {
            return new PrireNor.Web.Interfaces.QueryEngine.QueryFacade().ExecuteQuery(queryClass, queryDefinition, credential, PrireNor.WFES.Query.CultureInformation.InvariantCulture());
        }

        private static object[] CaseRow(Stubs.CaseRecord c)
        {
            var process = Stubs.ProcessEngine.FindProcess(c.ProcessId);
            // An open case gives its estimated solution date (creation plus the process's duration).
            var solution = c.Closed ?? c.Created.AddMinutes(process?.Duration ?? 1440);
            return new object[] { c.Id, process?.Guid.ToString() ?? string.Empty, c.IsOpen ? "0" : "1", c.RadNumber, c.Created, solution, process?.DisplayName, c.Status };
        }

        /// <summary>{headers: [{fieldName}], rows: [[...]], totalRecords}; page is 1-based, pageSize 0 gives every row.</summary>
        private static string Json(string[] headers, IEnumerable<object[]> rows, int page, int pageSize)
        {
            var all = rows.ToList();
            var selected = pageSize > 0 ? all.Skip(Math.Max(page - 1, 0) * pageSize).Take(pageSize) : all;
            var json = new JObject
            {
                ["headers"] = new JArray(headers.Select(h => new JObject { ["fieldName"] = h })),
                ["rows"] = new JArray(selected.Select(r => new JArray(r.Select(v => v == null ? JValue.CreateNull() : JToken.FromObject(v))))),
                ["totalRecords"] = all.Count
            };
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
