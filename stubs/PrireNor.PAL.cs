// Stand-in for the missing product library PrireNor.PAL: scopes (an entity instance seen from a case
// or from administration) and navigation of entity instances by XPath, over the seed entities' rows
// (Stubs.EntityData) and the process engine's cases (Stubs.ProcessEngine).
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;

namespace PrireNor.PAL
{
    public partial interface IXPathable
    {
        object getXPath(string xpath);
    }

    public partial interface IBaseEntity : IXPathable
    {
        Guid getGuidEnt();

        long getSurrogateKey();
    }

    public partial interface IScopeable
    {
        IBaseEntity getBaseEntity(bool load);

        /// <summary>The case the scope belongs to (0 for an administration scope).</summary>
        int IdCase { get; }
    }

    public partial interface IScopeManager
    {
        IScope createAdminScope(Guid entityId, object surrogateKey);

        IScopeable getCaseScope(int idCase);
    }

    /// <summary>One row of an entity.</summary>
    public partial class BaseEntity : IBaseEntity
    {
        public BaseEntity(Guid entity, long surrogateKey)
        {
            Entity = entity;
            SurrogateKey = surrogateKey;
        }

        public Guid Entity { get; }

        public long SurrogateKey { get; }

        public Guid getGuidEnt() => Entity;

        public long getSurrogateKey() => SurrogateKey;

        /// <summary>The value of an attribute of the row ("Entity.Attribute" or "Attribute"); null when absent.</summary>
        public object getXPath(string xpath)
        {
            var row = Stubs.EntityData.Row(Entity.ToString(), SurrogateKey);
            if (row == null || string.IsNullOrEmpty(xpath))
            {
                return null;
            }
            var collection = CollectionRows(xpath);
            if (collection != null)
            {
                return collection;
            }
            var token = row[xpath.Split('.').Last()];
            return token == null || token.Type == JTokenType.Null ? null : ((JValue)token).Value;
        }
    }

    public partial class Scope : IScopeable
    {
        private readonly BaseEntity _entity;

        public Scope(Guid entity, long surrogateKey, int idCase)
        {
            _entity = new BaseEntity(entity, surrogateKey);
            IdCase = idCase;
        }

        public int IdCase { get; }

        public IBaseEntity getBaseEntity(bool load) => _entity;
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ScopeManager : IScopeManager
    {
        /// <summary>The scope of a row of an entity (a new, unsaved row for no key or key 0); KeyNotFoundException when the
        /// row does not exist.</summary>
        public IScope createAdminScope(Guid entityId, object surrogateKey)
        {
            var key = Convert.ToInt64(surrogateKey ?? 0L);
            if (key == 0 && Stubs.EntityData.Exists(entityId.ToString()))
            {
                return new Scope(entityId, 0, 0);
            }

            if (Stubs.EntityData.Row(entityId.ToString(), key) == null)
            {
                throw new System.Collections.Generic.KeyNotFoundException($"Entity {entityId} has no row {key}.");
            }
            return new Scope(entityId, key, 0);
        }

        /// <summary>The scope of a case: its process entity's row of the case's surrogate key.</summary>
        public IScopeable getCaseScope(int idCase)
        {
            var record = Stubs.ProcessEngine.FindCase(idCase) ?? throw new System.Collections.Generic.KeyNotFoundException($"Case {idCase} does not exist.");
            var process = Stubs.ProcessEngine.FindProcess(record.ProcessId);
            return new Scope(process?.EntityGuid ?? Guid.Empty, record.SurrogateKey, idCase);
        }
    }
}

namespace PrireNor.PAL
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Newtonsoft.Json.Linq;

    /// <summary>A scope that also reads XPaths of its entity row; "Attribute[id=N]" gives the uploaded file N of a file attribute.</summary>
    public partial interface IScope : IScopeable, IXPathable
    {
    }

    /// <summary>A file uploaded to a file attribute of an entity row.</summary>
    public partial interface IFileUploadRecord
    {
        string getFileName();

        /// <summary>The file's bytes as the product keeps them (signed bytes); null when empty.</summary>
        sbyte[] getData();
    }

    public partial class Scope : IScope
    {
        public object getXPath(string xpath)
        {
            return EntityFiles.Resolve(_entity.Entity, _entity.SurrogateKey, xpath) ?? ReadXPath(xpath);
        }
    }

