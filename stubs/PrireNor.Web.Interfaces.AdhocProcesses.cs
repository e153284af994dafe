// Stand-in for the missing product library PrireNor.Web.Interfaces.AdhocProcesses: the live-process
// services (processes, diagram, data schema, tasks, assignations, user groups, collaboration, access,
// case reports). They keep their state in memory, seeded from seed.json ("liveProcesses", "users",
// "groups"); the metadata objects (diagrams, forms, assignations) also go to the metadata repository
// so that IMetadataManager reads them back. A case started from a live process runs in the process
// engine (Stubs.ProcessEngine): it gets the workitem of the process's first task.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanguageExt;
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.Web.Interfaces.AdhocProcesses.Model;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Organization;
using Prirenor.Metadata.Process.AdHoc;
using Prirenor.Metadata.ProcessEngine.Assignations;
using Prirenor.Metadata.ProcessEngine.CaseNumbering;
using PrireNor.Organization.Users;

namespace PrireNor.Web.Interfaces.AdhocProcesses
{
    public enum LiveProcessAction
    {
        ModifyLiveProcessDiagram,
        ViewLiveProcess,
        DeleteLiveProcess,
        DataSchema
    }

    public partial interface ILiveProcessService
    {
        AdhocProcess CreateProcess(ICredential credential, string displayName);
        AdhocProcess CopyProcess(ICredential credential, Guid processId);
        Option<JObject> GetFormContent(ICredential credential, Guid taskId);
        AdhocProcess GetProcess(Guid processId);
        void UpdateProcess(ICredential credential, AdhocProcessVO process);
        IEnumerable<AdhocProcess> SearchProcesses(ICredential credential, AdhocPaginationInfo paginationInfo, string state, Guid? category);
        void MoveToDraft(ChangeStateVO state);
        void MoveToPilot(ChangeStateVO state);
        void MoveToPublished(ChangeStateVO state);
        void NewVersionOfProcess(ChangeStateVO state);
        List<Tuple<string, bool>> DeleteProcess(ICredential credential, Guid processId);
        /// <summary>Checks that the action may be done on the process and returns the process.</summary>
        AdhocProcess ValidateAction(ICredential credential, Guid processId, LiveProcessAction action);
        AdhocDataSchema GetAdhocDataSchema(Guid processId);
        bool IsWfUserEntity(Guid? entityId);
        AdhocAttibutesDependencesVO GetAttributeDependences(Guid processId, string attribute, AdhocDataSchema schema, AdhocDiagram diagram,
            List<Form> forms, IList<AdhocTask> tasks, List<Form> formsAdhocTasks, List<Assignations> assignationsAdhocTasks);
        void DisableToCreateCases(ICredential credential, Guid processId, bool disabled);
        AdhocAuthorization GetAuthorization(Guid processId);
        void SaveAuthorization(ICredential credential, Guid processId, AdhocAuthorization authorization);
    }

    public partial interface ILiveProcessDiagramService
    {
        void CreateOrUpdateDiagram(ICredential credential, AdhocProcessDiagramVO diagram);
        AdhocDiagram GetProcessDiagram(Guid processId);
    }

    public partial interface ILiveProcessDataSchemaService
    {
        AdhocDataSchema FindBy(Guid processId);
        void UpdateSchemaDataModel(Guid processId, AdhocDataSchema schema);
    }

    public partial interface ILiveProcessAssignationService
    {
        Assignations FindByIdTask(Guid taskId);
        void DeleteByTask(Guid taskId);
        void Update(AssignationVO assignation);
    }

    public partial interface ILiveProcessAssignationRepository
    {
        void CreateOrUpdateAdhocAssignation(Guid taskId, List<Precondition> preconditions, PerformersType? selectedPerformerType);
    }

    public partial interface ILiveProcessUserGroupService
    {
        UserGroup FindBy(Func<UserGroup, bool> predicate);
        IEnumerable<UserGroup> GetAll();
        Guid Create(AdhocUserGroupVO userGroup);
        void Update(AdhocUserGroupVO userGroup);
        void Delete(Guid groupId);
        IEnumerable<UserInfoGuidVO> GetLiveProcessUsersByUserGroup(Guid groupId, bool includeUserPicture, bool? includeDisabledUsers);
        void AddUserToGroup(Guid groupId, int userId, ICredential credential);
        void RemoveUserFromGroup(Guid groupId, int userId, ICredential credential);
    }

    public partial interface ILiveProcessTaskService
    {
        IList<AdhocTask> GetTasksByProcess(Guid processId);
        AdhocTask GetTask(Guid processId, Guid taskId);
        IEnumerable<AdhocTask> GetTasksByProcessThatContainsForm(Guid processId);
        void UpdateProcessTasks(Guid processId, Guid taskId, AdhocTaskVO task);
        void SaveExpressionInAdhocTask(AdhocTaskExpressionVO expression);
        Expression GetExpressionInSuccesorTask(Guid processId, Guid taskId, Guid successorId);
        void UpdateOrCreateAlarm(AdhocTaskAlarmVO alarm);
        void DeleteAlarm(Guid processId, Guid taskId);
        void UpdateOrCreateNotification(AdhocEmailDefinitionVO notification);
        Option<AdhocEmailDefinition> GetNotification(Guid taskId);
    }

    public partial interface ILiveProcessCollaborationService
    {
        AdhocCollaboration GetCollaborationOrDefault(ICredential credential, AdhocProcess process);
        bool IsOwnerOrAdmon(ICredential credential, AdhocProcess process);
        void SaveCollaboration(ICredential credential, AdhocProcess process, AdhocCollaboration collaboration);
        void DropProcessCollaborator(ICredential credential, AdhocProcess process);
        void SaveColaboratorsReports(ICredential credential, AdhocProcess process, AdhocCollaborationGuid collaboration);
    }

    public partial interface IAdhocUserService
    {
        IEnumerable<UserInfoGuidVO> GetUserInformationGuid(UserFilterVO filter);
    }

    public partial interface ILiveProcessCaseReportService
    {
        LiveCaseQueryResult SearchCases(ICredential credential, CasesRequest filters);
        LiveCasesExcel ExportCasesReport(ICredential credential, CasesRequest filters, bool closedCases);
        bool IsUserAllowedToGenerateReports(ICredential credential);
    }

    public partial interface ILiveProcessDefaultValueService
    {
        List<AdhocDefaultValueVO> GetDefaultValueList(string xpath, string value, ICredential credential, Guid guidEntity);
    }

    public partial interface ILiveProcessAttributeService
    {
        AttributeResponseVO ProcessAttributes(IList<AdhocDataSchemaProperty> properties);
    }

