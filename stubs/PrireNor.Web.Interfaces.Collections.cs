// Stand-in for the missing product library PrireNor.Web.Interfaces.Collections: the collections
// (facts) a user sees, read from the entity data.
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Collections
{
    public partial interface ICollections
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class Collections : ICollections
    {
    }
}
