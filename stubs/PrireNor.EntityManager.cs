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

namespace PrireNor.EntityManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using Prirenor.DA.Defs;

    /// <summary>An attribute of an entity (seed "attributes": name, type, businessKey, relatedEntity, maxLength).</summary>
    public partial class CAttribute
    {
        public int Id { get; set; }

        public Guid GuidAttrib { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public EDataType Type { get; set; }

        public int AttributeType { get; set; }

        public int DisplayType { get; set; }

        public int MaxLength { get; set; }

        public bool BusinessKey { get; set; }

        public CEntity RelatedEntity { get; set; }

        public object Value { get; set; }

        public CEntity Entity { get; set; }
    }

    /// <summary>An entity's definition, built from the seed entity (Stubs.EntityData).</summary>
    public partial class CEntity
    {
        public int Id { get; set; }

        public Guid GuidEnt { get; set; }

        public Guid Guid => GuidEnt;

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string CatalogName => Name;

        public string Kind { get; set; }

        public int IdAddForm { get; set; }

        public int IdEditForm { get; set; }

        public List<CAttribute> Attributes { get; set; } = new List<CAttribute>();

        public CAttribute DisplayAttrib => Attributes.FirstOrDefault(a => a.BusinessKey) ?? Attributes.FirstOrDefault();

        /// <summary>The attribute an xpath ("Entity.Attribute", "Attribute" or a/b/c) ends on; false when it has none.</summary>
        public bool TryGetEMAttXPath(string xpath, out CAttribute attribute)
        {
            var entity = this;
            attribute = null;
            foreach (var part in (xpath ?? string.Empty).Split(new[] { '.', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (entity == null)
                {
                    attribute = null;
                    return false;
                }

                if (string.Equals(part, entity.Name, StringComparison.OrdinalIgnoreCase) && attribute == null)
                {
                    continue;
                }

                attribute = entity.Attributes.FirstOrDefault(a => string.Equals(a.Name, part, StringComparison.OrdinalIgnoreCase));
                if (attribute == null)
                {
                    return false;
                }

                entity = attribute.RelatedEntity;
            }

            return attribute != null;
        }

        public CAttribute GetEMAttXPath(string xpath)
        {
            return TryGetEMAttXPath(xpath, out var attribute) ? attribute : throw new KeyNotFoundException("The entity " + Name + " has no attribute " + xpath);
        }

        internal static CEntity FromSeed(JObject definition, int depth = 0)
        {
            var entity = new CEntity
            {
                Id = (int?)definition["id"] ?? 0,
                GuidEnt = Guid.Parse((string)definition["guid"]),
                Name = (string)definition["name"],
                DisplayName = (string)definition["displayName"] ?? (string)definition["name"],
                Kind = (string)definition["kind"]
            };
            var index = 0;
            foreach (var a in ((JArray)definition["attributes"] ?? new JArray()).OfType<JObject>())
            {
                index++;
                var related = (string)a["relatedEntity"];
                entity.Attributes.Add(new CAttribute
                {
                    Id = entity.Id * 1000 + index,
                    GuidAttrib = Stubs.ProcessEngineGuid.For("attribute", entity.Name + "." + (string)a["name"]),
                    Name = (string)a["name"],
                    DisplayName = (string)a["displayName"] ?? (string)a["name"],
                    Type = Enum.TryParse((string)a["type"] ?? "String", true, out EDataType type) ? type : EDataType.String,
                    MaxLength = (int?)a["maxLength"] ?? 0,
                    BusinessKey = (bool?)a["businessKey"] ?? false,
                    RelatedEntity = related != null && depth < 3 && Stubs.EntityData.Definition(related) is JObject r ? FromSeed(r, depth + 1) : null,
                    Entity = entity
                });
            }

            return entity;
        }
    }

    /// <summary>Reads entity definitions (by guid, id or name) from the seed entities.</summary>
    public static partial class CEntityManager
    {
        public static CEntity GetEntity(Guid entity) => GetEntity(entity.ToString());

        public static CEntity GetEntity(string nameOrGuid)
        {
            var definition = Stubs.EntityData.Definition(nameOrGuid) ?? throw new KeyNotFoundException("The entity " + nameOrGuid + " does not exist");
            return CEntity.FromSeed(definition);
        }

        public static CEntity GetEntity(int idEntity)
        {
            var definition = Stubs.EntityData.Definitions().FirstOrDefault(d => (int?)d["id"] == idEntity) ?? throw new KeyNotFoundException("The entity " + idEntity + " does not exist");
            return CEntity.FromSeed(definition);
        }

        public static int GetEntityIdFromGuid(Guid entity) => GetEntity(entity).Id;
    }
}

namespace PrireNor.EntityManager
{
    using System.Collections.Generic;
    using System.Linq;

    public partial class CEntity
    {
        /// <summary>The attributes by id.</summary>
        public Dictionary<int, CAttribute> AttributesID => Attributes.ToDictionary(a => a.Id);
    }
}

namespace PrireNor.EntityManager
{
    using System;

    public partial class CEntity
    {
        /// <summary>The kind of entity (from the seed entity's "kind"; Master when it has none).</summary>
        public Prirenor.Interfaces.Entities.EntityType Type =>
            Enum.TryParse(Kind ?? "Master", true, out Prirenor.Interfaces.Entities.EntityType type) ? type : Prirenor.Interfaces.Entities.EntityType.Master;
    }
}

namespace PrireNor.EntityManager
{
    /// <summary>The metadata of an entity (as the metadata catalog describes it).</summary>
    public partial class CEntityMD
    {
    }

    /// <summary>A process class as the entity manager sees it.</summary>
    public partial class CProcess
    {
    }
}
