/*
 * Contract that turns a filter string into a QueryDefinition for querying.
 */
using PrireNor.WFES.Query.Facade;
using PrireNor.Web.Interfaces.QueryEngine.Model;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IFilterToQueryDefinition
    {
        QueryDefinition ProcessFilter(string filter);
    }
}
