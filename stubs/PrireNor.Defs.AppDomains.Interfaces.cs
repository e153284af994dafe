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

namespace PrireNor.Defs.AppDomains.Interfaces
{
    using System.Globalization;
    using System.Linq;
    using Newtonsoft.Json.Linq;

    public partial interface IResourceCatalog
    {
        string GetResourceOrDefault(string key, string defaultValue);
    }

    public partial class ResourceCatalog
    {
        /// <summary>The text of a resource key in the UI culture's language (seed "resources"), else the default.</summary>
        public string GetResourceOrDefault(string key, string defaultValue)
        {
            var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            var groups = (Stubs.SeedData.Root["resources"] as JObject)?.Properties().Select(p => p.Value as JObject) ?? Enumerable.Empty<JObject>();
            var text = groups.Select(g => (string)g?[language]?[key]).FirstOrDefault(t => t != null);
            return text ?? defaultValue;
        }
    }
}

namespace PrireNor.Defs.AppDomains.Interfaces
{
    public partial interface IResourceCatalog
    {
        /// <summary>The text of a resource key; empty when there is none.</summary>
        string GetResourceOrEmpty(string key);
    }

    public partial class ResourceCatalog
    {
        public string GetResourceOrEmpty(string key) => GetResourceOrDefault(key, string.Empty);
    }
}
