// Stand-in for the missing product library PrireNor.Web.Interfaces.Entities: the entity action
// manager (the actions of an entity instance; rules that change instances), the actions helper and
// the entity data manager, over the seed entities (Stubs.EntityData). A rule is an entity action
// with "setAttribute"/"value": running it sets that attribute on the instance(s) it runs on. Also the
// stakeholder context (which of a user's collections, searches and shortcuts are his) and the
// navigation from an instance to a collection or relation (Stubs.PersonalItems).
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

        List<PrireNor.Web.Interfaces.Entities.Model.EntityActionVO> GetEntityActionsByEntityGuid(Guid entityGuid);
    }

    public partial interface IEntityDataManager
    {
        byte[] GetPictureBySurrogateKey(Guid entity, int surrogateKey, string xpath, int width, int height, ref string etag, long? idScope, string contextXPath);

        string GetFilesId(Guid entity, int surrogateKey, string xpath);

        List<PrireNor.Web.Services.Rest.Base.ValueObject.EntityInfoVo> GetAdministrableEntities(ICredential credential);

        List<PrireNor.Web.Services.Rest.Base.ValueObject.EntityInfoVo> GetAllStakeHolderEntitiesInfo(ICredential credential);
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

        public List<PrireNor.Web.Interfaces.Entities.Model.EntityActionVO> GetEntityActionsByEntityGuid(Guid entityGuid)
        {
            return EntityActions.Of(entityGuid).Select(a => new PrireNor.Web.Interfaces.Entities.Model.EntityActionVO { EntityActionBase = a, ActionType = a.Action.Type }).ToList();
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

        public List<PrireNor.Web.Services.Rest.Base.ValueObject.EntityInfoVo> GetAdministrableEntities(ICredential credential)
        {
            return Stubs.EntityData.Definitions()
                .Where(e => string.Equals((string)e["kind"], "Parameter", StringComparison.OrdinalIgnoreCase))
                .Select(PrireNor.Web.Services.Rest.Base.ValueObject.EntityInfoVo.FromSeed)
                .ToList();
        }

        public List<PrireNor.Web.Services.Rest.Base.ValueObject.EntityInfoVo> GetAllStakeHolderEntitiesInfo(ICredential credential)
        {
            return Stubs.EntityData.Definitions()
                .Where(e => string.Equals((string)e["kind"], "Stakeholder", StringComparison.OrdinalIgnoreCase))
                .Select(PrireNor.Web.Services.Rest.Base.ValueObject.EntityInfoVo.FromSeed)
                .ToList();
        }

        private static byte[] FileBytes(Guid entity, int surrogateKey, string xpath)
        {
            var row = Stubs.EntityData.Row(entity.ToString(), surrogateKey);
            var value = string.IsNullOrEmpty(xpath) ? null : (string)row?[xpath.Split('.').Last()];
            if (string.IsNullOrEmpty(value))
            {
                // A file attribute keeps its uploads apart from the row (seed key "entityFiles").
                var data = row == null ? null : PrireNor.PAL.EntityFiles.Resolve(entity, surrogateKey, xpath)?.getData();
                return data == null ? null : Array.ConvertAll(data, b => unchecked((byte)b));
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

namespace PrireNor.Web.Interfaces.Entities
{
    /// <summary>Entity helpers: entity data read by xpaths.</summary>
    public partial interface IEntityHelper
    {
    }

    [Prirenor.Injection.Attributes.DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Singleton)]
    public partial class EntityHelper : IEntityHelper
    {
    }

    /// <summary>The context (stuff) of a stakeholder.</summary>
    public partial interface IStakeholderContext
    {
    }

    [Prirenor.Injection.Attributes.DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Singleton)]
    public partial class StakeholderContext : IStakeholderContext
    {
    }

    // IEntityMDFacade (and EntityMDFacade) live in PrireNor.EntityManager.EntityFacade: SitesController
    // imports only that namespace, RubikServices both.

    /// <summary>Navigation through entity data (relations between instances).</summary>
    public partial interface IEntityDataNavigation
    {
    }

    [Prirenor.Injection.Attributes.DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Singleton)]
    public partial class EntityDataNavigation : IEntityDataNavigation
    {
    }
}

namespace PrireNor.Web.Interfaces.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.Defs;
    using PrireNor.Web.Interfaces.Entities.Model;
    using PrireNor.Web.Interfaces.Facts.Model;
    using Prirenor.Catalog;
    using Prirenor.Metadata.Entities.Actions;
    using Prirenor.Metadata.Entities.Searches;
    using Prirenor.Metadata.Entities.Shortcuts;
    using Prirenor.Web.Interfaces.Collections;

    public partial interface IStakeholderContext
    {
        /// <summary>
        /// The items of that kind of object that are in the user's context: a collection (Entity /
        /// CollectionEntity: entity collections; N_Nvirtual: virtual ones of one receiver; N_Nvirtualmr: virtual
        /// ones of several; VirtualCollection: any virtual one) when it names no stakeholder or one the user is
        /// an enabled member of; a search (Search, MySearch) or a shortcut (Shortcut, ProcessShortcut) always.
        /// Items of another kind are left out.
        /// </summary>
        IEnumerable<T> GetContextByStakeholder<T>(ICredential credential, IEnumerable<T> items, Objects objectType);
    }

    public partial class StakeholderContext
    {
        public IEnumerable<T> GetContextByStakeholder<T>(ICredential credential, IEnumerable<T> items, Objects objectType)
        {
            var enabled = Stubs.PersonalItems.StakeholdersOf(credential.UserId, true);
            return (items ?? Enumerable.Empty<T>()).Where(item => IsOfKind(item, objectType) && InContext(item, enabled)).ToList();
        }

        private static bool IsOfKind(object item, Objects objectType)
        {
            switch (item)
            {
                case EntityFact fact:
                    switch (objectType)
                    {
                        case Objects.Entity:
                        case Objects.CollectionEntity: return fact.CollectionType == CollectionType.Entity;
                        case Objects.N_Nvirtual: return fact.CollectionType == CollectionType.Virtual && !fact.MultiReceivers;
                        case Objects.N_Nvirtualmr: return fact.CollectionType == CollectionType.Virtual && fact.MultiReceivers;
                        case Objects.VirtualCollection: return fact.CollectionType == CollectionType.Virtual;
                        default: return false;
                    }
                case MySearch _:
                    return objectType == Objects.Search || objectType == Objects.MySearch;
                case ProcessShortcut _:
                    return objectType == Objects.Shortcut || objectType == Objects.ProcessShortcut;
                default:
                    return false;
            }
        }

        private static bool InContext(object item, List<int> enabledStakeholders)
        {
            if (item is EntityFact fact)
            {
                var collection = Stubs.PersonalItems.FindCollection(fact.GuidCollection);
                return collection != null && (!collection.Stakeholder.HasValue || enabledStakeholders.Contains(collection.Stakeholder.Value));
            }
            return true;
        }
    }

    public partial interface IEntityDataNavigation
    {
        /// <summary>
        /// A page of the data reached from the instance (EntityGuid, SurrogateKey) by Xpath: the rows of the
        /// collection of that name (or CollectionId) of the entity, or the instance a relation attribute points
        /// to; filtered by Filters (and the collection's default filter when DefaultFilterApplied).
        /// </summary>
        CollectionsDataFiltered GetEntityPolimorphicDataByTemplate(ParameterDataCollectionsVO parameters);

        /// <summary>The filters of that data: each attribute's values among the rows, with their counts.</summary>
        List<CollectionFilterVO> GetFilters(ParameterDataCollectionsVO parameters);
    }

    public partial class EntityDataNavigation
    {
        public CollectionsDataFiltered GetEntityPolimorphicDataByTemplate(ParameterDataCollectionsVO parameters)
        {
            var rows = Navigate(parameters, out _);
            var filters = Stubs.PersonalItems.ReadFilters(parameters.Filters);
            return Stubs.PersonalItems.Page(rows.Where(r => filters.All(f => f.Holds(r))), parameters.ActualPage, parameters.PageSize);
        }

        public List<CollectionFilterVO> GetFilters(ParameterDataCollectionsVO parameters)
        {
            var rows = Navigate(parameters, out var entity);
            var filters = Stubs.PersonalItems.ReadFilters(parameters.Filters);
            return Stubs.PersonalItems.FiltersOf(entity, rows.Where(r => filters.All(f => f.Holds(r))).ToList(), filters);
        }

        private static List<Newtonsoft.Json.Linq.JObject> Navigate(ParameterDataCollectionsVO parameters, out Guid reachedEntity)
        {
            var collection = parameters.CollectionId.HasValue && parameters.CollectionId.Value != Guid.Empty
                ? Stubs.PersonalItems.GetCollection(parameters.CollectionId.Value)
                : Stubs.PersonalItems.Collections().FirstOrDefault(c => c.LeftEntity == parameters.EntityGuid
                                                                        && string.Equals(c.Name, parameters.Xpath, StringComparison.OrdinalIgnoreCase));
            if (collection != null)
            {
                if (parameters.Credential != null && !Stubs.PersonalItems.Sees(collection, parameters.Credential.UserId, true))
                {
                    throw new UnauthorizedAccessException("The collection " + collection.Guid + " is not in the user's context.");
                }
                reachedEntity = collection.RightEntity;
                return Stubs.PersonalItems.CollectionRows(collection, parameters.SurrogateKey, parameters.DefaultFilterApplied);
            }

            var definition = Stubs.EntityData.Definition(parameters.EntityGuid.ToString())
                             ?? throw new KeyNotFoundException("The entity " + parameters.EntityGuid + " does not exist.");
            var attribute = (definition["attributes"] as Newtonsoft.Json.Linq.JArray ?? new Newtonsoft.Json.Linq.JArray())
                .OfType<Newtonsoft.Json.Linq.JObject>()
                .FirstOrDefault(a => string.Equals((string)a["name"], (parameters.Xpath ?? string.Empty).Split('.', '/').Last(), StringComparison.OrdinalIgnoreCase));
            var related = attribute == null ? null : Stubs.EntityData.Definition((string)attribute["relatedEntity"] ?? string.Empty);
            if (related == null)
            {
                throw new KeyNotFoundException("The entity " + (string)definition["name"] + " has no collection or relation " + parameters.Xpath + ".");
            }
            var instance = Stubs.EntityData.Row(parameters.EntityGuid.ToString(), parameters.SurrogateKey)
                           ?? throw new KeyNotFoundException("The entity " + (string)definition["name"] + " has no instance " + parameters.SurrogateKey + ".");
            reachedEntity = Guid.Parse((string)related["guid"]);
            var key = instance[(string)attribute["name"]];
            return Stubs.EntityData.Rows(reachedEntity.ToString()).Where(r => Stubs.PersonalItems.Compare(r["surrogateKey"], key) == 0).ToList();
        }
    }

    public partial interface IActionManager
    {
        /// <summary>
        /// The action of a collection (seed "process": starts that process; "action": that entity action) for
        /// one of its rows (surrogateKey of the right entity); null when the collection is not of that entity,
        /// is not in the user's context, has no action, or has no such row.
        /// </summary>
        EntityAction GetCollectionAction(Guid entityGuid, Guid collectionGuid, ICredential credential, long surrogateKey);
    }

    public partial class ActionManager
    {
        public EntityAction GetCollectionAction(Guid entityGuid, Guid collectionGuid, ICredential credential, long surrogateKey)
        {
            var collection = Stubs.PersonalItems.GetCollection(collectionGuid);
            if (collection.LeftEntity != entityGuid || Stubs.EntityData.Row(collection.RightEntity.ToString(), surrogateKey) == null
                || (credential != null && !Stubs.PersonalItems.Sees(collection, credential.UserId, true)))
            {
                return null;
            }
            if (collection.Process.HasValue)
            {
                var process = Stubs.ProcessEngine.GetProcess(collection.Process.Value);
                return new EntityAction
                {
                    Id = Stubs.ProcessEngine.StableGuid("collectionAction", collection.Order),
                    EntityGuid = collection.RightEntity,
                    CatalogName = "New" + process.Name,
                    DisplayName = process.DisplayName,
                    Description = "Starts a " + process.DisplayName + " case",
                    Action = new EntityActionDefinition { Type = EnumEntityActionType.Process, Reference = process.Guid }
                };
            }
            return collection.Action.HasValue ? EntityActions.Find(collection.Action.Value) : null;
        }
    }
}

