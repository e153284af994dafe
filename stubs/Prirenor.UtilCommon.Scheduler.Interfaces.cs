// Stand-in for the missing product library Prirenor.UtilCommon.Scheduler.Interfaces: a scheduled
// job's schedules and steps.
using System;

namespace Prirenor.UtilCommon.Scheduler.Interfaces
{
    public partial interface IJobSchedule
    {
        int Id { get; }
        string Name { get; }
        bool Recurring { get; }
        string Occurs { get; }
        DateTime StartDate { get; }
        string ScheduleType { get; }
    }

    public partial interface IJobStep
    {
        int Id { get; }
        string Name { get; }
        string Description { get; }
        string Code { get; }
    }

    public partial class JobSchedule : IJobSchedule
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Recurring { get; set; }
        public string Occurs { get; set; }
        public DateTime StartDate { get; set; }
        public string ScheduleType { get; set; }
    }

    public partial class JobStep : IJobStep
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
    }
}

namespace Prirenor.UtilCommon.Scheduler.Interfaces
{
    public partial interface IJob
    {
        bool Enabled { get; }

        DateTime? NextRunTime { get; }
    }

    /// <summary>A job as the scheduler runs it: SetEnabled and SetNextRunTime change it, Update saves it.</summary>
    public abstract partial class CJob : IJob
    {
        public bool Enabled { get; protected set; }

        public DateTime? NextRunTime { get; protected set; }

        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
        }

        public void SetNextRunTime(DateTime nextRunTime)
        {
            NextRunTime = nextRunTime;
        }

        public abstract void Update();
    }
}
