// Stand-in for the missing product library Prirenor.BusinessEntities.Rules.Policies: the processes
// and workflows that business policies are defined on.
namespace Prirenor.BusinessEntities.Rules.Policies
{
    public partial class ProcessVO
    {
        public int IdProcess { get; set; }
        public string ProcessName { get; set; }
        public string ProcessDisplayName { get; set; }
    }

    public partial class WorkflowVO
    {
        public int IdWorkflow { get; set; }
        public int IdProcess { get; set; }
        public int Version { get; set; }
        public string WorkflowName { get; set; }
        public string WorkflowDisplayName { get; set; }
    }
}