namespace Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>The stakeholders of the seed data ("stakeholders": id, name, entity, users); a stakeholder is known by its entity's guid.</summary>
    public static partial class Stakeholders
    {
        public static List<JObject> All() => SeedData.Array("stakeholders").OfType<JObject>().ToList();

        public static Guid GuidOf(JObject stakeholder) => Guid.Parse((string)stakeholder["entity"]);

        public static JObject Find(Guid stakeholder) => All().FirstOrDefault(s => GuidOf(s) == stakeholder);

        public static List<int> Users(Guid stakeholder) => (Find(stakeholder)?["users"] as JArray ?? new JArray()).Select(u => (int)u).ToList();
    }
}

namespace PrireNor.Web.Interfaces.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.Defs;
    using PrireNor.EntityManager;
    using PrireNor.EntityManager.Util;
    using Prirenor.Metadata.Entities.Contexts;

    public partial interface IEntityHelper
    {
        Guid GetEntityGuidFromId(int idEntity);

        /// <summary>The value of an attribute of the row of the entity that a case points to (its surrogate key).</summary>
        object GetEntityInstanceAttibValue(int idEntity, long idCase, string attributeName);

        Guid GetGuidById(Guid entityGuid, long surrogateKey);

        long? GetIdByGuid(Guid entityGuid, Guid instanceGuid);
    }

    public partial class EntityHelper
    {
        public Guid GetEntityGuidFromId(int idEntity) => CEntityManager.GetEntity(idEntity).GuidEnt;

        public object GetEntityInstanceAttibValue(int idEntity, long idCase, string attributeName)
        {
            var record = Stubs.ProcessEngine.FindCase((int)idCase) ?? throw new KeyNotFoundException("The case " + idCase + " does not exist");
            var entity = CEntityManager.GetEntity(idEntity);
            if (string.IsNullOrEmpty(attributeName) || string.Equals(attributeName, entity.SurrogateKey, StringComparison.OrdinalIgnoreCase))
            {
                return (long)record.SurrogateKey;
            }

            // The application entity's attribute related to the case's process entity holds the case's row.
            var process = Stubs.ProcessEngine.FindProcess(record.ProcessId);
            if (entity.Attributes.Any(a => string.Equals(a.Name, attributeName, StringComparison.OrdinalIgnoreCase) && a.RelatedEntity != null && a.RelatedEntity.GuidEnt == process?.EntityGuid))
            {
                return (long)record.SurrogateKey;
            }

            var token = Stubs.EntityData.Row(entity.GuidEnt.ToString(), record.SurrogateKey)?[attributeName];
            return token == null || token.Type == Newtonsoft.Json.Linq.JTokenType.Null ? null : ((Newtonsoft.Json.Linq.JValue)token).Value;
        }

        public Guid GetGuidById(Guid entityGuid, long surrogateKey) => PrirenorIdUtil.GetGuidById(entityGuid, surrogateKey);

        /// <summary>The surrogate key of the instance; -1 when the entity has no such instance.</summary>
        public long? GetIdByGuid(Guid entityGuid, Guid instanceGuid) => PrirenorIdUtil.GetIdByGuid(entityGuid, instanceGuid);
    }

    public partial interface IStakeholderContext
    {
        /// <summary>The contexts of the stakeholders the user belongs to.</summary>
        IEnumerable<Context> GetUserContexts(ICredential credential);
    }

    public partial class StakeholderContext
    {
        public IEnumerable<Context> GetUserContexts(ICredential credential)
        {
            return Stubs.Stakeholders.All()
                .Where(s => credential == null || Stubs.Stakeholders.Users(Stubs.Stakeholders.GuidOf(s)).Contains(credential.UserId))
                .SelectMany(s => Context.Of(Stubs.Stakeholders.GuidOf(s)))
                .ToList();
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
    using PrireNor.Web.Interfaces.Entities.Model;
    using PrireNor.Web.Interfaces.Facts.Model;
    using PrireNor.Web.Interfaces.Forms.Model;
    using PrireNor.Web.Services.Rest.Base.ValueObject;
    using Prirenor.Metadata.Entities.Actions;

    public partial interface IActionManager
    {
        /// <summary>Every action of the entity (no visibility expression is evaluated).</summary>
        IEnumerable<EntityAction> GetAvailableActionsNotFilteredByExpression(Guid entityId, ICredential credential);
    }

    public partial class ActionManager
    {
        public IEnumerable<EntityAction> GetAvailableActionsNotFilteredByExpression(Guid entityId, ICredential credential) => EntityActions.Of(entityId);
    }

    public partial interface IEntityDataManager
    {
        /// <summary>A page of the entity's rows that pass the filters, ordered by the order parameter.</summary>
        CollectionsDataFiltered GetDataCollection(ParameterDataCollectionsVO parameters, ParameterVo order, List<Filter> filters, Guid entity, int page, int pageSize);

        /// <summary>A page built from rows already read (values by column).</summary>
        CollectionsDataFiltered GetdataCollection(List<Dictionary<string, object>> rows, List<EntityTemplateData> templateData, List<HeaderAttribute> headers, int page, int pageSize, int totalRecords);
    }

    public partial class EntityDataManager
    {
        public CollectionsDataFiltered GetDataCollection(ParameterDataCollectionsVO parameters, ParameterVo order, List<Filter> filters, Guid entity, int page, int pageSize)
        {
            IEnumerable<JObject> rows = Stubs.EntityData.Rows(entity.ToString()) ?? throw new KeyNotFoundException("The entity " + entity + " does not exist");
            foreach (var filter in filters ?? new List<Filter>())
            {
                if (string.IsNullOrEmpty(filter.Field) || filter.Value == null)
                {
                    continue;
                }

                var field = filter.Field;
                var value = Convert.ToString(filter.Value, System.Globalization.CultureInfo.InvariantCulture);
                rows = rows.Where(r => string.Equals(r.Properties().FirstOrDefault(p => string.Equals(p.Name, field, StringComparison.OrdinalIgnoreCase))?.Value?.ToString(), value, StringComparison.OrdinalIgnoreCase));
            }

            if (order != null && !string.IsNullOrEmpty(order.Xpath))
            {
                var name = order.Xpath.Split('.').Last();
                rows = order.OrderType == OrderDirection.Desc ? rows.OrderByDescending(r => r[name]?.ToString()) : rows.OrderBy(r => r[name]?.ToString());
            }

            var list = rows.ToList();
            var size = pageSize > 0 ? pageSize : Math.Max(list.Count, 1);
            var current = page > 0 ? page : 1;
            return new CollectionsDataFiltered
            {
                Page = current,
                PageSize = size,
                TotalRecords = list.Count,
                Rows = list.Skip((current - 1) * size).Take(size).Select(r => r.ToObject<Dictionary<string, object>>()).ToList()
            };
        }

        public CollectionsDataFiltered GetdataCollection(List<Dictionary<string, object>> rows, List<EntityTemplateData> templateData, List<HeaderAttribute> headers, int page, int pageSize, int totalRecords)
        {
            return new CollectionsDataFiltered
            {
                Page = page,
                PageSize = pageSize,
                TotalRecords = totalRecords,
                Rows = rows ?? new List<Dictionary<string, object>>()
            };
        }
    }
}
