// Stand-in for the missing product library PrireNor.Configuration.Web.Settings: settings that come from
// outside Web.config (the seed data's "remoteSettings" stand for the remote settings server: the
// entries under "*" and under this machine's name), and the loading of the diagnostics settings and
// of the machine key.
using System;
using System.Collections.Generic;
using System.Web.Configuration;
using Newtonsoft.Json.Linq;
using Prirenor.Diagnostics.Collector;
using Prirenor.Injection.Attributes;
using Prirenor.Settings;

namespace PrireNor.Configuration.Web.Settings
{
    public static partial class CRemoteSettingLoadService
    {
        public static Dictionary<string, string> LoadSettingForVirtualMachine()
        {
            var result = new Dictionary<string, string>();
            var remote = Stubs.SeedData.Root["remoteSettings"] as JObject;
            foreach (var scope in new[] { "*", Environment.MachineName })
            {
                var values = remote?[scope] as JObject;
                if (values == null)
                {
                    continue;
                }
                foreach (var pair in values)
                {
                    result[pair.Key] = (string)pair.Value;
                }
            }
            return result;
        }
    }

    public partial interface ISettingLoadService
    {
        void LoadPrirenorDiagnosticsSettings();

        void SetMachineKeyConfiguration();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class SettingLoadService : ISettingLoadService
    {
        /// <summary>The diagnostics settings of the DiagnosticsSettings setting (JSON), when there is one.</summary>
        public void LoadPrirenorDiagnosticsSettings()
        {
            var settings = CSettingsFactory.Settings["DiagnosticsSettings"];
            if (!string.IsNullOrEmpty(settings))
            {
                PrirenorDiagnostics.UpdateSettings(settings);
            }
        }

        public string MachineKeyValidation { get; private set; }

        /// <summary>Reads the machine key that signs the application's cookies and view state.</summary>
        public void SetMachineKeyConfiguration()
        {
            var section = WebConfigurationManager.GetSection("system.web/machineKey") as MachineKeySection;
            MachineKeyValidation = section?.Validation.ToString();
        }
    }
}
