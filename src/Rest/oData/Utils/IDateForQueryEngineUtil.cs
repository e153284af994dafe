/*
 * Converts an ISO 8601 date string into the string form the query engine takes.
 */
namespace PrivaTo.Rest.oData.Utils
{
    public interface IDateForQueryEngineUtil
    {
        string GetDateForQueryEngine(string Iso8601Date);
    }
}
