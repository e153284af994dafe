// Stand-in for the missing product library Prirenor.BusinessEntities.Processes: a process's workflow
// and its tasks as business entities (their configured durations).
using System;

namespace Prirenor.BusinessEntities.Processes
{
    public partial class Task
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        /// <summary>The configured duration, in minutes.</summary>
        public int Duration { get; set; }
        public TaskType TaskType { get; set; } = TaskType.WebFormUserTask;

        /// <summary>The task's form (a form over the process entity's attributes).</summary>
        public Guid? IdForm { get; set; }

        public static Task From(Stubs.TaskRecord t)
        {
            return new Task { Id = t.Id, Guid = t.Guid, Name = t.Name, DisplayName = t.DisplayName, Description = t.Description, Duration = t.Duration, TaskType = TaskType.WebFormUserTask, IdForm = Stubs.ProcessEngineGuid.For("task-form", t.Id.ToString()) };
        }
    }

    public partial class Workflow
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>The configured duration of the workflow, in minutes.</summary>
        public int EstimatedDuration { get; set; }
    }
}

namespace Prirenor.BusinessEntities.Processes
{
    /// <summary>Keys of the project's information table (BIZAGIINFO infoKey).</summary>
    public enum PrireNorInfoKey
    {
        AdvancedDeployment,
        ProjectName,
        VersionClass,
        Environment
    }
}

namespace Prirenor.BusinessEntities.Processes
{
    using System;

    /// <summary>The kinds of task (user tasks have forms).</summary>
    public enum TaskType
    {
        WebFormUserTask = 1,
        SystemBoundWebFormUserTask = 2,
        BackUser = 3,
        UiBackUser = 4,
        ScriptTask = 5,
        ServiceTask = 6,
        Event = 7
    }

    /// <summary>A workitem of a case.</summary>
    public partial class WorkItem
    {
        public long Id { get; set; }
        public int IdCase { get; set; }
        public int IdTask { get; set; }
        public Task Task { get; set; }
        /// <summary>1 when the workitem is closed (completed or aborted), 0 while pending.</summary>
        public int Closed { get; set; }
        public int IdUser { get; set; }
        public DateTime EntryDate { get; set; }

        public static WorkItem From(Stubs.WorkItemRecord w)
        {
            var task = Stubs.ProcessEngine.FindTask(w.TaskId);
            return new WorkItem
            {
                Id = w.Id,
                IdCase = w.CaseId,
                IdTask = w.TaskId,
                Task = task == null ? null : Task.From(task),
                Closed = w.IsPending ? 0 : 1,
                IdUser = w.AssigneeId,
                EntryDate = w.EntryDate
            };
        }
    }
}
