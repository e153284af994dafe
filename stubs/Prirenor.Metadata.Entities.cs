// Stand-in for the missing product library Prirenor.Metadata.Entities: the metadata of entities,
// their attributes and their relations (facts), seeded from the "entities" of stubs/seed.json into
// the in-memory repository (Stubs.MetadataStore).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Prirenor.Metadata.Entities.Enum;

namespace Prirenor.Metadata.Entities
{
    public partial class Entity
    {
        public Guid? Id { get; set; }
        public int IdEntity { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public EntityType EntityType { get; set; }
        public Guid? ExtendsFrom { get; set; }

        /// <summary>Puts the seed data's entities, attributes and facts in the repository.</summary>
        internal static void SeedMetadataStore()
        {
            foreach (JObject seed in Stubs.SeedData.Array("entities").OfType<JObject>())
            {
                var entityId = Guid.Parse((string)seed["guid"]);
                EntityType kind;
                if (!System.Enum.TryParse((string)seed["kind"] ?? "Master", true, out kind)) kind = EntityType.Master;
                Stubs.MetadataStore.Put(new Entity
                {
                    Id = entityId,
                    IdEntity = (int?)seed["id"] ?? 0,
                    Name = (string)seed["name"],
                    DisplayName = (string)seed["displayName"] ?? (string)seed["name"],
                    EntityType = kind,
                    ExtendsFrom = seed["extendsFrom"] != null ? Guid.Parse((string)seed["extendsFrom"]) : (Guid?)null
                });
                foreach (JObject attribute in (seed["attributes"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var name = (string)attribute["name"];
                    Guid? related = attribute["relatedEntity"] != null ? Guid.Parse((string)attribute["relatedEntity"]) : (Guid?)null;
                    Stubs.MetadataStore.Put(new Attrib
                    {
                        Id = DerivedGuid(entityId, "attribute:" + name),
                        ParentId = entityId,
                        Name = name,
                        CatalogName = name,
                        DisplayName = (string)attribute["displayName"] ?? name,
                        AttribType = related.HasValue ? AttribType.RelatedEntity : ToAttribType((string)attribute["type"]),
                        RelatedEntity = related,
                        Encrypted = (bool?)attribute["encrypted"] ?? false,
                        Column = new AttribColumn { Name = name, Size = (int?)attribute["size"] ?? 255 }
                    });
                }
                foreach (JObject fact in (seed["facts"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var name = (string)fact["name"];
                    FactRelationalType relation;
                    if (!System.Enum.TryParse((string)fact["relation"] ?? "OneToN", true, out relation)) relation = FactRelationalType.OneToN;
                    Stubs.MetadataStore.Put(new Fact
                    {
                        Id = DerivedGuid(entityId, "fact:" + name),
                        ParentId = entityId,
                        Name = name,
                        CatalogName = name,
                        DisplayName = (string)fact["displayName"] ?? name,
                        RightEntity = Guid.Parse((string)fact["rightEntity"]),
                        RelationalType = relation
                    });
                }
            }
        }

        /// <summary>The seed data's attribute types mapped onto the metadata's.</summary>
        public static AttribType ToAttribType(string type)
        {
            switch ((type ?? string.Empty).ToLowerInvariant())
            {
                case "string": return AttribType.Varchar;
                case "text": return AttribType.Text;
                case "money": return AttribType.Money;
                case "currency": return AttribType.Currency;
                case "integer":
                case "int": return AttribType.Integer;
                case "decimal":
                case "number": return AttribType.Decimal;
                case "float": return AttribType.Float;
                case "boolean":
                case "bool": return AttribType.LogicalBoolean;
                case "date": return AttribType.Date;
                case "datetime": return AttribType.DateTime;
                case "file": return AttribType.SingleFile;
                case "image": return AttribType.Image;
                default:
                    AttribType parsed;
                    return System.Enum.TryParse(type, true, out parsed) ? parsed : AttribType.Varchar;
            }
        }

        /// <summary>A stable id made from a parent id and a name (the same on every start).</summary>
        public static Guid DerivedGuid(Guid parent, string name)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(parent.ToString("N") + "/" + name)));
            }
        }
    }

    public partial class AttribColumn
    {
        public string Name { get; set; }
        public int Size { get; set; }
    }

    public partial class Attrib
    {
        public Guid? Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Name { get; set; }
        public string CatalogName { get; set; }
        public string DisplayName { get; set; }
        public AttribType AttribType { get; set; }
        public Guid? RelatedEntity { get; set; }
        public bool Encrypted { get; set; }
        public Guid? IdContentType { get; set; }
        public AttribColumn Column { get; set; } = new AttribColumn();
    }

    public partial class Fact
    {
        public Guid? Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Name { get; set; }
        public string CatalogName { get; set; }
        public string DisplayName { get; set; }
        public Guid? RightEntity { get; set; }
        public FactRelationalType RelationalType { get; set; }
    }
}

namespace Prirenor.Metadata.Entities
{
    /// <summary>A template of an entity (the xpaths shown for it).</summary>
    public partial class Template
    {
    }
}

namespace Prirenor.Metadata.Entities
{
    public partial class Entity
    {
        public string CatalogName => Name;

        /// <summary>The name of the surrogate-key column.</summary>
        public string SurrogateKey => "surrogateKey";
    }
}
