/*
 * Serves a scheduler client: it lists jobs and lets the client enable or disable a job or change
 * its next run time. Custom jobs are built in memory by joining job definitions from the metadata
 * manager with runtime rows and execution logs from the jobs data manager. Every other job type is
 * read from the JOB and JOBLOG tables, with one query per row of JOBTYPE, split into waiting and
 * executed jobs. Update loads the execution-side job, through CJobManager or through the job
 * mapper for custom jobs, applies only the fields that changed and then persists it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Scheduler;
using PrireNor.Scheduler.JobsMetadataExecution;
using PrireNor.Scheduler.JobsMetadataExecution.BusinessObjects.CustomJob;
using Prirenor.Interfaces.JobLog;
using Prirenor.Metadata;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Scheduler;
using Prirenor.Metadata.Scheduler.Custom;
using Prirenor.UtilCommon.Scheduler.Enum;
using Newtonsoft.Json.Linq;
using Prirenor.DA;
using Prirenor.Interfaces.MetadataManager;
using Job = Prirenor.Metadata.Scheduler.Custom.Job;

namespace PrivaTo.Rest.Controllers.Scheduler
{
    [RoutePrefix("api/SchedulerMcClient")]
    [AllowOAuth2]
    [AllowUserAuthenticated]
    public class SchedulerMcClientController : ApiController
    {
        /// <summary>
        /// The data manager supplies custom job runtime rows and logs, the metadata manager
        /// supplies job definitions, and the mapper turns business objects into executable CJob
        /// instances.
        /// </summary>
        private readonly IJobsDataManager _jobsDataManager;
        private readonly IMetadataManager _metadataManager;
        private readonly IJobMapper _jobMapper;

        public SchedulerMcClientController(IJobsDataManager jobsDataManager, IMetadataManager metadataManager, IJobMapper jobMapper)
        {
            _jobsDataManager = jobsDataManager;
            _metadataManager = metadataManager;
            _jobMapper = jobMapper;
        }

        /// <summary>
        /// Definitions, runtime rows and logs are read first; when the insert step reports that
        /// rows were added, all three lists are read again so that the inner join in
        /// GetCustomJobsWithNextRunTime sees the new runtime rows and does not drop those jobs.
        /// </summary>
        [Route("Metadata"), AllowAnonymous, HttpGet]
        public async Task<object> GetCustomJobs()
        {
            //get lists and check if there no jobs 
            var customJobsMetadata = _metadataManager.GetJobs<Job>(Prirenor.UtilCommon.Scheduler.Enum.JobSchedulerType.JobType.Custom);
            var customJobsData = _jobsDataManager.GetCustomJobsData();
            var customJobsLog = _jobsDataManager.GetCustomJobsLog();

            if (_jobsDataManager.InsertIfNotExistsCustomJobData(customJobsMetadata, customJobsData))
            {
                customJobsMetadata = _metadataManager.GetJobs<Job>(Prirenor.UtilCommon.Scheduler.Enum.JobSchedulerType.JobType.Custom);
                customJobsData = _jobsDataManager.GetCustomJobsData();
                customJobsLog = _jobsDataManager.GetCustomJobsLog();
            }

            var jobs = BuildCustomJobs(customJobsMetadata, customJobsData, customJobsLog);

            // The jobs are already built synchronously at this point; Task.Run only wraps the Ok
            // result.
            return await Task.Run(() => Ok(jobs));
        }

        /// <summary>
        /// Each JOBTYPE row's idJobType is cast to the JobType enum, and that type's jobs are
        /// appended in order, one type after another, because each call is awaited in turn.
        /// </summary>
        [Route("Data"), AllowAnonymous, HttpGet]
        public async Task<object> GetDataJobs()
        {
            var jobs = new List<JobClientModel>();
            var dtJobTypes = GetJobTypes();
            foreach (DataRow drJobType in dtJobTypes.Rows)
            {
                jobs.AddRange(await GetFromRepository((JobType)Convert.ToInt32(drJobType["idJobType"])));
            }
            return Ok(jobs);
        }

        /// <summary>
        /// Returns BadRequest for a missing body or an unknown job, Ok(false) when nothing differs,
        /// and Ok(true) after saving.
        /// </summary>
        [Route(""), HttpPost]
        public async Task<object> Update([FromBody] JObject jobClient)
        {
            if (jobClient == null)
            {
                return BadRequest();
            }
            Prirenor.UtilCommon.Scheduler.Interfaces.CJob cJob;
            var job = jobClient.ToObject<JobClientModel>();
            // Custom jobs are not looked up by IdJob; they are rebuilt from their Id through
            // metadata and runtime data.
            if (job.JobType != JobType.Custom)
            {
                var manager = new CJobManager();
                cJob = manager.GetJob(job.IdJob);
            }
            else
            {
                cJob = GetCustomJob(job);
            }
            if (cJob == null)
                return BadRequest("cJob null");
            // If the request's enabled flag and next run time both match the stored job, nothing
            // is written; for example enabled true with an equal time returns false.
            if (job.JobEnabled == ((Prirenor.UtilCommon.Scheduler.Interfaces.IJob)cJob).Enabled && ((Prirenor.UtilCommon.Scheduler.Interfaces.IJob)cJob).NextRunTime == job.JobNextRunTime)
            {
                return Ok(false);
            }
            if (((Prirenor.UtilCommon.Scheduler.Interfaces.IJob)cJob).Enabled != job.JobEnabled)
            {
                cJob.SetEnabled(job.JobEnabled);
            }

            // A null JobNextRunTime never clears the stored time; it still gets past the check
            // above, so Update runs and true is returned even though only the enabled flag can
            // change.
            if (((Prirenor.UtilCommon.Scheduler.Interfaces.IJob)cJob).NextRunTime != job.JobNextRunTime && job.JobNextRunTime != null)
            {
                cJob.SetNextRunTime(job.JobNextRunTime.Value);
            }

            await Task.Run(() => cJob.Update());

            return Ok(true);
        }

        /// <summary>
        /// Loads the definition with fields and relationships and attaches it to the runtime row,
        /// then maps a one-item list; an empty mapping yields null, which Update reports as "cJob
        /// null".
        /// </summary>
        private Prirenor.UtilCommon.Scheduler.Interfaces.CJob GetCustomJob(JobClientModel drJob)
        {
            var customJobobjs = new List<CustomJobRunning>();
            var customJobMetadata = _metadataManager.GetById<Job>(drJob.Id, LoadType.FieldsAndRelationships);
            var customJobData = _jobsDataManager.GetCustomJobsDataById(drJob.Id);

            customJobData.Job = customJobMetadata;
            customJobobjs.Add(customJobData);

            return ((IEnumerable<Prirenor.UtilCommon.Scheduler.Interfaces.CJob>)_jobMapper.MapBusinessToExecutionObject(customJobobjs)).FirstOrDefault();
        }

        /// <summary>
        /// Waiting jobs come first and executed jobs after them; a null list from either call is
        /// skipped.
        /// </summary>
        private async Task<List<JobClientModel>> GetFromRepository(JobType jobType)
        {
            var jobs = new List<JobClientModel>();
            var waiting = await GetAll(jobType, false);
            var executed = await GetAll(jobType, true);
            if (waiting != null)
            {
                jobs.AddRange(waiting);
            }
            if (executed != null)
            {
                jobs.AddRange(executed);
            }
            return jobs;
        }

        /// <summary>
        /// The query returns at most 1000 non-deleted jobs of one type; year 9999 in jobNextRunTime
        /// marks a job with no next run. Waiting jobs need a non-null next run time outside year
        /// 9999, while executed jobs have a null time or year 9999. The JOBLOG left join keeps only
        /// the row at the job's latest execution date, or no log row at all.
        /// </summary>
        private async Task<List<JobClientModel>> GetAll(JobType jobType, bool executed)
        {
            if (jobType == JobType.Custom)
            {
                await Task.Run(() => Ok());
            }
            const string joblog = "JOBLOG";
            const string job = "JOB";
            const int max_year = 9999;

            // For executed=false the filter reads "jobNextRunTime IS NOT NULL AND
            // YEAR(jobNextRunTime) <> '9999'" and orders by creation date; for true it reads "IS
            // NULL OR YEAR(...) = '9999'" and orders by execution date.
            var sqlQuery =
                string.Format(
                    @" SELECT top 1000 jbs.*, jbl.jobExecutionDate, {8} as JobExecuted  FROM {2} jbs LEFT OUTER JOIN {4} jbl " +
                    " ON  jbs.idJob = jbl.idJob WHERE jobType = {0} " +
                    "    AND (jobNextRunTime {1} {6} '{7}')" +
                    "    AND (jbl.jobExecutionDate >= (SELECT MAX(JL.jobExecutionDate) " +
                    " FROM {4} JL WHERE JL.idJob = jbs.idJob) " +
                    "    OR jbl.jobExecutionDate IS NULL) {3} Order by {5}",
                    (int)jobType,
                    executed ? " IS NULL " : " IS NOT NULL ",
                    job,
                    @"  AND jbs.DELETED<>1",
                    joblog,
                    executed ? "jbl.jobExecutionDate DESC" : "jbs.jobCreationDate DESC",
                    executed ? "OR YEAR(jobNextRunTime) =" : "AND YEAR(jobNextRunTime) <>",
                    max_year,
                    executed ? "1" : "0");

            // The result table is named JOB inside the returned DataSet, so it is fetched under
            // that name.
            using (IDataProvider dp = CDataServiceFactory.getDatabaseFactory().createDataProvider())
            {
                var dsJob = dp.RunQuery(sqlQuery, job).Tables[job];

                // idJob and jobEnabled are read as non-nullable types, so a DBNull in either
                // column throws InvalidCastException; the other columns map DBNull to null.
                var query = from DataRow m in dsJob.AsEnumerable()
                            select new JobClientModel()
                            {
                                IdJob = m.Field<int>("idJob"),
                                JobName = m.Field<string>("jobName"),
                                JobDescription = m.Field<string>("jobDescription"),
                                JobType = jobType,
                                JobCreationDate = m.Field<DateTime?>("jobCreationDate"),
                                JobEnabled = m.Field<bool>("jobEnabled"),
                                IdCreatoruser = m.Field<int?>("idCreatorUser"),
                                JobNextRunTime = m.Field<DateTime?>("jobNextRunTime"),
                                IdCase = m.Field<int?>("idCase"),
                                IdWorkItem = m.Field<long?>("idWorkItem"),
                                JobExecutionDate = m.Field<DateTime?>("jobExecutionDate"),
                                JobExecuted = executed
                            };
                var result = query.ToList();
                // ToList runs the projection before the provider is disposed at the end of the
                // using block.
                return await Task.Run(() => result);
            }
        }

        /// <summary>
        /// Any failure while reading JOBTYPE is rethrown as an ApplicationException that keeps the
        /// original as the inner exception and asks for a database upgrade.
        /// </summary>
        private DataTable GetJobTypes()
        {
            try
            {
                using (
                    IDataProvider dp = CDataServiceFactory.getDatabaseFactory().createDataProvider())
                {
                    return dp.RunQuery(" SELECT * FROM JOBTYPE", "JOBTYPE").Tables["JOBTYPE"];
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Job enhancements not installed in database, please upgrade",
                    ex);
            }
        }

        /// <summary>
        /// Both passes read the same joined set, and DateTime.MaxValue's year (9999) marks "no next
        /// run". The group join with DefaultIfEmpty keeps jobs that have no log, and a job with
        /// several log entries yields one row per entry. Each pass takes at most 1000, so up to
        /// 2000 rows come back.
        /// </summary>
        private List<JobClientModel> BuildCustomJobs(List<Job> customJobsMetadata, List<CustomJobRunning> customJobsData, List<CustomJobLogInfo> customJobsLog)
        {
            var nowDate = DateTime.Now;
            var customJobs = new List<JobClientModel>();
            var jobsWithNextRunTime = GetCustomJobsWithNextRunTime(customJobsMetadata, customJobsData);
            customJobs.AddRange((from customJob in jobsWithNextRunTime
                                 join customJobLog in customJobsLog on customJob.Id equals customJobLog.GuidLog into jobsWithLog
                                 from jobWithLog in jobsWithLog.DefaultIfEmpty()
                                 where customJob.NextRunTime.Year != DateTime.MaxValue.Year
                                       || (customJob.NextRunTime.Year == DateTime.MaxValue.Year && customJob.Job.Schedules.Min().StartDate >= nowDate)
                                       || (!customJob.Job.Enabled
                                           ||
                                           (customJob.Job.Schedules.Any(y => y.Recurring) == true))
                                 select new JobClientModel
                                 {
                                     // Custom jobs have no creator, case or work item here, so
                                     // those fields are 0, and a sentinel next run time becomes
                                     // null.
                                     Id = customJob.Id,
                                     JobName = customJob.Job.CatalogName,
                                     JobDescription = customJob.Job.Description,
                                     JobType = JobType.Custom,
                                     JobCreationDate = customJob.Job.CreationDate,
                                     JobEnabled = customJob.Job.Enabled,
                                     IdCreatoruser = 0,
                                     JobNextRunTime = customJob.NextRunTime.Year != DateTime.MaxValue.Year ? customJob.NextRunTime : (DateTime?)null,
                                     IdCase = 0,
                                     IdWorkItem = 0,
                                     JobExecutionDate = jobWithLog?.JobExecutionDate,
                                     JobExecuted = false
                                 }).Take(1000));
            // Enabled jobs whose schedules are all non-recurring and that have no next run count
            // as executed. A job with a schedule start still ahead also meets the first filter, so
            // it appears in both lists. Example: an enabled job with one non-recurring schedule
            // that started yesterday and a next run in 9999 fails the first filter and appears
            // only here, with a null next run time.
            customJobs.AddRange((from customJob in jobsWithNextRunTime
                                 join customJobLog in customJobsLog on customJob.Id equals customJobLog.GuidLog into jobsWithLog
                                 from jobWithLog in jobsWithLog.DefaultIfEmpty()
                                 where customJob.Job.Enabled
                                       &&
                                       (customJob.Job.Schedules.All(
                                           y => y.Recurring == false))
                                       &&
                                       customJob.NextRunTime.Year ==
                                       DateTime.MaxValue.Year
                                 select new JobClientModel
                                 {
                                     Id = customJob.Id,
                                     JobName = customJob.Job.CatalogName,
                                     JobDescription = customJob.Job.Description,
                                     JobType = JobType.Custom,
                                     JobCreationDate = customJob.Job.CreationDate,
                                     JobEnabled = customJob.Job.Enabled,
                                     IdCreatoruser = 0,
                                     JobNextRunTime =
                                         customJob.NextRunTime.Year !=
                                         DateTime.MaxValue.Year
                                             ? customJob.NextRunTime
                                             : (DateTime?)null,
                                     IdCase = 0,
                                     IdWorkItem = 0,
                                     JobExecutionDate = jobWithLog?.JobExecutionDate,
                                     JobExecuted = true
                                 }).Take(1000));
            return customJobs;
        }

        /// <summary>
        /// The inner join drops definitions that have no runtime row and runtime rows that have no
        /// definition. Jobs with null Schedules are excluded so that Min, Any and All in
        /// BuildCustomJobs never run on null.
        /// </summary>
        private List<CustomJobRunning> GetCustomJobsWithNextRunTime(List<Job> customJobsMetadata, List<CustomJobRunning> customJobsData)
        {
            return (from metadata in customJobsMetadata
                    join data in customJobsData on metadata.Id equals data.Id
                    where (metadata.Schedules != null)
                    select new CustomJobRunning
                    {
                        Id = metadata.Id.Value,
                        NextRunTime = data.NextRunTime,
                        Job = metadata
                    }).ToList();
        }
    }
}
