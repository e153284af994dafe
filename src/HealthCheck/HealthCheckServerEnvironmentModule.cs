/*
 * Registers a ServerEnvironment module with three tests. PrirenorInformation reports info-manager
 * values together with the cached environment, a fixed assembly version, the project name and the
 * two cloud settings. MachineInformation reports host details from System.Environment and
 * TimeZone, and AppSettings lists every setting that passes CanShowKey. PrepareModule fills the
 * version and cloud fields, so PrirenorInformation passes nulls for them if it runs before
 * preparation.
 */
using Prirenor.Metadata.Configuration;
using PrireNor.Defs;
using PrireNor.Defs.Extensions;
using PrireNor.Defs.HealthCheck.Definitions;
using PrireNor.Defs.HealthCheck.Elements;
using PrireNor.Defs.HealthCheck.Interfaces;
using Prirenor.Metadata.Configuration.Environment;
using Prirenor.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Environment = System.Environment;

namespace PrivaTo.HealthCheck
{
    public class HealthCheckServerEnvironmentModule : IHealthCheckBaseModule
    {
        private bool _prepared;
        private readonly IPrirenorInfoManager _infoManager;
        private String _runningInCloud;
        private String _runningInCloudWebApp;
        private String _currentAssemblyVersion;
        /// <summary>
        /// Null until CurrentEnvironment first parses the stored value.
        /// </summary>
        private EnvironmentType? _currentEnvironmentType;
        
        public string Id => "ServerEnvironment";

        public string Name => "ServerEnvironment";

        public string Description => "";

        public bool Prepared
        {
            get => _prepared;
            set => _prepared = value;
        }

        /// <summary>
        /// Matched as whole key names, ignoring case, and always left out of the AppSettings
        /// output.
        /// </summary>
        private readonly string[] privateKeys =
        {
            //Never write this value, contains database connection settings
            "DSNDB",

            //Never write this value, contains database connection settings
            "PROVIDERTYPE",

            //IEM password
            "emailIntegrationPassword",

            //WS password
            "wsSecurityPassword",

            //Smtp password
            "smtpPassword",

            //Cloud path
            "CloudPath",

            "EngineRunningInCloud"
        };

        /// <summary>
        /// Matched as substrings, ignoring case, in both the key name and its value, so a key like
        /// smtpPwd or any value containing Password is hidden.
        /// </summary>
        private readonly string[] matchReservedWords =
        {
            //possible credentials key match
            "password",
            "pwd"
        };
        
        public HealthCheckServerEnvironmentModule(IPrirenorInfoManager infoManager)
        {
            // The info manager supplied here is read at call time by CurrentEnvironment,
            // GetProjectName and AllPrirenorInfo.
            _infoManager = infoManager;
        }

        public void PrepareModule()
        {
            // Hard-coded string reported as assemblyVersion; it is not read from the loaded
            // assembly.
            _currentAssemblyVersion = "11.2.5.1148";
            // Defaults apply when a setting is missing: empty for EngineRunningInCloud and "0" for
            // CloudPath.
            _runningInCloud = CSettingsFactory.GetValue("EngineRunningInCloud", String.Empty);
            _runningInCloudWebApp = CSettingsFactory.GetValue("CloudPath", "0");
            // Prepared is set last, after the fields above are filled.
            _prepared = true;
        }

        public void RegisterParameters(HealthCheckParamsDescriptorCollector paramsDescriptorCollector)
        { }

        [HealthCheckTestMethod(
            "d59fbd41-84e5-4c83-9ba4-12c6ea3b3d8e",
            "PrirenorInformation",
            Description = "",
            Architecture = HealthCheckArchitecture.Rest,
            Scope = HealthCheckScope.Node)]
        public HealthCheckResult PrirenorInformation(HealthCheckParams hcParams)
        {
            HealthCheckResult result = new HealthCheckResult();

            // AllPrirenorInfo is reported as is, without the CanShowKey filtering that AppSettings
            // applies.
            result.AddData("prirenorInfo", AllPrirenorInfo());
            result.AddData("environment", CurrentEnvironment.ToString());
            result.AddData("assemblyVersion", _currentAssemblyVersion);
            result.AddData("projectName", GetProjectName());
            result.AddData("runningInCloud", _runningInCloud);
            result.AddData("runningInCloudWebApp", _runningInCloudWebApp);
            
            return result;
        }

        [HealthCheckTestMethod(
            "17cb806e-e360-40bb-bdec-12e20237cfae",
            "MachineInformation",
            Description = "",
            Architecture = HealthCheckArchitecture.Rest,
            Scope = HealthCheckScope.Node)]
        public HealthCheckResult MachineInformation(HealthCheckParams hcParams)
        {
            HealthCheckResult result = new HealthCheckResult();

            result.AddData("machine", CurrentMachineDetails());
            
            return result;
        }

