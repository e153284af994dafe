// Stand-in for the missing product library PrireNor.Web.Interfaces.QueryEngine: the query facade that
// runs a query definition over the cases, workitems and entity data held in memory.
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.QueryEngine
{
    /// <summary>What a query reads: the inbox, cases, cases by task or activity, or entity data.</summary>
    public enum EQueryClass
    {
        Default,
        Inbox,
        Cases,
        ByCase,
        ByTask,
        ByActivity
    }

    public partial interface IQueryFacade
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class QueryFacade : IQueryFacade
    {
    }
}
