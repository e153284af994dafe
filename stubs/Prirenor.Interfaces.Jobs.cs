// Stand-in for the missing product library Prirenor.Interfaces.Jobs: what a job update carries.
using System;

namespace Prirenor.Interfaces.Jobs
{
    public partial class JobInfo
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public bool Enabled { get; set; }
        public DateTime NextRunTime { get; set; }
    }
}

namespace Prirenor.Interfaces.Jobs
{
    using System.Linq;
    using Prirenor.Injection.Attributes;
    using PrireNor.Scheduler.JobsMetadataExecution;
    using PrireNor.Scheduler.JobsMetadataExecution.BusinessObjects.CustomJob;

    /// <summary>Changes custom jobs.</summary>
    public partial interface IJobManagerFacade
    {
        /// <summary>Sets the custom job's enabled state and, when given (not MinValue), its next run.</summary>
        void UpdateJob(JobInfo jobInfo);
    }

    public partial interface IJobManagerFacadeFactory
    {
        IJobManagerFacade GetJobManagerFacade();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class JobManagerFacadeFactory : IJobManagerFacadeFactory
    {
        private readonly IJobsDataManager _dataManager;
        private readonly IJobMapper _mapper;

        public JobManagerFacadeFactory(IJobsDataManager dataManager, IJobMapper mapper)
        {
            _dataManager = dataManager;
            _mapper = mapper;
        }

        public IJobManagerFacade GetJobManagerFacade()
        {
            return new JobManagerFacade(_dataManager, _mapper);
        }
    }

    public partial class JobManagerFacade : IJobManagerFacade
    {
        private readonly IJobsDataManager _dataManager;
        private readonly IJobMapper _mapper;

        public JobManagerFacade(IJobsDataManager dataManager, IJobMapper mapper)
        {
            _dataManager = dataManager;
            _mapper = mapper;
        }

        public void UpdateJob(JobInfo jobInfo)
        {
            var metadata = Stubs.MetadataStore.Get<Prirenor.Metadata.Scheduler.Custom.Job>(jobInfo.Guid);
            if (metadata == null)
            {
                throw new ArgumentException("No custom job " + jobInfo.Guid);
            }
            _dataManager.InsertIfNotExistsCustomJobData(new System.Collections.Generic.List<Prirenor.Metadata.Scheduler.Custom.Job> { metadata },
                _dataManager.GetCustomJobsData());
            var running = _dataManager.GetCustomJobsDataById(jobInfo.Guid);
            running.Job = metadata;
            var job = _mapper.MapBusinessToExecutionObject(new System.Collections.Generic.List<CustomJobRunning> { running }).First();
            job.SetEnabled(jobInfo.Enabled);
            if (jobInfo.NextRunTime != DateTime.MinValue)
            {
                job.SetNextRunTime(jobInfo.NextRunTime);
            }
            job.Update();
        }
    }
}
