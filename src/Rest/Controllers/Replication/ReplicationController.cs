using PrireNor.Authentication.CustomAttributes;
using PrireNor.Interfaces.Scheduler.Replication;
using PrireNor.OAuth2.CustomAttributes;
using PrivaTo.Rest.Controllers.Util;
using Newtonsoft.Json;
using System;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.Replication
{
    /// <summary>
    /// Model to get info of a replication
    /// </summary>
    public class ReplicationBO
    {
        /// <summary>
        /// Missing from the posted JSON, this deserializes as false, so an update that omits it
        /// sends Enabled = false.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Null when the posted JSON omits it or sends null. It is forwarded unchanged as
        /// ScheduleNowTime.
        /// </summary>
        public DateTime? NextRunTime { get; set; }
    }

    /// <summary>
    /// Controller to get info ans set config of a replication
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Replication")]
    public class ReplicationController : ApiController
    {
        private IReplicationManagementFacade _replicationFacade;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="replicationFacade">Facade to get replication services</param>
        public ReplicationController(IReplicationManagementFacade replicationFacade)
        {
            _replicationFacade = replicationFacade;
        }

        /// <summary>
        /// Get the replication info by the guid of replication
        /// </summary>
        /// <param name="guidReplication">Guid of replication</param>
        /// <returns>Json with the info of replication</returns>
        [HttpGet]
        [Route("{guidReplication:Guid}")]
        public RestResponseVo<object> GetReplications(Guid guidReplication)
        {
            // The result is dereferenced straight away, so this action has no handling for a
            // replication the facade does not return.
            var replicationModel = _replicationFacade.GetReplication(guidReplication);

            // The anonymous property names become the JSON keys. The response uses CurNextRunTime,
            // while UpdateReplications reads NextRunTime.
            return RestResponseVo<object>.GetRestResponseVo(new { replicationModel.CurNextRunTime, replicationModel.Enabled });
        }

        /// <summary>
        /// Update the config of the replication by the guid of replication
        /// </summary>
        /// <param name="guidReplication">Guid of replication</param>
        /// <param name="model">Json model with enabled and date time on replication</param>
        [HttpPut]
        [Route("{guidReplication:Guid}")]
        public RestResponseVo<object> UpdateReplications(Guid guidReplication, [FromBody]string model)
        {
            // The body is a JSON string that is parsed here rather than model-bound. Any exception
            // from parsing or rescheduling becomes a Failed response instead of propagating.
            string errorMessage; try
            {
                // A null body makes DeserializeObject throw. A literal "null" body yields a null
                // model, and the next dereference throws. Both cases end in the catch.
                var updateModel = JsonConvert.DeserializeObject<ReplicationBO>(model);

                return RestResponseVo<object>.GetRestResponseVo(new
                {
                    Result = _replicationFacade.RescheduleService(
                        new ReplicationVO() { Id = guidReplication,
                            Enabled = updateModel.Enabled,
                            ScheduleNowTime = updateModel.NextRunTime
                        }
                    )
                });
            }
            catch (Exception ex)
            {
                // Only the message is returned to the caller.
                errorMessage = ex.Message;
            }

            // Reached only from the catch, so errorMessage is always assigned here.
            return RestResponseVo<object>.GetRestResponseVo(null, StatusEnum.Failed, errorMessage);
        }

        /// <summary>
        /// Get the list of execution log of replication by guid of replication
        /// </summary>
        /// <param name="guidReplication">Guid of replication</param>
        /// <returns>List of executions logs</returns>
        [HttpGet]
        [Route("{guidReplication:Guid}/ExecutionLog")]
        public RestResponseVo<object> GetReplicationsExecutionLog(Guid guidReplication)
        {
            // The log is wrapped under a Results key rather than returned as a bare array.
            return RestResponseVo<object>.GetRestResponseVo(new { Results = _replicationFacade.GetReplicationLog(guidReplication) });
        }

        /// <summary>
        /// Get a list of entities of replication
        /// </summary>
        /// <param name="guidReplication">Guid of replication</param>
        /// <returns>A list of entities</returns>
        [HttpGet]
        [Route("{guidReplication:Guid}/Entities")]
        public RestResponseVo<object> GetReplicationsEntities(Guid guidReplication)
        {
            return RestResponseVo<object>.GetRestResponseVo(new { Results = _replicationFacade.GetReplicationEntities(guidReplication) });
        }
    }
}
