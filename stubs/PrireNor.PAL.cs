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
        Guid? getGuidEnt();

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

        public Guid? getGuidEnt() => Entity;

        public long getSurrogateKey() => SurrogateKey;

        /// <summary>The value of an attribute of the row ("Entity.Attribute" or "Attribute"); null when absent.</summary>
        public object getXPath(string xpath)
        {
            var row = Stubs.EntityData.Row(Entity.ToString(), SurrogateKey);
            if (row == null || string.IsNullOrEmpty(xpath))
            {
                return null;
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
        /// <summary>The scope of a row of an entity; KeyNotFoundException when the row does not exist.</summary>
        public IScope createAdminScope(Guid entityId, object surrogateKey)
        {
            var key = Convert.ToInt64(surrogateKey);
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

        object getData();
    }

    public partial class Scope : IScope
    {
        public object getXPath(string xpath)
        {
            return EntityFiles.Resolve(_entity.Entity, _entity.SurrogateKey, xpath) ?? _entity.getXPath(xpath);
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
