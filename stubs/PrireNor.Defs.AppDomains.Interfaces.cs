// Stand-in for the missing product library PrireNor.Defs.AppDomains.Interfaces: the resource catalog
// (localized texts of metadata objects). The stand-in holds no translations, so every lookup answers
// with the text the caller already has (the object's own display name or the default given).
using System;
using Prirenor.Injection.Attributes;

namespace PrireNor.Defs.AppDomains.Interfaces
{
    public partial interface IResourceCatalog
    {
        string GetStringMetadata(Guid key, string attribute, string defaultValue);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ResourceCatalog : IResourceCatalog
    {
        public string GetStringMetadata(Guid key, string attribute, string defaultValue)
        {
            return defaultValue;
        }
    }
}
