// Stand-in for the missing product library PrireNor.Configuration: the project's configuration
// (its name, kept in memory, first read from the "Project" appSetting).
using Prirenor.Injection.Attributes;
using Prirenor.Settings;

namespace PrireNor.Configuration
{
    public partial interface IConfigurationManager
    {
        string GetProjectName();

        /// <summary>Renames the project; refuses an empty name or one with characters other than letters, digits, '_' and '-'.</summary>
        bool SetProjectName(string projectName);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ConfigurationManager : IConfigurationManager
    {
        private readonly object _lock = new object();
        private string _projectName;

        public string GetProjectName()
        {
            lock (_lock)
            {
                return _projectName ?? (_projectName = CSettingsFactory.GetValue("Project", string.Empty));
            }
        }

        public bool SetProjectName(string projectName)
        {
            if (string.IsNullOrWhiteSpace(projectName) || projectName.Length > 100) return false;
            foreach (var ch in projectName)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '-') return false;
            }
            lock (_lock)
            {
                _projectName = projectName;
            }
            return true;
        }
    }
}

namespace PrireNor.Configuration
{
    using Prirenor.Metadata.Configuration.Environment;
    using EnvironmentType = PrireNor.Defs.EnvironmentType;

    public partial interface IConfigurationManager
    {
        /// <summary>The current environment and its parameters (the upload limit from the
        /// "UploadMaxFileSize" appSetting, 10 MB when unset).</summary>
        Environment GetEnvironmentParams();
    }

    public partial class ConfigurationManager
    {
        public Environment GetEnvironmentParams()
        {
            int max;
            var environment = new Environment { EnvironmentName = EnvironmentType.Development };
            if (int.TryParse(Prirenor.Settings.CSettingsFactory.Settings["UploadMaxFileSize"], out max) && max > 0)
            {
                environment.Params.UploadMaxFileSize = max;
            }
            return environment;
        }
    }
}
