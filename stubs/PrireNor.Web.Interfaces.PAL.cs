// Stand-in for the missing product library PrireNor.Web.Interfaces.PAL: entity-manager utilities over
// the entity metadata and data (ids, sources, types, lookups).
using System;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.PAL
{
    public partial interface IBACEntityManagerUtilServices
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class BACEntityManagerUtilServices : IBACEntityManagerUtilServices
    {
    }
}
