// Stand-in for the missing product library Prirenor.Metadata.Settings: the settings factory service (the
// appSettings of Prirenor.Settings).
using Prirenor.Injection.Attributes;

namespace Prirenor.Metadata.Settings
{
    public partial interface ISettingsFactory
    {
        /// <summary>The value of the setting; null when it is not set.</summary>
        string GetSetting(string key);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class SettingsFactory : ISettingsFactory
    {
        public string GetSetting(string key)
        {
            return Prirenor.Settings.CSettingsFactory.Settings[key];
        }
    }
}