        [HealthCheckTestMethod(
            "b5406dc0-15f2-4341-8c99-7cb65e1ca44a",
            "AppSettings",
            Description = "",
            Architecture = HealthCheckArchitecture.Rest,
            Scope = HealthCheckScope.Node)]
        public HealthCheckResult AppSettings(HealthCheckParams hcParams)
        {
            HealthCheckResult result = new HealthCheckResult();
            
            // Each key from AllKeys is read back through GetValue with an empty default before
            // CanShowKey decides whether to add it under its own name.
            var allSettings = CSettingsFactory.Settings.AllKeys;
            
            foreach (var keyName in allSettings)
            {
                var keyValue = CSettingsFactory.GetValue(keyName, "");
                // Settings that fail the check are skipped without any marker, so the result holds
                // only the keys that pass.
                if(CanShowKey(keyName, keyValue))
                {
                    result.AddData(keyName, keyValue);
                }
            }
            
            return result;
        }
        
        private EnvironmentType CurrentEnvironment
        {
            get
            {
                if (!_currentEnvironmentType.HasValue)
                {
                    // Parsed once and cached; an environment value that is not an EnumType name
                    // makes Enum.Parse throw, which fails the PrirenorInformation test.
                    _currentEnvironmentType = (EnvironmentType)Enum.Parse(typeof(EnvironmentType), _infoManager.GetValue(PrirenorInfoKeys.Environment));
                }

                // Later calls return the cached value without asking the info manager again.
                return _currentEnvironmentType.Value;
            }
        }

        public String GetProjectName()
        {
            // Fallback order: PrirenorInfo table, then the "Project" app setting, then a fixed
            // default name.
            String projectName = _infoManager.GetValue(PrirenorInfoKeys.ProjectName);
            if (String.IsNullOrEmpty(projectName))
            {
                //if is not present in PrirenorInfo Table, retrieve from app settings
                projectName = CSettingsFactory.GetValue("Project", String.Empty);
            }

            if (String.IsNullOrEmpty(projectName)) projectName = "Contoso Project";

            return projectName;
        }

        private Dictionary<string, string> AllPrirenorInfo()
        {
            // Each value is fetched separately from the info manager at call time, and each key is
            // the enum member's name.
            return new Dictionary<string, string>()
            {
                {PrirenorInfoKeys.VersionClass.ToString(), _infoManager.GetValue(PrirenorInfoKeys.VersionClass)},
                {PrirenorInfoKeys.CreationDate.ToString(), _infoManager.GetValue(PrirenorInfoKeys.CreationDate)},
                {PrirenorInfoKeys.CreationBy.ToString(), _infoManager.GetValue(PrirenorInfoKeys.CreationBy)},
                {PrirenorInfoKeys.InternalId.ToString(), _infoManager.GetValue(PrirenorInfoKeys.InternalId)},
                {PrirenorInfoKeys.Environment.ToString(), _infoManager.GetValue(PrirenorInfoKeys.Environment)},
                {PrirenorInfoKeys.AvoidProjectVersionUpgrade.ToString(), _infoManager.GetValue(PrirenorInfoKeys.AvoidProjectVersionUpgrade)},
                {PrirenorInfoKeys.LastUpdateDateAndTime.ToString(), _infoManager.GetValue(PrirenorInfoKeys.LastUpdateDateAndTime)},
                {PrirenorInfoKeys.CustomXml.ToString(), _infoManager.GetValue(PrirenorInfoKeys.CustomXml)},
                {PrirenorInfoKeys.MaintenanceMode.ToString(), _infoManager.GetValue(PrirenorInfoKeys.MaintenanceMode)},
                {PrirenorInfoKeys.DualReleaseEnabled.ToString(), _infoManager.GetValue(PrirenorInfoKeys.DualReleaseEnabled)},
                {PrirenorInfoKeys.PrirenorMetadataVersion.ToString(), _infoManager.GetValue(PrirenorInfoKeys.PrirenorMetadataVersion)}
            };
        }

        /// <summary>
        /// The processor count is converted to a string with String.Concat; the time zone entries
        /// are the local machine's standard and daylight names.
        /// </summary>
        private Dictionary<string, object> CurrentMachineDetails()
        {
            return new Dictionary<string, object>()
            {
                {"machineName", Environment.MachineName},
                {"osVersion", Environment.OSVersion.VersionString},
                {"processorCount", String.Concat(Environment.ProcessorCount) ?? ""},
                {"timeZone", TimeZone.CurrentTimeZone.StandardName},
                {"timeZoneDaylight", TimeZone.CurrentTimeZone.DaylightName}
            };
        }

        /// <summary>
        /// Worked cases: DSNDB or dsndb is hidden by privateKeys; SmtpPwdHint is hidden by the pwd
        /// substring in its name; a key Theme whose value is myPassword1 is hidden by its value;
        /// Theme with value Blue is shown.
        /// </summary>
        private bool CanShowKey(string keyName, string keyValue)
        {
            if (privateKeys.Contains(keyName, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            if (IsMatchWithReservedWords(keyName) || IsMatchWithReservedWords(keyValue))
            {
                return false;
            }
            return true;
        }

        private bool IsMatchWithReservedWords(string value)
        {
            // An empty value contains none of the reserved words, so it returns false; case is
            // ignored through the StringComparison argument.
            return matchReservedWords.Any(w => value.Contains(w, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
