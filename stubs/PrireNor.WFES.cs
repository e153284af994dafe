// Stand-in for the missing product library PrireNor.WFES: the process engine's health-check collector
// (the seed data's processes and open cases).
using System.Collections.Generic;
using System.Linq;
using PrireNor.Defs.HealthCheck.Definitions;
using PrireNor.Defs.HealthCheck.Elements;
using PrireNor.Defs.HealthCheck.Interfaces;

namespace PrireNor.WFES
{
    public partial class BizagWFESHealthCheckCollector : IHealthCheckCollector
    {
        public IEnumerable<IHealthCheckBaseModule> RegisterModules()
        {
            return new List<IHealthCheckBaseModule> { new WFESHealthCheckModule() };
        }
    }

    /// <summary>Reports the processes and the open cases.</summary>
    public partial class WFESHealthCheckModule : IHealthCheckBaseModule
    {
        public string Id => "WFES";

        public string Name => "WFES";

        public string Description => "Process engine";

        public bool Prepared { get; set; }

        public void PrepareModule()
        {
            Prepared = true;
        }

        public void RegisterParameters(HealthCheckParamsDescriptorCollector paramsDescriptorCollector)
        {
        }

        [HealthCheckTestMethod("3f0c2d4e-5a61-4b7c-8d9e-0a1b2c3d4e03", "Processes", Description = "Processes and open cases", Architecture = HealthCheckArchitecture.Engine, Scope = HealthCheckScope.Node)]
        public HealthCheckResult Processes(HealthCheckParams hcParams)
        {
            var result = new HealthCheckResult();
            result.AddData("processes", Stubs.SeedData.Array("processes").Count);
            result.AddData("openCases", Stubs.SeedData.Array("cases").Count(c => (string)c["status"] == "Open"));
            return result;
        }
    }
}

namespace PrireNor.WFES
{
    using System;

    public enum ETaskType
    {
        TASK = 0,
        Task = TASK,
        ACTIVITY = 1,
        MILESTONE = 2,
        IntermediateEvent = 3,
        StartEvent = 4,
        EndEvent = 5,
        SubProcess = 6
    }

    public partial class CTransition
    {
        public int Id { get; set; }
        public Guid TransGuid { get; set; }
        public string DisplayName { get; set; } = "";
        public int TaskIdTo { get; set; }
        public bool IsDefaultOption { get; set; }
    }

    /// <summary>A task of a process (Stubs.ProcessEngine's task as the workitems show it).</summary>
    public partial class CTask
    {
        public CTask() { }

        public CTask(Stubs.TaskRecord task)
        {
            Id = task.Id;
            Guid = task.Guid;
            Name = task.Name;
            DisplayName = task.DisplayName;
            Description = task.Description;
            Duration = task.Duration;
            var next = task.Next.HasValue ? Stubs.ProcessEngine.FindTask(task.Next.Value) : null;
            if (next != null)
            {
                Transitions.Add(new CTransition { Id = task.Id * 100 + next.Id, TransGuid = Stubs.ProcessEngine.StableGuid("transition", task.Id * 100 + next.Id), DisplayName = next.DisplayName, TaskIdTo = next.Id, IsDefaultOption = true });
            }
        }

        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int Duration { get; set; }
        public ETaskType TaskType { get; set; } = ETaskType.TASK;
        public Guid IdActivity { get; set; }
        public Guid? IdAdhocTask { get; set; }
        public bool MobileAccess { get; set; } = true;
        public bool IsAsynchTask { get; set; }
        public bool ShowFeedback { get; set; }
        public System.Collections.Generic.List<CTransition> Transitions { get; set; } = new System.Collections.Generic.List<CTransition>();
    }

    /// <summary>A workitem of a case with its task.</summary>
    public partial class CWorkItem
    {
        public CWorkItem() { }

        public CWorkItem(Stubs.WorkItemRecord workItem)
        {
            var task = Stubs.ProcessEngine.FindTask(workItem.TaskId);
            Id = workItem.Id;
            IdCase = workItem.CaseId;
            IdWorkflow = workItem.CaseId;
            Task = task != null ? new CTask(task) : new CTask { Id = workItem.TaskId };
            EntryDate = workItem.EntryDate;
            EstimatedSolutionDate = workItem.EntryDate.AddMinutes(task?.Duration ?? 0);
        }

