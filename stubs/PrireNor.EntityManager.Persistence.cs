// Stand-in for the missing product library PrireNor.EntityManager.Persistence: loads an entity row by class
// name ("PrireNor.EntityManager.Entities.<Entity>") and surrogate key, as an XPath-readable object.
using System;
using System.Linq;
using PrireNor.PAL;

namespace PrireNor.EntityManager.Persistence
{
    public partial class PersistenceManagerEM
    {
        /// <summary>The row as an IXPathable scope; null when the entity or row does not exist.</summary>
        public object find(string className, object surrogateKey, object context)
        {
            var name = (className ?? string.Empty).Split('.').Last();
            var definition = Stubs.EntityData.Definition(name);
            if (definition == null)
            {
                return null;
            }

            var entity = Guid.Parse((string)definition["guid"]);
            var key = Convert.ToInt64(surrogateKey);
            return Stubs.EntityData.Row(entity.ToString(), key) == null ? null : new Scope(entity, key, 0);
        }
    }
}

namespace PrireNor.EntityManager.Persistence
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Newtonsoft.Json.Linq;
    using PrireNor.PAL;

    /// <summary>Reads entity rows (Stubs.EntityData).</summary>
    public abstract partial class PersistenceManager
    {
        /// <summary>The row as an IXPathable scope; null when the entity or row does not exist.</summary>
        public abstract object find(string className, object surrogateKey);

        /// <summary>The rows (BaseEntity) of the entity (by name) that pass the filter ("attribute = value" terms joined by AND; empty: all).</summary>
        public ArrayList getEntities(string entityName, string filter, int maxRows, bool includeDisabled)
        {
            var definition = Stubs.EntityData.Definition(entityName) ?? throw new KeyNotFoundException("The entity " + entityName + " does not exist");
            return Rows(Guid.Parse((string)definition["guid"]), filter, includeDisabled, maxRows);
        }

        /// <summary>The rows of the entity (by id), disabled ones included, that pass the filter.</summary>
        public ArrayList getEntitiesShowDisabledInstances(int idEntity, string filter)
        {
            var definition = Stubs.EntityData.Definitions().FirstOrDefault(d => (int?)d["id"] == idEntity) ?? throw new KeyNotFoundException("The entity " + idEntity + " does not exist");
            return Rows(Guid.Parse((string)definition["guid"]), filter, true, 0);
        }

        private static ArrayList Rows(Guid entity, string filter, bool includeDisabled, int maxRows)
        {
            var terms = Regex.Matches(filter ?? string.Empty, @"\[?(?<name>[\w.]+)\]?\s*(?<op>=|<>|!=|>=|<=|>|<|like)\s*(?<value>'(?:[^']|'')*'|[^\s)]+)", RegexOptions.IgnoreCase)
                .Cast<Match>().ToList();
            var result = new ArrayList();
            foreach (var row in Stubs.EntityData.Rows(entity.ToString()) ?? new List<JObject>())
            {
                if (!includeDisabled && row["dsbl"] != null && row["dsbl"].Type == JTokenType.Boolean && (bool)row["dsbl"])
                {
                    continue;
                }

                var pass = terms.All(t =>
                {
                    var name = t.Groups["name"].Value.Split('.').Last();
                    var cell = string.Equals(name, "id", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "surrogateKey", StringComparison.OrdinalIgnoreCase)
                        ? row["surrogateKey"]
                        : row.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
                    var raw = t.Groups["value"].Value;
                    var value = raw.StartsWith("'") ? raw.Substring(1, raw.Length - 2).Replace("''", "'") : raw;
                    var text = cell == null || cell.Type == JTokenType.Null ? null : cell.ToString();
                    var op = t.Groups["op"].Value.ToLowerInvariant();
                    if (op == "like")
                    {
                        return text != null && Regex.IsMatch(text, "^" + Regex.Escape(value).Replace("%", ".*") + "$", RegexOptions.IgnoreCase);
                    }

                    int cmp;
                    if (double.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var a)
                        && double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var b))
                    {
                        cmp = a.CompareTo(b);
                    }
                    else
                    {
                        cmp = string.Compare(text, value, StringComparison.OrdinalIgnoreCase);
                    }

                    switch (op)
                    {
                        case "=": return cmp == 0;
                        case "<>": case "!=": return cmp != 0;
                        case ">": return cmp > 0;
                        case "<": return cmp < 0;
                        case ">=": return cmp >= 0;
                        default: return cmp <= 0;
                    }
                });
                if (pass)
                {
                    result.Add(new BaseEntity(entity, (long?)row["surrogateKey"] ?? 0));
                    if (maxRows > 0 && result.Count >= maxRows)
                    {
                        break;
                    }
                }
            }

            return result;
        }
    }

    public partial class PersistenceManagerEM : PersistenceManager
    {
        public override object find(string className, object surrogateKey) => find(className, surrogateKey, null);
    }

    public static partial class PersistenceManagerFactory
    {
        public static PersistenceManager getDefaultPersistenceManager() => new PersistenceManagerEM();
    }
}