    /// <summary>A case of a live process (the live-process case report reads these).</summary>
    public partial class LiveProcessCase
    {
        public int IdCase { get; set; }
        public Guid ProcessId { get; set; }
        public int Creator { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Closed { get; set; }
        public string Status { get; set; }
        public string CurrentTask { get; set; }
        public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>The in-memory state of the live processes, seeded once from seed.json.</summary>
    public static partial class LiveProcessState
    {
        public static readonly Guid WfUserEntity = new Guid("35e453a0-755d-4171-80ed-f2618b092ede");

        private static readonly object Sync = new object();
        private static bool _seeded;

        internal static readonly ConcurrentDictionary<Guid, AdhocProcess> Processes = new ConcurrentDictionary<Guid, AdhocProcess>();
        internal static readonly ConcurrentDictionary<Guid, AdhocDataSchema> Schemas = new ConcurrentDictionary<Guid, AdhocDataSchema>();
        internal static readonly ConcurrentDictionary<Guid, AdhocDiagram> Diagrams = new ConcurrentDictionary<Guid, AdhocDiagram>();
        internal static readonly ConcurrentDictionary<Guid, AdhocTask> Tasks = new ConcurrentDictionary<Guid, AdhocTask>();
        internal static readonly ConcurrentDictionary<Guid, Assignations> Assignations = new ConcurrentDictionary<Guid, Assignations>();
        internal static readonly ConcurrentDictionary<Guid, AdhocEmailDefinition> Notifications = new ConcurrentDictionary<Guid, AdhocEmailDefinition>();
        internal static readonly ConcurrentDictionary<Guid, AdhocCollaboration> Collaborations = new ConcurrentDictionary<Guid, AdhocCollaboration>();
        internal static readonly ConcurrentDictionary<Guid, AdhocAuthorization> Authorizations = new ConcurrentDictionary<Guid, AdhocAuthorization>();
        internal static readonly ConcurrentDictionary<Guid, UserGroup> UserGroups = new ConcurrentDictionary<Guid, UserGroup>();
        internal static readonly ConcurrentDictionary<int, LiveProcessCase> Cases = new ConcurrentDictionary<int, LiveProcessCase>();

        /// <summary>Adds a case of a live process (for example when a case of one is started).</summary>
        public static void AddCase(LiveProcessCase liveCase)
        {
            EnsureSeeded();
            Cases[liveCase.IdCase] = liveCase;
        }

        public static IEnumerable<LiveProcessCase> AllCases()
        {
            EnsureSeeded();
            return Cases.Values.OrderBy(c => c.IdCase).ToList();
        }

        /// <summary>The live processes that cases can be started from (pilot or published, not disabled).</summary>
        public static List<AdhocProcess> PublishedProcesses()
        {
            EnsureSeeded();
            return Processes.Values.Where(p => !p.Disabled && (p.State == ProcessState.Published || p.State == ProcessState.Pilot))
                .OrderBy(p => p.DisplayName).ToList();
        }

        public static AdhocProcess FindProcess(Guid processId)
        {
            EnsureSeeded();
            Processes.TryGetValue(processId, out var process);
            return process;
        }

        internal static AdhocProcess RequireProcess(Guid processId)
        {
            var process = FindProcess(processId);
            if (process == null)
            {
                throw new KeyNotFoundException($"Live process {processId} does not exist.");
            }
            return process;
        }

        internal static void EnsureSeeded()
        {
            if (_seeded)
            {
                return;
            }
            lock (Sync)
            {
                if (_seeded)
                {
                    return;
                }
                foreach (var group in UserDirectory.Org("Group"))
                {
                    UserGroups[group.Guid] = new UserGroup
                    {
                        Id = group.Guid,
                        DisplayName = group.DisplayName,
                        Description = group.Name,
                        IsAdhoc = false,
                        Users = UserDirectory.Users.Where(u => u.Groups.Contains(group.Name, StringComparer.OrdinalIgnoreCase)).Select(u => u.Id).ToList()
                    };
                }
                foreach (JObject seed in Stubs.SeedData.Array("liveProcesses").OfType<JObject>())
                {
                    var id = Guid.Parse((string)seed["id"]);
                    var state = (ProcessState)Enum.Parse(typeof(ProcessState), (string)seed["state"] ?? "Draft", true);
                    var process = new AdhocProcess
                    {
                        Id = id,
                        DisplayName = (string)seed["displayName"],
                        Description = (string)seed["description"],
                        Version = (int?)seed["version"] ?? 1,
                        ProcessGroup = seed["processGroup"] != null ? Guid.Parse((string)seed["processGroup"]) : id,
                        State = state,
                        CreationDate = (DateTime?)seed["created"] ?? DateTime.Now,
                        CreatedBy = (int?)seed["owner"] ?? 1,
                        EnableAlarms = (bool?)seed["enableAlarms"] ?? false
                    };
                    Processes[id] = process;
                    Collaborations[id] = new AdhocCollaboration { Owner = process.CreatedBy };
                    Schemas[id] = new AdhocDataSchema
                    {
                        ProcessId = id,
                        Properties = (seed["schema"] as JArray ?? new JArray()).OfType<JObject>().Select(ReadProperty).ToList()
                    };
                    var diagram = new AdhocDiagram { Id = Guid.NewGuid(), ProcessId = id, Canvas = new JObject() };
                    foreach (JObject task in (seed["tasks"] as JArray ?? new JArray()).OfType<JObject>())
                    {
                        var element = new AdhocDiagramElement { Id = (string)task["id"] };
                        element.Data["type"] = (string)task["type"];
                        element.Data["displayName"] = (string)task["displayName"];
                        diagram.Elements.Add(element);
                    }
                    StoreDiagram(diagram);
                    foreach (JObject seedCase in (seed["cases"] as JArray ?? new JArray()).OfType<JObject>())
                    {
                        var liveCase = new LiveProcessCase
                        {
                            IdCase = (int)seedCase["id"],
                            ProcessId = id,
                            Creator = (int?)seedCase["creator"] ?? 1,
                            Created = (DateTime)seedCase["created"],
                            Closed = (DateTime?)seedCase["closed"],
                            Status = (string)seedCase["status"] ?? "Open",
                            CurrentTask = (string)seedCase["currentTask"],
                            Data = (seedCase["data"] as JObject)?.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>()
                        };
                        Cases[liveCase.IdCase] = liveCase;
                    }
                }
                _seeded = true;
            }
        }

        private static AdhocDataSchemaProperty ReadProperty(JObject property)
        {
            return new AdhocDataSchemaProperty
            {
                Name = (string)property["name"],
                DisplayName = (string)property["displayName"] ?? (string)property["name"],
                Type = (AdhocPropertyType)Enum.Parse(typeof(AdhocPropertyType), (string)property["type"] ?? "String", true),
                Source = property["relatedEntity"] != null ? AdhocPropertySourceType.EntityAttribute : AdhocPropertySourceType.Local,
                RelatedEntity = property["relatedEntity"] != null ? Guid.Parse((string)property["relatedEntity"]) : (Guid?)null,
                // isColumn marks a column of a grid property ("grid.column"); plain properties are not.
                IsColumn = (bool?)property["isColumn"] ?? false
            };
        }

        /// <summary>The tasks a case of the live process goes through, in the diagram's order (its end
        /// events and gateways left out).</summary>
        internal static List<AdhocTask> CaseTasks(Guid processId)
        {
            EnsureSeeded();
            if (!Diagrams.TryGetValue(processId, out var diagram))
            {
                return new List<AdhocTask>();
            }
            return diagram.Elements.Select(TaskIdOf).Distinct()
                .Select(id => Tasks.TryGetValue(id, out var task) ? task : null)
                .Where(t => t != null && t.TaskType != AdhocTaskType.End && t.TaskType != AdhocTaskType.UserEnd && t.TaskType != AdhocTaskType.Gateway)
                .ToList();
        }

        /// <summary>Stores a diagram and turns its task elements into the process's tasks.</summary>
        internal static void StoreDiagram(AdhocDiagram diagram)
        {
            Diagrams[diagram.ProcessId] = diagram;
            Stubs.MetadataStore.Put(diagram, diagram.Id ?? (diagram.Id = Guid.NewGuid()).Value, diagram.ProcessId);
            var keep = new System.Collections.Generic.HashSet<Guid>();
            foreach (var element in diagram.Elements)
            {
                var type = ElementString(element, "type", "taskType", "elementType");
                if (!TryTaskType(type, out var taskType))
                {
                    continue;
                }
                var taskId = TaskIdOf(element);
                keep.Add(taskId);
                var task = Tasks.GetOrAdd(taskId, _ => new AdhocTask { Id = taskId, ProcessId = diagram.ProcessId });
                task.ProcessId = diagram.ProcessId;
                task.TaskType = taskType;
                task.DisplayName = ElementString(element, "displayName", "name", "label") ?? task.DisplayName ?? type;
            }
            foreach (var stale in Tasks.Values.Where(t => t.ProcessId == diagram.ProcessId && !keep.Contains(t.Id.Value)).ToList())
            {
                Tasks.TryRemove(stale.Id.Value, out _);
            }
        }

        internal static Guid TaskIdOf(AdhocDiagramElement element)
        {
            if (Guid.TryParse(element.Id, out var id))
            {
                return id;
            }
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(element.Id ?? string.Empty)));
            }
        }

