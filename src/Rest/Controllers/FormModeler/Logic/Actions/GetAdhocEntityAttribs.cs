/*
 * Looks up one ad hoc entity by the GUID in the request's "guid" parameter and returns its
 * attributes as JSON in a successful response.
 */
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Process.AdHoc;
using PrivaTo.Rest.Controllers.FormModeler.Model;
using Newtonsoft.Json;
using System;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    class GetAdhocEntityAttribs : IFormsModelerAction
    {
        private readonly IMetadataManager _metadataManager;
        public GetAdhocEntityAttribs(IMetadataManager metadataManager)
        {
            _metadataManager = metadataManager;
        }
        public BasResponse Execute(BasRequest request)
        {
            // A missing or non-GUID "guid" parameter throws here, before any lookup.
            var entityId = new Guid(request.Parameters.Find(p => p.Key == "guid").Value);

            BasResponse response = new BasResponse();
            response.ActionType = request.ActionType;
            response.Result = new Result();
            response.Result.Success = true;

            var entity = _metadataManager.GetById<AdhocEntity>(entityId, Prirenor.Metadata.LoadType.DataAccess);

            // A missing entity and one with no attributes both yield Success true without an
            // "attributes" parameter, so the response does not tell the two apart.
            if (entity != null && entity.Attributes.Count > 0)
            {
                response.Result.Parameters.Add(new BasParameterItem() { Key = "attributes", Value = JsonConvert.SerializeObject(entity.Attributes) });
            }

            return response;
        }
    }
}
