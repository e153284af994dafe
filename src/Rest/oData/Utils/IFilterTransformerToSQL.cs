/*
 * Turns a filter string into SQL text.
 */
namespace PrivaTo.Rest.oData.Utils
{
    public interface IFilterTransformerToSQL
    {
        string Transform(string filters, bool filterNotInLambda = false);
    }
}
