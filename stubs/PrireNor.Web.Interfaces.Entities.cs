// Stand-in for the missing product library PrireNor.Web.Interfaces.Entities: the entity action
// manager (the actions of an entity instance; rules that change instances), the actions helper and
// the entity data manager, over the seed entities (Stubs.EntityData). A rule is an entity action
// with "setAttribute"/"value": running it sets that attribute on the instance(s) it runs on.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.PAL;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Entities.Actions;

namespace PrireNor.Web.Interfaces.Entities
{
    public partial interface IActionManager
    {
        IEnumerable<EntityAction> GetActions(Guid entityId, long surrogateKey, ICredential credential);

        IEnumerable<EntityAction> GetActions(Guid entityId, long surrogateKey, ICredential credential, int idCase, string contextXPath);

        bool ExecuteRule(Guid ruleId, Guid entityId, Dictionary<string, string> parameters, ICredential credential, IScopeable scope);
    }

    public partial interface IActionsManagerHelper
    {
        EntityAction GetEntityActionByGuidAction(Guid guidAction);

        List<EntityAction> GetEntityActionsByEntityGuid(Guid entityGuid);
    }

    public partial interface IEntityDataManager
    {
        byte[] GetPictureBySurrogateKey(Guid entity, int surrogateKey, string xpath, int width, int height, ref string etag, long? idScope, string contextXPath);

        string GetFilesId(Guid entity, int surrogateKey, string xpath);

        IEnumerable<object> GetAdministrableEntities(ICredential credential);

        IEnumerable<object> GetAllStakeHolderEntitiesInfo(ICredential credential);
    }

    /// <summary>The entity actions of the seed data.</summary>
    public static partial class EntityActions
    {
        public static List<EntityAction> Of(Guid entityGuid)
        {
            var entity = Stubs.EntityData.Definition(entityGuid.ToString()) ?? throw new KeyNotFoundException($"Entity {entityGuid} does not exist.");
            return (entity["actions"] as JArray ?? new JArray()).OfType<JObject>().Select(a => EntityAction.FromSeed(entityGuid, a)).ToList();
        }

