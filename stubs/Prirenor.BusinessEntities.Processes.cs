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
        public int TaskType { get; set; } = 1;

        public static Task From(Stubs.TaskRecord t)
        {
            return new Task { Id = t.Id, Guid = t.Guid, Name = t.Name, DisplayName = t.DisplayName, Description = t.Description, Duration = t.Duration, TaskType = 1 };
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