        private static string ElementString(AdhocDiagramElement element, params string[] names)
        {
            foreach (var name in names)
            {
                var pair = element.Data.FirstOrDefault(d => string.Equals(d.Key, name, StringComparison.OrdinalIgnoreCase));
                if (pair.Value != null && pair.Value.Type != JTokenType.Null)
                {
                    return pair.Value.Type == JTokenType.String ? (string)pair.Value : pair.Value.ToString();
                }
            }
            return null;
        }

        private static bool TryTaskType(string type, out AdhocTaskType taskType)
        {
            taskType = AdhocTaskType.Middle;
            if (string.IsNullOrEmpty(type))
            {
                return false;
            }
            if (Enum.TryParse(type, true, out taskType))
            {
                return true;
            }
            if (type.IndexOf("task", StringComparison.OrdinalIgnoreCase) >= 0 || type.IndexOf("activity", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                taskType = AdhocTaskType.Middle;
                return true;
            }
            return false;
        }
    }

    /// <summary>The organization's users (PrireNor.Organization.Users.UserDirectory) as the live-process services see them.</summary>
    internal static class AdhocUsers
    {
        public static IEnumerable<UserRecord> Users() => UserDirectory.Users;

        public static UserRecord User(int userId) => UserDirectory.Find(userId);

        public static UserRecord User(Guid userGuid) => UserDirectory.Find(userGuid);

        public static bool IsAdmin(int userId) =>
            User(userId)?.Roles.Any(r => string.Equals(r, "Admin", StringComparison.OrdinalIgnoreCase)) == true;

