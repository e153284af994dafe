// Stand-in for the missing product library PrireNor.Web.Interfaces.User: the user's searches manager
// (runs a saved search over the entity data).
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.User
{
    public partial interface ISearchesManager
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class SearchesManager : ISearchesManager
    {
    }
}
