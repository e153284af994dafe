// Stand-in helper: the rows of the entities (seed.json "entities"), kept in memory; the entity
// stand-ins read them by entity name or guid and save rows (a new row gets the next surrogate key).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static partial class EntityData
    {
        private static readonly object _lock = new object();
        private static List<JObject> _entities;

        private static List<JObject> Entities
        {
            get
            {
                if (_entities == null)
                {
                    _entities = SeedData.Array("entities").OfType<JObject>().Select(e => (JObject)e.DeepClone()).ToList();
                }
                return _entities;
            }
        }

        private static JObject Find(string nameOrGuid)
        {
            return Entities.FirstOrDefault(e => string.Equals((string)e["name"], nameOrGuid, StringComparison.OrdinalIgnoreCase)
                                                || string.Equals((string)e["guid"], nameOrGuid, StringComparison.OrdinalIgnoreCase));
        }

        public static bool Exists(string nameOrGuid)
        {
            lock (_lock) { return Find(nameOrGuid) != null; }
        }

        /// <summary>Copies of the entity's rows; null when there is no such entity.</summary>
        public static List<JObject> Rows(string nameOrGuid)
        {
            lock (_lock)
            {
                var entity = Find(nameOrGuid);
                return entity == null ? null : ((JArray)entity["rows"] ?? new JArray()).OfType<JObject>().Select(r => (JObject)r.DeepClone()).ToList();
            }
        }

        /// <summary>
        /// Saves a row: with a surrogateKey of an existing row its values are updated, else the row
        /// is added with the next key. Returns the row's key.
        /// </summary>
        public static int Save(string nameOrGuid, JObject values)
        {
            lock (_lock)
            {
                var entity = Find(nameOrGuid) ?? throw new KeyNotFoundException("The entity " + nameOrGuid + " does not exist.");
                var rows = (JArray)entity["rows"] ?? (JArray)(entity["rows"] = new JArray());
                var key = (int?)values["surrogateKey"];
                var row = key.HasValue ? rows.OfType<JObject>().FirstOrDefault(r => (int?)r["surrogateKey"] == key) : null;
                if (row == null)
                {
                    key = rows.OfType<JObject>().Select(r => (int?)r["surrogateKey"] ?? 0).DefaultIfEmpty(0).Max() + 1;
                    row = new JObject { ["surrogateKey"] = key };
                    rows.Add(row);
                }
                foreach (var property in values.Properties().Where(p => p.Name != "surrogateKey"))
                {
                    row[property.Name] = property.Value.DeepClone();
                }
                return key.Value;
            }
        }
    }
}

namespace Stubs
{
    public static partial class EntityData
    {
        /// <summary>The entity's definition (name, guid, kind, attributes, actions) without its rows; null when unknown.</summary>
        public static JObject Definition(string nameOrGuid)
        {
            lock (_lock)
            {
                var entity = Find(nameOrGuid);
                if (entity == null)
                {
                    return null;
                }
                var copy = (JObject)entity.DeepClone();
                copy.Remove("rows");
                return copy;
            }
        }

        /// <summary>The definitions of every entity (without rows).</summary>
        public static List<JObject> Definitions()
        {
            lock (_lock)
            {
                return Entities.Select(e => (string)e["guid"]).ToList().Select(Definition).ToList();
            }
        }

        /// <summary>One row by surrogate key (a copy), or null.</summary>
        public static JObject Row(string nameOrGuid, long surrogateKey)
        {
            return Rows(nameOrGuid)?.FirstOrDefault(r => (long?)r["surrogateKey"] == surrogateKey);
        }

        /// <summary>The entity that has an action of that guid, with the action; null when none has it.</summary>
        public static Tuple<JObject, JObject> FindAction(Guid actionGuid)
        {
            foreach (var entity in Definitions())
            {
                var action = (entity["actions"] as JArray ?? new JArray()).OfType<JObject>()
                    .FirstOrDefault(a => Guid.TryParse((string)a["guid"], out var g) && g == actionGuid);
                if (action != null)
                {
                    return Tuple.Create(entity, action);
                }
            }
            return null;
        }
    }
}
