// Stand-in for the missing product library Prirenor.UtilCommon.Scheduler.Enum: the kinds of scheduler jobs
// (their ids match the JOBTYPE table) and of maintenance tasks.
namespace Prirenor.UtilCommon.Scheduler.Enum
{
    /// <summary>The kinds of data jobs; the values are the idJobType of the JOBTYPE table.</summary>
    public enum JobType
    {
        Timer = 1,
        AsynchronousActivity = 2,
        Replication = 3,
        Notification = 4,
        Custom = 5
    }

    public static partial class JobSchedulerType
    {
        /// <summary>The kinds of jobs in the metadata.</summary>
        public enum JobType
        {
            Custom,
            System
        }
    }

    public enum MaintenanceTaskType
    {
        Undefined = 0,
        RecurringTask = 1,
        BamcubeArchiveProcess = 2,
        CleanUpLogs = 3,
        CleanUpTemporaryFiles = 4
    }
}
