/*
 * Builds a query definition from an inbox filter string.
 */
using PrireNor.Web.Interfaces.QueryEngine.Model;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IFilterInboxToQueryDefinition
    {
        QueryDefinition ProcessFilter(string filter, int idEntity = 0);
    }
}
