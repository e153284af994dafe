// Stand-in for the missing product library Prirenor.Interfaces.Scheduler.Management: the background job
// manager (maintenance tasks and custom jobs, listed and changed).
using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Common.Scheduler.Management;
using Prirenor.Injection.Attributes;
using Prirenor.UtilCommon.Scheduler.Enum;
using Prirenor.UtilCommon.Scheduler.VOs;
using PrireNor.Scheduler.JobsMetadataExecution;

namespace Prirenor.Interfaces.Scheduler.Management
{
    public partial interface IBackgroundJobManager
    {
        /// <summary>Changes a maintenance task; throws when no task matches.</summary>
        void UpdateMaintenanceTask(RecurringJobData jobInfo);

        /// <summary>All maintenance tasks (a List&lt;object&gt;).</summary>
        object GetMaintenanceTasksData();

        /// <summary>The maintenance tasks of the type (a List&lt;object&gt;).</summary>
        object GetMaintenanceTasksDataByType(int type);

        /// <summary>The custom jobs with their next run (a List&lt;object&gt;).</summary>
        object GetCustomJobsData();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class BackgroundJobManager : IBackgroundJobManager
    {
        private readonly IJobsDataManager _jobsDataManager;

        public BackgroundJobManager(IJobsDataManager jobsDataManager)
        {
            _jobsDataManager = jobsDataManager;
        }

        public void UpdateMaintenanceTask(RecurringJobData jobInfo)
        {
            if (!MaintenanceTaskStore.Update(jobInfo.Id, jobInfo.Type, jobInfo.Enabled, jobInfo.IntervalMinutes, jobInfo.NextRunTime))
            {
                throw new ArgumentException("No maintenance task " + (jobInfo.Id != Guid.Empty ? jobInfo.Id.ToString() : jobInfo.Type.ToString()));
            }
        }

        private static object View(MaintenanceTask t)
        {
            return new { id = t.Id, type = t.Type.ToString(), typeId = (int)t.Type, name = t.Name, enabled = t.Enabled, intervalMinutes = t.IntervalMinutes, nextRunTime = t.NextRunTime };
        }

        public object GetMaintenanceTasksData()
        {
            return MaintenanceTaskStore.All().Select(View).ToList();
        }

        public object GetMaintenanceTasksDataByType(int type)
        {
            return MaintenanceTaskStore.All().Where(t => (int)t.Type == type).Select(View).ToList();
        }

        public object GetCustomJobsData()
        {
            var metadata = Stubs.MetadataStore.All<Prirenor.Metadata.Scheduler.Custom.Job>();
            _jobsDataManager.InsertIfNotExistsCustomJobData(metadata, _jobsDataManager.GetCustomJobsData());
            var data = _jobsDataManager.GetCustomJobsData();
            return metadata.Select(m => (object)new
            {
                id = m.Id,
                name = m.CatalogName,
                description = m.Description,
                enabled = m.Enabled,
                nextRunTime = data.Where(d => d.Id == m.Id && d.NextRunTime != DateTime.MaxValue).Select(d => (DateTime?)d.NextRunTime).FirstOrDefault()
            }).ToList();
        }
    }
}
