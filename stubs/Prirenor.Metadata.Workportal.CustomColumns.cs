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
