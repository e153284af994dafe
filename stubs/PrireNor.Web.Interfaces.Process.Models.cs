// Stand-in for the missing product library PrireNor.Web.Interfaces.Process.Models: value objects of a
// case's people (its creator, the assignees of its workitems) and of its events.
using System;
using System.Collections.Generic;

namespace PrireNor.Web.Interfaces.Process.Models
{
    public partial class CaseUserVO
    {
        public int IdUser { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
    }

    public partial class CaseAssigneeVO
    {
        public int IdUser { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public int IdTask { get; set; }
        public string TaskDisplayName { get; set; }
        public long IdWorkitem { get; set; }
    }

    public partial class CaseEventVO
    {
        public int IdEvent { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int IdCase { get; set; }
    }

    /// <summary>The creator, the assignees and the available events of a case.</summary>
    public partial class AssigneesAndEventsVO
    {
        public int IdCase { get; set; }
        public CaseUserVO CreatedBy { get; set; }
        public List<CaseAssigneeVO> Assignees { get; set; } = new List<CaseAssigneeVO>();
        public List<CaseEventVO> Events { get; set; } = new List<CaseEventVO>();
    }

    /// <summary>An assignee of a workitem, by id and by guid.</summary>
    public partial class ItemAssigneeWorkItem
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string FullName { get; set; }
    }
}