    /// <summary>The files of file attributes (seed key "entityFiles": entity, surrogateKey, attribute, id, fileName, base64 data).</summary>
    public static partial class EntityFiles
    {
        /// <summary>The file record of "Attribute[id=N]" (or the first file of "Attribute" when it is a file attribute); null otherwise.</summary>
        public static IFileUploadRecord Resolve(Guid entity, long surrogateKey, string xpath)
        {
            if (string.IsNullOrEmpty(xpath))
            {
                return null;
            }

            var m = Regex.Match(xpath, @"^(?<path>[^\[]+?)(\[\s*id\s*=\s*(?<id>\d+)\s*\])?$");
            if (!m.Success)
            {
                return null;
            }

            var attribute = m.Groups["path"].Value.Split('.', '/').Last();
            var files = Stubs.SeedData.Array("entityFiles").OfType<JObject>().Where(f =>
                string.Equals((string)f["entity"], entity.ToString(), StringComparison.OrdinalIgnoreCase)
                && (long?)f["surrogateKey"] == surrogateKey
                && string.Equals((string)f["attribute"], attribute, StringComparison.OrdinalIgnoreCase));
            if (m.Groups["id"].Success)
            {
                var id = long.Parse(m.Groups["id"].Value);
                files = files.Where(f => (long?)f["id"] == id);
            }

            var file = files.FirstOrDefault();
            return file == null ? null : new PrireNor.EntityManager.Entities.FileUploadRecord((long)file["id"], (string)file["fileName"], Convert.FromBase64String((string)file["data"] ?? string.Empty));
        }
    }
}

namespace PrireNor.PAL
{
    /// <summary>A file uploaded to an entity's file attribute.</summary>
    public partial class GenericFileUploadRecord
    {
    }
}

namespace PrireNor.PAL
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;

    public partial interface IXPathable
    {
        /// <summary>Sets the value at an xpath (kept until the scope commits, for scopes).</summary>
        void setXPath(string xpath, object value);
    }

    public partial interface IBaseEntity
    {
        /// <summary>The row's surrogate key.</summary>
        long getId();

        /// <summary>True when the row is disabled (its "dsbl" value).</summary>
        bool Disabled { get; }
    }

    public partial interface IScopeable : IXPathable
    {
        /// <summary>Starts a unit of work: later setXPath calls are kept apart until commitData.</summary>
        void checkPoint();

        /// <summary>Writes the values set since checkPoint into the entity row (a new row when the scope has none).</summary>
        void commitData();

        /// <summary>Drops the values set since checkPoint.</summary>
        void RollBackAll();
    }

    public partial interface IFileUploadRecord
    {
        long getId();
    }

    public partial interface IScopeManager
    {
        /// <summary>The scope a process starts with: a new (unsaved) row of the process entity.</summary>
        IScopeable createIntitialProcessScope(int idProcess, long surrogateKey, int idCase);

        /// <summary>A scope over a new (unsaved) row of an entity, to evaluate metadata against.</summary>
        IScopeable createMetadataScope(Guid entityId);
    }

    public partial class BaseEntity
    {
        /// <summary>The row's surrogate key.</summary>
        public long id => SurrogateKey;

        public long getId() => SurrogateKey;

        public bool Disabled
        {
            get
            {
                var row = Stubs.EntityData.Row(Entity.ToString(), SurrogateKey);
                var token = row?["dsbl"];
                return token != null && token.Type == JTokenType.Boolean && (bool)token;
            }
        }

        /// <summary>Writes the value into the row at once.</summary>
        public void setXPath(string xpath, object value)
        {
            var values = new JObject { ["surrogateKey"] = SurrogateKey, [xpath.Split('.').Last()] = value == null ? JValue.CreateNull() : JToken.FromObject(value) };
            Stubs.EntityData.Save(Entity.ToString(), values);
        }
    }

    public partial class Scope
    {
        private Dictionary<string, object> _pending;
        private long _key;
        private bool _keySet;

        private long Key => _keySet ? _key : _entity.SurrogateKey;

        public void setXPath(string xpath, object value)
        {
            var name = (xpath ?? string.Empty).Split('.').Last();
            if (_pending != null)
            {
                _pending[name] = value;
                return;
            }

            var values = new JObject { [name] = value == null ? JValue.CreateNull() : JToken.FromObject(value) };
            if (Key > 0)
            {
                values["surrogateKey"] = Key;
            }

            _key = Stubs.EntityData.Save(_entity.Entity.ToString(), values);
            _keySet = true;
        }

        public void checkPoint()
        {
            _pending = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public void commitData()
        {
            var pending = _pending ?? new Dictionary<string, object>();
            _pending = null;
            var values = new JObject();
            foreach (var pair in pending)
            {
                values[pair.Key] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
            }

            if (Key > 0)
            {
                values["surrogateKey"] = Key;
            }

            _key = Stubs.EntityData.Save(_entity.Entity.ToString(), values);
            _keySet = true;
        }

        public void RollBackAll()
        {
            _pending = null;
        }

        /// <summary>"id" is the row's surrogate key; other xpaths read pending values first, then the row.</summary>
        private object ReadXPath(string xpath)
        {
            if (string.Equals(xpath, "id", StringComparison.OrdinalIgnoreCase) || string.Equals(xpath, "surrogateKey", StringComparison.OrdinalIgnoreCase))
            {
                return Key;
            }

            // A case's scope starts at its application entity: the attribute named after the process entity
            // (Stubs.ApplicationEntities) reaches the case's row (one with no values while the case has not saved it).
            if (IdCase > 0 && Stubs.EntityData.Definition(_entity.Entity.ToString()) is JObject definition
                && string.Equals(xpath, (string)definition["name"], StringComparison.OrdinalIgnoreCase))
            {
                return new BaseEntity(_entity.Entity, Key);
            }

            var name = (xpath ?? string.Empty).Split('.').Last();
            if (_pending != null && _pending.TryGetValue(name, out var value))
            {
                return value;
            }

            // A fact (collection) of the entity gives its records.
            var fact = Stubs.EntityData.Exists(_entity.Entity.ToString()) ? PrireNor.EntityManager.CEntityManager.GetEntity(_entity.Entity).GetEMFactXPath(xpath) : null;
            if (fact != null && !(PrireNor.EntityManager.CEntityManager.GetEntity(_entity.Entity).TryGetEMAttXPath(xpath, out _)))
            {
                var collection = Stubs.PersonalItems.FindCollection(fact.GuidFact);
                var records = new PrirenorArrayList();
                foreach (var r in collection == null ? new List<JObject>() : Stubs.PersonalItems.CollectionRows(collection, Key, false))
                {
                    records.Add(new BaseEntity(fact.RightEntity.GuidEnt, (long?)r["surrogateKey"] ?? 0));
                }

                return records;
            }

            var row = Stubs.EntityData.Row(_entity.Entity.ToString(), Key);
            var token = row?[name];
            return token == null || token.Type == JTokenType.Null ? null : (token as JValue)?.Value ?? token;
        }
    }

    public partial class ScopeManager
    {
        public IScopeable createIntitialProcessScope(int idProcess, long surrogateKey, int idCase)
        {
            var process = Stubs.ProcessEngine.FindProcess(idProcess) ?? throw new KeyNotFoundException($"Process {idProcess} does not exist.");
            return new Scope(process.EntityGuid, surrogateKey, idCase);
        }

        public IScopeable createMetadataScope(Guid entityId)
        {
            if (!Stubs.EntityData.Exists(entityId.ToString()))
            {
                throw new KeyNotFoundException($"Entity {entityId} does not exist.");
            }

            return new Scope(entityId, 0, 0);
        }
    }

    /// <summary>A list of base entities (the rows of a collection).</summary>
    public partial class PrirenorArrayList : ArrayList
    {
        public PrirenorArrayList()
        {
        }

        public PrirenorArrayList(ICollection items) : base(items)
        {
        }
    }

    public partial class GenericFileUploadRecord : IFileUploadRecord
    {
        public long Id { get; set; }

        public string FileName { get; set; }

        /// <summary>The file's bytes as the product keeps them (signed bytes).</summary>
        public sbyte[] Data { get; set; }

        public long getId() => Id;

        public string getFileName() => FileName;

        public sbyte[] getData() => Data;

        /// <summary>"data" gives the bytes, "fileName" the name, "id" the id.</summary>
        public object getXPath(string xpath)
        {
            switch ((xpath ?? string.Empty).ToLowerInvariant())
            {
                case "data": return Data;
                case "filename": return FileName;
                case "id": return Id;
                default: return null;
            }
        }
    }
}

