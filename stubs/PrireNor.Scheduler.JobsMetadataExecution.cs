// Stand-in for the missing product library PrireNor.Scheduler.JobsMetadataExecution: the run data of custom
// jobs (next run of each, log of runs), kept in memory, and the mapping of custom jobs to the jobs the
// scheduler runs (whose Update saves the enabled state in the metadata and the next run in the data).
using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.Interfaces.JobLog;
using Prirenor.Interfaces.Jobs.BL.Status;
using Prirenor.Metadata.Scheduler.Custom;
using Prirenor.UtilCommon.Scheduler.Interfaces;
using PrireNor.Scheduler.JobsMetadataExecution.BusinessObjects.CustomJob;

namespace PrireNor.Scheduler.JobsMetadataExecution
{
    public partial interface IJobsDataManager
    {
        List<CustomJobRunning> GetCustomJobsData();

        List<CustomJobLogInfo> GetCustomJobsLog();

        /// <summary>Adds run data for each job of the metadata that has none; true when any was added.</summary>
        bool InsertIfNotExistsCustomJobData(List<Job> customJobsMetadata, List<CustomJobRunning> customJobsData);

        /// <summary>The run data of the job (a copy); null when it has none.</summary>
        CustomJobRunning GetCustomJobsDataById(Guid id);

        void UpdateCustomJobData(Guid id, DateTime nextRunTime);

        void AddCustomJobLog(CustomJobLogInfo log);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class JobsDataManager : IJobsDataManager
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Guid, DateTime> _nextRuns = new Dictionary<Guid, DateTime>();
        private static readonly List<CustomJobLogInfo> _logs = new List<CustomJobLogInfo>();

        public JobsDataManager()
        {
            Stubs.OpsSeed.Ensure();
        }

        public List<CustomJobRunning> GetCustomJobsData()
        {
            lock (_lock)
            {
                return _nextRuns.Select(p => new CustomJobRunning { Id = p.Key, NextRunTime = p.Value }).ToList();
            }
        }

        /// <summary>The last run of each job.</summary>
        public List<CustomJobLogInfo> GetCustomJobsLog()
        {
            lock (_lock)
            {
                return _logs.GroupBy(l => l.GuidLog).Select(g => g.OrderByDescending(l => l.JobExecutionDate).First()).ToList();
            }
        }

        public bool InsertIfNotExistsCustomJobData(List<Job> customJobsMetadata, List<CustomJobRunning> customJobsData)
        {
            var inserted = false;
            lock (_lock)
            {
                foreach (var job in customJobsMetadata.Where(j => j.Id.HasValue))
                {
                    if (_nextRuns.ContainsKey(job.Id.Value) || customJobsData.Any(d => d.Id == job.Id.Value))
                    {
                        continue;
                    }
                    _nextRuns[job.Id.Value] = NextRun(job, DateTime.Now);
                    inserted = true;
                }
            }
            return inserted;
        }

        /// <summary>The first run of the job's schedules at or after the moment; MaxValue when none.</summary>
        public static DateTime NextRun(Job job, DateTime moment)
        {
            var runs = (job.Schedules ?? new List<Prirenor.Metadata.Scheduler.Schedule>()).Select(s => s.NextRunAfter(moment)).ToList();
            return runs.Count == 0 ? DateTime.MaxValue : runs.Min();
        }

        public CustomJobRunning GetCustomJobsDataById(Guid id)
        {
            lock (_lock)
            {
                DateTime next;
                return _nextRuns.TryGetValue(id, out next) ? new CustomJobRunning { Id = id, NextRunTime = next } : null;
            }
        }

        public void UpdateCustomJobData(Guid id, DateTime nextRunTime)
        {
            lock (_lock)
            {
                _nextRuns[id] = nextRunTime;
            }
        }

        public void AddCustomJobLog(CustomJobLogInfo log)
        {
            lock (_lock)
            {
                _logs.Add(log);
            }
        }
    }

    public partial interface IJobMapper
    {
        /// <summary>The jobs that the scheduler runs (CJob) for the custom jobs' data.</summary>
        IEnumerable<CJob> MapBusinessToExecutionObject(List<CustomJobRunning> customJobs);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class JobMapper : IJobMapper
    {
        private readonly IJobsDataManager _dataManager;

        public JobMapper(IJobsDataManager dataManager)
        {
            _dataManager = dataManager;
        }

        public IEnumerable<CJob> MapBusinessToExecutionObject(List<CustomJobRunning> customJobs)
        {
            return customJobs.Where(c => c != null && c.Job != null).Select(c => (CJob)new CustomJobExecution(c, _dataManager)).ToList();
        }
    }

    /// <summary>A custom job as the scheduler runs it.</summary>
    public partial class CustomJobExecution : CJob
    {
        private readonly CustomJobRunning _running;
        private readonly IJobsDataManager _dataManager;

        public CustomJobExecution(CustomJobRunning running, IJobsDataManager dataManager)
        {
            _running = running;
            _dataManager = dataManager;
            Enabled = running.Job.Enabled;
            NextRunTime = running.NextRunTime.Year == DateTime.MaxValue.Year ? (DateTime?)null : running.NextRunTime;
        }

        public Guid Id => _running.Id;

        /// <summary>Saves the enabled state in the job's metadata and the next run in its data.</summary>
        public override void Update()
        {
            _running.Job.Enabled = Enabled;
            Stubs.MetadataStore.Put(_running.Job);
            _running.NextRunTime = NextRunTime ?? DateTime.MaxValue;
            _dataManager.UpdateCustomJobData(_running.Id, _running.NextRunTime);
        }

        /// <summary>Runs the job now: logs the run and moves its next run to the next one of its schedules.</summary>
        public void Execute(DateTime moment)
        {
            _dataManager.AddCustomJobLog(new CustomJobLogInfo { GuidLog = _running.Id, JobExecutionDate = moment, Status = JobExecutionStatus.Succeeded });
            _running.NextRunTime = JobsDataManager.NextRun(_running.Job, moment.AddSeconds(1));
            NextRunTime = _running.NextRunTime;
            _dataManager.UpdateCustomJobData(_running.Id, _running.NextRunTime);
        }
    }
}
