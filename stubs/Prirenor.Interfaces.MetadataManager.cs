// Stand-in for the missing product library Prirenor.Interfaces.MetadataManager: the metadata manager's
// reading of scheduler jobs.
using System.Collections.Generic;
using System.Linq;
using Prirenor.Metadata.Interfaces;
using Prirenor.UtilCommon.Scheduler.Enum;

namespace Prirenor.Interfaces.MetadataManager
{
    public static partial class MetadataManagerJobExtensions
    {
        /// <summary>The jobs of the kind kept in the metadata (custom jobs are Prirenor.Metadata.Scheduler.Custom.Job).</summary>
        public static List<T> GetJobs<T>(this IMetadataManager metadataManager, JobSchedulerType.JobType jobType)
        {
            Stubs.OpsSeed.Ensure();
            if (jobType == JobSchedulerType.JobType.Custom && !typeof(Prirenor.Metadata.Scheduler.Custom.Job).IsAssignableFrom(typeof(T)))
            {
                return new List<T>();
            }
            return Stubs.MetadataStore.All<T>().ToList();
        }
    }
}
