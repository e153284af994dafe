// Stand-in for the missing product library Prirenor.UtilCommon.Scheduler.VOs: the values posted to change
// a maintenance task.
using System;
using Prirenor.UtilCommon.Scheduler.Enum;

namespace Prirenor.UtilCommon.Scheduler.VOs
{
    /// <summary>A change to a maintenance task, found by Id (or by type when Id is empty).</summary>
    public partial class RecurringJobData
    {
        public Guid Id { get; set; }

        public MaintenanceTaskType Type { get; set; }

        public bool? Enabled { get; set; }

        public int? IntervalMinutes { get; set; }

        public DateTime? NextRunTime { get; set; }
    }
}
