// Stand-in for the missing product library PrireNor.Scheduler.JobsMetadataExecution.BusinessObjects.CustomJob:
// a custom job's run data (its next run) with its metadata definition.
using System;
using Prirenor.Metadata.Scheduler.Custom;

namespace PrireNor.Scheduler.JobsMetadataExecution.BusinessObjects.CustomJob
{
    public partial class CustomJobRunning
    {
        public Guid Id { get; set; }

        /// <summary>The next run; DateTime.MaxValue when the job has none.</summary>
        public DateTime NextRunTime { get; set; }

        public Job Job { get; set; }
    }
}
