// Stand-in for the missing product library Prirenor.Metadata.Workportal.CustomColumns: the custom
// columns of the work portal inbox and their values.
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;

namespace Prirenor.Metadata.Workportal.CustomColumns
{
    /// <summary>A custom inbox column.</summary>
    public partial class CustomColumn
    {
    }

    /// <summary>A column as customized for a user.</summary>
    public partial class CustomizedColumnResult
    {
    }

    public partial interface ICustomColumnFacade
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CustomColumnFacade : ICustomColumnFacade
    {
    }
}

namespace Prirenor.Metadata.Workportal.CustomColumns
{
    /// <summary>The internal (built-in) columns of the inbox and case lists.</summary>
    public enum EInternalColumns
    {
        CaseNumber,
        State,
        ProcessName,
        StartDate,
        DueDate,
        Activity,
        IdCase,
        CreationDate,
        SolutionDate,
        IdWFClass,
        IdTask,
        TaskState,
        SOLUTIONDATE,
        ESTIMATEDSOLUTIONDATE,
        CREATIONDATE,
        CURRENTTASK,
        PROCESSDISPLAYNAME,
        WIDISPLAYNAME,
        RADNUMBER
    }
}

namespace Prirenor.Metadata.Workportal.CustomColumns
{
    using System.Linq;

    /// <summary>The attribute a custom column shows: its xpath from the context entity.</summary>
    public partial class CustomColumnAttribute
    {
        public string Xpath { get; set; }

        public Guid? ContextEntity { get; set; }
    }

    /// <summary>A layout of inbox columns (of a process, an application, or the general one).</summary>
    public partial class CustomColumn
    {
        public Guid? Id { get; set; }

        public List<CustomizedColumnResult> Columns { get; set; } = new List<CustomizedColumnResult>();

        /// <summary>True when the built-in default columns are shown.</summary>
        public bool UseDefault { get; set; }
    }

    public partial class CustomizedColumnResult
    {
        public Guid Id { get; set; }

        public string DisplayName { get; set; }

        /// <summary>The built-in column, when it is one.</summary>
        public EInternalColumns? InternalColumn { get; set; }

        /// <summary>The attribute, when the column shows one.</summary>
        public CustomColumnAttribute Attribute { get; set; }
    }

    public partial interface ICustomColumnFacade
    {
        /// <summary>The layout customized for a process; null when it has none.</summary>
        CustomColumn GetProcessCustomizedResult(Guid processId, Guid applicationId);

        /// <summary>The layout of an application; null when it has none.</summary>
        CustomColumn GetApplication(Guid applicationId);

        /// <summary>The general layout; null when none is configured.</summary>
        CustomColumn GetCustomColumn();

        /// <summary>Resolves the display names of the layout's columns.</summary>
        void LoadVocabularies(CustomColumn customColumn);
    }

    /// <summary>The layouts of seed key "customColumns" ([{process?, application?, columns:[{internalColumn|xpath, displayName}]}]);
    /// without such key there is no customized layout and the callers use the default columns.</summary>
    public partial class CustomColumnFacade
    {
        private static CustomColumn Find(Func<Newtonsoft.Json.Linq.JObject, bool> which)
        {
            var seed = Stubs.SeedData.Array("customColumns").OfType<Newtonsoft.Json.Linq.JObject>().FirstOrDefault(which);
            if (seed == null)
            {
                return null;
            }

            var layout = new CustomColumn { Id = Stubs.ProcessEngineGuid.For("customColumns", seed.ToString()), UseDefault = (bool?)seed["useDefault"] ?? false };
            foreach (var c in (seed["columns"] as Newtonsoft.Json.Linq.JArray ?? new Newtonsoft.Json.Linq.JArray()).OfType<Newtonsoft.Json.Linq.JObject>())
            {
                var internalColumn = (string)c["internalColumn"];
                layout.Columns.Add(new CustomizedColumnResult
                {
                    Id = Stubs.ProcessEngineGuid.For("customColumn", c.ToString()),
                    DisplayName = (string)c["displayName"] ?? internalColumn ?? (string)c["xpath"],
                    InternalColumn = internalColumn != null && Enum.TryParse(internalColumn, out EInternalColumns parsed) ? parsed : (EInternalColumns?)null,
                    Attribute = c["xpath"] == null ? null : new CustomColumnAttribute { Xpath = (string)c["xpath"], ContextEntity = c["entity"] == null ? (Guid?)null : Guid.Parse((string)c["entity"]) }
                });
            }

            return layout;
        }

        public CustomColumn GetProcessCustomizedResult(Guid processId, Guid applicationId) =>
            Find(s => string.Equals((string)s["process"], processId.ToString(), StringComparison.OrdinalIgnoreCase));

        public CustomColumn GetApplication(Guid applicationId) =>
            Find(s => s["process"] == null && string.Equals((string)s["application"], applicationId.ToString(), StringComparison.OrdinalIgnoreCase));

        public CustomColumn GetCustomColumn() => Find(s => s["process"] == null && s["application"] == null);

        /// <summary>Columns without a display name take their internal column's or attribute's name.</summary>
        public void LoadVocabularies(CustomColumn customColumn)
        {
            foreach (var column in customColumn?.Columns ?? new List<CustomizedColumnResult>())
            {
                if (string.IsNullOrEmpty(column.DisplayName))
                {
                    column.DisplayName = column.InternalColumn?.ToString() ?? column.Attribute?.Xpath;
                }
            }
        }
    }
}
