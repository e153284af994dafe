/*
 * Reads single values from a process definition: the related attribute name, the process entity id
 * and the optional PV. Each call fetches the definition again from the injected workflow services
 * by process id, and no definition is kept here.
 */
namespace PrivaTo.Rest.oData.Utils.Utils
{
    using PrireNor.WFES;

    using System;

    using Prirenor.Injection.Attributes;

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class ProcessDefinitionUtilServices : IProcessDefinitionUtilServices
    {
        private readonly IWorkflowServices _workflow;

        public ProcessDefinitionUtilServices(IWorkflowServices workflowServices)
        {
            _workflow = workflowServices;
        }
        public string GetPVToProcessRelatedAttributeName(Guid processId)
        {
            return _workflow.GetProcessDefinition(processId).GetPVToProcessRelatedAttributeName();
        }

        public int GetProcessEntityId(Guid processId)
        {
            return _workflow.GetProcessDefinition(processId).GetProcessEntityId();
        }

        public int? GetProcessPV(Guid processId)
        {
            return _workflow.GetProcessDefinition(processId).GetProcessPV();
        }

    }
}
