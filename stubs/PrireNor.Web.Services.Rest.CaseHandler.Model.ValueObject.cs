// Stand-in for the missing product library PrireNor.Web.Services.Rest.CaseHandler.Model.ValueObject:
// the value objects that the case facade returns (summary, workitems, events, assignees, logs,
// asynchronous executions) and that the project's CasesSerializer turns into responses.
using System;
using System.Collections.Generic;
using PrireNor.Defs;
using PrireNor.WFES;
using PrireNor.Web.Services.Rest.Base.ValueObject;

namespace PrireNor.Web.Services.Rest.CaseHandler.Model.ValueObject
{
    public partial class ActivityInfo
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
    }

    public partial class WorkItemInfo
    {
        public bool AssignToCurrentUser { get; set; }
        public DateTime EstimatedSolutionDate { get; set; }
        public bool IsEvent { get; set; }
        public bool AllowReleaseActivity { get; set; }
        public ActivityInfo Activity { get; set; }
        public int IdTask { get; set; }
        public string CurrentState { get; set; }
        public string ColorState { get; set; }
        public string TskHelpUrl { get; set; }
        public string TskDescription { get; set; }
        public long IdWorkitem { get; set; }
        public int IdCase { get; set; }
        public bool AllowsReassign { get; set; }
        public DateTime EntryDateWorkItem { get; set; }
        public Guid GuidWorkItem { get; set; }
        public bool CanShareActivity { get; set; }
        public bool IsShared { get; set; }
    }

    public partial class CreatedBy
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
    }

    public partial class CaseSummary
    {
        public int IdCase { get; set; }
        public string CaseNumber { get; set; }
        public string Process { get; set; }
        public string ProcessPath { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? EstimatedSolutionDate { get; set; }
        public DateTime? SolutionDate { get; set; }
        public bool IsOpen { get; set; }
        public int IdParentCase { get; set; }
        public int IdWorkflowParentCase { get; set; }
        public string RadNumberParentCase { get; set; }
        public bool IsFavorite { get; set; }
        public string GuidFavorite { get; set; }
        public string ParentDisplayName { get; set; }
        public bool CanAccesToParentProcess { get; set; }
        public bool IsDelegatedCase { get; set; }
        public string AbortReason { get; set; }
        public bool IsAborted { get; set; }
        public int CountEvents { get; set; }
        public int CountSubProcesses { get; set; }
        public int CountAssigness { get; set; }
        public List<WorkItemInfo> CurrentState { get; set; } = new List<WorkItemInfo>();
        public string HelpUrl { get; set; }
        public bool HasGlobalForm { get; set; }
        public string CaseDescription { get; set; }
        public CreatedBy CreatedBy { get; set; }
        public Guid IdPlan { get; set; }
        public bool IsAdhocProcess { get; set; }
        public Guid IdAdhocProcess { get; set; }
        public bool IsClosed { get; set; }
        public bool IsContextualized { get; set; }
        public bool IsActivityPlan { get; set; }
        public int? IdWorkFlow { get; set; }
        public bool? HasAccessToCase { get; set; }
        public bool hasDiscussionsOrComment { get; set; }
    }

    public partial class TaskInfo
    {
        public int IdTask { get; set; }
        public string DisplayName { get; set; }
        public long IdWorkitem { get; set; }
    }

    public partial class CaseTasks
    {
        public int IdCase { get; set; }
        public List<TaskInfo> Tasks { get; set; } = new List<TaskInfo>();
    }

    public partial class EventInfo
    {
        public int IdTask { get; set; }
        public Guid GuidAdhocTask { get; set; }
        public long IdWorkitem { get; set; }
        public string DisplayName { get; set; }
        public int IdCase { get; set; }
    }

    public partial class CaseEvents
    {
        public int IdCase { get; set; }
        public int Workflow { get; set; }
        public List<EventInfo> Events { get; set; } = new List<EventInfo>();
    }

    public partial class SubprocessInfo
    {
        public int IdCase { get; set; }
        public string DisplayName { get; set; }
        public string RadNumber { get; set; }
        public bool IsOpen { get; set; }
        public List<object> CustomizedData { get; set; } = new List<object>();
        public List<string> CustomizedFields { get; set; } = new List<string>();
        public List<object> CustomizedDataTypes { get; set; } = new List<object>();
    }

    public partial class CaseSubprocesses
    {
        public int IdCase { get; set; }
        public List<SubprocessInfo> SubProcess { get; set; } = new List<SubprocessInfo>();
        public SubprocessInfo ParentProcess { get; set; }
    }

    public partial class Assignee
    {
        public int IdUser { get; set; }
        public string FullName { get; set; }
        public string UserName { get; set; }
        public long IdWorkitem { get; set; }
        public string TaskName { get; set; }
        public Guid IdActivity { get; set; }
        public int IdTask { get; set; }
        public bool IsEvent { get; set; }
        public bool IsDelegator { get; set; }
    }

    public partial class WorkItems
    {
        public ICredential Credential { get; set; }
        public List<CWorkItemFlat> CurrentWorkItems { get; set; } = new List<CWorkItemFlat>();
        public int IdCase { get; set; }
        public int IdWorkFlow { get; set; }
        public int IdWFClass { get; set; }
        public string RadNumber { get; set; }
        public bool HasGlobalForm { get; set; }
        public int FormsRenderVersion { get; set; }
        public int IdCaseForGlobalForm { get; set; }
        public string MsgTask { get; set; } = "";
        public bool IsAssignationMethodEveryone { get; set; }
        public bool EnabledReadOnlyForAsigneeToEveryone { get; set; }
        public bool CurrentUserIsCurrentAsignee { get; set; }
        public bool CanWorkOnThisTask { get; set; }
        public int TotalAssigneesCount { get; set; }
        public CaseSubprocesses OpenSubProc { get; set; } = new CaseSubprocesses();
    }

    public partial class CAsynchExecutionDTO
    {
        public int IdCase { get; set; }
        public int IdTask { get; set; }
        public string WfClassDisplayName { get; set; }
        public long IdWorkitem { get; set; }
        public string RadicationNumber { get; set; }
        public string TaskDisplayName { get; set; }
        public string LastException { get; set; }
        public string State { get; set; }
    }

    public partial class AsynchronousActivity
    {
        public long AsynchWorkItem { get; set; }
        public string RadNumber { get; set; }
        public int Case { get; set; }
        public long WorkItem { get; set; }
        public string TskDisplayName { get; set; }
        public string WfClsDisplayName { get; set; }
        public string TskName { get; set; }
        public int AwCurrentRetries { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastProcessDate { get; set; }
        public int WfClass { get; set; }
        public int Application { get; set; }
        public int Task { get; set; }
        public int Count { get; set; }
    }

    public partial class ColumnsData
    {
        public string DisplayName { get; set; }
        public string Type { get; set; }
    }

    public partial class AsynchronousActivityData
    {
        public List<AsynchronousActivity> Data { get; set; } = new List<AsynchronousActivity>();
        public List<ColumnsData> Headers { get; set; }
        public PaginationInfo PagInfo { get; set; }
    }

    public partial class AsynchronousRpaJob
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Case { get; set; }
        public long WorkItem { get; set; }
        public DateTime CreationDate { get; set; }
        public bool Enabled { get; set; }
        public string RadNumber { get; set; }
        public string TaskName { get; set; }
        public string ProcessName { get; set; }
        public DateTime LastProccessDate { get; set; }
        public string Type { get; set; }
        public int IdWfClass { get; set; }
        public int IdTask { get; set; }
        public int Count { get; set; }
        public DateTime NextRunTime { get; set; }
    }

    public partial class AsynchronousRpaJobData
    {
        public List<AsynchronousRpaJob> Data { get; set; } = new List<AsynchronousRpaJob>();
        public PaginationInfo PagInfo { get; set; }
    }

    public partial class AsynchWiretry
    {
        public long IdAsynchWIRetry { get; set; }
        public long IdAsynchWorkitem { get; set; }
        public string AwrMessage { get; set; }
        public DateTime AwrRetryDate { get; set; }
    }

    public partial class AdminLogInfo
    {
        public string IdOperation { get; set; }
        public string Administrator { get; set; }
        public string Task { get; set; }
        public string Aditional { get; set; }
        public DateTime DateEntry { get; set; }
    }

    public partial class UserLogInfo
    {
        public bool HasDetails { get; set; }
        public int IdUser { get; set; }
        public string FullName { get; set; }
        public string FullUserName { get; set; }
        public string Position { get; set; }
    }

    public partial class UserLogDetailInfo
    {
        public string EntDisplayName { get; set; }
        public string AttribDisplayName { get; set; }
        public string AlNewValue { get; set; }
        public string TskDisplayName { get; set; }
        public DateTime EntryDate { get; set; }
    }

    public partial class EntityLogInfo
    {
        public bool HasDetails { get; set; }
        public int IdEntity { get; set; }
        public string EntityDisplayName { get; set; }
    }

    public partial class EntityDetailLogInfo
    {
        public string AttribDisplayName { get; set; }
        public string AlNewValue { get; set; }
        public string TskDisplayName { get; set; }
        public string FullName { get; set; }
        public string PosName { get; set; }
        public DateTime EntryDate { get; set; }
    }

    public partial class CaseActivityLogVO
    {
        public bool HasDetails { get; set; }
        public long IdWorkitemFrom { get; set; }
        public string HeaderLogTaskFrom { get; set; }
        public string HeaderLogTaskTo { get; set; }
        public string HeaderLogUser { get; set; }
        public DateTime HeaderLogEntryDate { get; set; }
    }

    public partial class CaseActivityDetailLogVO
    {
        public string EntityName { get; set; }
        public string AttribName { get; set; }
        public string Value { get; set; }
        public DateTime DateEntry { get; set; }
    }

    /// <summary>A page of a case log: the page's rows and the paging figures.</summary>
    public abstract partial class CaseLogPageInfo<T>
    {
        public PaginationInfo PagInfo { get; set; }
        public List<T> Data { get; set; } = new List<T>();
    }

    public partial class CaseAdminLogPageInfo : CaseLogPageInfo<AdminLogInfo> { }
    public partial class CaseUserLogPageInfo : CaseLogPageInfo<UserLogInfo> { }
    public partial class CaseUserDetailLogPageInfo : CaseLogPageInfo<UserLogDetailInfo> { }
    public partial class CaseEntityLogPageInfo : CaseLogPageInfo<EntityLogInfo> { }
    public partial class CaseEntityDetailLogPageInfo : CaseLogPageInfo<EntityDetailLogInfo> { }
    public partial class CaseActivityLogPageInfo : CaseLogPageInfo<CaseActivityLogVO> { }
    public partial class CaseActivityDetailLogPageInfo : CaseLogPageInfo<CaseActivityDetailLogVO> { }

    /// <summary>The result of taking or releasing an activity.</summary>
    public partial class ActivityResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int IdCase { get; set; }
        public long IdWorkitem { get; set; }
        public Guid AssignedUser { get; set; }
    }

    public partial class FormsRenderVersion
    {
        public int IdCase { get; set; }
        public int RenderVersion { get; set; }
    }

    public partial class transitionLog
    {
        public long idWorkItemFrom { get; set; }
        public long idWorkItemTo { get; set; }
        public int idTaskFrom { get; set; }
        public int idTaskTo { get; set; }
        public string taskFrom { get; set; }
        public string taskTo { get; set; }
        public string user { get; set; }
        public string operation { get; set; }
        public DateTime date { get; set; }
    }

    public partial class usersAssignees
    {
        public int idUser { get; set; }
        public string userName { get; set; }
        public string userDomain { get; set; }
        public string fullName { get; set; }
        public string posDisplayName { get; set; }
        public string areaDisplayName { get; set; }
        public string locDisplayName { get; set; }
    }

    public partial class usersAssigneesGuid
    {
        public Guid idUser { get; set; }
        public string userName { get; set; }
        public string userDomain { get; set; }
        public string fullName { get; set; }
        public string posDisplayName { get; set; }
        public string areaDisplayName { get; set; }
        public string locDisplayName { get; set; }
    }

    public partial class pathWorkItem
    {
        public long idWorkitem { get; set; }
        public int idTask { get; set; }
        public int idTaskType { get; set; }
        public string nameTask { get; set; }
        public Guid guidTask { get; set; }
        public bool wiClosed { get; set; }
        public string wiState { get; set; }
        public string wiEntryDate { get; set; }
        public string wiEstimatedSolutionDate { get; set; }
        public List<usersAssignees> usersAssignees { get; set; } = new List<usersAssignees>();
        public process subProcess { get; set; }
    }

    /// <summary>The workitems path of a case (its workflow and tasks).</summary>
    public partial class process
    {
        public int idProcess { get; set; }
        public int idWorkFlow { get; set; }
        public string subProcessType { get; set; }
        public string radicationNumber { get; set; }
        public int currentCase { get; set; }
        public string nameProcess { get; set; }
        public int parentCase { get; set; }
        public List<pathWorkItem> pathWorkItems { get; set; } = new List<pathWorkItem>();
    }
}
