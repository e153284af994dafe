/*
 * Serializes the ParamVO list built from an OData $filter into a JSON array string. It relies on
 * IFilterToParamVoList in query-engine mode, so only "any" lambda conditions with "eq" comparisons
 * yield entries.
 */
using System.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.oData.Core.Query.Actions.Parsers;

namespace PrivaTo.Rest.oData.Utils.Filters
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Transient)]
    class FilterTransformerToJson : IFilterTransformerToJson
    {
        private FilterParser _parser;
        private IFilterToParamVoList _filterToParamVO;

        public FilterTransformerToJson(IFilterToParamVoList filterToParamVoList)
        {
            _parser = new FilterParser();
            _filterToParamVO = filterToParamVoList;
        }

        /// <summary>
        /// An instance of this class is got from a DependencyContainer 
        /// </summary>
        public string Transform(string filters)
        {
            // Null or empty input and any exception, including rejected expressions, all return
            // "[]". The caller cannot tell an empty filter from an invalid one.
            try
            {
                if (string.IsNullOrEmpty(filters))
                    return "[]";

                bool isQueryEngineFilter = true;
                return Newtonsoft.Json.JsonConvert.SerializeObject(_filterToParamVO.GetParameters(filters, isQueryEngineFilter));
            }
            catch
            {
                return "[]";
            }
        }
    }
}
