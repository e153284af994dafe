// Stand-in for the missing product library PrireNor.Defs.WFES: value objects of the workflow engine's
// definitions (applications, categories and their process tree, workflow classes).
using System;
using System.Collections.Generic;

namespace PrireNor.Defs.WFES
{
    public partial class CApplicationVO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string AppName { get; set; }
        public string SpriteUrl { get; set; }
        public string SpritePosititon { get; set; }
    }

    public partial class CWorkflowClassVO
    {
        public int WorkflowClassId { get; set; }
        public Guid? WorkflowClassGuid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int IdApplication { get; set; }
    }

    public partial class CategoryInfo
    {
        public int IdCategory { get; set; }
        public Guid? GuidCategory { get; set; }
        public int IdWorkflow { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsWfClass { get; set; }
        public bool IsAdhocProcess { get; set; }
        public bool HasOfflineForm { get; set; }
        public bool ForceOffline { get; set; }
        public int RenderVersion { get; set; }
        public List<CategoryInfo> CategoryInfoList { get; set; } = new List<CategoryInfo>();
    }

    /// <summary>One node of an application's process tree: a category or process and its children.</summary>
    public partial class TreeCategory
    {
        public CategoryInfo CategoryInfo { get; set; }
        public List<CategoryInfo> ChildsCategory { get; set; } = new List<CategoryInfo>();
    }

    public partial class CategoriesData
    {
        /// <summary>The tree nodes by application.</summary>
        public Dictionary<CApplicationVO, List<TreeCategory>> ProcessTree { get; set; } = new Dictionary<CApplicationVO, List<TreeCategory>>();
        public bool GroupByApplication { get; set; }

        /// <summary>The category whose children were asked for; negative for the top of the tree.</summary>
        public int ParentCategory { get; set; } = -1;
    }

    public partial class CApplication
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int OrganizationId { get; set; }
        public DateTime? CreationDate { get; set; }
    }

    public partial class CApplicationCollection
    {
        public List<CApplication> Items { get; set; } = new List<CApplication>();
    }
}

namespace PrireNor.Defs.WFES
{
    public partial class CApplicationVO
    {
        public System.Guid Guid { get; set; }
    }
}
