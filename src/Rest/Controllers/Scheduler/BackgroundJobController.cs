using System;
using System.Collections.Generic;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using Prirenor.Common.Scheduler.Management;
using Prirenor.Interfaces.Jobs;
using Prirenor.Interfaces.Scheduler.Management;
using Prirenor.Injection;
using Prirenor.UtilCommon.Scheduler.Enum;
using System.Web;
using System.Net.Http;
using System.Threading.Tasks;
using Prirenor.UtilCommon.Scheduler.VOs;
using Prirenor.Interfaces.Jobs.BL.Status;

namespace PrivaTo.Rest.Controllers.Scheduler
{
	/// <summary>
	/// Controller to manage jobs for backgraund
	/// </summary>
	[AllowUserAuthenticated]
	[AllowOAuth2]
	[RoutePrefix("api/BackgroundJob")]
	public class BackgroundJobController : ApiController
	{
		private readonly IJobManagerFacade _jobManagerFacade;
		private readonly IBackgroundJobManager _backgroundJobManager;
		public BackgroundJobController()
		{
			// Both dependencies come from the service locator because Web API builds this
			// controller with its parameterless constructor, so each request's controller resolves
			// them again.
			_jobManagerFacade = ServiceLocator.GlobalLazyComponentForLegacyCode<IJobManagerFacadeFactory>.Service.GetJobManagerFacade();
			_backgroundJobManager = ServiceLocator.GlobalLazyComponentForLegacyCode<IBackgroundJobManager>.Service;
		}

		/// <summary>
		/// POST
		/// Updates the job
		/// </summary>
		/// <param name="jobInfo">The job information.</param>
		/// <returns>IHttpActionResult. true/false</returns>
		[HttpPost]
		[Route("UpdateCustomJob")]
		public async Task<object> UpdateCustomJob([FromBody]JobInfo jobInfo)
		{
			// A missing or unparseable body binds to null, which gets a plain 400 with no message.
			if (jobInfo == null)
			{
				return BadRequest();
			}

			// An omitted guid binds to Guid.Empty, so this also rejects requests that leave the
			// property out.
			if (jobInfo.Guid == Guid.Empty)
			{
				return BadRequest("Scheduler API: The 'jobGuid' property is required.");
			}

			// The update runs on a pool thread, but the request still waits for it, so Ok(true) is
			// sent only after UpdateJob returns, and its exceptions reach the caller.
			await Task.Run(() =>
			{
				_jobManagerFacade.UpdateJob(jobInfo);
			});

			return Ok(true);
		}

		/// <summary>
		/// POST
		/// Updates the maintenance task
		/// </summary>
		/// <param name="jobInfo">The job information.</param>
		/// <returns>IHttpActionResult. true/false</returns>
		[HttpPost]
		[Route("UpdateMaintenanceTask")]
		public async Task<object> UpdateMaintenanceTask([FromBody]RecurringJobData jobInfo)
		{
			if (jobInfo == null)
			{
				return BadRequest();
			}

			// Type is checked first because whether an Id is required depends on the type.
			if (jobInfo.Type == MaintenanceTaskType.Undefined)
			{
				return BadRequest("Scheduler API: The 'type' property is required.");
			}

			if (jobInfo.Id == Guid.Empty)
			{
				// Only these two types need an Id. Other defined types pass with an empty Id.
				if (jobInfo.Type == MaintenanceTaskType.RecurringTask || jobInfo.Type == MaintenanceTaskType.BamcubeArchiveProcess)
				{
					return BadRequest("Scheduler API: The 'jobGuid' property is required.");
				}
			}

			await Task.Run(() =>
			{
				_backgroundJobManager.UpdateMaintenanceTask(jobInfo);
			});


			return Ok(true);
		}

		/// <summary>
		/// GET
		/// Gets all maintenance task.
		/// </summary>
		/// <returns>List of objects with the info of each maintenance task</returns>
		[HttpGet]
		[Route("GetAllMaintenanceTask")]
		public IHttpActionResult GetAllMaintenanceTask()
		{
			// The cast throws if the manager returns anything other than a List<object>.
			return Ok((List<object>)_backgroundJobManager.GetMaintenanceTasksData());
		}

		/// <summary>
		/// GET
		/// Gets all maintenance task.
		/// </summary>
		/// <param name="type">The maintenance type task.</param>
		/// <returns>List of objects with the info of each maintenance task</returns>
		[HttpGet]
		[Route("GetAllMaintenanceTask/{type}")]
		public IHttpActionResult GetAllMaintenanceTask(int type)
		{
			// IsDefined accepts any value named in the enum, including Undefined, so that value is
			// passed on to the manager.
			if (!Enum.IsDefined(typeof(MaintenanceTaskType), type))
			{
				return BadRequest(string.Format("Scheduler API: The type '{0}' is not valid.", type));
			}

			return Ok((List<object>)_backgroundJobManager.GetMaintenanceTasksDataByType(type));
		}

		/// <summary>
		/// GET
		/// Get all the jobs registered
		/// </summary>
		/// <returns>List of objects with the info of each custom job</returns>
		[HttpGet]
		[Route("GetAllCustomJobs")]
		public IHttpActionResult GetAllCustomJobs()
		{
			return Ok((List<object>)_backgroundJobManager.GetCustomJobsData());
		}
	}
}
