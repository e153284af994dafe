// Stand-in for the missing product library PrireNor.Web.Interfaces.Features: the application's feature
// switches, from the seed data's "features", each overridden by an appSetting "Feature.<name>".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Features
{
    public partial interface IFeatureManager
    {
        /// <summary>Each feature's name and whether it is on.</summary>
        Dictionary<string, bool> GetAllFeatureSettings();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class FeatureManager : IFeatureManager
    {
        public Dictionary<string, bool> GetAllFeatureSettings()
        {
            var features = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            if (Stubs.SeedData.Root["features"] is JObject seeded)
            {
                foreach (var property in seeded.Properties())
                {
                    features[property.Name] = property.Value.Value<bool>();
                }
            }
            var settings = Prirenor.Settings.CSettingsFactory.Settings;
            foreach (var key in settings.AllKeys.Where(k => k != null && k.StartsWith("Feature.", StringComparison.OrdinalIgnoreCase)))
            {
                bool on;
                if (bool.TryParse(settings[key], out on))
                {
                    features[key.Substring("Feature.".Length)] = on;
                }
            }
            return features;
        }
    }
}
