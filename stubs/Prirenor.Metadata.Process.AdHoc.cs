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
        UserTask = 100,
        AdhocUserTask = 101,
        Start = 0,
        UserStart,
        Middle,
        CheckPoint,
        UserEnd,
        End,
        Gateway
    }

    /// <summary>The kind of a data-schema property; its JSON name is the designer's control type.</summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum AdhocPropertyType
    {
        [System.Runtime.Serialization.EnumMember(Value = "adhoctext")] String,
        [System.Runtime.Serialization.EnumMember(Value = "adhoctextarea")] Text,
        [System.Runtime.Serialization.EnumMember(Value = "adhocnumber")] Number,
        [System.Runtime.Serialization.EnumMember(Value = "adhocmoney")] Money,
        [System.Runtime.Serialization.EnumMember(Value = "adhocdate")] Date,
        [System.Runtime.Serialization.EnumMember(Value = "adhocboolean")] Boolean,
        [System.Runtime.Serialization.EnumMember(Value = "adhoccombo")] Entity,
        [System.Runtime.Serialization.EnumMember(Value = "adhoccolor")] Color,
        [System.Runtime.Serialization.EnumMember(Value = "adhocgrid")] Relation,
        [System.Runtime.Serialization.EnumMember(Value = "adhocupload")] File
    }

    /// <summary>Where a property's related entity lives; JSON "adhoc" (an ad hoc entity) or "prirenor" (an entity of the metadata).</summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum AdhocPropertySourceType
    {
        [System.Runtime.Serialization.EnumMember(Value = "adhoc")] Local,
        [System.Runtime.Serialization.EnumMember(Value = "prirenor")] EntityAttribute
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

    /// <summary>A property of a live process's data schema (JSON in the designer's camel case).</summary>
    public partial class AdhocDataSchemaProperty
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("displayName")] public string DisplayName { get; set; }
        [JsonProperty("type")] public AdhocPropertyType Type { get; set; }
        [JsonProperty("source")] public AdhocPropertySourceType Source { get; set; }
        [JsonProperty("relatedEntity", NullValueHandling = NullValueHandling.Ignore)] public Guid? RelatedEntity { get; set; }
        [JsonProperty("parentEntity", NullValueHandling = NullValueHandling.Ignore)] public Guid? ParentEntity { get; set; }
        [JsonProperty("isColumn")] public bool IsColumn { get; set; }
        [JsonProperty("predefinedValues", NullValueHandling = NullValueHandling.Ignore)] public List<string> PredefinedValues { get; set; }

        public AdhocDataSchemaProperty MemberwiseCopy() => (AdhocDataSchemaProperty)MemberwiseClone();
    }

    public partial class AdhocDataSchema
    {
        [JsonProperty("processId")] public Guid ProcessId { get; set; }
        [JsonProperty("properties")] public List<AdhocDataSchemaProperty> Properties { get; set; } = new List<AdhocDataSchemaProperty>();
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

namespace Prirenor.Metadata.Process.AdHoc
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Prirenor.Metadata.Entities.Enum;

    /// <summary>The forms designer's side of a form: its JSON text and how it is deployed.</summary>
    public partial class Form
    {
        public Form()
        {
        }

        public Form(Guid id, string name, string displayName)
        {
            Id = id;
            Name = name;
            DisplayName = displayName;
        }

        /// <summary>The form as the designer saved it: the JSON text of Content.</summary>
        [JsonIgnore]
        public string Json
        {
            get => Content?.ToString(Formatting.None);
            set => Content = string.IsNullOrWhiteSpace(value) ? null : JObject.Parse(value);
        }

        /// <summary>Whether the form is deployed together with its parent (task or process).</summary>
        public bool DeployOnParent { get; set; }
    }

    /// <summary>The type of an attribute of an ad hoc entity: its data type and, for a relation, the related entity.</summary>
    public partial class AdhocAttribType
    {
        public AttribType Type { get; set; }
        public Guid? RelatedEntity { get; set; }
    }

    /// <summary>An attribute of an ad hoc entity.</summary>
    public partial class AdhocAttribute
    {
        public Guid AttribGuid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int Size { get; set; }
        public AdhocAttribType AttribType { get; set; } = new AdhocAttribType();
    }

    /// <summary>
    /// An ad hoc entity (a parameter or master list that live processes use), kept in the metadata
    /// repository; the seed's "adhocEntities" are put there at start.
    /// </summary>
    public partial class AdhocEntity
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public EntityType EntityType { get; set; }
        public List<AdhocAttribute> Attributes { get; set; } = new List<AdhocAttribute>();

        /// <summary>Puts the seed's ad hoc entities (seed.json "adhocEntities") in the metadata repository.</summary>
        internal static void SeedMetadataStore()
        {
            foreach (JObject seed in Stubs.SeedData.Array("adhocEntities").OfType<JObject>())
            {
                var entity = new AdhocEntity
                {
                    Id = Guid.Parse((string)seed["id"]),
                    Name = (string)seed["name"],
                    DisplayName = (string)seed["displayName"] ?? (string)seed["name"],
                    EntityType = (EntityType)System.Enum.Parse(typeof(EntityType), (string)seed["entityType"] ?? "AdHocParameter", true)
                };
                foreach (JObject attribute in (seed["attributes"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    entity.Attributes.Add(new AdhocAttribute
                    {
                        AttribGuid = Guid.Parse((string)attribute["id"]),
                        Name = (string)attribute["name"],
                        DisplayName = (string)attribute["displayName"] ?? (string)attribute["name"],
                        Size = (int?)attribute["size"] ?? 0,
                        AttribType = new AdhocAttribType
                        {
                            Type = (AttribType)System.Enum.Parse(typeof(AttribType), (string)attribute["type"] ?? "Varchar", true),
                            RelatedEntity = attribute["relatedEntity"] != null ? Guid.Parse((string)attribute["relatedEntity"]) : (Guid?)null
                        }
                    });
                }
                Stubs.MetadataStore.Put(entity);
            }
        }
    }
}
