/*
 * Looks up the ad hoc data schemas stored under a process id taken from the request and returns
 * the first one as JSON in a response parameter, using the metadata manager supplied at
 * construction.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using PrivaTo.Rest.Controllers.FormModeler.Model;
using Prirenor.Metadata.Process.AdHoc;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    class GetAdhocDataSchema : IFormsModelerAction
    {
        private IBuildCache _buildCache;

        private readonly IMetadataManager _metadataManager;

        public GetAdhocDataSchema(IBuildCache buildCache, IMetadataManager metadataManager)
        {
            _buildCache = buildCache;
            _metadataManager = metadataManager;
        }

        // Executes the data schema fetch logic
        public BasResponse Execute(BasRequest request)
        {
            // The parameter keyed "adhocProcessId" must hold GUID text, since the Guid constructor
            // throws a FormatException on any other format.
            Guid adhocProcessId = new Guid(request.Parameters.Find(p => p.Key == "adhocProcessId").Value);

            BasResponse response = new BasResponse();
            response.ActionType = request.ActionType;
            response.Result = new Result();
            // Success stays true even when no schema exists, so callers tell that case apart by
            // the missing "dataSchema" parameter.
            response.Result.Success = true;

            List<AdhocDataSchema> dataSchemas = this._metadataManager.GetByParentId<AdhocDataSchema>(adhocProcessId, LoadType.FullDefinition);
            // A null list makes the comparison false, so both null and empty results skip the
            // parameter, and only the first of several schemas is serialized.
            if (dataSchemas?.Count > 0) {
                response.Result.Parameters.Add(new BasParameterItem
                {
                    Key = "dataSchema",
                    Value = JsonConvert.SerializeObject(dataSchemas[0])
                });
            }

            return response;
        }
    }
}
