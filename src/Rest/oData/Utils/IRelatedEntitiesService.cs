/*
 * Reads related entities and their values for a form, keyed either by form parent guid or by form
 * guid, each with an optional entity guid.
 */
using Newtonsoft.Json.Linq;
using System;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IRelatedEntitiesService
    {
        JArray RelatedEntitiesToJsonGivenFormParentGuid(Guid formParentGuid, Guid? entityGuid = null);
        JArray RelatedEntityValues(Guid formParentGuid, Guid renderGuid, Guid? entityGuid = null);

        JArray RelatedEntitiesToJsonGivenFormGuid(Guid formGuid, Guid? entityGuid = null);
        JArray RelatedEntityValuesGivenForm(Guid formGuid, Guid formParentGuid, Guid renderGuid, Guid? entityGuid = null);
    }
}
