// Stand-in for the missing product library PrireNor.Web.Interfaces.AdhocProcesses.Model: the value
// objects that the live-process REST services take and return. Plain data.
using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Interfaces.Entities;
using Prirenor.Metadata.Process.AdHoc;
using Prirenor.Metadata.ProcessEngine.Assignations;

namespace PrireNor.Web.Interfaces.AdhocProcesses.Model
{
    public enum PredefinedAssignationType
    {
        AssignedTo,
        CurrentUser,
        Initiator
    }

    public partial class AdhocProcessVO
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int Version { get; set; }
        public Guid ProcessGroup { get; set; }
        public string State { get; set; }
        public Guid? Category { get; set; }
        public string CategoryDisplayName { get; set; }
        public DateTime CreationDate { get; set; }
        public bool EnableCustomizedCaseNumber { get; set; }
        public string CaseNumberPrefix { get; set; }
        public string CaseNumberSuffix { get; set; }
        public bool Disabled { get; set; }
        public bool? EnableAlarms { get; set; }
    }

    public partial class AdhocPaginationInfo
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public int TotalRecords { get; set; }
        public string Filter { get; set; }
    }

    public partial class ChangeStateVO
    {
        public Guid ProcessId { get; set; }
        public ProcessState State { get; set; }
        public PrireNor.Defs.ICredential Credential { get; set; }
    }

    public partial class AdhocProcessDiagramVO
    {
        public Guid ProcessId { get; set; }
        public List<AdhocDiagramElement> Elements { get; set; } = new List<AdhocDiagramElement>();
        public Newtonsoft.Json.Linq.JToken Canvas { get; set; }
    }

    public partial class AdhocDataSchemaPropertyVO
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public AdhocPropertyType Type { get; set; }
        public AdhocPropertySourceType Source { get; set; }
        public Guid? RelatedEntity { get; set; }
        public Guid? ParentEntity { get; set; }
        public bool IsColumn { get; set; }
        public List<string> PredefinedValues { get; set; }
        public EntityType? EntityType { get; set; }
    }

    public partial class AttributeResponseVO
    {
        public List<string> Columns { get; set; } = new List<string>();
        public List<Dictionary<string, object>> Rows { get; set; } = new List<Dictionary<string, object>>();
    }

    public partial class DependencesDetailsVO
    {
        public Guid? Id { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public Assignations Assignation { get; set; }
    }

    public partial class AdhocAttibutesDependencesVO
    {
        public List<DependencesDetailsVO> forms { get; set; } = new List<DependencesDetailsVO>();
        public List<DependencesDetailsVO> expressions { get; set; } = new List<DependencesDetailsVO>();
        public List<DependencesDetailsVO> allocations { get; set; } = new List<DependencesDetailsVO>();
        public List<DependencesDetailsVO> notifications { get; set; } = new List<DependencesDetailsVO>();
        public List<DependencesDetailsVO> allocationsUnused { get; set; } = new List<DependencesDetailsVO>();
    }

    public partial class AdhocTaskVO
    {
        public string DisplayName { get; set; }
        public bool? AllowReassign { get; set; }
        public Newtonsoft.Json.Linq.JObject Form { get; set; }
    }

    public partial class AdhocTaskAlarmVO
    {
        public Guid ProcessId { get; set; }
        public Guid TaskId { get; set; }
        public bool Enabled { get; set; }
        public int Lapse { get; set; }
        public LapseModeType LapseMode { get; set; }
        public List<RecipientsType> Recipients { get; set; } = new List<RecipientsType>();
        public string Subject { get; set; }
        public string Content { get; set; }
    }

    public partial class AdhocEmailDefinitionVO
    {
        public Guid ProcessId { get; set; }
        public Guid TaskId { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public List<Recipient> To { get; set; } = new List<Recipient>();
        public List<Recipient> Cc { get; set; } = new List<Recipient>();
        public List<Recipient> Bcc { get; set; } = new List<Recipient>();
    }

    public partial class AdhocTaskExpressionVO
    {
        public Guid ProcessId { get; set; }
        public Guid TaskId { get; set; }
        public Guid SuccessorTaskId { get; set; }
        public Expression Expression { get; set; }
    }

    public partial class AdhocUserGroupVO
    {
        public Guid Id { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    public partial class UserGroupFilter
    {
        public string DisplayName { get; set; }
    }

    public partial class SelectedProperty
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    public partial class AssignationVO
    {
        public Guid ProcessId { get; set; }
        public Guid TaskId { get; set; }
        public List<int> Users { get; set; } = new List<int>();
        public List<Guid> Groups { get; set; } = new List<Guid>();
        public AssignationMethod Method { get; set; }
        public PerformersType? ConditionType { get; set; }
        public PredefinedAssignationType? PredefinedAssignationType { get; set; }
        public SelectedProperty SelectedProperty { get; set; }

        public static AssignationVO Parse(AssignationGuidVO assignation, Func<Guid, int> toId)
        {
            return new AssignationVO
            {
                Users = (assignation.Users ?? new List<Guid>()).Select(toId).ToList(),
                Groups = assignation.Groups ?? new List<Guid>(),
                Method = assignation.Method,
                ConditionType = assignation.ConditionType,
                PredefinedAssignationType = assignation.PredefinedAssignationType,
                SelectedProperty = assignation.SelectedProperty
            };
        }
    }

    public partial class AssignationGuidVO
    {
        public List<Guid> Users { get; set; } = new List<Guid>();
        public List<Guid> Groups { get; set; } = new List<Guid>();
        public AssignationMethod Method { get; set; }
        public PerformersType? ConditionType { get; set; }
        public PredefinedAssignationType? PredefinedAssignationType { get; set; }
        public SelectedProperty SelectedProperty { get; set; }
    }

    public partial class LiveProcessExtendedPropertiesVO
    {
        public bool? Disabled { get; set; }
    }

    public partial class UserInfoGuidVO
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public bool Enabled { get; set; }
        public string Picture { get; set; }
    }

    public partial class UserFilterVO
    {
        public UserFilterVO(HashSet<Guid> userGuids, string fullName, bool includePicture, bool? includeDisabledUsers, int maxResults)
        {
            UserGuids = userGuids;
            FullName = fullName;
            IncludePicture = includePicture;
            IncludeDisabledUsers = includeDisabledUsers;
            MaxResults = maxResults;
        }

        public HashSet<Guid> UserGuids { get; }
        public string FullName { get; }
        public bool IncludePicture { get; }
        public bool? IncludeDisabledUsers { get; }
        public int MaxResults { get; }
    }

    public partial class AdhocDefaultValueVO
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public string DisplayName { get; set; }
    }

    public partial class CasesRequest
    {
        public Guid ProcessGroupId { get; set; }

        /// <summary>"Open" (default), "Closed" or "All".</summary>
        public string Status { get; set; }
        public string CaseNumber { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public bool AddAdditionalData { get; set; } = true;
    }

    public partial class LiveCaseVO
    {
        public int IdCase { get; set; }
        public string CaseNumber { get; set; }
        public Guid ProcessId { get; set; }
        public string ProcessDisplayName { get; set; }
        public string Status { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? ClosedDate { get; set; }
        public string Creator { get; set; }
        public string CurrentTask { get; set; }
        public Dictionary<string, object> AdditionalData { get; set; }
    }

    public partial class LiveCaseQueryResult
    {
        public List<LiveCaseVO> Cases { get; set; } = new List<LiveCaseVO>();
        public int TotalRecords { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }

    public partial class LiveCasesExcel
    {
        public byte[] File { get; set; }
        public string FileName { get; set; }
    }
}

namespace PrireNor.Web.Interfaces.AdhocProcesses.Model
{
    using System;

    /// <summary>A case started from a process or a live process.</summary>
    public partial class AdhocProcessInfo
    {
        public int IdCase { get; set; }
        public string RadNumber { get; set; }
        public Guid ProcessId { get; set; }
        public string ProcessName { get; set; }
        public long IdWorkItem { get; set; }
        public string CurrentTask { get; set; }
        public bool IsLiveProcess { get; set; }
    }
}
