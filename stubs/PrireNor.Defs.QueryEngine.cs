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
        /// <summary>The xpath of the parameter: its name with "_" read as the path separator.</summary>
        public static string AsXPath(EQueryEngineInternalParam parameter) => parameter.ToString();
    }
}
