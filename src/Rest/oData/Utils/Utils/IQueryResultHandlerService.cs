/*
 * Reads paged results from a QueryResultsHandler that the caller passes to every method, giving
 * output column metadata, the total count, and the current page's rows as lists of objects, with
 * the page number set separately.
 */
using PrireNor.WFES.Query.Facade;
using PrireNor.Web.Interfaces.QueryEngine.Result;
using System.Collections.Generic;

namespace PrivaTo.Rest.oData.Utils.Utils
{
    public interface IQueryResultHandlerService
    {
        List<ResultColumnMetadata> GetAllOutputColumns(QueryResultsHandler handler);

        void SetCurrentPage(QueryResultsHandler handler, int currentPage);

        List<List<object>> GetCurrentPageData(QueryResultsHandler handler);

        int GetTotalCount(QueryResultsHandler handler);
    }
}
