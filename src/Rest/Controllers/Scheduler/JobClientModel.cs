using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using Prirenor.UtilCommon.Scheduler.Enum;

namespace PrivaTo.Rest.Controllers.Scheduler
{
    /// <summary>
    /// Domain model for JobClient
    /// </summary>
    public class JobClientModel
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid Id
        {
            // Unlike IdJob, this Guid has no required check here, so Guid.Empty is accepted.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the identifier job.
        /// </summary>
        /// <value>
        /// The identifier job.
        /// </value>
        public int IdJob
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>
        /// The name of the job.
        /// </value>
        [StringLength(50)]
        public string JobName
        {
            // StringLength(50) is enforced only where DataAnnotations validation runs, such as Web
            // API model-state checks. Plain assignment is not limited.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the job description.
        /// </summary>
        /// <value>
        /// The job description.
        /// </value>
        [StringLength(100)]
        public string JobDescription
        {
            // This limit is 100 characters and, like JobName's, is applied only during model
            // validation.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the job.
        /// </summary>
        /// <value>
        /// The type of the job.
        /// </value>
        public JobType JobType
        {
            // Without a value this gets the enum's zero value, whether or not that value is named.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the job creation date.
        /// </summary>
        /// <value>
        /// The job creation date.
        /// </value>
        public DateTime? JobCreationDate
        {
            // Null means no creation date was supplied. Nothing here fills it in.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [job enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [job enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool JobEnabled
        {
            // A non-nullable bool, so an omitted value reads as false (disabled) rather than
            // unknown.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the id creatoruser.
        /// </summary>
        /// <value>
        /// The id creatoruser.
        /// </value>
        public int? IdCreatoruser
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the job next run time.
        /// </summary>
        /// <value>
        /// The job next run time.
        /// </value>
        public DateTime? JobNextRunTime
        {
            // Nothing here keeps this consistent with JobExecutionDate or JobExecuted. Callers
            // must keep them in step.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the id case.
        /// </summary>
        /// <value>
        /// The id case.
        /// </value>
        public int? IdCase
        {
            // IdCase and IdWorkItem are both optional. A job may carry one, both or neither.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the id work item.
        /// </summary>
        /// <value>
        /// The id work item.
        /// </value>
        public long? IdWorkItem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the job execution date.
        /// </summary>
        /// <value>
        /// The job execution date.
        /// </value>
        public DateTime? JobExecutionDate
        {
            // This may be set while JobExecuted is false, since the two are independent
            // properties.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [job executed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [job executed]; otherwise, <c>false</c>.
        /// </value>
        public bool JobExecuted
        {
            // It defaults to false when omitted, which is indistinguishable from an explicit "not
            // executed".
            get;
            set;
        }
    }
}
