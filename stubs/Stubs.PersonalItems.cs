// Stand-in helper: a user's personal items of the work portal over the seed data. The collections
// ("stuff") of seed.json "collections": an entity collection links the rows of its right entity to an
// instance of its left entity (same value of the "link" attribute); a virtual collection gives the rows
// that meet its "condition". Rows come live from the seed entities (Stubs.EntityData), so rows saved by
// one request show in the next. Also the filtering ([{xpath, value, searchType}]) and paging of rows
// into a CollectionsDataFiltered, and the shortcuts (processes a user may start).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.Web.Interfaces.Entities.Model;

namespace Stubs
{
    /// <summary>A collection of seed.json "collections".</summary>
    public partial class CollectionRecord
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsVirtual { get; set; }
        public bool MultiReceivers { get; set; }
        /// <summary>The seed stakeholder whose enabled members see the collection; null: everyone.</summary>
        public int? Stakeholder { get; set; }
        public Guid LeftEntity { get; set; }
        public long SurrogateKey { get; set; }
        public Guid RightEntity { get; set; }
        /// <summary>Entity collection: the attribute whose value a right row shares with the left instance.</summary>
        public string Link { get; set; }
        public string Xpath { get; set; }
        public List<RowCondition> Condition { get; set; } = new List<RowCondition>();
        public List<RowCondition> DefaultFilter { get; set; } = new List<RowCondition>();
        public int Order { get; set; }
        /// <summary>The process the collection's action starts, or null.</summary>
        public Guid? Process { get; set; }
        /// <summary>The entity action the collection's action runs, or null.</summary>
        public Guid? Action { get; set; }
        public string Icon { get; set; }
    }

    /// <summary>A condition on a row: attribute, operator (=, !=, &gt;, &gt;=, &lt;, &lt;=, contains) and value.</summary>
    public partial class RowCondition
    {
        public string Attribute { get; set; }
        public string Operator { get; set; } = "=";
        public JToken Value { get; set; }

        public bool Holds(JObject row)
        {
            var cell = row[Attribute];
            var op = (Operator ?? "=").Trim().ToLowerInvariant();
            if (op == "contains" || op == "like")
            {
                return cell != null && cell.Type != JTokenType.Null && cell.ToString().IndexOf(Value?.ToString() ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            int comparison = PersonalItems.Compare(cell, Value);
            switch (op)
            {
                case "=":
                case "==": return comparison == 0;
                case "!=":
                case "<>": return comparison != 0;
                case ">": return comparison > 0;
                case ">=": return comparison >= 0;
                case "<": return comparison < 0;
                case "<=": return comparison <= 0;
                default: throw new NotSupportedException("Unknown operator " + Operator);
            }
        }
    }

    public static partial class PersonalItems
    {
        private static readonly object _lock = new object();
        private static List<CollectionRecord> _collections;

        /// <summary>Every collection of the seed data, in order.</summary>
        public static List<CollectionRecord> Collections()
        {
            lock (_lock)
            {
                if (_collections == null)
                {
                    _collections = SeedData.Array("collections").OfType<JObject>().Select(ReadCollection).OrderBy(c => c.Order).ToList();
                }
                return _collections.ToList();
            }
        }

        public static CollectionRecord FindCollection(Guid guid) => Collections().FirstOrDefault(c => c.Guid == guid);

        public static CollectionRecord GetCollection(Guid guid) =>
            FindCollection(guid) ?? throw new KeyNotFoundException("The collection " + guid + " does not exist.");

        /// <summary>The ids of the seed stakeholders the user is associated with (only those not disabled for him when enabledOnly).</summary>
        public static List<int> StakeholdersOf(int userId, bool enabledOnly)
        {
            return new PrireNor.EntityManager.EntityFacade.StakeHoldeManager().GetStakeHolderAssociatedUser(userId)
                .Where(s => !enabledOnly || !s.Disabled).Select(s => s.IdStakeHolder).ToList();
        }

        /// <summary>Whether the user sees the collection: it names no stakeholder, or the user is one of its members.</summary>
        public static bool Sees(CollectionRecord collection, int userId, bool enabledOnly)
        {
            return !collection.Stakeholder.HasValue || StakeholdersOf(userId, enabledOnly).Contains(collection.Stakeholder.Value);
        }

        /// <summary>The rows of the collection reached from the left entity's instance leftKey (copies).</summary>
        public static List<JObject> CollectionRows(CollectionRecord collection, long leftKey, bool applyDefaultFilter)
        {
            var rows = EntityData.Rows(collection.RightEntity.ToString())
                       ?? throw new KeyNotFoundException("The entity " + collection.RightEntity + " does not exist.");
            if (!string.IsNullOrEmpty(collection.Link))
            {
                var left = EntityData.Row(collection.LeftEntity.ToString(), leftKey)
                           ?? throw new KeyNotFoundException("The entity " + collection.LeftEntity + " has no instance " + leftKey + ".");
                rows = rows.Where(r => Compare(r[collection.Link], left[collection.Link]) == 0).ToList();
            }
            rows = rows.Where(r => collection.Condition.All(c => c.Holds(r))).ToList();
            if (applyDefaultFilter)
            {
                rows = rows.Where(r => collection.DefaultFilter.All(c => c.Holds(r))).ToList();
            }
            return rows;
        }

        /// <summary>
        /// Reads filters: a JSON array of {xpath|Xpath|name, value|Value, searchType|SearchType} (or an object
        /// {attribute: value}). The last step of an xpath names the attribute; empty values are skipped. Exact
        /// search types (Exact, Equal, Eq) compare for equality, the others look for the text.
        /// </summary>
        public static List<RowCondition> ReadFilters(string filters)
        {
            var result = new List<RowCondition>();
            if (string.IsNullOrWhiteSpace(filters))
            {
                return result;
            }
            var token = JToken.Parse(filters);
            if (token is JArray array)
            {
                foreach (var item in array.OfType<JObject>())
                {
                    var xpath = (string)(item["xpath"] ?? item["Xpath"] ?? item["XPath"] ?? item["name"]);
                    var searchType = (string)(item["searchType"] ?? item["SearchType"]);
                    result.Add(Filter(xpath, item["value"] ?? item["Value"], searchType));
                }
            }
            else if (token is JObject obj)
            {
                result.AddRange(obj.Properties().Select(p => Filter(p.Name, p.Value, null)));
            }
            return result.Where(f => f != null).ToList();
        }

        /// <summary>A filter on the attribute the xpath ends on, or null when the xpath or the value is empty.</summary>
        public static RowCondition Filter(string xpath, JToken value, string searchType)
        {
            if (string.IsNullOrEmpty(xpath) || value == null || value.Type == JTokenType.Null || value.ToString() == string.Empty)
            {
                return null;
            }
            var exact = searchType != null && new[] { "Exact", "Equal", "Eq" }.Any(t => string.Equals(t, searchType, StringComparison.OrdinalIgnoreCase));
            var textual = value.Type == JTokenType.String;
            return new RowCondition
            {
                Attribute = xpath.Split('.', '/').Last(),
                Operator = exact || !textual ? "=" : "contains",
                Value = value
            };
        }

        /// <summary>Compares a cell with a value: as numbers when both are numbers, else as text (ignoring case).</summary>
        public static int Compare(JToken cell, JToken value)
        {
            var left = cell == null || cell.Type == JTokenType.Null ? null : cell.ToString();
            var right = value == null || value.Type == JTokenType.Null ? null : value.ToString();
            if (left == null || right == null)
            {
                return left == null && right == null ? 0 : (left == null ? -1 : 1);
            }
            if (decimal.TryParse(left, NumberStyles.Any, CultureInfo.InvariantCulture, out var a)
                && decimal.TryParse(right, NumberStyles.Any, CultureInfo.InvariantCulture, out var b))
            {
                return a.CompareTo(b);
            }
            return string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>One page (from 1) of the rows, with the count of them all.</summary>
        public static CollectionsDataFiltered Page(IEnumerable<JObject> rows, int page, int pageSize)
        {
            var all = rows.ToList();
            page = page < 1 ? 1 : page;
            pageSize = pageSize < 1 ? 10 : pageSize;
            return new CollectionsDataFiltered
            {
                Page = page,
                PageSize = pageSize,
                TotalRecords = all.Count,
                Rows = all.Skip((page - 1) * pageSize).Take(pageSize).Select(r => r.ToObject<Dictionary<string, object>>()).ToList()
            };
        }

        /// <summary>For each attribute of the entity: its values among the rows, with how many rows have each,
        /// and whether the filters select it.</summary>
        public static List<CollectionFilterVO> FiltersOf(Guid entity, List<JObject> rows, List<RowCondition> selected)
        {
            var definition = EntityData.Definition(entity.ToString()) ?? throw new KeyNotFoundException("The entity " + entity + " does not exist.");
            return (definition["attributes"] as JArray ?? new JArray()).OfType<JObject>().Select(a =>
            {
                var name = (string)a["name"];
                var chosen = selected.Where(s => string.Equals(s.Attribute, name, StringComparison.OrdinalIgnoreCase)).ToList();
                return new CollectionFilterVO
                {
                    Xpath = name,
                    DisplayName = (string)a["displayName"] ?? name,
                    Type = (string)a["type"] ?? "String",
                    Values = rows.Where(r => r[name] != null && r[name].Type != JTokenType.Null)
                        .GroupBy(r => r[name].ToString())
                        .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                        .Select(g => new CollectionFilterValueVO
                        {
                            Value = g.Key,
                            Count = g.Count(),
                            Selected = chosen.Any(c => c.Holds(g.First()))
                        }).ToList()
                };
            }).ToList();
        }

        /// <summary>The processes the user may start: those whose first task is for one of his roles (every
        /// process for an Admin), in the order of the seed.</summary>
        public static List<ProcessRecord> StartableProcesses(int userId)
        {
            var user = PrireNor.Organization.Users.UserDirectory.Find(userId);
            var roles = user?.Roles ?? new List<string>();
            var admin = roles.Contains("Admin", StringComparer.OrdinalIgnoreCase);
            return ProcessEngine.Processes()
                .Where(p => admin || (p.FirstTask != null && roles.Contains(p.FirstTask.Role ?? string.Empty, StringComparer.OrdinalIgnoreCase)))
                .ToList();
        }

        /// <summary>The category a process is listed under in seed.json "applications" (its application when none).</summary>
        public static Tuple<string, string> CategoryOf(ProcessRecord process)
        {
            foreach (var application in SeedData.Array("applications").OfType<JObject>())
            {
                foreach (var category in (application["categories"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    if ((category["processes"] as JArray ?? new JArray()).Any(p => (int)p == process.Id))
                    {
                        var name = (string)category["name"];
                        return Tuple.Create(name, (string)category["displayName"] ?? name);
                    }
                }
                if ((int?)application["id"] == process.ApplicationId)
                {
                    var name = (string)application["name"];
                    return Tuple.Create(name, (string)application["displayName"] ?? name);
                }
            }
            return Tuple.Create(string.Empty, string.Empty);
        }

        /// <summary>Puts the icons of the collections and of the entities (seed "icon") in the metadata
        /// repository, under the collection or entity.</summary>
        private static void SeedMetadataStore()
        {
            foreach (var entity in SeedData.Array("entities").OfType<JObject>().Where(e => !string.IsNullOrEmpty((string)e["icon"])))
            {
                MetadataStore.Put(new Prirenor.Metadata.Workportal.Icon
                {
                    Id = ProcessEngine.StableGuid("entityIcon", (long?)entity["id"] ?? 0),
                    ParentId = Guid.Parse((string)entity["guid"]),
                    Font = (string)entity["icon"]
                });
            }
            foreach (var collection in Collections().Where(c => !string.IsNullOrEmpty(c.Icon)))
            {
                MetadataStore.Put(new Prirenor.Metadata.Workportal.Icon
                {
                    Id = ProcessEngine.StableGuid("collectionIcon", collection.Order),
                    ParentId = collection.Guid,
                    Font = collection.Icon
                });
            }
        }

        private static CollectionRecord ReadCollection(JObject c)
        {
            Guid? ReadGuid(string key) => Guid.TryParse((string)c[key], out var g) ? g : (Guid?)null;
            List<RowCondition> ReadConditions(string key) => (c[key] as JArray ?? new JArray()).OfType<JObject>().Select(x => new RowCondition
            {
                Attribute = ((string)x["xpath"] ?? string.Empty).Split('.', '/').Last(),
                Operator = (string)x["operator"] ?? "=",
                Value = x["value"]
            }).ToList();
            var name = (string)c["name"];
            var isVirtual = string.Equals((string)c["type"], "Virtual", StringComparison.OrdinalIgnoreCase);
            return new CollectionRecord
            {
                Guid = Guid.Parse((string)c["guid"]),
                Name = name,
                DisplayName = (string)c["displayName"] ?? name,
                IsVirtual = isVirtual,
                MultiReceivers = (bool?)c["multiReceivers"] ?? false,
                Stakeholder = (int?)c["stakeholder"],
                LeftEntity = ReadGuid("leftEntity") ?? Guid.Empty,
                SurrogateKey = (long?)c["surrogateKey"] ?? 0,
                RightEntity = ReadGuid("rightEntity") ?? ReadGuid("leftEntity") ?? Guid.Empty,
                Link = (string)c["link"],
                Xpath = (string)c["xpath"] ?? name,
                Condition = ReadConditions("condition"),
                DefaultFilter = ReadConditions("defaultFilter"),
                Order = (int?)c["order"] ?? 0,
                Process = ReadGuid("process"),
                Action = ReadGuid("action"),
                Icon = (string)c["icon"]
            };
        }
    }
}
