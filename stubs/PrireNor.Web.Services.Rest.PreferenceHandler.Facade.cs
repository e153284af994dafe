// Stand-in for the missing product library PrireNor.Web.Services.Rest.PreferenceHandler.Facade: the
// users' work-portal preferences (one JSON text per user and setting), kept in memory.
using System.Collections.Generic;
using PrireNor.Defs;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata;

namespace PrireNor.Web.Services.Rest.PreferenceHandler.Facade
{
    public partial interface IPreferenceHandlerFacade
    {
        void CreateOrUpdatePortalPreference(ICredential credential, DataCatalog.EDataCatalogSetting setting, string value);

        /// <summary>The user's value of the setting, or null when the user never saved it.</summary>
        string GetWorkPortalPreference(ICredential credential, DataCatalog.EDataCatalogSetting setting);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class PreferenceHandlerFacade : IPreferenceHandlerFacade
    {
        private static readonly Dictionary<string, string> _preferences = new Dictionary<string, string>();

        private static string Key(ICredential credential, DataCatalog.EDataCatalogSetting setting)
        {
            return (credential?.UserId ?? 0) + "/" + setting;
        }

        public void CreateOrUpdatePortalPreference(ICredential credential, DataCatalog.EDataCatalogSetting setting, string value)
        {
            lock (_preferences)
            {
                _preferences[Key(credential, setting)] = value;
            }
        }

        public string GetWorkPortalPreference(ICredential credential, DataCatalog.EDataCatalogSetting setting)
        {
            lock (_preferences)
            {
                string value;
                return _preferences.TryGetValue(Key(credential, setting), out value) ? value : null;
            }
        }
    }
}
