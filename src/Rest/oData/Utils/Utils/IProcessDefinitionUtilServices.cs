/*
 * Per-process lookups by Guid, returning an attribute name, an entity id and a nullable int.
 */
using System;

namespace PrivaTo.Rest.oData.Utils.Utils
{
    public interface IProcessDefinitionUtilServices
    {
        string GetPVToProcessRelatedAttributeName(Guid processId);

        int GetProcessEntityId(Guid processId);

        int? GetProcessPV(Guid processId);
    }
}
