/*
 * Single-method contract that transforms one filters string into another string.
 */
namespace PrivaTo.Rest.oData.Utils
{
    public interface IFilterTransformerToJson
    {
        string Transform(string filters);
    }
}
