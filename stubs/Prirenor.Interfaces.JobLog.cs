// Stand-in for the missing product library Prirenor.Interfaces.JobLog: the log of a custom job's runs.
using System;
using Prirenor.Interfaces.Jobs.BL.Status;

namespace Prirenor.Interfaces.JobLog
{
    public partial class CustomJobLogInfo
    {
        /// <summary>The guid of the custom job.</summary>
        public Guid GuidLog { get; set; }

        public DateTime? JobExecutionDate { get; set; }

        public JobExecutionStatus Status { get; set; }
    }
}
