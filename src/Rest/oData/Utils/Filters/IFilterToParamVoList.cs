/*
 * Turns an OData filter string into a list of ParamVO items. The flag marks whether the filter is
 * for the query engine.
 */
using Prirenor.Metadata.Base;
using Prirenor.Metadata.Entities.Reports;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model;
using System.Collections.Generic;

namespace PrivaTo.Rest.oData.Utils.Filters
{
    public interface IFilterToParamVoList
    {
        List<ParamVO> GetParameters(string odataFilter, bool isQueryEngineFilter);
    }
}
