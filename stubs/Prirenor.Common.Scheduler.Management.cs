// Stand-in for the missing product library Prirenor.Common.Scheduler.Management: the maintenance tasks
// (recurring housekeeping of the server), kept in memory and seeded from the seed data's "maintenanceTasks".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.UtilCommon.Scheduler.Enum;

namespace Prirenor.Common.Scheduler.Management
{
    public partial class MaintenanceTask
    {
        public Guid Id { get; set; }

        public MaintenanceTaskType Type { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public int IntervalMinutes { get; set; }

        public DateTime? NextRunTime { get; set; }
    }

    public static partial class MaintenanceTaskStore
    {
        private static readonly object _lock = new object();
        private static List<MaintenanceTask> _tasks;

        private static List<MaintenanceTask> Tasks
        {
            get
            {
                if (_tasks == null)
                {
                    _tasks = Stubs.SeedData.Array("maintenanceTasks").Select(t => new MaintenanceTask
                    {
                        Id = Guid.Parse(t.Value<string>("id")),
                        Type = (MaintenanceTaskType)System.Enum.Parse(typeof(MaintenanceTaskType), t.Value<string>("type"), true),
                        Name = t.Value<string>("name"),
                        Enabled = t.Value<bool?>("enabled") ?? true,
                        IntervalMinutes = t.Value<int?>("intervalMinutes") ?? 1440,
                        NextRunTime = t.Value<DateTime?>("nextRunTime")
                    }).ToList();
                }
                return _tasks;
            }
        }

        /// <summary>Copies of the tasks.</summary>
        public static List<MaintenanceTask> All()
        {
            lock (_lock)
            {
                return Tasks.Select(t => (MaintenanceTask)t.MemberwiseCloneTask()).ToList();
            }
        }

        /// <summary>Applies the change to the task found (by id, else the task of its type); false when none is found.</summary>
        public static bool Update(Guid id, MaintenanceTaskType type, bool? enabled, int? intervalMinutes, DateTime? nextRunTime)
        {
            lock (_lock)
            {
                var task = id != Guid.Empty ? Tasks.FirstOrDefault(t => t.Id == id) : Tasks.FirstOrDefault(t => t.Type == type);
                if (task == null || task.Type != type)
                {
                    return false;
                }
                if (enabled.HasValue) task.Enabled = enabled.Value;
                if (intervalMinutes.HasValue) task.IntervalMinutes = intervalMinutes.Value;
                if (nextRunTime.HasValue) task.NextRunTime = nextRunTime.Value;
                return true;
            }
        }
    }

    public partial class MaintenanceTask
    {
        internal MaintenanceTask MemberwiseCloneTask() => (MaintenanceTask)MemberwiseClone();
    }
}
