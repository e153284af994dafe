/*
 * Returns the predefined values of one named property in an ad hoc process's data schema as JSON.
 */
using Prirenor.Metadata;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Process.AdHoc;
using PrivaTo.Rest.Controllers.FormModeler.Model;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    class GetPredefinedValues : IFormsModelerAction
    {
        private readonly IMetadataManager _metadataManager;
        public GetPredefinedValues(IMetadataManager metadataManager)
        {
            _metadataManager = metadataManager;
        }
        public BasResponse Execute(BasRequest request)
        {
            Guid adhocId = new Guid(request.Parameters.Find(p => p.Key == "adhocProcessId").Value);
            // Both "adhocProcessId" and "property" must be present; a missing key throws when
            // Value is read from the null Find result.
            var property = request.Parameters.Find(p => p.Key == "property").Value;

            BasResponse response = new BasResponse();
            response.ActionType = request.ActionType;
            response.Result = new Result();
            response.Result.Success = true;

            // Only the first schema returned for the process is searched; with no schema the
            // response succeeds with no parameters.
            AdhocDataSchema schema = _metadataManager.GetByParentId<AdhocDataSchema>(adhocId, LoadType.DataAccess).FirstOrDefault();

            if(schema != null)
            {
                // Names compare case-sensitively, so "status" does not find "Status"; an unknown
                // name gives null, which the null-conditional check below tolerates.
                AdhocDataSchemaProperty schemaProperty = schema.Properties.FirstOrDefault(p => p.Name == property);
                if (schemaProperty?.PredefinedValues != null)
                {
                    response.Result.Parameters.Add(new BasParameterItem() { Key = "predefinedValues", Value = JsonConvert.SerializeObject(schemaProperty.PredefinedValues) });

                }
            }

            return response;

        }
    }
}
