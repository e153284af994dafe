// Stand-in for the missing product library PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject:
// the value objects of the processes facade (process lists, inbox data with its column metadata, case
// lists, versions, started process) that the project's ProcessSerializer turns into responses.
using System;
using System.Collections.Generic;
using PrireNor.Defs;
using PrireNor.Web.Services.Rest.CaseHandler.Model.ValueObject;

namespace PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject
{
    public partial class ProcessInfo
    {
        public int IdWorkFlow { get; set; }
        public Guid GuidWFClass { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int Count { get; set; }
        public bool IsFavorite { get; set; }
        public string Icon { get; set; }
        public string Category { get; set; }
        public Guid CategoryId { get; set; }
        public string SpriteUrl { get; set; }
        public string SpritePosititon { get; set; }
        public string GuidFavorite { get; set; }
    }

    public partial class Proccesses
    {
        public List<ProcessInfo> WorkFlow { get; set; } = new List<ProcessInfo>();
        public string TaskState { get; set; } = "";
    }

    public partial class MetadataVO
    {
        public string DisplayName { get; set; }
        public string DataType { get; set; }
        public string FieldValue { get; set; }
        public bool IsOrdered { get; set; }
        public bool IsFiltered { get; set; }
        public string Order { get; set; }
        public int OrderValue { get; set; }
        public int IdAttrib { get; set; }
        public string FieldName { get; set; }
        public bool IsParametricField { get; set; }
        public int CountRecords { get; set; }
        public string FieldFilterName { get; set; }
        public string Alias { get; set; }
        public string FieldFilterDataType { get; set; }
        public Guid? EntityGuid { get; set; }
    }

    public partial class CustomizedColumnsMetadataVO
    {
        public Dictionary<string, MetadataVO> Metadata { get; set; } = new Dictionary<string, MetadataVO>();
        /// <summary>The attribute type of each column (by field name).</summary>
        public Dictionary<string, object> Attribs { get; set; } = new Dictionary<string, object>();
    }

    public partial class KeyStateVO
    {
        public int IdCase { get; set; }
        public int IdWfClass { get; set; }
        public int IdWorkFlow { get; set; }
        public string TaskState { get; set; }
        public bool IsFavorite { get; set; }
        public string GuidFavorite { get; set; }
        public bool IsOpen { get; set; }
        public bool IsAborted { get; set; }
        public bool IsContextualized { get; set; }
        public bool IsActivityPlan { get; set; }
        public Guid? IdAdhocProcess { get; set; }
        public bool IsAdhocProcess { get; set; }
        public bool IsNew { get; set; }
        public int CurrentPage { get; set; }
        public int TotalPages { get; set; }
    }

    public partial class TasksInfoVO
    {
        public int IdTask { get; set; }
        public string TaskName { get; set; }
        public string ColorState { get; set; }
        public long IdWorkitem { get; set; }
        public string WorkItemState { get; set; }
        public DateTime? DateTime { get; set; }
    }

    public partial class CustomizedColumnsData
    {
        public ICredential Credential { get; set; }
        public CustomizedColumnsMetadataVO Fields { get; set; } = new CustomizedColumnsMetadataVO();
        public Dictionary<KeyStateVO, Dictionary<string, object>> Data { get; set; } = new Dictionary<KeyStateVO, Dictionary<string, object>>();
        public List<int> AllCases { get; set; } = new List<int>();
    }

    public partial class CustomizedColumnsDataInfo
    {
        public ICredential Credential { get; set; }
        public CustomizedColumnsMetadataVO Fields { get; set; } = new CustomizedColumnsMetadataVO();
        public Dictionary<KeyStateVO, Dictionary<string, object>> Data { get; set; } = new Dictionary<KeyStateVO, Dictionary<string, object>>();
        public List<int> AllCases { get; set; } = new List<int>();
    }

    public partial class CasesReturn
    {
        public int IdCase { get; set; }
        public long IdWorkitem { get; set; }
        public int IdTask { get; set; }
        public DateTime DueDate { get; set; }
        public string ProcessName { get; set; }
        public string ActivityName { get; set; }
        public Dictionary<string, object> CustomizedColumns { get; set; } = new Dictionary<string, object>();
        public string GuidFavorite { get; set; }
        public bool IsFavorite { get; set; }
        public int IdWfClass { get; set; }
    }

    public partial class CasesList
    {
        public int Page { get; set; }
        public int TotalPages { get; set; }
        public List<CasesReturn> Cases { get; set; } = new List<CasesReturn>();
    }

    public partial class WFClassInfo
    {
        public int IdWFClass { get; set; }
        public string DisplayName { get; set; }
        public int RenderVersion { get; set; }
        public bool HasOfflineForm { get; set; }
        public bool ForceOffline { get; set; }
    }

    public partial class VersionVO
    {
        public int IdWFClass { get; set; }
        public List<string> Version { get; set; } = new List<string>();
    }

    public partial class ApplicationInfoVO
    {
        public int Id { get; set; }
        public string AppName { get; set; }
    }

    /// <summary>A started case: whether its process has a start form, and its first workitems.</summary>
    public partial class StartedProcess
    {
        public bool HasStartForm { get; set; }
        public int IdProcess { get; set; }
        public WorkItems WorkItems { get; set; }
    }

    public partial class ActivityMapNode
    {
        public long IdWorkItem { get; set; }
        public Guid GuidWorkItem { get; set; }
        public int IdTask { get; set; }
        public string TaskName { get; set; }
        public string State { get; set; }
        public string Assignee { get; set; }
        public DateTime EntryDate { get; set; }
        public DateTime? SolutionDate { get; set; }
    }

    /// <summary>The map of a case: its process's tasks and the workitems it went through.</summary>
    public partial class ActivityMapVO
    {
        public int IdCase { get; set; }
        public string RadNumber { get; set; }
        public string ProcessName { get; set; }
        public List<string> Tasks { get; set; } = new List<string>();
        public List<ActivityMapNode> Activities { get; set; } = new List<ActivityMapNode>();
    }
}

namespace PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject
{
    /// <summary>The state of a case after an activity moved on or was saved.</summary>
    public partial class CProcessStateVO
    {
        public int IdCase { get; set; }

        /// <summary>Open, Closed or Aborted.</summary>
        public string CaseStatus { get; set; }

        /// <summary>The pending workitems of the case after the operation.</summary>
        public List<long> PendingWorkItems { get; set; } = new List<long>();

        public static CProcessStateVO From(Stubs.CaseRecord record)
        {
            return new CProcessStateVO { IdCase = record.Id, CaseStatus = record.Status, PendingWorkItems = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(record.Pending, w => w.Id)) };
        }
    }
}
