using System;
using System.Collections.Generic;
using System.Data;
using Prirenor.UtilCommon.Scheduler.Interfaces;
using PrireNor.Defs;
using PrireNor.Web.Services.Rest.Base.ValueObject;
using PrireNor.Web.Services.Rest.CaseHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.QueryHandler.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;

namespace PrivaTo.Rest.Controllers.Cases
{
    /// <summary>
    /// Interface to serialize cases entities
    /// </summary>
    public interface ICasesSerializer
    {
        /// <summary>
        /// Serialize CaseSummary in JSON format
        /// </summary>
        /// <param name="response">The CaseSummary to serialize</param>
        /// <param name="withGuid">If it will be serialized with guid data</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseSummary response, bool withGuid = false);

        /// <summary>
        /// Serialize CaseAdminLogPageInfo in JSON format
        /// </summary>
        /// <param name="response">The CaseAdminLogPageInfo to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseAdminLogPageInfo response);

        /// <summary>
        /// Serialize CaseUserDetailLogPageInfo in JSON format
        /// </summary>
        /// <param name="response">The CaseUserDetailLogPageInfo to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseUserDetailLogPageInfo response);

        /// <summary>
        /// Serialize CaseEntityDetailLogPageInfo in JSON format
        /// </summary>
        /// <param name="response">The CaseEntityDetailLogPageInfo to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseEntityDetailLogPageInfo response);

        /// <summary>
        /// Serialize CaseEntityLogPageInfo in JSON format
        /// </summary>
        /// <param name="response">The CaseEntityLogPageInfo to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseEntityLogPageInfo response);

        /// <summary>
        /// Serialize CaseActivityDetailLogPageInfo in JSON format
        /// </summary>
        /// <param name="response">The CaseActivityDetailLogPageInfo to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseActivityDetailLogPageInfo response);

        /// <summary>
        /// Serialize CaseActivityLogPageInfo in JSON format
        /// </summary>
        /// <param name="response">The CaseActivityLogPageInfo to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseActivityLogPageInfo response);

        /// <summary>
        /// Serialize CaseUserLogPageInfo in JSON format
        /// </summary>
        /// <param name="response">The CaseUserLogPageInfosto serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseUserLogPageInfo response);

        /// <summary>
        /// Serialize subprocesses in JSON format
        /// </summary>
        /// <param name="response">The subprocesses to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseSubprocesses response);

        /// <summary>
        /// Serialize events in JSON format
        /// </summary>
        /// <param name="response">The events to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseEvents response);

        /// <summary>
        /// Serialize Assigness in JSON format
        /// </summary>
        /// <param name="response">The assignees to serialize</param>
        /// <param name="withGuid">If it will be serialized with guid data</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(List<Assignee> response, bool withGuid = false);

        /// <summary>
        /// Serialize WorkItems in JSON format
        /// </summary>
        /// <param name="response">The work items to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(WorkItems response);

        /// <summary>
        /// Serialize CAsynchExecutionDTO in JSON format
        /// </summary>
        /// <param name="response">The dto to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CAsynchExecutionDTO response);

        /// <summary>
        /// Serialize mass rollback info in JSON format
        /// </summary>
        /// <param name="label">Original label</param>
        /// <param name="response">Mass rollback info</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(string label, Dictionary<int, bool> response);

        /// <summary>
        /// Serialize cases mass cancellation process result in JSON format
        /// </summary>
        /// <param name="operation">Operation to serialize</param>
        /// <param name="response">Operation result to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(string operation, Dictionary<string, bool> response);

        /// <summary>
        /// Serialize cases mass cancellation process result in JSON format
        /// </summary>
        /// <param name="response">Operation result to serialize</param>
        /// <param name="operation">Operation to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(Dictionary<string, bool> response, string operation);

        /// <summary>
        /// Serialize a Dictionary with entitity RPA jobs
        /// </summary>
        /// <param name="response">response list, key is entity guid, </param>
        /// <param name="includeWorkitemInformation">flag indicating if job information is to be serialized</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(AsynchronousActivityData response, bool includeWorkitemInformation);

        /// <summary>
        /// Serialize a Dictionary with entitity RPA jobs
        /// </summary>
        /// <param name="response">response list, key is entity guid, </param>
        /// <param name="includeWorkitemInformation">flag indicating if job information is to be serialized</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(AsynchronousRpaJobData response, bool includeWorkitemInformation);

        /// <summary>
        /// Serialize a Dictionary with entitity RPA jobs
        /// </summary>
        /// <param name="response">response list, key is entity guid, </param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(Dictionary<string, IJobSchedule> response);

        /// <summary>
        /// Serializes the rpa job logs on JSON object
        /// </summary>
        /// <param name="response">The Rpa job logs to serialize</param>
        /// <param name="pagination">The Pagination Information</param>
        /// <returns>JSON response</returns>
        JsonContent SerializeJobLogs(DataTable response, PaginationInfo pagination);

        /// <summary>
        /// Serialize a Dictionary with step guids and values
        /// </summary>
        /// <param name="response">response Dictionaryproperty, key is entity guid, </param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(Dictionary<string, IJobStep> response);

        /// <summary>
        /// Serializes A property and the value of the property
        /// </summary>
        /// <param name="response">the property and the value</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(KeyValuePair<string, bool> response);

        /// <summary>
        /// Serializes A property and the value of the property
        /// </summary>
        /// <param name="response">the property and the value</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(bool response);

        /// <summary>
        /// Serializes a list of asynch wiretry entity
        /// </summary>
        /// <param name="asynchWiretry">The asynch wiretry entities</param>
        /// <param name="pagination">Pagination Information</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(List<AsynchWiretry> asynchWiretry, PaginationInfo pagination);

        /// <summary>
        /// Serialize CaseTasks in JSON format
        /// </summary>
        /// <param name="result">The CaseTasks to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(CaseTasks result);

        /// <summary>
        /// Serialize cases mass rollback process result in JSON format
        /// </summary>
        /// <param name="operation">Operation to serialize</param>
        /// <param name="response">Operation result to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent Serialize(string operation, List<Tuple<string, bool>> response);

        /// <summary>
        /// Serialize cases mass cancellation process result in JSON format
        /// </summary>
        /// <param name="response">Operation result to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent SerializeCancelledCases(Dictionary<string, object> response);

        /// <summary>
        /// Serialize asynchronous behavior retry result in JSON format
        /// </summary>
        /// <param name="response">Operation result to serialize</param>
        /// <returns>JSON response</returns>
        JsonContent SerializeRpaRetry(Dictionary<string, object> response);
    }
}
