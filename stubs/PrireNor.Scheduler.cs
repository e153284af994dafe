// Stand-in for the missing product library PrireNor.Scheduler: the scheduler agent (runs the data jobs of
// the JOB table and the custom jobs that are due, logging each run) and the manager of data jobs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Prirenor.DA;
using Prirenor.Injection.Attributes;
using Prirenor.UtilCommon.Scheduler.Interfaces;
using PrireNor.Scheduler.JobsMetadataExecution;
using PrireNor.Scheduler.JobsMetadataExecution.BusinessObjects.CustomJob;

namespace PrireNor.Scheduler
{
    /// <summary>A data job: one row of the JOB table.</summary>
    public partial class DataJob : CJob
    {
        public DataJob(DataRow row)
        {
            IdJob = Convert.ToInt32(row["idJob"]);
            Name = Convert.ToString(row["jobName"]);
            Enabled = Convert.ToBoolean(row["jobEnabled"]);
            NextRunTime = row["jobNextRunTime"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["jobNextRunTime"]);
        }

        public int IdJob { get; }

        public string Name { get; }

        /// <summary>Saves the enabled state and next run in the JOB table.</summary>
        public override void Update()
        {
            using (var provider = CDataServiceFactory.getDatabaseFactory().createDataProvider())
            {
                provider.RunNonQuery("UPDATE JOB SET jobEnabled = @enabled, jobNextRunTime = @next WHERE idJob = @id",
                    new Dictionary<string, object> { { "enabled", Enabled }, { "next", NextRunTime }, { "id", IdJob } });
            }
        }
    }

    public partial class CJobManager
    {
        /// <summary>The data job of the id; null when the JOB table has none.</summary>
        public CJob GetJob(int idJob)
        {
            using (var provider = CDataServiceFactory.getDatabaseFactory().createDataProvider())
            {
                var table = provider.RunQuery("SELECT * FROM JOB WHERE idJob = @id AND DELETED <> 1", "JOB",
                    new Dictionary<string, object> { { "id", idJob } }).Tables["JOB"];
                return table.Rows.Count == 0 ? null : new DataJob(table.Rows[0]);
            }
        }
    }

    public partial class SchedulerAgentStatus
    {
        /// <summary>When the agent last ran (DateTime.MinValue when it has not run).</summary>
        public DateTime LastRanAt { get; set; }

        public int DataJobsRun { get; set; }

        public int CustomJobsRun { get; set; }
    }

    public partial interface ISchedulerAgentService
    {
        void Run();

        SchedulerAgentStatus GetStatus();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class SchedulerAgentService : ISchedulerAgentService
    {
        private readonly IJobsDataManager _jobsDataManager;
        private readonly IJobMapper _jobMapper;
        private readonly object _lock = new object();
        private SchedulerAgentStatus _status = new SchedulerAgentStatus { LastRanAt = DateTime.MinValue };

        public SchedulerAgentService(IJobsDataManager jobsDataManager, IJobMapper jobMapper)
        {
            _jobsDataManager = jobsDataManager;
            _jobMapper = jobMapper;
        }

        /// <summary>
        /// Runs what is due now: each enabled data job whose next run has come is logged in JOBLOG and
        /// left with no next run; each enabled custom job whose next run has come is logged and moved on.
        /// </summary>
        public void Run()
        {
            lock (_lock)
            {
                var now = DateTime.Now;
                var dataJobs = 0;
                using (var provider = CDataServiceFactory.getDatabaseFactory().createDataProvider())
                {
                    var due = provider.RunQuery(
                        "SELECT idJob FROM JOB WHERE jobEnabled = 1 AND DELETED <> 1 AND jobNextRunTime IS NOT NULL " +
                        "AND jobNextRunTime <= @now AND YEAR(jobNextRunTime) <> 9999", "JOB",
                        new Dictionary<string, object> { { "now", now } }).Tables["JOB"];
                    foreach (DataRow row in due.Rows)
                    {
                        var id = Convert.ToInt32(row["idJob"]);
                        provider.RunNonQuery("INSERT INTO JOBLOG (idJob, jobExecutionDate, jobLogResult) VALUES (@id, @now, 'Executed')",
                            new Dictionary<string, object> { { "id", id }, { "now", now } });
                        provider.RunNonQuery("UPDATE JOB SET jobNextRunTime = NULL WHERE idJob = @id",
                            new Dictionary<string, object> { { "id", id } });
                        dataJobs++;
                    }
                }

                var metadata = Stubs.MetadataStore.All<Prirenor.Metadata.Scheduler.Custom.Job>();
                var data = _jobsDataManager.GetCustomJobsData();
                _jobsDataManager.InsertIfNotExistsCustomJobData(metadata, data);
                var running = _jobsDataManager.GetCustomJobsData()
                    .Select(d => new CustomJobRunning { Id = d.Id, NextRunTime = d.NextRunTime, Job = metadata.FirstOrDefault(m => m.Id == d.Id) })
                    .Where(d => d.Job != null && d.Job.Enabled && d.NextRunTime <= now)
                    .ToList();
                var customJobs = 0;
                foreach (var job in _jobMapper.MapBusinessToExecutionObject(running).OfType<CustomJobExecution>())
                {
                    job.Execute(now);
                    customJobs++;
                }

                _status = new SchedulerAgentStatus { LastRanAt = now, DataJobsRun = dataJobs, CustomJobsRun = customJobs };
            }
        }

        public SchedulerAgentStatus GetStatus()
        {
            return _status;
        }
    }
}
