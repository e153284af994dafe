// Stand-in for the missing product library PrireNor.Analysis.ClientFacade.PublicServices: the
// analysis dimensions and the nodes of a process's entity path, as the dimensions handler returns them.
using System;
using System.Collections.Generic;

namespace PrireNor.Analysis.ClientFacade.PublicServices
{
    public partial class DimensionModel
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool IsAdministrable { get; set; }
        public string CreatorUser { get; set; }
        public string SrcEntityPath { get; set; }
        public int WfClassId { get; set; }
        public Guid? WfClassGuid { get; set; }

        /// <summary>Set instead of the data when the operation could not be done.</summary>
        public string ErrorMessage { get; set; }
    }

    public partial class EntityPathNode
    {
        public string NodeTitle { get; set; }
        public int IdNode { get; set; }
        public string NodeDisplayPath { get; set; }
        public string NodeType { get; set; }
        public string NodePath { get; set; }
        public List<EntityPathNode> Children { get; set; } = new List<EntityPathNode>();
    }
}

namespace PrireNor.Analysis.ClientFacade.PublicServices
{
    using Prirenor.Injection.Attributes;

    /// <summary>The analysis' metadata: the workflow (process) a case runs in.</summary>
    public partial interface IAnalysisMetadataManager
    {
        /// <summary>The workflow id of the case; 0 when the case does not exist.</summary>
        long GetCaseWorkflow(int idCase);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AnalysisMetadataManager : IAnalysisMetadataManager
    {
        public long GetCaseWorkflow(int idCase)
        {
            return Stubs.ProcessEngine.FindCase(idCase)?.WorkflowId ?? 0;
        }
    }
}
