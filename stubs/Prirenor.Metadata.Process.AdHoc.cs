// Stand-in for the missing product library Prirenor.Metadata.Process.AdHoc: the metadata objects of
// live (ad hoc) processes: process, tasks, diagram, data schema, alarms, notifications,
// collaboration and access. Plain value objects; the live-process services keep them in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prirenor.Metadata.Process.AdHoc
{
    public enum ProcessState
    {
        Draft,
        Pilot,
        Published,
        NewVersion
    }

    public enum AdhocTaskType
    {
        Start,
        UserStart,
        Middle,
        CheckPoint,
        UserEnd,
        End,
        Gateway
    }

    public enum AdhocPropertyType
    {
        String,
        Text,
        Number,
        Money,
        Date,
        Boolean,
        Entity,
        Color,
        Relation,
        File
    }

    public enum AdhocPropertySourceType
    {
        Local,
        EntityAttribute
    }

    public enum RecipientsType
    {
        AssignedTo,
        Initiator,
        Owner,
        Collaborators
    }

    public enum LapseModeType
    {
        CalendarDays,
        WorkingDays,
        Hours
    }

    public enum ToEmailType
    {
        User,
        Group,
        Attribute,
        Email,
        Predefined
    }

    public enum AuthorizationType
    {
        Person,
        User,
        Group,
        Role,
        Everyone
    }

    public partial class AdhocProcess
    {
        public Guid? Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int Version { get; set; }
        public Guid ProcessGroup { get; set; }
        public ProcessState State { get; set; }
        public Guid? Category { get; set; }
        public DateTime CreationDate { get; set; }
        public bool Disabled { get; set; }
        public bool EnableCustomizedCaseNumber { get; set; }
        public bool EnableAlarms { get; set; }
        public Guid? SummaryForm { get; set; }
        public int CreatedBy { get; set; }
    }

    public partial class AdhocDiagramElement
    {
        public string Id { get; set; }

        /// <summary>Every other property the designer sent with the element.</summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; } = new Dictionary<string, JToken>();
    }

    public partial class AdhocDiagram
    {
        public Guid? Id { get; set; }
        public Guid ProcessId { get; set; }
        public List<AdhocDiagramElement> Elements { get; set; } = new List<AdhocDiagramElement>();
        public JToken Canvas { get; set; }
    }

    public partial class AdhocDataSchemaProperty
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public AdhocPropertyType Type { get; set; }
        public AdhocPropertySourceType Source { get; set; }
        public Guid? RelatedEntity { get; set; }
        public Guid? ParentEntity { get; set; }
        public bool IsColumn { get; set; }
        public List<string> PredefinedValues { get; set; }

        public AdhocDataSchemaProperty MemberwiseCopy() => (AdhocDataSchemaProperty)MemberwiseClone();
    }

    public partial class AdhocDataSchema
    {
        public Guid ProcessId { get; set; }
        public List<AdhocDataSchemaProperty> Properties { get; set; } = new List<AdhocDataSchemaProperty>();
    }

    public partial class TaskAlarm
    {
        public Guid? Id { get; set; }
        public bool Enabled { get; set; }
        public int Lapse { get; set; }
        public LapseModeType LapseMode { get; set; }
        public List<RecipientsType> Recipients { get; set; } = new List<RecipientsType>();
        public string Subject { get; set; }
        public string Content { get; set; }

        public TaskAlarm MemberwiseCopy() => (TaskAlarm)MemberwiseClone();
    }

    public partial class Expression
    {
        public string Condition { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; } = new Dictionary<string, JToken>();
    }

    public partial class AdhocTask
    {
        public Guid? Id { get; set; }
        public Guid ProcessId { get; set; }
        public string DisplayName { get; set; }
        public AdhocTaskType TaskType { get; set; }
        public bool AllowReassign { get; set; }
        public Guid? Form { get; set; }
        public JObject FormContent { get; set; }
        public List<TaskAlarm> Alarms { get; set; } = new List<TaskAlarm>();

        /// <summary>Transition conditions to the successor tasks, by successor id.</summary>
        public Dictionary<Guid, Expression> SuccessorExpressions { get; set; } = new Dictionary<Guid, Expression>();
    }

    public partial class Recipient
    {
        public ToEmailType Type { get; set; }
        public string Value { get; set; }
        public string DisplayName { get; set; }
    }

    public partial class AdhocEmailDefinition
    {
        public Guid? TaskId { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public List<Recipient> To { get; set; } = new List<Recipient>();
        public List<Recipient> Cc { get; set; } = new List<Recipient>();
        public List<Recipient> Bcc { get; set; } = new List<Recipient>();
    }

    public partial class AdhocCollaboration
    {
        public int Owner { get; set; }
        public List<int> Collaborators { get; set; } = new List<int>();
        public List<int> Reports { get; set; } = new List<int>();
        public List<Guid> ReportUserGroups { get; set; } = new List<Guid>();

        public static AdhocCollaboration Parse(AdhocCollaborationGuid collaboration, Func<Guid, int> toId)
        {
            if (collaboration == null)
            {
                return new AdhocCollaboration();
            }
            return new AdhocCollaboration
            {
                Owner = collaboration.Owner.HasValue && collaboration.Owner.Value != Guid.Empty ? toId(collaboration.Owner.Value) : 0,
                Collaborators = (collaboration.Collaborators ?? new List<Guid>()).Select(toId).ToList(),
                Reports = (collaboration.Reports ?? new List<Guid>()).Select(toId).ToList(),
                ReportUserGroups = collaboration.ReportUserGroups ?? new List<Guid>()
            };
        }
    }

    public partial class AdhocCollaborationGuid
    {
        public Guid? Owner { get; set; }
        public List<Guid> Collaborators { get; set; } = new List<Guid>();
        public List<Guid> Reports { get; set; } = new List<Guid>();
        public List<Guid> ReportUserGroups { get; set; } = new List<Guid>();

        public static AdhocCollaborationGuid Parse(AdhocCollaboration collaboration, Func<int, Guid> toGuid)
        {
            return new AdhocCollaborationGuid
            {
                Owner = collaboration.Owner > 0 ? toGuid(collaboration.Owner) : (Guid?)null,
                Collaborators = (collaboration.Collaborators ?? new List<int>()).Select(toGuid).ToList(),
                Reports = (collaboration.Reports ?? new List<int>()).Select(toGuid).ToList(),
                ReportUserGroups = collaboration.ReportUserGroups ?? new List<Guid>()
            };
        }
    }

    public partial class AuthorizationItem
    {
        public AuthorizationType Type { get; set; }
        public int Value { get; set; }
        public string Reference { get; set; }
    }

    public partial class AuthorizationItemGuid
    {
        public AuthorizationType Type { get; set; }
        public Guid Value { get; set; }
        public string Reference { get; set; }
    }

    public partial class AdhocAuthorization
    {
        public Guid? ProcessId { get; set; }
        public List<AuthorizationItem> Values { get; set; } = new List<AuthorizationItem>();
    }

    public partial class AdhocAuthorizationGuid
    {
        public List<AuthorizationItemGuid> Values { get; set; } = new List<AuthorizationItemGuid>();
    }

    /// <summary>A form of a live-process task (its content as the designer saved it).</summary>
    public partial class Form
    {
        public Guid? Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public JObject Content { get; set; }
    }
}
