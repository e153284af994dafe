// Stand-in for the missing product library PrireNor.EntityManager: the entity manager's health-check
// collector (the seed data's entities and their rows) and the assembly manager that opens custom data
// providers.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Defs.HealthCheck.Definitions;
using PrireNor.Defs.HealthCheck.Elements;
using PrireNor.Defs.HealthCheck.Interfaces;

namespace PrireNor.EntityManager
{
    public partial class PrireNorEntityManagerHealthCheckCollector : IHealthCheckCollector
    {
        public IEnumerable<IHealthCheckBaseModule> RegisterModules()
        {
            return new List<IHealthCheckBaseModule> { new EntityManagerHealthCheckModule() };
        }
    }

    /// <summary>Reports the entities known and the rows they hold.</summary>
    public partial class EntityManagerHealthCheckModule : IHealthCheckBaseModule
    {
        public string Id => "EntityManager";

        public string Name => "EntityManager";

        public string Description => "Entities and their rows";

        public bool Prepared { get; set; }

        public void PrepareModule()
        {
            Prepared = true;
        }

        public void RegisterParameters(HealthCheckParamsDescriptorCollector paramsDescriptorCollector)
        {
        }

        [HealthCheckTestMethod("3f0c2d4e-5a61-4b7c-8d9e-0a1b2c3d4e01", "Entities", Description = "Entities and rows", Architecture = HealthCheckArchitecture.Engine, Scope = HealthCheckScope.Node)]
        public HealthCheckResult Entities(HealthCheckParams hcParams)
        {
            var result = new HealthCheckResult();
            var entities = Stubs.SeedData.Array("entities");
            result.AddData("entities", entities.Count);
            result.AddData("rows", entities.Sum(e => (e["rows"] as Newtonsoft.Json.Linq.JArray)?.Count ?? 0));
            return result;
        }
    }
}

namespace PrireNor.EntityManager
{
    using System.Collections.Specialized;
    using PrireNor.EntityManager.Interfaces.CustomSource;

    public static partial class CEntityAssemblyManager
    {
        /// <summary>Creates the provider's class (ClassName in the assembly Name) with the settings.</summary>
        public static ICustomProviderDA GetCustomProviderDAClass(Prirenor.Metadata.Provider.Provider provider, Prirenor.Metadata.Assembly.Assembly assembly,
            Prirenor.Metadata.Assembly.AssemblyClass assemblyClass, HybridDictionary settings)
        {
            var type = Type.GetType(assemblyClass.ClassName + ", " + assembly.Name, true);
            var instance = (ICustomProviderDA)Activator.CreateInstance(type);
            instance.Settings = settings;
            return instance;
        }
    }
}