        public static UserInfoGuidVO Info(UserRecord user, bool includePicture)
        {
            return new UserInfoGuidVO
            {
                Id = user.Guid,
                UserName = user.Login,
                FullName = user.FullName,
                Email = user.Email,
                Enabled = user.Enabled,
                Picture = includePicture ? user.Picture ?? string.Empty : null
            };
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessService : ILiveProcessService
    {
        public AdhocProcess CreateProcess(ICredential credential, string displayName)
        {
            LiveProcessState.EnsureSeeded();
            if (string.IsNullOrWhiteSpace(displayName))
            {
                throw new ArgumentException("A live process needs a display name.");
            }
            var id = Guid.NewGuid();
            var process = new AdhocProcess
            {
                Id = id,
                DisplayName = displayName,
                Version = 1,
                ProcessGroup = id,
                State = ProcessState.Draft,
                CreationDate = DateTime.Now,
                CreatedBy = credential?.UserId ?? 0
            };
            LiveProcessState.Processes[id] = process;
            LiveProcessState.Schemas[id] = new AdhocDataSchema { ProcessId = id };
            LiveProcessState.Collaborations[id] = new AdhocCollaboration { Owner = process.CreatedBy };
            return process;
        }

        public AdhocProcess CopyProcess(ICredential credential, Guid processId)
        {
            var source = LiveProcessState.RequireProcess(processId);
            var copy = CreateProcess(credential, source.DisplayName + " (copy)");
            copy.Description = source.Description;
            copy.Category = source.Category;
            copy.EnableAlarms = source.EnableAlarms;
            copy.EnableCustomizedCaseNumber = source.EnableCustomizedCaseNumber;
            var copyId = copy.Id.Value;
            if (LiveProcessState.Schemas.TryGetValue(processId, out var schema))
            {
                LiveProcessState.Schemas[copyId] = new AdhocDataSchema
                {
                    ProcessId = copyId,
                    Properties = schema.Properties.Select(p => (AdhocDataSchemaProperty)p.MemberwiseCopy()).ToList()
                };
            }
            var taskMap = new Dictionary<Guid, Guid>();
            foreach (var task in LiveProcessState.Tasks.Values.Where(t => t.ProcessId == processId).ToList())
            {
                taskMap[task.Id.Value] = Guid.NewGuid();
            }
            if (LiveProcessState.Diagrams.TryGetValue(processId, out var diagram))
            {
                var newDiagram = new AdhocDiagram
                {
                    Id = Guid.NewGuid(),
                    ProcessId = copyId,
                    Canvas = diagram.Canvas?.DeepClone(),
                    Elements = diagram.Elements.Select(e => new AdhocDiagramElement
                    {
                        Id = taskMap.TryGetValue(LiveProcessState.TaskIdOf(e), out var newId) ? newId.ToString() : e.Id,
                        Data = e.Data.ToDictionary(d => d.Key, d => d.Value?.DeepClone())
                    }).ToList()
                };
                LiveProcessState.StoreDiagram(newDiagram);
            }
            foreach (var pair in taskMap)
            {
                var oldTask = LiveProcessState.Tasks[pair.Key];
                if (LiveProcessState.Tasks.TryGetValue(pair.Value, out var newTask))
                {
                    newTask.AllowReassign = oldTask.AllowReassign;
                    newTask.FormContent = (JObject)oldTask.FormContent?.DeepClone();
                    newTask.Alarms = oldTask.Alarms.Select(a => (TaskAlarm)a.MemberwiseCopy()).ToList();
                }
                if (LiveProcessState.Assignations.TryGetValue(pair.Key, out var assignation))
                {
                    LiveProcessAssignationService.Store(pair.Value, assignation.Preconditions, assignation.SelectedPerformerType);
                }
                if (LiveProcessState.Notifications.TryGetValue(pair.Key, out var notification))
                {
                    LiveProcessState.Notifications[pair.Value] = new AdhocEmailDefinition
                    {
                        TaskId = pair.Value,
                        Subject = notification.Subject,
                        Content = notification.Content,
                        To = notification.To?.ToList(),
                        Cc = notification.Cc?.ToList(),
                        Bcc = notification.Bcc?.ToList()
                    };
                }
            }
            if (LiveProcessState.Authorizations.TryGetValue(processId, out var authorization))
            {
                LiveProcessState.Authorizations[copyId] = new AdhocAuthorization { ProcessId = copyId, Values = authorization.Values.ToList() };
            }
            return copy;
        }

        public Option<JObject> GetFormContent(ICredential credential, Guid taskId)
        {
            LiveProcessState.EnsureSeeded();
            if (LiveProcessState.Tasks.TryGetValue(taskId, out var task) && task.FormContent != null)
            {
                return Option<JObject>.Some(task.FormContent);
            }
            // A form saved by the forms designer is kept in the metadata under its task.
            var saved = task == null ? null : Stubs.MetadataStore.Children<Form>(taskId).FirstOrDefault(f => f.Content != null);
            return saved != null ? Option<JObject>.Some(saved.Content) : Option<JObject>.None;
        }

        public AdhocProcess GetProcess(Guid processId)
        {
            return LiveProcessState.RequireProcess(processId);
        }

        public void UpdateProcess(ICredential credential, AdhocProcessVO vo)
        {
            var process = LiveProcessState.RequireProcess(vo.Id);
            ValidateAction(credential, vo.Id, LiveProcessAction.ModifyLiveProcessDiagram);
            if (!string.IsNullOrWhiteSpace(vo.DisplayName))
            {
                process.DisplayName = vo.DisplayName;
            }
            process.Description = vo.Description ?? process.Description;
            process.Category = vo.Category ?? process.Category;
            process.Disabled = vo.Disabled;
            process.EnableCustomizedCaseNumber = vo.EnableCustomizedCaseNumber;
            if (vo.EnableAlarms.HasValue)
            {
                process.EnableAlarms = vo.EnableAlarms.Value;
            }
            if (vo.EnableCustomizedCaseNumber)
            {
                Stubs.MetadataStore.RemoveWhere<CaseNumber>(c => c.ProcessId == vo.Id);
                Stubs.MetadataStore.Put(new CaseNumber { ProcessId = vo.Id, Prefix = vo.CaseNumberPrefix, Suffix = vo.CaseNumberSuffix }, Guid.NewGuid(), vo.Id);
            }
            else
            {
                Stubs.MetadataStore.RemoveWhere<CaseNumber>(c => c.ProcessId == vo.Id);
            }
        }

        public IEnumerable<AdhocProcess> SearchProcesses(ICredential credential, AdhocPaginationInfo paginationInfo, string state, Guid? category)
        {
            LiveProcessState.EnsureSeeded();
            IEnumerable<AdhocProcess> query = LiveProcessState.Processes.Values;
            if (!string.IsNullOrEmpty(state))
            {
                query = query.Where(p => string.Equals(p.State.ToString(), state, StringComparison.OrdinalIgnoreCase));
            }
            if (category.HasValue)
            {
                query = query.Where(p => p.Category == category);
            }
            if (!string.IsNullOrEmpty(paginationInfo?.Filter))
            {
                query = query.Where(p => (p.DisplayName ?? string.Empty).IndexOf(paginationInfo.Filter, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            var all = query.OrderByDescending(p => p.CreationDate).ThenBy(p => p.DisplayName).ToList();
            if (paginationInfo == null)
            {
                return all;
            }
            paginationInfo.TotalRecords = all.Count;
            var page = Math.Max(1, paginationInfo.Page);
            var size = paginationInfo.PageSize > 0 ? paginationInfo.PageSize : 20;
            return all.Skip((page - 1) * size).Take(size).ToList();
        }

        public void MoveToDraft(ChangeStateVO state) => SetState(state, ProcessState.Draft);

        public void MoveToPilot(ChangeStateVO state) => SetState(state, ProcessState.Pilot);

        public void MoveToPublished(ChangeStateVO state) => SetState(state, ProcessState.Published);

        public void NewVersionOfProcess(ChangeStateVO state)
        {
            var process = LiveProcessState.RequireProcess(state.ProcessId);
            if (process.State != ProcessState.Published)
            {
                throw new InvalidOperationException("Only a published live process can get a new version.");
            }
            var copy = CopyProcess(state.Credential, state.ProcessId);
            copy.DisplayName = process.DisplayName;
            copy.ProcessGroup = process.ProcessGroup;
            copy.Version = LiveProcessState.Processes.Values.Where(p => p.ProcessGroup == process.ProcessGroup).Max(p => p.Version) + 1;
        }

        private static void SetState(ChangeStateVO state, ProcessState target)
        {
            var process = LiveProcessState.RequireProcess(state.ProcessId);
            if (target == ProcessState.Draft && process.State == ProcessState.Published)
            {
                throw new InvalidOperationException("A published live process cannot go back to draft.");
            }
            process.State = target;
        }

        public List<Tuple<string, bool>> DeleteProcess(ICredential credential, Guid processId)
        {
            var process = LiveProcessState.RequireProcess(processId);
            var hasCases = LiveProcessState.Cases.Values.Any(c => c.ProcessId == processId);
            var result = new List<Tuple<string, bool>> { Tuple.Create("HasCases", hasCases) };
            if (hasCases)
            {
                result.Add(Tuple.Create("Deleted", false));
                return result;
            }
            LiveProcessState.Processes.TryRemove(processId, out _);
            LiveProcessState.Schemas.TryRemove(processId, out _);
            LiveProcessState.Diagrams.TryRemove(processId, out _);
            LiveProcessState.Collaborations.TryRemove(processId, out _);
            LiveProcessState.Authorizations.TryRemove(processId, out _);
            Stubs.MetadataStore.RemoveWhere<CaseNumber>(c => c.ProcessId == processId);
            foreach (var task in LiveProcessState.Tasks.Values.Where(t => t.ProcessId == processId).ToList())
            {
                LiveProcessState.Tasks.TryRemove(task.Id.Value, out _);
                LiveProcessState.Assignations.TryRemove(task.Id.Value, out _);
                LiveProcessState.Notifications.TryRemove(task.Id.Value, out _);
                Stubs.MetadataStore.RemoveWhere<Assignations>(a => a.ParentId == task.Id);
                Stubs.MetadataStore.RemoveWhere<Form>(f => f.ParentId == task.Id);
            }
            Stubs.MetadataStore.RemoveWhere<AdhocDiagram>(d => d.ProcessId == processId);
            result.Add(Tuple.Create("Deleted", true));
            return result;
        }

        public AdhocProcess ValidateAction(ICredential credential, Guid processId, LiveProcessAction action)
        {
            var process = LiveProcessState.RequireProcess(processId);
            if ((action == LiveProcessAction.ModifyLiveProcessDiagram || action == LiveProcessAction.DataSchema) && process.State == ProcessState.Published)
            {
                throw new InvalidOperationException("A published live process cannot be modified; create a new version.");
            }
            return process;
        }

        public AdhocDataSchema GetAdhocDataSchema(Guid processId)
        {
            LiveProcessState.EnsureSeeded();
            LiveProcessState.Schemas.TryGetValue(processId, out var schema);
            return schema;
        }

        public bool IsWfUserEntity(Guid? entityId)
        {
            return entityId.HasValue && entityId.Value == LiveProcessState.WfUserEntity;
        }

        public AdhocAttibutesDependencesVO GetAttributeDependences(Guid processId, string attribute, AdhocDataSchema schema, AdhocDiagram diagram,
            List<Form> forms, IList<AdhocTask> tasks, List<Form> formsAdhocTasks, List<Assignations> assignationsAdhocTasks)
        {
            var result = new AdhocAttibutesDependencesVO();
            bool Mentions(string text) => text != null && (text.Contains("\"" + attribute + "\"") || text.Contains(attribute + "."));
            foreach (var task in tasks ?? new List<AdhocTask>())
            {
                if (task.FormContent != null && Mentions(task.FormContent.ToString()))
                {
                    result.forms.Add(new DependencesDetailsVO { Id = task.Id, DisplayName = task.DisplayName, Type = "Form" });
                }
                foreach (var expression in task.SuccessorExpressions.Values)
                {
                    var text = (expression.Condition ?? string.Empty) + Newtonsoft.Json.JsonConvert.SerializeObject(expression.Data);
                    if (text.Contains(attribute))
                    {
                        result.expressions.Add(new DependencesDetailsVO { Id = task.Id, DisplayName = task.DisplayName, Type = "Expression" });
                    }
                }
                if (task.Id.HasValue && LiveProcessState.Notifications.TryGetValue(task.Id.Value, out var notification) &&
                    new[] { notification.To, notification.Cc, notification.Bcc }.Where(l => l != null).SelectMany(l => l)
                        .Any(r => r.Type == ToEmailType.Attribute && r.Value == attribute))
                {
                    result.notifications.Add(new DependencesDetailsVO { Id = task.Id, DisplayName = task.DisplayName, Type = "Notification" });
                }
            }
            foreach (var assignation in assignationsAdhocTasks ?? new List<Assignations>())
            {
                var formula = assignation.Preconditions.Find(p => p.Type == PerformersType.Formula);
                var bound = formula?.Condition?.Rules?.Any(r => r.DataBinding?.Xpath?.Split('.')[0] == attribute) == true;
                if (!bound)
                {
                    continue;
                }
                var detail = new DependencesDetailsVO { Id = assignation.ParentId, Type = "Allocation", Assignation = assignation };
                if (assignation.SelectedPerformerType == PerformersType.Formula)
                {
                    result.allocations.Add(detail);
                }
                else
                {
                    result.allocationsUnused.Add(detail);
                }
            }
            return result;
        }

        public void DisableToCreateCases(ICredential credential, Guid processId, bool disabled)
        {
            LiveProcessState.RequireProcess(processId).Disabled = disabled;
        }

        public AdhocAuthorization GetAuthorization(Guid processId)
        {
            LiveProcessState.RequireProcess(processId);
            LiveProcessState.Authorizations.TryGetValue(processId, out var authorization);
            return authorization;
        }

        public void SaveAuthorization(ICredential credential, Guid processId, AdhocAuthorization authorization)
        {
            LiveProcessState.RequireProcess(processId);
            LiveProcessState.Authorizations[processId] = new AdhocAuthorization
            {
                ProcessId = processId,
                Values = authorization?.Values?.ToList() ?? new List<AuthorizationItem>()
            };
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessDiagramService : ILiveProcessDiagramService
    {
        public void CreateOrUpdateDiagram(ICredential credential, AdhocProcessDiagramVO diagram)
        {
            LiveProcessState.RequireProcess(diagram.ProcessId);
            LiveProcessState.Diagrams.TryGetValue(diagram.ProcessId, out var existing);
            LiveProcessState.StoreDiagram(new AdhocDiagram
            {
                Id = existing?.Id ?? Guid.NewGuid(),
                ProcessId = diagram.ProcessId,
                Canvas = diagram.Canvas,
                Elements = diagram.Elements ?? new List<AdhocDiagramElement>()
            });
        }

        public AdhocDiagram GetProcessDiagram(Guid processId)
        {
            LiveProcessState.EnsureSeeded();
            LiveProcessState.Diagrams.TryGetValue(processId, out var diagram);
            return diagram;
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessDataSchemaService : ILiveProcessDataSchemaService
    {
        public AdhocDataSchema FindBy(Guid processId)
        {
            LiveProcessState.EnsureSeeded();
            LiveProcessState.Schemas.TryGetValue(processId, out var schema);
            return schema;
        }

        public void UpdateSchemaDataModel(Guid processId, AdhocDataSchema schema)
        {
            LiveProcessState.RequireProcess(processId);
            schema.ProcessId = processId;
            LiveProcessState.Schemas[processId] = schema;
            Stubs.MetadataStore.Put(schema, null, processId);
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessAssignationService : ILiveProcessAssignationService, ILiveProcessAssignationRepository
    {
        public Assignations FindByIdTask(Guid taskId)
        {
            LiveProcessState.EnsureSeeded();
            LiveProcessState.Assignations.TryGetValue(taskId, out var assignation);
            return assignation;
        }

        public void DeleteByTask(Guid taskId)
        {
            LiveProcessState.Assignations.TryRemove(taskId, out _);
            Stubs.MetadataStore.RemoveWhere<Assignations>(a => a.ParentId == taskId);
        }

        public void Update(AssignationVO vo)
        {
            if (!LiveProcessState.Tasks.TryGetValue(vo.TaskId, out var task) || task.ProcessId != vo.ProcessId)
            {
                throw new KeyNotFoundException($"Task {vo.TaskId} does not belong to live process {vo.ProcessId}.");
            }
            var preconditions = new List<Precondition>();
            if ((vo.Users?.Count ?? 0) > 0 || (vo.Groups?.Count ?? 0) > 0)
            {
                var precondition = new Precondition { Type = (vo.Groups?.Count ?? 0) > 0 && (vo.Users?.Count ?? 0) == 0 ? PerformersType.Group : PerformersType.User, Method = vo.Method };
                precondition.Condition.Rules.Add(new AssignationRule { Type = AssignationRuleType.User, Users = vo.Users?.ToList(), Groups = vo.Groups?.ToList() });
                preconditions.Add(precondition);
            }
            if (vo.PredefinedAssignationType.HasValue)
            {
                var precondition = new Precondition { Type = PerformersType.Predefined, Method = vo.Method };
                precondition.Condition.Rules.Add(new AssignationRule
                {
                    Type = (AssignationRuleType)Enum.Parse(typeof(AssignationRuleType), vo.PredefinedAssignationType.Value.ToString())
                });
                preconditions.Add(precondition);
            }
            if (!string.IsNullOrEmpty(vo.SelectedProperty?.Name))
            {
                var precondition = new Precondition { Type = PerformersType.Formula, Method = vo.Method };
                precondition.Condition.Rules.Add(new AssignationRule
                {
                    Type = AssignationRuleType.Attribute,
                    DataBinding = new DataBinding { Xpath = vo.SelectedProperty.Name }
                });
                preconditions.Add(precondition);
            }
            var selected = vo.ConditionType ?? preconditions.FirstOrDefault()?.Type;
            Store(vo.TaskId, preconditions, selected);
        }

        public void CreateOrUpdateAdhocAssignation(Guid taskId, List<Precondition> preconditions, PerformersType? selectedPerformerType)
        {
            Store(taskId, preconditions, selectedPerformerType);
        }

        internal static void Store(Guid taskId, List<Precondition> preconditions, PerformersType? selectedPerformerType)
        {
            var assignation = new Assignations
            {
                Id = LiveProcessState.Assignations.TryGetValue(taskId, out var old) ? old.Id : Guid.NewGuid(),
                ParentId = taskId,
                Preconditions = preconditions?.ToList() ?? new List<Precondition>(),
                SelectedPerformerType = selectedPerformerType
            };
            LiveProcessState.Assignations[taskId] = assignation;
            Stubs.MetadataStore.RemoveWhere<Assignations>(a => a.ParentId == taskId);
            Stubs.MetadataStore.Put(assignation, assignation.Id.Value, taskId);
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessUserGroupService : ILiveProcessUserGroupService
    {
        public UserGroup FindBy(Func<UserGroup, bool> predicate)
        {
            LiveProcessState.EnsureSeeded();
            return LiveProcessState.UserGroups.Values.FirstOrDefault(predicate);
        }

        public IEnumerable<UserGroup> GetAll()
        {
            LiveProcessState.EnsureSeeded();
            return LiveProcessState.UserGroups.Values.OrderBy(g => g.DisplayName).ToList();
        }

        public Guid Create(AdhocUserGroupVO userGroup)
        {
            LiveProcessState.EnsureSeeded();
            if (string.IsNullOrWhiteSpace(userGroup?.DisplayName))
            {
                throw new ArgumentException("A user group needs a display name.");
            }
            if (LiveProcessState.UserGroups.Values.Any(g => string.Equals(g.DisplayName, userGroup.DisplayName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException($"A user group named '{userGroup.DisplayName}' already exists.");
            }
            var id = Guid.NewGuid();
            LiveProcessState.UserGroups[id] = new UserGroup { Id = id, DisplayName = userGroup.DisplayName, Description = userGroup.Description, IsAdhoc = true };
            return id;
        }

        public void Update(AdhocUserGroupVO userGroup)
        {
            var group = Require(userGroup.Id);
            group.DisplayName = userGroup.DisplayName ?? group.DisplayName;
            group.Description = userGroup.Description;
        }

        public void Delete(Guid groupId)
        {
            var group = Require(groupId);
            LiveProcessState.UserGroups.TryRemove(group.Id.Value, out _);
        }

        public IEnumerable<UserInfoGuidVO> GetLiveProcessUsersByUserGroup(Guid groupId, bool includeUserPicture, bool? includeDisabledUsers)
        {
            var group = Require(groupId);
            return group.Users
                .Select(AdhocUsers.User)
                .Where(u => u != null && (includeDisabledUsers == true || u.Enabled))
                .Select(u => AdhocUsers.Info(u, includeUserPicture))
                .ToList();
        }

        public void AddUserToGroup(Guid groupId, int userId, ICredential credential)
        {
            var group = Require(groupId);
            if (AdhocUsers.User(userId) == null)
            {
                throw new KeyNotFoundException($"User {userId} does not exist.");
            }
            lock (group)
            {
                if (!group.Users.Contains(userId))
                {
                    group.Users.Add(userId);
                }
            }
        }

        public void RemoveUserFromGroup(Guid groupId, int userId, ICredential credential)
        {
            var group = Require(groupId);
            lock (group)
            {
                group.Users.Remove(userId);
            }
        }

        private static UserGroup Require(Guid groupId)
        {
            LiveProcessState.EnsureSeeded();
            if (!LiveProcessState.UserGroups.TryGetValue(groupId, out var group))
            {
                throw new KeyNotFoundException($"User group {groupId} does not exist.");
            }
            return group;
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessTaskService : ILiveProcessTaskService
    {
        public IList<AdhocTask> GetTasksByProcess(Guid processId)
        {
            LiveProcessState.EnsureSeeded();
            return LiveProcessState.Tasks.Values.Where(t => t.ProcessId == processId).OrderBy(t => t.DisplayName).ToList();
        }

        public AdhocTask GetTask(Guid processId, Guid taskId)
        {
            LiveProcessState.EnsureSeeded();
            return LiveProcessState.Tasks.TryGetValue(taskId, out var task) && task.ProcessId == processId ? task : null;
        }

        public IEnumerable<AdhocTask> GetTasksByProcessThatContainsForm(Guid processId)
        {
            return GetTasksByProcess(processId).Where(t => t.FormContent != null).ToList();
        }

        public void UpdateProcessTasks(Guid processId, Guid taskId, AdhocTaskVO vo)
        {
            var task = Require(processId, taskId);
            if (!string.IsNullOrWhiteSpace(vo.DisplayName))
            {
                task.DisplayName = vo.DisplayName;
            }
            if (vo.AllowReassign.HasValue)
            {
                task.AllowReassign = vo.AllowReassign.Value;
            }
            if (vo.Form != null)
            {
                task.FormContent = vo.Form;
                var form = new Form { Id = task.Form ?? Guid.NewGuid(), ParentId = taskId, Name = task.DisplayName, DisplayName = task.DisplayName, Content = vo.Form };
                task.Form = form.Id;
                Stubs.MetadataStore.RemoveWhere<Form>(f => f.ParentId == taskId);
                Stubs.MetadataStore.Put(form, form.Id.Value, taskId);
            }
        }

        public void SaveExpressionInAdhocTask(AdhocTaskExpressionVO vo)
        {
            var task = Require(vo.ProcessId, vo.TaskId);
            Require(vo.ProcessId, vo.SuccessorTaskId);
            task.SuccessorExpressions[vo.SuccessorTaskId] = vo.Expression;
        }

        public Expression GetExpressionInSuccesorTask(Guid processId, Guid taskId, Guid successorId)
        {
            var task = GetTask(processId, taskId);
            Expression expression = null;
            task?.SuccessorExpressions.TryGetValue(successorId, out expression);
            return expression;
        }

        public void UpdateOrCreateAlarm(AdhocTaskAlarmVO vo)
        {
            var task = Require(vo.ProcessId, vo.TaskId);
            var alarm = task.Alarms.FirstOrDefault() ?? new TaskAlarm { Id = Guid.NewGuid() };
            alarm.Enabled = vo.Enabled;
            alarm.Lapse = vo.Lapse;
            alarm.LapseMode = vo.LapseMode;
            alarm.Recipients = vo.Recipients?.ToList() ?? new List<RecipientsType>();
            alarm.Subject = vo.Subject;
            alarm.Content = vo.Content;
            task.Alarms = new List<TaskAlarm> { alarm };
        }

        public void DeleteAlarm(Guid processId, Guid taskId)
        {
            Require(processId, taskId).Alarms = new List<TaskAlarm>();
        }

        public void UpdateOrCreateNotification(AdhocEmailDefinitionVO vo)
        {
            Require(vo.ProcessId, vo.TaskId);
            LiveProcessState.Notifications[vo.TaskId] = new AdhocEmailDefinition
            {
                TaskId = vo.TaskId,
                Subject = vo.Subject,
                Content = vo.Content,
                To = vo.To?.ToList() ?? new List<Recipient>(),
                Cc = vo.Cc?.ToList() ?? new List<Recipient>(),
                Bcc = vo.Bcc?.ToList() ?? new List<Recipient>()
            };
        }

        public Option<AdhocEmailDefinition> GetNotification(Guid taskId)
        {
            LiveProcessState.EnsureSeeded();
            return LiveProcessState.Notifications.TryGetValue(taskId, out var notification)
                ? Option<AdhocEmailDefinition>.Some(new AdhocEmailDefinition
                {
                    TaskId = notification.TaskId,
                    Subject = notification.Subject,
                    Content = notification.Content,
                    To = notification.To?.ToList(),
                    Cc = notification.Cc?.ToList(),
                    Bcc = notification.Bcc?.ToList()
                })
                : Option<AdhocEmailDefinition>.None;
        }

        private static AdhocTask Require(Guid processId, Guid taskId)
        {
            LiveProcessState.EnsureSeeded();
            if (!LiveProcessState.Tasks.TryGetValue(taskId, out var task) || task.ProcessId != processId)
            {
                throw new KeyNotFoundException($"Task {taskId} does not belong to live process {processId}.");
            }
            return task;
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessCollaborationService : ILiveProcessCollaborationService
    {
        public AdhocCollaboration GetCollaborationOrDefault(ICredential credential, AdhocProcess process)
        {
            return LiveProcessState.Collaborations.GetOrAdd(process.Id.Value, _ => new AdhocCollaboration { Owner = process.CreatedBy });
        }

        public bool IsOwnerOrAdmon(ICredential credential, AdhocProcess process)
        {
            if (credential == null)
            {
                return false;
            }
            var collaboration = GetCollaborationOrDefault(credential, process);
            var isAdmin = AdhocUsers.IsAdmin(credential.UserId);
            return collaboration.Owner == credential.UserId || isAdmin;
        }

        public void SaveCollaboration(ICredential credential, AdhocProcess process, AdhocCollaboration collaboration)
        {
            var current = GetCollaborationOrDefault(credential, process);
            LiveProcessState.Collaborations[process.Id.Value] = new AdhocCollaboration
            {
                Owner = collaboration?.Owner > 0 ? collaboration.Owner : current.Owner,
                Collaborators = collaboration?.Collaborators?.Distinct().ToList() ?? new List<int>(),
                Reports = collaboration?.Reports?.Distinct().ToList() ?? current.Reports,
                ReportUserGroups = collaboration?.ReportUserGroups?.Distinct().ToList() ?? current.ReportUserGroups
            };
        }

        public void DropProcessCollaborator(ICredential credential, AdhocProcess process)
        {
            var current = GetCollaborationOrDefault(credential, process);
            current.Collaborators = current.Collaborators.Where(c => c != credential.UserId).ToList();
        }

        public void SaveColaboratorsReports(ICredential credential, AdhocProcess process, AdhocCollaborationGuid collaboration)
        {
            var current = GetCollaborationOrDefault(credential, process);
            current.Reports = (collaboration?.Reports ?? new List<Guid>())
                .Select(AdhocUsers.User)
                .Where(u => u != null)
                .Select(u => u.Id)
                .Distinct()
                .ToList();
            current.ReportUserGroups = collaboration?.ReportUserGroups?.Distinct().ToList() ?? new List<Guid>();
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AdhocUserService : IAdhocUserService
    {
        public IEnumerable<UserInfoGuidVO> GetUserInformationGuid(UserFilterVO filter)
        {
            IEnumerable<UserRecord> users = AdhocUsers.Users();
            if (filter.UserGuids != null)
            {
                users = users.Where(u => filter.UserGuids.Contains(u.Guid));
            }
            if (!string.IsNullOrEmpty(filter.FullName))
            {
                users = users.Where(u => (u.FullName ?? string.Empty).IndexOf(filter.FullName, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            if (filter.IncludeDisabledUsers != true)
            {
                users = users.Where(u => u.Enabled);
            }
            return users.Take(filter.MaxResults > 0 ? filter.MaxResults : int.MaxValue)
                .Select(u => AdhocUsers.Info(u, filter.IncludePicture))
                .ToList();
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessCaseReportService : ILiveProcessCaseReportService
    {
        public LiveCaseQueryResult SearchCases(ICredential credential, CasesRequest filters)
        {
            var all = Filter(filters, null).ToList();
            var page = Math.Max(1, filters.Page);
            var size = filters.PageSize > 0 ? filters.PageSize : 20;
            return new LiveCaseQueryResult
            {
                Page = page,
                PageSize = size,
                TotalRecords = all.Count,
                Cases = all.Skip((page - 1) * size).Take(size).Select(c => ToVO(c, filters.AddAdditionalData)).ToList()
            };
        }

        public LiveCasesExcel ExportCasesReport(ICredential credential, CasesRequest filters, bool closedCases)
        {
            var cases = Filter(filters, closedCases).Select(c => ToVO(c, filters.AddAdditionalData)).ToList();
            var dataKeys = cases.Where(c => c.AdditionalData != null).SelectMany(c => c.AdditionalData.Keys).Distinct().ToList();
            var header = new List<object> { "Case", "Process", "Status", "Created", closedCases ? "Closed" : "Current task", "Creator" };
            header.AddRange(dataKeys);
            var rows = new List<IList<object>> { header };
            foreach (var c in cases)
            {
                var row = new List<object> { c.CaseNumber, c.ProcessDisplayName, c.Status, c.CreationDate, closedCases ? (object)c.ClosedDate : c.CurrentTask, c.Creator };
                row.AddRange(dataKeys.Select(k => c.AdditionalData != null && c.AdditionalData.TryGetValue(k, out var v) ? v : null));
                rows.Add(row);
            }
            var process = LiveProcessState.FindProcess(filters.ProcessGroupId);
            var name = (process?.DisplayName ?? filters.ProcessGroupId.ToString()) + (closedCases ? " closed cases" : " cases") + ".xlsx";
            return new LiveCasesExcel { File = Stubs.Xlsx.Write(closedCases ? "Closed cases" : "Cases", rows.Select(r => r.Select(CellText).ToArray())), FileName = name };
        }

        public bool IsUserAllowedToGenerateReports(ICredential credential)
        {
            if (credential == null || credential.UserId <= 0)
            {
                return false;
            }
            var isAdmin = AdhocUsers.IsAdmin(credential.UserId);
            return isAdmin || credential.canViewReportsAdhoc ||
                   LiveProcessState.Collaborations.Values.Any(c => c.Owner == credential.UserId || c.Reports.Contains(credential.UserId));
        }

        private static string CellText(object value)
        {
            return value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static IEnumerable<LiveProcessCase> Filter(CasesRequest filters, bool? closed)
        {
            var processIds = new System.Collections.Generic.HashSet<Guid>(
                LiveProcessState.Processes.Values.Where(p => p.ProcessGroup == filters.ProcessGroupId || p.Id == filters.ProcessGroupId).Select(p => p.Id.Value));
            var cases = LiveProcessState.AllCases().Where(c => processIds.Contains(c.ProcessId));
            var status = closed.HasValue ? (closed.Value ? "Closed" : "Open") : (string.IsNullOrEmpty(filters.Status) ? null : filters.Status);
            if (status != null && !string.Equals(status, "All", StringComparison.OrdinalIgnoreCase))
            {
                cases = cases.Where(c => string.Equals(c.Status, status, StringComparison.OrdinalIgnoreCase));
            }
            if (!string.IsNullOrEmpty(filters.CaseNumber))
            {
                cases = cases.Where(c => c.IdCase.ToString(CultureInfo.InvariantCulture).Contains(filters.CaseNumber));
            }
            if (filters.From.HasValue)
            {
                cases = cases.Where(c => c.Created >= filters.From.Value);
            }
            if (filters.To.HasValue)
            {
                cases = cases.Where(c => c.Created <= filters.To.Value);
            }
            return cases;
        }

        private static LiveCaseVO ToVO(LiveProcessCase c, bool addData)
        {
            var process = LiveProcessState.FindProcess(c.ProcessId);
            return new LiveCaseVO
            {
                IdCase = c.IdCase,
                CaseNumber = c.IdCase.ToString(CultureInfo.InvariantCulture),
                ProcessId = c.ProcessId,
                ProcessDisplayName = process?.DisplayName,
                Status = c.Status,
                CreationDate = c.Created,
                ClosedDate = c.Closed,
                Creator = AdhocUsers.User(c.Creator)?.FullName,
                CurrentTask = c.CurrentTask,
                AdditionalData = addData ? new Dictionary<string, object>(c.Data) : null
            };
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessDefaultValueService : ILiveProcessDefaultValueService
    {
        public List<AdhocDefaultValueVO> GetDefaultValueList(string xpath, string value, ICredential credential, Guid guidEntity)
        {
            if (guidEntity == LiveProcessState.WfUserEntity)
            {
                return AdhocUsers.Users()
                    .Where(u => string.IsNullOrEmpty(value) || (u.FullName ?? string.Empty).IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(u => new AdhocDefaultValueVO { Id = u.Id, Value = u.FullName, DisplayName = u.FullName })
                    .ToList();
            }
            var entity = Stubs.SeedData.Array("entities").OfType<JObject>().FirstOrDefault(e => Guid.Parse((string)e["guid"]) == guidEntity);
            if (entity == null)
            {
                throw new KeyNotFoundException($"Entity {guidEntity} does not exist.");
            }
            var attribute = string.IsNullOrEmpty(xpath)
                ? (string)entity["attributes"]?.FirstOrDefault(a => (bool?)a["businessKey"] == true)?["name"]
                : xpath.Split('.').Last();
            return (entity["rows"] as JArray ?? new JArray()).OfType<JObject>()
                .Where(r => r[attribute] != null)
                .Where(r => string.IsNullOrEmpty(value) || r[attribute].ToString().IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(r => new AdhocDefaultValueVO { Id = (int)r["surrogateKey"], Value = r[attribute].ToString(), DisplayName = r[attribute].ToString() })
                .ToList();
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessAttributeService : ILiveProcessAttributeService
    {
        public AttributeResponseVO ProcessAttributes(IList<AdhocDataSchemaProperty> properties)
        {
            var response = new AttributeResponseVO { Columns = new List<string> { "name", "displayName", "type", "isColumn" } };
            foreach (var property in properties ?? new List<AdhocDataSchemaProperty>())
            {
                response.Rows.Add(new Dictionary<string, object>
                {
                    ["name"] = property.Name,
                    ["displayName"] = property.DisplayName,
                    ["type"] = property.Type.ToString(),
                    ["isColumn"] = property.IsColumn
                });
            }
            return response;
        }
    }
}

namespace PrireNor.Web.Interfaces.AdhocProcesses
{
    using System;
    using System.Linq;
    using PrireNor.Authentication;
    using PrireNor.Web.Interfaces.AdhocProcesses.Model;
    using Prirenor.Injection.Attributes;

    public partial interface IStartLiveProcessService
    {
        /// <summary>Starts a case of the process of that guid (a process of the engine, or a published
        /// live process) for the credential's user.</summary>
        AdhocProcessInfo Start(Guid processId, CCredential credential);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class StartLiveProcessService : IStartLiveProcessService
    {
        public AdhocProcessInfo Start(Guid processId, CCredential credential)
        {
            if (credential == null) throw new ArgumentNullException(nameof(credential));
            var live = LiveProcessState.PublishedProcesses().FirstOrDefault(p => p.Id == processId);
            var process = live == null ? Stubs.ProcessEngine.FindProcess(processId) : null;
            if (process != null)
            {
                var rec = Stubs.ProcessEngine.StartCase(process.Id, credential.UserId, 0, null, 10, null, credential.idOrganizationForNewCase);
                var wi = rec.Pending.FirstOrDefault();
                return new AdhocProcessInfo
                {
                    IdCase = rec.Id,
                    RadNumber = rec.RadNumber,
                    ProcessId = process.Guid,
                    ProcessName = process.DisplayName,
                    IdWorkItem = wi?.Id ?? 0,
                    CurrentTask = wi != null ? Stubs.ProcessEngine.FindTask(wi.TaskId)?.DisplayName : null
                };
            }
            if (live == null) throw new System.Collections.Generic.KeyNotFoundException("The process " + processId + " does not exist or is not published.");
            // The engine runs the live process's cases: the case gets the workitem of its first task.
            var tasks = LiveProcessState.CaseTasks(processId).Select(t => Tuple.Create(t.Id.Value, t.DisplayName)).ToList();
            var engineProcess = Stubs.ProcessEngine.PutLiveProcess(processId, live.DisplayName, tasks);
            var started = Stubs.ProcessEngine.StartCase(engineProcess.Id, credential.UserId, 0, null, 10, null, credential.idOrganizationForNewCase);
            var workItem = started.Pending.FirstOrDefault();
            var liveCase = new LiveProcessCase
            {
                IdCase = started.Id,
                ProcessId = processId,
                Creator = credential.UserId,
                Created = started.Created,
                Status = "Open",
                CurrentTask = workItem != null ? Stubs.ProcessEngine.FindTask(workItem.TaskId)?.DisplayName : null
            };
            LiveProcessState.AddCase(liveCase);
            return new AdhocProcessInfo
            {
                IdCase = liveCase.IdCase,
                RadNumber = started.RadNumber,
                ProcessId = processId,
                ProcessName = live.DisplayName,
                IdWorkItem = workItem?.Id ?? 0,
                CurrentTask = liveCase.CurrentTask,
                IsLiveProcess = true
            };
        }
    }
}

namespace PrireNor.Web.Interfaces.AdhocProcesses
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using Prirenor.Injection.Attributes;
    using Prirenor.Metadata.Process.AdHoc;

    // The forms designer's side of the live-process services: summary forms, tasks by id, and the
    // data model that a saved form defines.
    public partial interface ILiveProcessService
    {
        /// <summary>The summary form of a live process, or null when it has none.</summary>
        Form GetSummaryForm(Guid processId);
    }

    public partial class LiveProcessService
    {
        public Form GetSummaryForm(Guid processId)
        {
            var process = LiveProcessState.RequireProcess(processId);
            return process.SummaryForm.HasValue ? Stubs.MetadataStore.Get<Form>(process.SummaryForm.Value) : null;
        }
    }

    public partial interface ILiveProcessTaskService
    {
        /// <summary>A task of any live process, or null.</summary>
        AdhocTask GetTask(Guid taskId);
    }

    public partial class LiveProcessTaskService
    {
        public AdhocTask GetTask(Guid taskId)
        {
            LiveProcessState.EnsureSeeded();
            return LiveProcessState.Tasks.TryGetValue(taskId, out var task) ? task : null;
        }
    }

    public partial interface ILiveProcessDataSchemaService
    {
        /// <summary>
        /// Adds to the process's data schema a property for each data control of the form (a control whose
        /// "type" is adhoc... and that binds an "xpath"; columns of a grid become "grid.column" properties),
        /// stores the schema, and returns the form's JSON.
        /// </summary>
        string CreateDataModel(Guid processId, string form);
    }

    public partial class LiveProcessDataSchemaService
    {
        private static readonly Dictionary<string, AdhocPropertyType> ControlTypes = new Dictionary<string, AdhocPropertyType>(StringComparer.OrdinalIgnoreCase)
        {
            ["text"] = AdhocPropertyType.String,
            ["textarea"] = AdhocPropertyType.Text,
            ["number"] = AdhocPropertyType.Number,
            ["money"] = AdhocPropertyType.Money,
            ["date"] = AdhocPropertyType.Date,
            ["boolean"] = AdhocPropertyType.Boolean,
            ["combo"] = AdhocPropertyType.Entity,
            ["suggest"] = AdhocPropertyType.Entity,
            ["color"] = AdhocPropertyType.Color,
            ["grid"] = AdhocPropertyType.Relation,
            ["upload"] = AdhocPropertyType.File,
            ["image"] = AdhocPropertyType.File
        };

        public string CreateDataModel(Guid processId, string form)
        {
            LiveProcessState.RequireProcess(processId);
            var json = JObject.Parse(form);
            var schema = FindBy(processId) ?? new AdhocDataSchema { ProcessId = processId };
            AddProperties(json, null, schema);
            UpdateSchemaDataModel(processId, schema);
            Stubs.MetadataStore.Put(schema, null, processId);
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static void AddProperties(JToken token, string gridName, AdhocDataSchema schema)
        {
            if (token is JArray array)
            {
                foreach (var item in array) AddProperties(item, gridName, schema);
                return;
            }
            if (!(token is JObject control)) return;
            var type = (string)(control["type"] as JValue);
            var xpath = (string)(control["xpath"] as JValue);
            var childGrid = gridName;
            if (type != null && type.StartsWith("adhoc", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(xpath))
            {
                var isColumn = type.StartsWith("adhoccolumn", StringComparison.OrdinalIgnoreCase);
                var kind = type.Substring(isColumn ? "adhoccolumn".Length : "adhoc".Length);
                if (ControlTypes.TryGetValue(kind, out var propertyType))
                {
                    var name = isColumn && gridName != null ? gridName + "." + xpath : xpath;
                    var property = schema.Properties.FirstOrDefault(p => p.Name == name);
                    if (property == null)
                    {
                        property = new AdhocDataSchemaProperty { Name = name };
                        schema.Properties.Add(property);
                    }
                    property.Type = propertyType;
                    property.IsColumn = isColumn;
                    property.DisplayName = (string)(control["displayName"] as JValue) ?? (string)(control["displayname"] as JValue) ?? property.DisplayName ?? xpath;
                    if (control["relatedEntity"] is JValue related && Guid.TryParse((string)related, out var relatedEntity))
                    {
                        property.RelatedEntity = relatedEntity;
                        property.Source = string.Equals((string)(control["source"] as JValue), "prirenor", StringComparison.OrdinalIgnoreCase)
                            ? AdhocPropertySourceType.EntityAttribute : AdhocPropertySourceType.Local;
                    }
                    if (control["predefinedValues"] is JArray values) property.PredefinedValues = values.Select(v => (string)v).ToList();
                    if (propertyType == AdhocPropertyType.Relation) childGrid = xpath;
                }
            }
            foreach (var child in control.Properties())
            {
                if (child.Value is JObject || child.Value is JArray) AddProperties(child.Value, childGrid, schema);
            }
        }

        /// <summary>Puts the live processes' data schemas in the metadata repository (under their process).</summary>
        internal static void SeedMetadataStore()
        {
            LiveProcessState.EnsureSeeded();
            foreach (var pair in LiveProcessState.Schemas)
            {
                Stubs.MetadataStore.Put(pair.Value, null, pair.Key);
            }
        }
    }

    /// <summary>The data sources that the forms designer offers: the ad hoc entities of the metadata.</summary>
    public partial interface ILiveProcessData
    {
        List<AdhocEntity> GetDataSourceByAdhocEntities();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessData : ILiveProcessData
    {
        public List<AdhocEntity> GetDataSourceByAdhocEntities()
        {
            return Stubs.MetadataStore.All<AdhocEntity>().OrderBy(e => e.DisplayName).ToList();
        }
    }
}
