// Stand-in for the missing product library PrireNor.Web.Interfaces.Interop: the factory of the interop
// managers (the RPA manager for Objects.RPA).
using System;
using PrireNor.Web.Interfaces.Interop.Rpa;
using Prirenor.Catalog;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Interop
{
    public partial interface IInteropRpaManagerFacade
    {
        IRpaManager LogManager(Objects objectType);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class InteropRpaManagerFacade : IInteropRpaManagerFacade
    {
        private static readonly IRpaManager Rpa = new RpaManager();

        public IRpaManager LogManager(Objects objectType)
        {
            if (objectType != Objects.RPA)
            {
                throw new NotSupportedException($"No interop manager handles {objectType}.");
            }
            return Rpa;
        }
    }
}
