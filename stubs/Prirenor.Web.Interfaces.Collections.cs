// Stand-in for the missing product library Prirenor.Web.Interfaces.Collections: virtual collections
// (collections computed rather than stored).
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;

namespace Prirenor.Web.Interfaces.Collections
{
    public partial interface IVirtualCollectionManager
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class VirtualCollectionManager : IVirtualCollectionManager
    {
    }
}
