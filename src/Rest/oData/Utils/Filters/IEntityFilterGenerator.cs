/*
 * Turns an OData filter string into another filter string for entities.
 */
namespace PrivaTo.Rest.oData.Utils.Filters
{
    public interface IEntityFilterGenerator
    {
        string GenerateFromODataFilter(string filter);
    }
}
