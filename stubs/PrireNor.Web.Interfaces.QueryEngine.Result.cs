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
