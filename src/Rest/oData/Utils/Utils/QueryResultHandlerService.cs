/*
 * Passes calls through to a query results handler, giving its output columns, the rows of its
 * current page, its total count, and a setter for the page number. All state lives in the handler
 * passed in, and SetCurrentPage changes that handler in place.
 */
namespace PrivaTo.Rest.oData.Utils.Utils
{
    using System.Collections.Generic;

    using Prirenor.Injection.Attributes;
    using PrireNor.WFES.Query.Facade;
    using PrireNor.Web.Interfaces.QueryEngine.Result;

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class QueryResultHandlerService : IQueryResultHandlerService
    {
        public List<ResultColumnMetadata> GetAllOutputColumns(QueryResultsHandler handler)
        {
            return handler.GetAllOutputColumns();
        }

        public List<List<object>> GetCurrentPageData(QueryResultsHandler handler)
        {
           return handler.GetCurrentPageData();
        }

        public int GetTotalCount(QueryResultsHandler handler)
        {
            return handler.Count;
        }

        public void SetCurrentPage(QueryResultsHandler handler, int currentPage)
        {
            handler.CurrentPageNumber = currentPage;
        }
    }
}