        public static EntityAction Find(Guid actionGuid)
        {
            var found = Stubs.EntityData.FindAction(actionGuid);
            return found == null ? null : EntityAction.FromSeed(Guid.Parse((string)found.Item1["guid"]), found.Item2);
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ActionManager : IActionManager
    {
        /// <summary>The actions of the entity, for an existing instance.</summary>
        public IEnumerable<EntityAction> GetActions(Guid entityId, long surrogateKey, ICredential credential)
        {
            if (Stubs.EntityData.Row(entityId.ToString(), surrogateKey) == null)
            {
                throw new KeyNotFoundException($"Entity {entityId} has no instance {surrogateKey}.");
            }
            return EntityActions.Of(entityId);
        }

        /// <summary>The actions of an instance inside a case: the case must exist and be open.</summary>
        public IEnumerable<EntityAction> GetActions(Guid entityId, long surrogateKey, ICredential credential, int idCase, string contextXPath)
        {
            var record = Stubs.ProcessEngine.FindCase(idCase) ?? throw new KeyNotFoundException($"Case {idCase} does not exist.");
            return record.IsOpen ? GetActions(entityId, surrogateKey, credential) : Enumerable.Empty<EntityAction>();
        }

        /// <summary>
        /// Runs the rule on the scope's instance, or on the instances of parameters["mapping"]
        /// ([{"surrogateKey":[..]}]); true when it changed at least one instance.
        /// </summary>
        public bool ExecuteRule(Guid ruleId, Guid entityId, Dictionary<string, string> parameters, ICredential credential, IScopeable scope)
        {
            var rule = EntityActions.Of(entityId).FirstOrDefault(a => a.Id == ruleId)
                       ?? throw new KeyNotFoundException($"Entity {entityId} has no rule {ruleId}.");
            var keys = new List<long>();
            if (scope != null)
            {
                keys.Add(scope.getBaseEntity(true).getSurrogateKey());
            }
            else if (parameters != null && parameters.TryGetValue("mapping", out var mapping) && !string.IsNullOrEmpty(mapping))
            {
                foreach (JObject item in JArray.Parse(mapping).OfType<JObject>())
                {
                    var key = item["surrogateKey"];
                    if (key is JArray many)
                    {
                        keys.AddRange(many.Select(k => (long)k));
                    }
                    else if (key != null)
                    {
                        keys.Add((long)key);
                    }
                }
            }
            if (string.IsNullOrEmpty(rule.SetAttribute))
            {
                return false;
            }
            var changed = 0;
            foreach (var key in keys.Distinct())
            {
                if (Stubs.EntityData.Row(entityId.ToString(), key) == null)
                {
                    continue;
                }
                Stubs.EntityData.Save(entityId.ToString(), new JObject { ["surrogateKey"] = key, [rule.SetAttribute] = rule.Value?.DeepClone() });
                changed++;
            }
            return changed > 0;
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ActionsManagerHelper : IActionsManagerHelper
    {
        public EntityAction GetEntityActionByGuidAction(Guid guidAction)
        {
            return EntityActions.Find(guidAction) ?? throw new KeyNotFoundException($"No entity has the action {guidAction}.");
        }

        public List<EntityAction> GetEntityActionsByEntityGuid(Guid entityGuid)
        {
            return EntityActions.Of(entityGuid);
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class EntityDataManager : IEntityDataManager
    {
        /// <summary>
        /// The bytes of a picture attribute (a base64 string in the row); the etag is a hash of
        /// them, so an unchanged picture keeps its etag. Null when the instance has no picture.
        /// </summary>
        public byte[] GetPictureBySurrogateKey(Guid entity, int surrogateKey, string xpath, int width, int height, ref string etag, long? idScope, string contextXPath)
        {
            var content = FileBytes(entity, surrogateKey, xpath);
            if (content == null)
            {
                return null;
            }
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                etag = BitConverter.ToString(md5.ComputeHash(content)).Replace("-", string.Empty).ToLowerInvariant();
            }
            return content;
        }

        /// <summary>The id of the file that a file attribute of the instance holds ("entity:key:attribute"), or empty.</summary>
        public string GetFilesId(Guid entity, int surrogateKey, string xpath)
        {
            return FileBytes(entity, surrogateKey, xpath) == null ? string.Empty : $"{entity}:{surrogateKey}:{xpath.Split('.').Last()}";
        }

        public IEnumerable<object> GetAdministrableEntities(ICredential credential)
        {
            return Stubs.EntityData.Definitions()
                .Where(e => string.Equals((string)e["kind"], "Parameter", StringComparison.OrdinalIgnoreCase))
                .Select(e => (object)new { id = Guid.Parse((string)e["guid"]), name = (string)e["name"], displayName = (string)e["displayName"] ?? (string)e["name"] })
                .ToList();
        }

        public IEnumerable<object> GetAllStakeHolderEntitiesInfo(ICredential credential)
        {
            return Stubs.EntityData.Definitions()
                .Where(e => string.Equals((string)e["kind"], "Stakeholder", StringComparison.OrdinalIgnoreCase))
                .Select(e => (object)new { id = Guid.Parse((string)e["guid"]), name = (string)e["name"], displayName = (string)e["displayName"] ?? (string)e["name"] })
                .ToList();
        }

        private static byte[] FileBytes(Guid entity, int surrogateKey, string xpath)
        {
            var row = Stubs.EntityData.Row(entity.ToString(), surrogateKey);
            var value = string.IsNullOrEmpty(xpath) ? null : (string)row?[xpath.Split('.').Last()];
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            try
            {
                return Convert.FromBase64String(value);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}

namespace PrireNor.Web.Interfaces.Entities
{
    using System;

    public partial interface IEntityDataManager
    {
        /// <summary>The picture (file bytes) at the xpath of an entity row; etag becomes the content's hash, null when there is none.</summary>
        byte[] GetPictureBySurrogateKey(Guid entity, int surrogateKey, string xpath, int width, int height, ref string etag);
    }

    public partial class EntityDataManager
    {
        public byte[] GetPictureBySurrogateKey(Guid entity, int surrogateKey, string xpath, int width, int height, ref string etag)
        {
            var file = PrireNor.PAL.EntityFiles.Resolve(entity, surrogateKey, xpath);
            if (file?.getData() is sbyte[] data)
            {
                var bytes = new byte[data.Length];
                Buffer.BlockCopy(data, 0, bytes, 0, data.Length);
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    etag = BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", string.Empty);
                }

                return bytes;
            }

            return GetPictureBySurrogateKey(entity, surrogateKey, xpath, width, height, ref etag, null, null);
        }
    }
}

namespace PrireNor.Web.Interfaces.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using PrireNor.Defs;

    public partial interface IActionManager
    {
        /// <summary>Runs the entity action on the instances of the mapping ([{"surrogateKey":[..]}]);
        /// answers {executed, action, entity, rows (the instances after the action)}.</summary>
        object Execute(Guid actionGuid, Guid guidEntity, string mapping, ICredential credential);
    }

    public partial class ActionManager
    {
        public object Execute(Guid actionGuid, Guid guidEntity, string mapping, ICredential credential)
        {
            var executed = ExecuteRule(actionGuid, guidEntity, new Dictionary<string, string> { ["mapping"] = mapping }, credential, null);
            var keys = new List<long>();
            if (!string.IsNullOrEmpty(mapping))
            {
                foreach (JObject item in JArray.Parse(mapping).OfType<JObject>())
                {
                    var key = item["surrogateKey"];
                    if (key is JArray many) keys.AddRange(many.Select(k => (long)k));
                    else if (key != null) keys.Add((long)key);
                }
            }
            var rows = keys.Distinct().Select(k => Stubs.EntityData.Row(guidEntity.ToString(), k)).Where(r => r != null).ToList();
            return new { executed, action = actionGuid, entity = guidEntity, rows };
        }
    }
}
