// Stand-in for the missing product library Prirenor.Settings: the application's settings, read
// from the appSettings of Web.config (or the host's .config) once, then open to the handlers of
// OnSettingsInitialized, which may overwrite them.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;

namespace Prirenor.Settings
{
    public partial class SettingsInitializedEventArgs : EventArgs
    {
        public SettingsInitializedEventArgs(NameValueCollection settings)
        {
            Settings = settings;
        }

        public NameValueCollection Settings { get; }
    }

    public static partial class CSettingsFactory
    {
        private static readonly object _lock = new object();
        private static NameValueCollection _settings;

        public static event EventHandler<SettingsInitializedEventArgs> OnSettingsInitialized;

        public static NameValueCollection Settings
        {
            get
            {
                if (_settings == null)
                {
                    lock (_lock)
                    {
                        if (_settings == null)
                        {
                            var settings = new NameValueCollection(ConfigurationManager.AppSettings);
                            OnSettingsInitialized?.Invoke(null, new SettingsInitializedEventArgs(settings));
                            _settings = settings;
                        }
                    }
                }
                return _settings;
            }
        }

        public static string GetValue(string key, string defaultValue)
        {
            return Settings[key] ?? defaultValue;
        }

        public static T GetValue<T>(string key, T defaultValue)
        {
            var value = Settings[key];
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static bool GetBoolean(string key, bool defaultValue)
        {
            return GetValue(key, defaultValue);
        }
    }
}

namespace Prirenor.Settings
{
    /// <summary>
    /// The product's folders (added for the Util and oData callers): under the "ProjectsRoot"
    /// appSetting, or a "Projects" folder beside the application, one folder per project.
    /// </summary>
    public partial class CPathManager
    {
        public enum EProjectFolder
        {
            LocalAssemblies,
            Traces
        }

        private static readonly CPathManager _paths = new CPathManager();

        public static CPathManager PrireNorPaths => _paths;

        public string GetProjectFolder(EProjectFolder folder)
        {
            return GetProjectFolder(folder, CSettingsFactory.GetValue("Project", "Default"));
        }

        public string GetProjectFolder(EProjectFolder folder, string project)
        {
            var root = CSettingsFactory.GetValue("ProjectsRoot", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Projects"));
            var path = System.IO.Path.Combine(root, string.IsNullOrEmpty(project) ? "Default" : project, folder.ToString());
            System.IO.Directory.CreateDirectory(path);
            return path;
        }
    }
}
