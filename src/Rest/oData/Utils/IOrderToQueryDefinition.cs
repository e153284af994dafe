/*
 * Adds ordering to a given query definition. Both methods return void, so their effect shows only
 * in that definition.
 */
using PrireNor.Web.Interfaces.QueryEngine.Model;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IOrderToQueryDefinition
    {
        void AddOrderToQueryDefinition(string orderby, QueryDefinition queryDefinition, string orderById);
        void AddOrderToQueryDefinitionOld(string orderby, QueryDefinition queryDefinition);
    }
}
