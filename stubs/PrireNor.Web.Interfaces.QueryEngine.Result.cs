// Stand-in for the missing product library PrireNor.Web.Interfaces.QueryEngine.Result: the result of a
// query-engine query (rows and column metadata).
using System;
using System.Collections.Generic;

namespace PrireNor.Web.Interfaces.QueryEngine.Result
{
    /// <summary>The result of a query: the columns and the rows.</summary>
    public partial class QueryResultsHandler
    {
    }

    /// <summary>One column of a query result.</summary>
    public partial class ResultColumnMetadata
    {
    }

    /// <summary>Column metadata as the query facade describes it.</summary>
    public partial class QueryColumnResultMetadata
    {
    }
}

namespace PrireNor.Web.Interfaces.QueryEngine.Result
{
    using System.Data;
    using System.Linq;

    public partial class ResultColumnMetadata
    {
        public string FieldName { get; set; }

        public string Xpath { get; set; }

        public string DisplayName { get; set; }

        public int OutputOrder { get; set; }
    }

    public partial class QueryColumnResultMetadata
    {
        public string Xpath { get; set; }

        public string FieldName { get; set; }
    }

    public partial class QueryResultsHandler
    {
        private readonly List<List<object>> _rows;
        private readonly int _pageSize;

        /// <summary>A result over all the rows that matched; each row starts with its id, then one value per column.</summary>
        public QueryResultsHandler(List<ResultColumnMetadata> columns, List<List<object>> rows, int pageSize, double page, DataSet data = null)
        {
            Columns = columns ?? new List<ResultColumnMetadata>();
            _rows = rows ?? new List<List<object>>();
            _pageSize = pageSize > 0 ? pageSize : Math.Max(_rows.Count, 1);
            CurrentPageNumber = page > 0 ? page : 1;
            Data = data ?? new DataSet();
        }

        public List<ResultColumnMetadata> Columns { get; }

        /// <summary>The number of rows that matched (all pages).</summary>
        public int Count => _rows.Count;

        public double CurrentPageNumber { get; set; }

        /// <summary>The rows as tables (CASETABLE, TASKTABLE) for the callers that read a DataSet.</summary>
        public DataSet Data { get; }

        public List<QueryColumnResultMetadata> QueryColumns =>
            Columns.Select(c => new QueryColumnResultMetadata { Xpath = c.Xpath, FieldName = c.FieldName }).ToList();

        public List<ResultColumnMetadata> GetAllOutputColumns() => Columns;

        /// <summary>The rows of the current page.</summary>
        public List<List<object>> GetCurrentPageData()
        {
            var page = (int)Math.Ceiling(CurrentPageNumber);
            return _rows.Skip(Math.Max(page - 1, 0) * _pageSize).Take(_pageSize).ToList();
        }
    }
}
