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

        /// <summary>What kind of value the attribute holds (computed from its data type).</summary>
        public PrireNor.Defs.EntityManager.MD.IAttributeTypeMD AttributeType => new PrireNor.Defs.EntityManager.MD.AttributeTypeMD(Type);

        /// <summary>How the attribute is shown (computed from its data type).</summary>
        public Prirenor.BusinessEntities.Forms.RenderType DisplayType =>
            Type == EDataType.Image ? Prirenor.BusinessEntities.Forms.RenderType.Image
            : Type == EDataType.File || Type == EDataType.Files ? Prirenor.BusinessEntities.Forms.RenderType.FileUpload
            : Prirenor.BusinessEntities.Forms.RenderType.Text;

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

        public CAttributeList Attributes { get; set; } = new CAttributeList();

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

        /// <summary>A seed entity, or an application entity (Stubs.ApplicationEntities), by id.</summary>
        public static CEntity GetEntity(int idEntity)
        {
            var definition = Stubs.EntityData.Definitions().FirstOrDefault(d => (int?)d["id"] == idEntity);
            return definition != null ? CEntity.FromSeed(definition)
                : Stubs.ApplicationEntities.Find(idEntity) ?? throw new KeyNotFoundException("The entity " + idEntity + " does not exist");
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
        public CAttributesById AttributesID => new CAttributesById(Attributes);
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

namespace PrireNor.EntityManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>The attributes of an entity: a list that is also read by attribute name.</summary>
    public partial class CAttributeList : List<CAttribute>
    {
        /// <summary>The attribute with that name (case-insensitive); KeyNotFoundException when there is none.</summary>
        public CAttribute this[string name] =>
            this.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new KeyNotFoundException("No attribute " + name);

        public IEnumerable<string> Keys => this.Select(a => a.Name).ToList();

        public IEnumerable<CAttribute> Values => this.ToList();
    }

    /// <summary>A fact (collection) of an entity: the rows of the right entity linked to a row of the left one.</summary>
    public partial class CFact
    {
        public Guid GuidFact { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public CEntity LeftEntity { get; set; }

        public CEntity RightEntity { get; set; }

        /// <summary>The attribute of the right entity that holds the left row's key (or business key).</summary>
        public string Link { get; set; }
    }

    public partial class CEntity
    {
        /// <summary>The name of the surrogate-key column.</summary>
        public string SurrogateKey => "surrogateKey";

        public CAttribute[] BizKeyAttributes => Attributes.Where(a => a.BusinessKey).ToArray();

        /// <summary>The facts (seed "collections") whose left entity is this one.</summary>
        public CFactList Facts => new CFactList(
            Stubs.SeedData.Array("collections").OfType<JObject>()
                .Where(c => string.Equals((string)c["leftEntity"], GuidEnt.ToString(), StringComparison.OrdinalIgnoreCase) && c["rightEntity"] != null)
                .Select(c => new CFact
                {
                    GuidFact = Guid.Parse((string)c["guid"]),
                    Name = (string)c["name"],
                    DisplayName = (string)c["displayName"] ?? (string)c["name"],
                    LeftEntity = this,
                    RightEntity = CEntityManager.GetEntity((string)c["rightEntity"]),
                    Link = (string)c["link"]
                }));

        /// <summary>The fact an xpath names ("Fact" or "Entity.Fact"); null when there is none.</summary>
        public CFact GetEMFactXPath(string xpath)
        {
            var name = (xpath ?? string.Empty).Split('.').Last();
            return Facts.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static partial class CEntityManager
    {
        /// <summary>The entity of a process's case (the process entity).</summary>
        public static CEntity GetEntity(int idEntity, long caseId) => GetEntity(idEntity);
    }

    /// <summary>The metadata of an entity.</summary>
    public partial class CEntityMD
    {
        public int Id { get; set; }

        /// <summary>The entity's guid, as text.</summary>
        public string Guid { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        /// <summary>The name of the attribute that names a row (its business key).</summary>
        public string DisplayAttrib { get; set; }
    }

    /// <summary>Reads entity metadata (from the seed entities).</summary>
    public static partial class CEntityManagerMD
    {
        public static CEntityMD GetEntityMD(int idEntity) => From(CEntityManager.GetEntity(idEntity));

        public static CEntityMD GetEntityMD(Guid entity) => From(CEntityManager.GetEntity(entity));

        public static CEntityMD GetEntityMD(Guid? entity) => From(CEntityManager.GetEntity(entity ?? System.Guid.Empty));

        private static CEntityMD From(CEntity entity) =>
            new CEntityMD { Id = entity.Id, Guid = entity.GuidEnt.ToString(), Name = entity.Name, DisplayName = entity.DisplayName, DisplayAttrib = entity.DisplayAttrib?.Name };
    }

    /// <summary>A case of a process as the entity manager reads it (its process entity row is its scope).</summary>
    public partial class CProcess
    {
        public int Id { get; set; }

        public string RadicationNumber { get; set; }

        public DateTime? SolutionDate { get; set; }

        public PrireNor.WFES.CProcessDefinition ProcessDefinition { get; set; }

        /// <summary>The process entity.</summary>
        public CEntity ApplicationEntity { get; set; }

        /// <summary>The case's scope (its process entity row).</summary>
        public PrireNor.PAL.IScopeable caseScope { get; set; }
    }
}

namespace PrireNor.EntityManager
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>The facts of an entity: a list that is also read by fact name and as Values (as a dictionary is).</summary>
    public partial class CFactList : List<CFact>
    {
        public CFactList()
        {
        }

        public CFactList(IEnumerable<CFact> facts) : base(facts)
        {
        }

        /// <summary>The fact with that name (case-insensitive); KeyNotFoundException when there is none.</summary>
        public CFact this[string name] =>
            this.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new KeyNotFoundException("No fact " + name);

        public IEnumerable<string> Keys => this.Select(f => f.Name).ToList();

        public IEnumerable<CFact> Values => this.ToList();
    }

    /// <summary>The attributes of an entity by id (also indexed with a nullable id).</summary>
    public partial class CAttributesById : Dictionary<int, CAttribute>
    {
        public CAttributesById(IEnumerable<CAttribute> attributes)
        {
            foreach (var attribute in attributes)
            {
                base[attribute.Id] = attribute;
            }
        }

        /// <summary>The attribute with that id; KeyNotFoundException when there is none (or the id is null).</summary>
        public CAttribute this[int? id] =>
            id.HasValue ? base[id.Value] : throw new KeyNotFoundException("No attribute id given");
    }

    public partial class CFact
    {
        /// <summary>The id of the right entity.</summary>
        public int IdRightEntity => RightEntity?.Id ?? 0;
    }

    public partial class CProcess
    {
        /// <summary>The case's pending workitems (PrireNor.WFES.CWorkItem), from the process engine.</summary>
        public ArrayList CurrentWorkItems
        {
            get
            {
                var record = Stubs.ProcessEngine.FindCase(Id);
                var items = new ArrayList();
                foreach (var workItem in record?.Pending ?? Enumerable.Empty<Stubs.WorkItemRecord>())
                {
                    items.Add(new PrireNor.WFES.CWorkItem(workItem));
                }

                return items;
            }
        }
    }
}
