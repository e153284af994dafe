/*
 * Reads and changes entity data as JSON. It fetches attribute and fact metadata by id, lists
 * entities and paged entity values, and creates or edits entity instances from a JArray of
 * parameters. The creation and edition parameter methods return JArrays for one entity, and their
 * Values variants return values for a single parameter id.
 */
using PrireNor.Defs;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Facts.Model;
using PrireNor.Web.Interfaces.Forms.Model;
using Prirenor.Metadata.Entities;
using Newtonsoft.Json.Linq;
using System;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IEntitiesService
    {
        Attrib GetAttribMetadata(Guid id);
        Fact GetFactMetadata(Guid id);
        JArray GetParametricAndStakeholderEntities(ICredential credential);
        /// <summary>
        /// Paged read: the out count comes back alongside the requested page of values.
        /// </summary>
        JArray GetEntitiesValues(Guid entityId, out int count, int page, int pageSize, string filter, string orderby);
        CollectionsDataFiltered GetEntityData(ParameterDataCollectionsVO parameters, string filters, Guid context, int pag, int pagSize, OrderDirection orderType, string orderField);
        JArray GetEntityCreationParameters(Guid guidEntity, ICredential credential);
        JArray GetEntityEditionParameters(Guid guidEntity, ICredential credential);
        JArray GetEntityCreationParametersValues(Guid guidEntity, Guid creationParameterId, ICredential credential);
        JArray GetEntityEditionParametersValues(Guid guidEntity, Guid editionParameterId, ICredential credential);
        string CreateEntityInstance(Guid entityGuid, JArray parameters, ICredential credential);
        string EditEntityInstance(Guid entityGuid, Guid entityInstanceGuid, JArray parameters, ICredential credential);
        /// <summary>
        /// Uses skip and top instead of page numbers, and returns a second output flag beside the
        /// count.
        /// </summary>
        JArray GetEntities(Guid entityId, out int count, out bool letTheFrameworkDoTheJob, int skip, int top, string filter);
        JToken GetEntity(Guid entityId, string filter);
    }
}