        public long Id { get; set; }
        public int IdCase { get; set; }
        public int IdWorkflow { get; set; }
        public CTask Task { get; set; }
        public DateTime EntryDate { get; set; }
        public DateTime EstimatedSolutionDate { get; set; }
    }

    /// <summary>A workitem as the case's current workitems list it.</summary>
    public partial class CWorkItemFlat
    {
        public CWorkItemFlat() { }

        public CWorkItemFlat(Stubs.WorkItemRecord workItem)
        {
            var full = new CWorkItem(workItem);
            Id = full.Id;
            IdCase = full.IdCase;
            IdWorkflow = full.IdWorkflow;
            Task = full.Task;
            EntryDate = full.EntryDate;
            EstimatedSolutionDate = full.EstimatedSolutionDate;
            IdAssignee = workItem.AssigneeId;
        }

        public long Id { get; set; }
        public int IdCase { get; set; }
        public int IdWorkflow { get; set; }
        public Guid IdAdHocProcess { get; set; }
        public CTask Task { get; set; }
        public int IdAssignee { get; set; }
        public DateTime EntryDate { get; set; }
        public DateTime EstimatedSolutionDate { get; set; }
        public bool isOfflineForm { get; set; }
        public bool forceOffline { get; set; }
        public int? dataChangeset { get; set; }
    }
}

namespace PrireNor.WFES
{
    using System;
    using System.Linq;
    using PrireNor.Defs;
    using Prirenor.Injection.Attributes;

    /// <summary>Whether a user may open a case.</summary>
    public partial interface ICaseAccessServices
    {
        bool IsAccessGranted(int idCase, ICredential credential);
    }

