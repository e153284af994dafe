/*
 * Contract that takes a filters string and returns a transformed string.
 */
namespace PrivaTo.Rest.oData.Utils.Filters
{
    public interface IFilterTransformerToJson
    {
        string Transform(string filters);
    }
}
