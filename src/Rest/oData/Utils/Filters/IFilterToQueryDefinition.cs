/*
 * Contract that turns a filter string into a QueryDefinition; both optional arguments default to
 * null and false.
 */
using PrireNor.Web.Interfaces.QueryEngine.Model;
namespace PrivaTo.Rest.oData.Utils.Filters
{
    public interface IFilterToQueryDefinition
    {
        QueryDefinition ProcessFilter(string filter,
            string relatedPVToProcessEntityAttribName = null, bool putParameterAsItComes = false);
    }
}
