// Stand-in for the missing product library Prirenor.Metadata.Entities.Actions: the actions of an
// entity (rules that change an instance, processes started from it, forms). Plain value objects built
// from seed.json "entities" -> "actions" ({guid, name, type?, reference?, setAttribute, value}).
using System;
using Newtonsoft.Json.Linq;

namespace Prirenor.Metadata.Entities.Actions
{
    public enum EnumEntityActionType
    {
        Rule,
        Process,
        Form
    }

    public partial class EntityActionDefinition
    {
        public EnumEntityActionType Type { get; set; }

        /// <summary>The rule, process or form the action runs (its own guid for a rule).</summary>
        public Guid Reference { get; set; }
    }

    public partial class EntityAction
    {
        public Guid? Id { get; set; }
        public Guid EntityGuid { get; set; }
        public string CatalogName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public EntityActionDefinition Action { get; set; } = new EntityActionDefinition();
        public string Multiplicity { get; set; } = "Single";
        public bool FormReadOnly { get; set; }
        public bool ShowConfirmation { get; set; }

        /// <summary>The attribute a rule action sets, and the value it sets.</summary>
        public string SetAttribute { get; set; }
        public JToken Value { get; set; }

        public EnumEntityActionType ActionType => Action.Type;

        public static EntityAction FromSeed(Guid entityGuid, JObject seed)
        {
            var id = Guid.Parse((string)seed["guid"]);
            EnumEntityActionType type;
            if (!System.Enum.TryParse((string)seed["type"] ?? "Rule", true, out type))
            {
                type = EnumEntityActionType.Rule;
            }
            var name = (string)seed["name"];
            return new EntityAction
            {
                Id = id,
                EntityGuid = entityGuid,
                CatalogName = name,
                DisplayName = (string)seed["displayName"] ?? name,
                Description = (string)seed["description"] ?? (seed["setAttribute"] != null ? $"Sets {(string)seed["setAttribute"]} to {seed["value"]}" : name),
                Action = new EntityActionDefinition
                {
                    Type = type,
                    Reference = seed["reference"] != null ? Guid.Parse((string)seed["reference"]) : id
                },
                ShowConfirmation = (bool?)seed["showConfirmation"] ?? false,
                SetAttribute = (string)seed["setAttribute"],
                Value = seed["value"]?.DeepClone()
            };
        }
    }
}

namespace Prirenor.Metadata.Entities.Actions
{
    public partial class EntityAction
    {
        /// <summary>The action as a catalog object (id, catalog name, display name, description).</summary>
        public static explicit operator Prirenor.Metadata.MetadataObjectAdapter(EntityAction action)
        {
            return action == null ? null : new Prirenor.Metadata.MetadataObjectAdapter
            {
                Id = action.Id ?? System.Guid.Empty,
                CatalogName = action.CatalogName,
                DisplayName = action.DisplayName,
                Description = action.Description
            };
        }
    }
}
