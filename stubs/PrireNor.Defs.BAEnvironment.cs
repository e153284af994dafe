// Stand-in for the missing product library PrireNor.Defs.BAEnvironment: the business environment
// (development, test, production...) this installation runs in, read from the appSettings key
// "EnvironmentType" (Dev when missing).
using System;
using Prirenor.Injection.Attributes;

namespace PrireNor.Defs.BAEnvironment
{
    public partial class BusinessEnvironment
    {
        public string Name { get; set; }

        public EnvironmentType EnvType { get; set; }
    }

    public partial interface IBusinessEnvironmentService
    {
        BusinessEnvironment GetCurrentEnvironment();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class BusinessEnvironmentService : IBusinessEnvironmentService
    {
        public BusinessEnvironment GetCurrentEnvironment()
        {
            var name = Prirenor.Settings.CSettingsFactory.Settings["EnvironmentType"];
            EnvironmentType type;
            if (string.IsNullOrWhiteSpace(name) || !Enum.TryParse(name.Trim(), true, out type))
            {
                type = EnvironmentType.Dev;
            }
            return new BusinessEnvironment { Name = string.IsNullOrWhiteSpace(name) ? "Dev" : name.Trim(), EnvType = type };
        }
    }
}

namespace PrireNor.Defs
{
    /// <summary>The kind of environment (the callers compare BusinessEnvironment.EnvType with it under
    /// "using PrireNor.Defs").</summary>
    public enum EnvironmentType
    {
        Dev = 0,
        Development = Dev,
        Test = 1,
        PreProduction = 2,
        SandBox = 3,
        Production = 4,
        production = Production,
        PRODUCTION = Production
    }
}
