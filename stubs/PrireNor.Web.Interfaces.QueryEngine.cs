// Stand-in for the missing product library PrireNor.Web.Interfaces.QueryEngine: the query facade that
// runs a query definition over the cases, workitems and entity data held in memory.
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.QueryEngine
{
    // EQueryClass lives in PrireNor.WFES.Query (stubs/PrireNor.WFES.Query.cs): every caller imports that
    // namespace, and SearchController imports only that one; a second copy here would be ambiguous.

    public partial interface IQueryFacade
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class QueryFacade : IQueryFacade
    {
    }
}
