// Stand-in for the missing product library PrireNor.Defs.QueryEngine: the query engine's internal
// parameter names.
namespace PrireNor.Defs.QueryEngine
{
    public enum EQueryEngineInternalParam
    {
        RunStatus,
        ProcessStatus,
        Users,
        Radnumber,
        EntityKey,
        AppId,
        ClassId,
        ProcessId,
        CategoryId,
        UserFullname,
        UserName,
        UserPositionId,
        CreationDate,
        CASEID,
        CASE_STATE,
        CURRENTTASK,
        CaseCreationDateIndex,
        CaseEstimatedSolDateIndex,
        CaseID,
        CaseId,
        CaseNumber,
        CaseSolutionDateIndex,
        CaseState,
        Case_CreationDate,
        Case_CreatorUser_UserName,
        Case_CurrentTask_State,
        Case_IdCase,
        Case_Number,
        Case_SolutionDate,
        Case_State,
        Case_WorkedBy_Id,
        FULLNAME,
        GUIDADHOCPROCESS,
        GUIDADHOCTASK,
        IDPLAN,
        IDTASK,
        IDTASKTYPE,
        IDWFCLASS,
        IDWORKITEM,
        IDWORKITEMSTATE,
        IdWfClass,
        LOCATIONNAME,
        OnlyForOData,
        OtSearchWithAllCases,
        PLANNAME,
        PlannedAuxiliarSolutionDate,
        ShowAllCases,
        SolutionDate,
        State,
        TaskId,
        TaskState,
        Task_EstimatedSolutionDate,
        Task_ExpirationDate,
        Task_IdCase,
        Task_IdWFClass,
        USER,
        USERNAME,
        WFCLASSID,
        WIEXPIRYDATE,
        WorkflowId,
        bPendingtasksReports,
        caseNumber,
        idCase,
        stateWorkitemLabel,
        status,
        taskIdCase,
        Status
    }
}

namespace PrireNor.Defs.QueryEngine
{
    /// <summary>The xpaths of the query engine's internal parameters.</summary>
    public static partial class QueryEngineInternalXPathManager
    {
        /// <summary>The xpath a parameter filters on: the case id, workitem id, process id, case state, the case's current
        /// user and its current task's state have one xpath whatever the parameter's name; the others are their own name.
        /// Case_IdCase (an inbox row's id) is the workitem id: the case lists rename it to the case id.</summary>
        public static string AsXPath(EQueryEngineInternalParam parameter)
        {
            switch (parameter)
            {
                case EQueryEngineInternalParam.CASEID:
                case EQueryEngineInternalParam.CaseID:
                case EQueryEngineInternalParam.CaseId:
                case EQueryEngineInternalParam.idCase:
                case EQueryEngineInternalParam.Task_IdCase:
                case EQueryEngineInternalParam.taskIdCase:
                    return "Case_Id";
                case EQueryEngineInternalParam.IDWORKITEM:
                case EQueryEngineInternalParam.Case_IdCase:
                    return "Workitem_Id";
                case EQueryEngineInternalParam.IDWFCLASS:
                case EQueryEngineInternalParam.IdWfClass:
                case EQueryEngineInternalParam.WFCLASSID:
                case EQueryEngineInternalParam.WorkflowId:
                case EQueryEngineInternalParam.Task_IdWFClass:
                    return "WFClass_Id";
                case EQueryEngineInternalParam.CASE_STATE:
                case EQueryEngineInternalParam.Case_State:
                case EQueryEngineInternalParam.CaseState:
                    return "Case_State";
                case EQueryEngineInternalParam.Case_WorkedBy_Id:
                case EQueryEngineInternalParam.USER:
                    return "Case_CurrentUser_Id";
                case EQueryEngineInternalParam.Case_CurrentTask_State:
                    return "Case_CurrentTask_State";
                default:
                    return parameter.ToString();
            }
        }
    }
}