    /// <summary>A user may open a case he created or has (had) a workitem of; Admin users may open every case.</summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CaseAccessServices : ICaseAccessServices
    {
        public bool IsAccessGranted(int idCase, ICredential credential)
        {
            var record = Stubs.ProcessEngine.FindCase(idCase);
            if (record == null || credential == null || credential.UserId <= 0)
            {
                return false;
            }
            var user = Stubs.Users.FindById(credential.UserId);
            if (user == null || !user.Enabled)
            {
                return false;
            }
            return record.CreatorId == user.Id
                   || record.WorkItems.Any(w => w.AssigneeId == user.Id)
                   || user.Roles.Any(r => string.Equals(r, "Admin", StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace PrireNor.WFES
{
    using System;
    using System.Linq;

    /// <summary>A process's definition as the workflow manager gives it (its case entity and the attribute
    /// that relates the entity to the application).</summary>
    public partial class CProcessDefinition
    {
        public int IdWfClass { get; set; }
        public int IdEntity { get; set; }
        public int IdRelatedAttribute { get; set; }

        /// <summary>The id of the process's application entity (its "PV" entity, Stubs.ApplicationEntities); null for
        /// a definition of no designed process.</summary>
        public int? GetProcessPV()
        {
            var process = Stubs.ProcessEngine.FindProcess(IdWfClass);
            return process == null ? (int?)null : Stubs.ApplicationEntities.IdOf(process.ApplicationId);
        }

        public int GetProcessEntity_ApplicationRelatedAttribute() => IdRelatedAttribute;
    }

    public partial class CWorkflowManager
    {
        public static CWorkflowManager WfManager { get; } = new CWorkflowManager();

        /// <summary>The definition of the process: its case entity (seed "entity") and, as related
        /// attribute, the attribute of its application entity that relates it to the case entity.</summary>
        public CProcessDefinition getProcessDefinition(int idWfClass)
        {
            var process = Stubs.ProcessEngine.GetProcess(idWfClass);
            var entity = PrireNor.EntityManager.CEntityManager.GetEntity(process.EntityGuid);
            var attribute = Stubs.ApplicationEntities.AttributeFor(process);
            return new CProcessDefinition { IdWfClass = process.Id, IdEntity = entity.Id, IdRelatedAttribute = attribute?.Id ?? 0 };
        }
    }
}

namespace PrireNor.WFES
{
    public partial class CWorkItem
    {
        /// <summary>The scope the workitem works in (here the case's id: a case has one scope).</summary>
        public long? IdScope => IdCase > 0 ? IdCase : (long?)null;
    }
}

namespace PrireNor.WFES
{
    /// <summary>The status of a process definition.</summary>
    public enum EStatus
    {
        disabled = 0,
        enabled = 1,
        all = 2
    }

    /// <summary>The status of cases a filter asks for.</summary>
    public enum EProcessStatus
    {
        all = 0,
        opened = 1,
        closed = 2,
        aborted = 3
    }

    /// <summary>Filters on the case list (user, case number, process, dates, status).</summary>
    public partial class CProcessFilters
    {
        public CProcessFilters(string domain, string userName, string idCase, string radNumber, string taskName, string entityFilter,
            string processName, System.DateTime creationFrom, System.DateTime creationTo, System.DateTime solutionFrom, System.DateTime solutionTo, EProcessStatus status)
        {
            Domain = domain;
            UserName = userName;
            IdCase = idCase;
            RadNumber = radNumber;
            TaskName = taskName;
            EntityFilter = entityFilter;
            ProcessName = processName;
            CreationFrom = creationFrom;
            CreationTo = creationTo;
            SolutionFrom = solutionFrom;
            SolutionTo = solutionTo;
            Status = status;
        }

        public string Domain { get; }
        public string UserName { get; }
        public string IdCase { get; }
        public string RadNumber { get; }
        public string TaskName { get; }
        public string EntityFilter { get; }
        public string ProcessName { get; }
        public System.DateTime CreationFrom { get; }
        public System.DateTime CreationTo { get; }
        public System.DateTime SolutionFrom { get; }
        public System.DateTime SolutionTo { get; }
        public EProcessStatus Status { get; }
    }

    /// <summary>The cases (as CProcess) that match a filter, from the process engine's cases.</summary>
    public static partial class CProcessManager
    {
        public static System.Collections.ArrayList getProcesses(CProcessFilters filters)
        {
            var result = new System.Collections.ArrayList();
            foreach (var record in Stubs.ProcessEngine.Cases())
            {
                var process = Stubs.ProcessEngine.FindProcess(record.ProcessId);
                if (process == null)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(filters.ProcessName) && !string.Equals(process.Name, filters.ProcessName, System.StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(process.Guid.ToString(), filters.ProcessName, System.StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(filters.IdCase) && filters.IdCase != record.Id.ToString())
                {
                    continue;
                }

                if ((filters.Status == EProcessStatus.opened && !record.IsOpen) || (filters.Status == EProcessStatus.closed && record.Status != "Closed")
                    || (filters.Status == EProcessStatus.aborted && !record.IsAborted))
                {
                    continue;
                }

                result.Add(CProcessDefinitionManager.ToCProcess(record));
            }

            return result;
        }
    }

    /// <summary>The category a process is listed under (its application).</summary>
    public partial class CProcessCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public object Application { get; set; }
    }

    public partial class CProcessDefinition
    {
        public System.Guid GuidWfClass { get; set; }
        // WorkflowClassId, Name and DisplayName come from CWorkflowClassVO (SitesController casts to it).
        public string Description { get; set; }
        public System.DateTime CreationDate { get; set; }
        public int Version { get; set; }
        public bool HasSummaryForm { get; set; }
        public System.Guid EntityGuid { get; set; }
        /// <summary>Live processes are ad hoc; the others are designed (standard) processes.</summary>
        public string ProcessType { get; set; } = "Standard";
        public CProcessCategory Category { get; set; }

        /// <summary>The id of the process entity.</summary>
        public int GetProcessEntityId() => IdEntity;

        /// <summary>The name of the attribute of the application entity that relates it to the process entity (the
        /// process entity's name).</summary>
        public string GetPVToProcessRelatedAttributeName()
        {
            var pv = GetProcessPV();
            var attribute = pv.HasValue ? PrireNor.EntityManager.CEntityManager.GetEntity(pv.Value).Attributes.FirstOrDefault(a => a.Id == IdRelatedAttribute) : null;
            return attribute?.Name ?? PrireNor.EntityManager.CEntityManager.GetEntity(IdEntity).SurrogateKey;
        }
    }

    /// <summary>Process definitions by id, guid or status, from the process engine's processes.</summary>
    public static partial class CProcessDefinitionManager
    {
        public static CProcessDefinition From(Stubs.ProcessRecord process)
        {
            var entity = PrireNor.EntityManager.CEntityManager.GetEntity(process.EntityGuid);
            var attribute = Stubs.ApplicationEntities.AttributeFor(process);
            var app = Stubs.SeedData.Array("applications").OfType<Newtonsoft.Json.Linq.JObject>().FirstOrDefault(a => (int?)a["id"] == process.ApplicationId);
            return new CProcessDefinition
            {
                IdWfClass = process.Id,
                WorkflowClassId = process.Id,
                GuidWfClass = process.Guid,
                Name = process.Name,
                DisplayName = process.DisplayName,
                Description = process.DisplayName,
                Version = process.Version,
                CreationDate = new System.DateTime(2026, 1, 1),
                EntityGuid = process.EntityGuid,
                IdEntity = entity.Id,
                IdRelatedAttribute = attribute?.Id ?? 0,
                Category = new CProcessCategory
                {
                    Id = process.ApplicationId,
                    Name = (string)app?["name"],
                    Application = new PrireNor.Defs.WFES.CApplicationVO
                    {
                        Id = process.ApplicationId,
                        Name = (string)app?["name"],
                        DisplayName = (string)app?["displayName"] ?? (string)app?["name"],
                        Guid = Stubs.ProcessEngine.StableGuid("application", process.ApplicationId)
                    }
                }
            };
        }

        public static CProcessDefinition getProcessDefinitionByWfClassGuid(object credential, System.Guid processId)
        {
            var process = Stubs.ProcessEngine.FindProcess(processId) ?? throw new System.Collections.Generic.KeyNotFoundException("The process " + processId + " does not exist");
            return From(process);
        }

        public static CProcessDefinition GetExactProcessDefinition(object credential, int idWorkflow)
        {
            return From(Stubs.ProcessEngine.GetProcess(idWorkflow));
        }

        public static System.Collections.ArrayList getAllProcessDefinitionList(object credential, EStatus status)
        {
            return new System.Collections.ArrayList(Stubs.ProcessEngine.Processes().Select(From).ToList());
        }

        /// <summary>The definition of a live (ad hoc) process (seed "liveProcesses").</summary>
        public static CProcessDefinition GetAdhocProcessDefinition(System.Guid processId)
        {
            var live = Stubs.SeedData.Array("liveProcesses").OfType<Newtonsoft.Json.Linq.JObject>()
                .FirstOrDefault(p => string.Equals((string)p["guid"], processId.ToString(), System.StringComparison.OrdinalIgnoreCase))
                ?? throw new System.Collections.Generic.KeyNotFoundException("The live process " + processId + " does not exist");
            return new CProcessDefinition
            {
                GuidWfClass = processId,
                Name = (string)live["name"],
                DisplayName = (string)live["displayName"] ?? (string)live["name"],
                ProcessType = "Adhoc"
            };
        }

        /// <summary>A case of the process engine as a CProcess (its process entity row is its scope).</summary>
        public static PrireNor.EntityManager.CProcess ToCProcess(Stubs.CaseRecord record)
        {
            var process = Stubs.ProcessEngine.GetProcess(record.ProcessId);
            return new PrireNor.EntityManager.CProcess
            {
                Id = record.Id,
                RadicationNumber = record.RadNumber,
                SolutionDate = record.Closed,
                ProcessDefinition = From(process),
                ApplicationEntity = PrireNor.EntityManager.CEntityManager.GetEntity(process.EntityGuid),
                caseScope = new PrireNor.PAL.Scope(process.EntityGuid, record.SurrogateKey, record.Id)
            };
        }
    }
}

namespace PrireNor.WFES
{
    using System.Linq;

    /// <summary>A process definition is a workflow class (its id, name and display name).</summary>
    public partial class CProcessDefinition : PrireNor.Defs.WFES.CWorkflowClassVO
    {
        /// <summary>The process's id (its workflow class id).</summary>
        public int Id => IdWfClass;
    }

    public static partial class CProcessDefinitionManager
    {
        /// <summary>Every process definition.</summary>
        public static System.Collections.ArrayList getAllProcessDefinitionList()
        {
            return new System.Collections.ArrayList(Stubs.ProcessEngine.Processes().Select(From).ToList());
        }
    }

    public partial class CWorkflowManager
    {
        /// <summary>A case as a CProcess; KeyNotFoundException when the case does not exist.</summary>
        public PrireNor.EntityManager.CProcess getProcessInstance(PrireNor.Authentication.CCredential credential, int idCase)
        {
            var record = Stubs.ProcessEngine.FindCase(idCase) ?? throw new System.Collections.Generic.KeyNotFoundException("The case " + idCase + " does not exist");
            return CProcessDefinitionManager.ToCProcess(record);
        }
    }

    public partial class CWorkItem
    {
        /// <summary>The scope the workitem works in: its case's scope (a case has one scope).</summary>
        public PrireNor.PAL.IScopeable Scope => new PrireNor.PAL.ScopeManager().getCaseScope(IdCase);
    }
}
