// Stand-in helper: the process engine's state (seed.json "processes" with their tasks and "cases"
// with their workitems), kept in memory for the life of the process. Starting a case creates it
// with its first workitem; taking, releasing, reassigning, advancing and aborting change it; the
// process-engine stand-ins (case facades, case state manager, process facades) read it back. It also
// runs the cases of the live processes started from it; these processes and cases are found by id, and
// listed only where asked for (the inbox), having no entity row.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public partial class TaskRecord
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public int ProcessId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Role { get; set; }
        public int? Next { get; set; }
        /// <summary>Configured duration, in minutes.</summary>
        public int Duration { get; set; } = 480;
        public string Description { get; set; } = "";
    }

    public partial class ProcessRecord
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int Version { get; set; }
        public int ApplicationId { get; set; }
        public Guid EntityGuid { get; set; }
        /// <summary>Configured duration of the workflow, in minutes.</summary>
        public int Duration { get; set; } = 1440;
        public List<TaskRecord> Tasks { get; set; } = new List<TaskRecord>();
        public TaskRecord FirstTask => Tasks.FirstOrDefault();
        /// <summary>A live process that the engine runs the cases of (found by id, not listed by Processes()).</summary>
        public bool IsLive { get; set; }
    }

    public partial class WorkItemRecord
    {
        public long Id { get; set; }
        public Guid Guid { get; set; }
        public int CaseId { get; set; }
        public int TaskId { get; set; }
        /// <summary>The user the workitem is assigned to (-1: nobody).</summary>
        public int AssigneeId { get; set; } = -1;
        /// <summary>Pending, Completed or Aborted.</summary>
        public string Status { get; set; } = "Pending";
        public DateTime EntryDate { get; set; } = DateTime.Now;
        public DateTime? SolutionDate { get; set; }
        /// <summary>True once a user has taken the activity for himself.</summary>
        public bool Taken { get; set; }
        public bool Shared { get; set; }
        public bool IsPending => Status == "Pending";
    }

    public partial class CaseLogRecord
    {
        public DateTime Date { get; set; } = DateTime.Now;
        public int UserId { get; set; }
        public string Operation { get; set; }
        public long WorkItemId { get; set; }
        public int TaskFromId { get; set; }
        public int TaskToId { get; set; }
        public string Detail { get; set; }
    }

    public partial class CaseRecord
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public int ProcessId { get; set; }
        public int CreatorId { get; set; }
        public DateTime Created { get; set; } = DateTime.Now;
        public DateTime? Closed { get; set; }
        /// <summary>Open, Closed or Aborted.</summary>
        public string Status { get; set; } = "Open";
        public int SurrogateKey { get; set; }
        public int ParentCaseId { get; set; }
        public string AbortReason { get; set; }
        public int Priority { get; set; } = 10;
        public int IdOrganization { get; set; } = -1;
        public string CaseData { get; set; }
        public Dictionary<string, object> Mapping { get; set; } = new Dictionary<string, object>();
        public List<WorkItemRecord> WorkItems { get; set; } = new List<WorkItemRecord>();
        public List<CaseLogRecord> Log { get; set; } = new List<CaseLogRecord>();
        public string RadNumber => Id.ToString();
        public bool IsOpen => Status == "Open";
        public bool IsAborted => Status == "Aborted";
        public IEnumerable<WorkItemRecord> Pending => WorkItems.Where(w => w.IsPending);
        /// <summary>The workflow (definition) of the case: its process has one workflow, of the same id.</summary>
        public int WorkflowId => ProcessId;
    }

    /// <summary>The process engine's processes, tasks, cases and workitems, in memory.</summary>
    public static partial class ProcessEngine
    {
        private static readonly object _lock = new object();
        private static List<ProcessRecord> _processes;
        private static List<CaseRecord> _cases;

        public static object Lock => _lock;

        /// <summary>A stable guid for a seed object that has none (kind + id).</summary>
        public static Guid StableGuid(string kind, long id)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(kind + ":" + id)));
            }
        }

        private static void EnsureLoaded()
        {
            if (_processes != null) return;
            var processes = new List<ProcessRecord>();
            foreach (var p in SeedData.Array("processes").OfType<JObject>())
            {
                var process = new ProcessRecord
                {
                    Id = (int?)p["id"] ?? 0,
                    Guid = Guid.TryParse((string)p["guid"], out var g) ? g : Guid.Empty,
                    Name = (string)p["name"],
                    DisplayName = (string)p["displayName"] ?? (string)p["name"],
                    Version = (int?)p["version"] ?? 1,
                    ApplicationId = (int?)p["application"] ?? 0,
                    EntityGuid = Guid.TryParse((string)p["entity"], out var e) ? e : Guid.Empty
                };
                if (process.Guid == Guid.Empty) process.Guid = StableGuid("process", process.Id);
                foreach (var t in (p["tasks"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var task = new TaskRecord
                    {
                        Id = (int?)t["id"] ?? 0,
                        ProcessId = process.Id,
                        Name = (string)t["name"],
                        DisplayName = (string)t["displayName"] ?? (string)t["name"],
                        Role = (string)t["role"],
                        Next = t["next"] == null || t["next"].Type == JTokenType.Null ? (int?)null : (int)t["next"]
                    };
                    task.Guid = Guid.TryParse((string)t["guid"], out var tg) ? tg : StableGuid("task", task.Id);
                    process.Tasks.Add(task);
                }
                processes.Add(process);
            }

            var cases = new List<CaseRecord>();
            foreach (var c in SeedData.Array("cases").OfType<JObject>())
            {
                var rec = new CaseRecord
                {
                    Id = (int?)c["id"] ?? 0,
                    ProcessId = (int?)c["process"] ?? 0,
                    CreatorId = (int?)c["creator"] ?? 0,
                    Created = (DateTime?)c["created"] ?? DateTime.Now,
                    Status = (string)c["status"] ?? "Open",
                    SurrogateKey = (int?)c["surrogateKey"] ?? 0,
                    ParentCaseId = (int?)c["parentCase"] ?? 0
                };
                rec.Guid = StableGuid("case", rec.Id);
                var entry = rec.Created;
                foreach (var w in (c["workitems"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var wi = new WorkItemRecord
                    {
                        Id = (long?)w["id"] ?? 0,
                        CaseId = rec.Id,
                        TaskId = (int?)w["task"] ?? 0,
                        AssigneeId = (int?)w["assignee"] ?? -1,
                        Status = (string)w["status"] ?? "Pending",
                        EntryDate = entry
                    };
                    wi.Guid = StableGuid("workitem", wi.Id);
                    if (!wi.IsPending) wi.SolutionDate = entry.AddHours(1);
                    entry = entry.AddHours(1);
                    rec.WorkItems.Add(wi);
                }
                rec.Log.Add(new CaseLogRecord { Date = rec.Created, UserId = rec.CreatorId, Operation = "Create", TaskToId = rec.WorkItems.Select(w => w.TaskId).FirstOrDefault() });
                cases.Add(rec);
            }
            _cases = cases;
            _processes = processes;
        }

        public static List<ProcessRecord> Processes()
        {
            lock (_lock) { EnsureLoaded(); return _processes.Where(p => !p.IsLive).ToList(); }
        }

        private static int _lastTaskId;

        /// <summary>Puts a live process into the engine so that its cases run here: its tasks (guid and
        /// display name) in their order, each leading to the next. Put again, it keeps its ids and takes
        /// the tasks it is given.</summary>
        public static ProcessRecord PutLiveProcess(Guid guid, string displayName, IList<Tuple<Guid, string>> tasks)
        {
            lock (_lock)
            {
                EnsureLoaded();
                var process = _processes.FirstOrDefault(p => p.Guid == guid && p.IsLive);
                if (process == null)
                {
                    process = new ProcessRecord { Id = _processes.Select(p => p.Id).DefaultIfEmpty(0).Max() + 1, Guid = guid, Name = guid.ToString("N"), Version = 1, IsLive = true };
                    _processes.Add(process);
                }
                process.DisplayName = displayName;
                _lastTaskId = Math.Max(_lastTaskId, _processes.SelectMany(p => p.Tasks).Select(t => t.Id).DefaultIfEmpty(0).Max());
                var known = process.Tasks;
                process.Tasks = new List<TaskRecord>();
                foreach (var task in tasks)
                {
                    var record = known.FirstOrDefault(t => t.Guid == task.Item1)
                                 ?? new TaskRecord { Id = ++_lastTaskId, Guid = task.Item1, ProcessId = process.Id };
                    record.Name = record.DisplayName = task.Item2;
                    process.Tasks.Add(record);
                }
                for (var i = 0; i < process.Tasks.Count; i++)
                {
                    process.Tasks[i].Next = i + 1 < process.Tasks.Count ? process.Tasks[i + 1].Id : (int?)null;
                }
                return process;
            }
        }

        public static ProcessRecord FindProcess(int id)
        {
            lock (_lock) { EnsureLoaded(); return _processes.FirstOrDefault(p => p.Id == id); }
        }

        public static ProcessRecord FindProcess(Guid guid)
        {
            lock (_lock) { EnsureLoaded(); return _processes.FirstOrDefault(p => p.Guid == guid); }
        }

        public static TaskRecord FindTask(int id)
        {
            lock (_lock) { EnsureLoaded(); return _processes.SelectMany(p => p.Tasks).FirstOrDefault(t => t.Id == id); }
        }

        public static TaskRecord FindTask(Guid guid)
        {
            lock (_lock) { EnsureLoaded(); return _processes.SelectMany(p => p.Tasks).FirstOrDefault(t => t.Guid == guid); }
        }

        /// <summary>The cases; those of live processes (which keep their data in the live-process state,
        /// not in an entity) only when asked for.</summary>
        public static List<CaseRecord> Cases(bool withLiveProcesses = false)
        {
            lock (_lock) { EnsureLoaded(); return _cases.Where(c => withLiveProcesses || !_processes.Any(p => p.Id == c.ProcessId && p.IsLive)).ToList(); }
        }

        public static CaseRecord FindCase(int id)
        {
            lock (_lock) { EnsureLoaded(); return _cases.FirstOrDefault(c => c.Id == id); }
        }

        public static CaseRecord FindCase(Guid guid)
        {
            lock (_lock) { EnsureLoaded(); return _cases.FirstOrDefault(c => c.Guid == guid); }
        }

        /// <summary>A case by its radication number (the case id as text here).</summary>
        public static CaseRecord FindCaseByRadNumber(string radNumber)
        {
            lock (_lock) { EnsureLoaded(); return _cases.FirstOrDefault(c => string.Equals(c.RadNumber, (radNumber ?? "").Trim(), StringComparison.OrdinalIgnoreCase)); }
        }

        public static WorkItemRecord FindWorkItem(long id)
        {
            lock (_lock) { EnsureLoaded(); return _cases.SelectMany(c => c.WorkItems).FirstOrDefault(w => w.Id == id); }
        }

        public static WorkItemRecord FindWorkItem(Guid guid)
        {
            lock (_lock) { EnsureLoaded(); return _cases.SelectMany(c => c.WorkItems).FirstOrDefault(w => w.Guid == guid); }
        }

        /// <summary>Throws KeyNotFoundException when the case does not exist.</summary>
        public static CaseRecord GetCase(int id)
        {
            return FindCase(id) ?? throw new KeyNotFoundException("The case " + id + " does not exist.");
        }

        public static ProcessRecord GetProcess(int id)
        {
            return FindProcess(id) ?? throw new KeyNotFoundException("The process " + id + " does not exist.");
        }

        public static ProcessRecord GetProcess(Guid guid)
        {
            return FindProcess(guid) ?? throw new KeyNotFoundException("The process " + guid + " does not exist.");
        }

        public static bool UserHasRole(int userId, string role)
        {
            var user = Users.FindById(userId);
            return user != null && (string.IsNullOrEmpty(role) || user.Roles.Any(r => string.Equals(r, role, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The user a new workitem of the task goes to: the preferred user when he holds the
        /// task's role, else the first active user who does, else the preferred user.</summary>
        public static int ChooseAssignee(TaskRecord task, int preferredUserId)
        {
            if (UserHasRole(preferredUserId, task.Role)) return preferredUserId;
            var user = Users.All().FirstOrDefault(u => u.Active && u.Roles.Any(r => string.Equals(r, task.Role, StringComparison.OrdinalIgnoreCase)));
            return user?.Id ?? preferredUserId;
        }

        private static int _reservedCaseId;

        /// <summary>The next free case id (also for cases kept outside this engine, such as live
        /// process cases, so that case ids never collide).</summary>
        public static int NextCaseId()
        {
            lock (_lock)
            {
                EnsureLoaded();
                _reservedCaseId = Math.Max(_reservedCaseId, _cases.Select(c => c.Id).DefaultIfEmpty(100).Max()) + 1;
                return _reservedCaseId;
            }
        }

        private static long NextWorkItemId()
        {
            var max = _cases.SelectMany(c => c.WorkItems).Select(w => w.Id).DefaultIfEmpty(1000).Max();
            return max + 1;
        }

        private static WorkItemRecord AddWorkItem(CaseRecord rec, TaskRecord task, int preferredUserId)
        {
            var wi = new WorkItemRecord
            {
                Id = NextWorkItemId(),
                CaseId = rec.Id,
                TaskId = task.Id,
                AssigneeId = ChooseAssignee(task, preferredUserId),
                EntryDate = DateTime.Now
            };
            wi.Guid = StableGuid("workitem", wi.Id);
            rec.WorkItems.Add(wi);
            return wi;
        }

        /// <summary>Creates a case of the process, with the workitem of its first task.</summary>
        public static CaseRecord StartCase(int processId, int creatorId, int parentCaseId = 0, IDictionary<string, object> mapping = null, int priority = 10, string caseData = null, int idOrganization = -1)
        {
            lock (_lock)
            {
                EnsureLoaded();
                var process = _processes.FirstOrDefault(p => p.Id == processId) ?? throw new KeyNotFoundException("The process " + processId + " does not exist.");
                if (parentCaseId > 0 && _cases.All(c => c.Id != parentCaseId))
                {
                    throw new KeyNotFoundException("The parent case " + parentCaseId + " does not exist.");
                }
                var rec = new CaseRecord
                {
                    Id = NextCaseId(),
                    ProcessId = process.Id,
                    CreatorId = creatorId,
                    Created = DateTime.Now,
                    ParentCaseId = parentCaseId,
                    Priority = priority,
                    CaseData = caseData,
                    IdOrganization = idOrganization
                };
                rec.Guid = StableGuid("case", rec.Id);
                if (mapping != null)
                {
                    foreach (var pair in mapping) rec.Mapping[pair.Key] = pair.Value;
                    int key;
                    rec.SurrogateKey = mapping.Values.Select(v => v is IConvertible && int.TryParse(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture), out key) ? key : 0).FirstOrDefault(k => k > 0);
                }
                _cases.Add(rec);
                var first = process.FirstTask;
                if (first != null)
                {
                    var wi = AddWorkItem(rec, first, creatorId);
                    rec.Log.Add(new CaseLogRecord { UserId = creatorId, Operation = "Create", WorkItemId = wi.Id, TaskToId = first.Id });
                }
                return rec;
            }
        }

        public static CaseRecord StartCase(Guid processGuid, int creatorId, int parentCaseId = 0, IDictionary<string, object> mapping = null)
        {
            return StartCase(GetProcess(processGuid).Id, creatorId, parentCaseId, mapping);
        }

        /// <summary>Completes a pending workitem and creates the workitem of the next task; the case
        /// closes after its last task.</summary>
        public static CaseRecord Advance(long workItemId, int userId)
        {
            lock (_lock)
            {
                EnsureLoaded();
                var rec = _cases.First(c => c.WorkItems.Any(w => w.Id == workItemId));
                var wi = rec.WorkItems.First(w => w.Id == workItemId);
                if (!wi.IsPending) throw new InvalidOperationException("The workitem " + workItemId + " is not pending.");
                wi.Status = "Completed";
                wi.SolutionDate = DateTime.Now;
                var task = FindTask(wi.TaskId);
                var next = task?.Next != null ? FindTask(task.Next.Value) : null;
                if (next != null)
                {
                    var nw = AddWorkItem(rec, next, userId);
                    rec.Log.Add(new CaseLogRecord { UserId = userId, Operation = "Advance", WorkItemId = wi.Id, TaskFromId = wi.TaskId, TaskToId = next.Id });
                }
                else if (!rec.Pending.Any())
                {
                    rec.Status = "Closed";
                    rec.Closed = DateTime.Now;
                    rec.Log.Add(new CaseLogRecord { UserId = userId, Operation = "Close", WorkItemId = wi.Id, TaskFromId = wi.TaskId });
                }
                return rec;
            }
        }

        /// <summary>The user takes the pending workitem for himself.</summary>
        public static WorkItemRecord Take(long workItemId, int userId)
        {
            lock (_lock)
            {
                var wi = FindWorkItem(workItemId) ?? throw new KeyNotFoundException("The workitem " + workItemId + " does not exist.");
                if (!wi.IsPending) throw new InvalidOperationException("The workitem " + workItemId + " is not pending.");
                wi.AssigneeId = userId;
                wi.Taken = true;
                GetCase(wi.CaseId).Log.Add(new CaseLogRecord { UserId = userId, Operation = "Take", WorkItemId = wi.Id, TaskFromId = wi.TaskId, TaskToId = wi.TaskId });
                return wi;
            }
        }

        /// <summary>The user gives back a workitem he had taken.</summary>
        public static WorkItemRecord Release(long workItemId, int userId)
        {
            lock (_lock)
            {
                var wi = FindWorkItem(workItemId) ?? throw new KeyNotFoundException("The workitem " + workItemId + " does not exist.");
                if (!wi.IsPending) throw new InvalidOperationException("The workitem " + workItemId + " is not pending.");
                wi.Taken = false;
                GetCase(wi.CaseId).Log.Add(new CaseLogRecord { UserId = userId, Operation = "Release", WorkItemId = wi.Id, TaskFromId = wi.TaskId, TaskToId = wi.TaskId });
                return wi;
            }
        }

        public static WorkItemRecord Reassign(long workItemId, int newUserId, int byUserId)
        {
            lock (_lock)
            {
                var wi = FindWorkItem(workItemId) ?? throw new KeyNotFoundException("The workitem " + workItemId + " does not exist.");
                if (Users.FindById(newUserId) == null) throw new KeyNotFoundException("The user " + newUserId + " does not exist.");
                if (!wi.IsPending) throw new InvalidOperationException("The workitem " + workItemId + " is not pending.");
                var from = wi.AssigneeId;
                wi.AssigneeId = newUserId;
                wi.Taken = false;
                GetCase(wi.CaseId).Log.Add(new CaseLogRecord { UserId = byUserId, Operation = "Reassign", WorkItemId = wi.Id, TaskFromId = wi.TaskId, TaskToId = wi.TaskId, Detail = from + "->" + newUserId });
                return wi;
            }
        }

        public static CaseRecord Abort(int caseId, int userId, string reason)
        {
            lock (_lock)
            {
                var rec = GetCase(caseId);
                if (!rec.IsOpen) throw new InvalidOperationException("The case " + caseId + " is not open.");
                rec.Status = "Aborted";
                rec.AbortReason = reason;
                rec.Closed = DateTime.Now;
                foreach (var wi in rec.Pending.ToList())
                {
                    wi.Status = "Aborted";
                    wi.SolutionDate = DateTime.Now;
                }
                rec.Log.Add(new CaseLogRecord { UserId = userId, Operation = "Abort", Detail = reason });
                return rec;
            }
        }

        /// <summary>True when the user created the case or has (had) a workitem of it.</summary>
        public static bool IsParticipant(CaseRecord rec, int userId)
        {
            return rec.CreatorId == userId || rec.WorkItems.Any(w => w.AssigneeId == userId);
        }
    }
}

namespace Stubs
{
    /// <summary>Views of the engine state that several stand-ins share (case rows, events).</summary>
    public static partial class CaseViews
    {
        /// <summary>The process's events (id, name, display name) from seed.json ("events" of the process).</summary>
        public static List<Tuple<int, string, string>> ProcessEvents(int processId)
        {
            var seed = SeedData.Array("processes").OfType<JObject>().FirstOrDefault(p => (int?)p["id"] == processId);
            return (seed?["events"] as JArray ?? new JArray()).OfType<JObject>()
                .Select(e => Tuple.Create((int?)e["id"] ?? 0, (string)e["name"], (string)e["displayName"] ?? (string)e["name"]))
                .ToList();
        }

        /// <summary>A case as a row of a case list (for the user: his pending workitem first).</summary>
        public static Dictionary<string, object> CaseRow(CaseRecord c, int userId)
        {
            var process = ProcessEngine.FindProcess(c.ProcessId);
            var wi = c.Pending.OrderBy(w => w.AssigneeId == userId ? 0 : 1).FirstOrDefault();
            var task = wi != null ? ProcessEngine.FindTask(wi.TaskId) : null;
            var creator = Users.FindById(c.CreatorId);
            return new Dictionary<string, object>
            {
                ["idCase"] = c.Id,
                ["radNumber"] = c.RadNumber,
                ["idWfClass"] = c.ProcessId,
                ["processName"] = process?.DisplayName,
                ["idWorkflow"] = c.WorkflowId,
                ["idWorkItem"] = wi?.Id ?? 0,
                ["idTask"] = wi?.TaskId ?? 0,
                ["taskName"] = task?.DisplayName,
                ["assignee"] = wi != null ? Users.FindById(wi.AssigneeId)?.FullName : null,
                ["creator"] = creator?.FullName,
                ["creationDate"] = c.Created.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                ["entryDate"] = wi?.EntryDate.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                ["status"] = c.Status
            };
        }
    }
}
