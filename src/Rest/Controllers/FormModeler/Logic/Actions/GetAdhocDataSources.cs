/*
 * Returns the ad hoc entity data sources as JSON in a successful response that echoes the
 * request's action type.
 */
using PrireNor.Web.Interfaces.AdhocProcesses;
using PrivaTo.Rest.Controllers.FormModeler.Model;
using Newtonsoft.Json;
using System;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    class GetAdhocDataSources : IFormsModelerAction
    {
        private readonly ILiveProcessData _liveProcessData;
        public GetAdhocDataSources(ILiveProcessData liveProcessData)
        {
            _liveProcessData = liveProcessData;
        }

        public BasResponse Execute(BasRequest request)
        {
            // Requires an "adhocProcessId" parameter holding GUID text; a missing key makes
            // reading Value throw on the null Find result, and malformed text makes the Guid
            // constructor throw.
            var adhocId = new Guid(request.Parameters.Find(p => p.Key == "adhocProcessId").Value);

            BasResponse response = new BasResponse();
            response.ActionType = request.ActionType;
            response.Result = new Result();
            response.Result.Success = true;

            var datasources = _liveProcessData.GetDataSourceByAdhocEntities();

            // With no data sources the response still reports success but carries no "dataSources"
            // parameter.
            if(datasources.Count > 0)
            {
                response.Result.Parameters.Add(new BasParameterItem() { Key = "dataSources", Value = JsonConvert.SerializeObject(datasources) });
            }

            return response;
        }
    }
}