namespace PrireNor.PAL
{
    public partial class Scope
    {
        /// <summary>The entity of the scope's row.</summary>
        public System.Guid EntityGuid => _entity.Entity;
    }

    /// <summary>A row of a grid (its values by column).</summary>
    public partial class GenericBaseEntity
    {
        public System.Collections.Generic.Dictionary<string, object> Data { get; set; } = new System.Collections.Generic.Dictionary<string, object>();
    }
}

namespace PrireNor.PAL
{
    using System;
    using System.Linq;

    public partial class BaseEntity
    {
        /// <summary>The rows (BaseEntity) of the collection that starts from this row, when the xpath names one
        /// (seed "collections": its xpath or name, with this row's entity as left entity); null otherwise.</summary>
        private PrirenorArrayList CollectionRows(string xpath)
        {
            var collection = Stubs.PersonalItems.Collections().FirstOrDefault(c => c.LeftEntity == Entity
                && (string.Equals(c.Xpath, xpath, StringComparison.OrdinalIgnoreCase) || string.Equals(c.Name, xpath, StringComparison.OrdinalIgnoreCase)));
            if (collection == null)
            {
                return null;
            }

            var items = new PrirenorArrayList();
            foreach (var row in Stubs.PersonalItems.CollectionRows(collection, SurrogateKey, false))
            {
                items.Add(new BaseEntity(collection.RightEntity, (long)row["surrogateKey"]));
            }

            return items;
        }
    }
}
