// Stand-in for the missing product library PrireNor.Web.Services.Rest.EntityHandler.Facade: the entity
// handler over the seed entities (Stubs.EntityData): the entity list, brief instances, the id of an
// instance by its business keys, the mapping of cascading actions and instance pictures.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Services.Rest.EntityHandler.Model.ValueObject;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.EntityHandler.Facade
{
    public partial interface IEntityHandlerFacade
    {
        object GetEntityId(string entityName, string businessKeys);
        object ListEntities(ICredential credential);
        object EntityInstances(ICredential credential, Guid guidEntity, bool filterInstancesDisabled);
        object EntityInstances(ICredential credential, Guid guidEntity, Guid guidAttribute, string displayAttribFilter, bool allData);
        bool MigratedEntity(Guid guidEntity);
        object GetMappedActions(ICredential credential, Guid guidEntity, AccumulatedContext accumulatedContext, string xpathContext, Guid idCollection, string collectionType);
        object GetCaseImage(string entityParams);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class EntityHandlerFacade : IEntityHandlerFacade
    {
        private static JObject Require(string nameOrGuid)
        {
            return Stubs.EntityData.Definition(nameOrGuid) ?? throw new KeyNotFoundException($"Entity {nameOrGuid} does not exist.");
        }

        private static string BriefAttribute(JObject entity)
        {
            var attributes = (entity["attributes"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            return (string)(attributes.FirstOrDefault(a => (bool?)a["businessKey"] == true) ?? attributes.FirstOrDefault())?["name"];
        }

        /// <summary>{"surrogateKey": n, "guidEntity": g} of the instance whose business keys match ({"attribute":"value"}).</summary>
        public object GetEntityId(string entityName, string businessKeys)
        {
            var entity = Require(entityName);
            var keys = JObject.Parse(string.IsNullOrWhiteSpace(businessKeys) ? "{}" : businessKeys);
            if (!keys.HasValues)
            {
                throw new ArgumentException("No business keys were given.");
            }
            var row = Stubs.EntityData.Rows(entityName).FirstOrDefault(r => keys.Properties().All(k =>
                string.Equals(r[k.Name]?.ToString(), k.Value.ToString(), StringComparison.OrdinalIgnoreCase)));
            return new { guidEntity = Guid.Parse((string)entity["guid"]), surrogateKey = (long?)row?["surrogateKey"] };
        }

        public object ListEntities(ICredential credential)
        {
            return Stubs.EntityData.Definitions().Select(e => new
            {
                guid = Guid.Parse((string)e["guid"]),
                name = (string)e["name"],
                displayName = (string)e["displayName"] ?? (string)e["name"],
                kind = (string)e["kind"],
                attributes = (e["attributes"] as JArray ?? new JArray()).Select(a => (string)a["name"]).ToList()
            }).ToList();
        }

        public object EntityInstances(ICredential credential, Guid guidEntity, bool filterInstancesDisabled)
        {
            var entity = Require(guidEntity.ToString());
            var brief = BriefAttribute(entity);
            return Stubs.EntityData.Rows(guidEntity.ToString())
                .Where(r => !filterInstancesDisabled || (bool?)r["disabled"] != true)
                .Select(r => new { id = (long)r["surrogateKey"], value = r[brief]?.ToString() })
                .ToList();
        }

        public object EntityInstances(ICredential credential, Guid guidEntity, Guid guidAttribute, string displayAttribFilter, bool allData)
        {
            var entity = Require(guidEntity.ToString());
            var attributes = (entity["attributes"] as JArray ?? new JArray()).OfType<JObject>().Select(a => (string)a["name"]).ToList();
            var attribute = attributes.FirstOrDefault(a => Prirenor.Metadata.Entities.Entity.DerivedGuid(guidEntity, "attribute:" + a) == guidAttribute)
                            ?? throw new KeyNotFoundException($"Entity {guidEntity} has no attribute {guidAttribute}.");
            return Stubs.EntityData.Rows(guidEntity.ToString())
                .Where(r => string.IsNullOrEmpty(displayAttribFilter) || (r[attribute]?.ToString() ?? string.Empty).IndexOf(displayAttribFilter, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(r => allData
                    ? (object)new { id = (long)r["surrogateKey"], value = r[attribute]?.ToString(), data = r.ToObject<Dictionary<string, object>>() }
                    : new { id = (long)r["surrogateKey"], value = r[attribute]?.ToString() })
                .ToList();
        }

        /// <summary>Whether the entity's data lives in the current model (every seed entity does).</summary>
        public bool MigratedEntity(Guid guidEntity)
        {
            Require(guidEntity.ToString());
            return true;
        }

        /// <summary>The entity's actions, each with the mapping of the accumulated context (xpath -> surrogate key).</summary>
        public object GetMappedActions(ICredential credential, Guid guidEntity, AccumulatedContext accumulatedContext, string xpathContext, Guid idCollection, string collectionType)
        {
            var entity = Require(guidEntity.ToString());
            var context = accumulatedContext ?? new AccumulatedContext();
            var mapping = context.Select(c => new { xpath = string.IsNullOrEmpty(c.Xpath) ? xpathContext : c.Xpath, guidEntity = c.GuidEntity, surrogateKey = c.SurrogateKey }).ToList();
            return EntityActions.Of(guidEntity).Select(a => new
            {
                guidAction = a.Id,
                displayName = a.DisplayName,
                type = a.Action.Type.ToString(),
                entity = (string)entity["name"],
                xpathContext,
                collection = idCollection == Guid.Empty ? (Guid?)null : idCollection,
                collectionType,
                mapping
            }).ToList();
        }

        /// <summary>For [{"guidEntity","surrogateKey","xpath"}]: each instance's picture (base64) or null.</summary>
        public object GetCaseImage(string entityParams)
        {
            var items = JArray.Parse(string.IsNullOrWhiteSpace(entityParams) ? "[]" : entityParams).OfType<JObject>();
            var data = new EntityDataManager();
            return items.Select(i =>
            {
                var entity = Guid.Parse((string)(i["guidEntity"] ?? i["entity"]));
                var key = (int)(i["surrogateKey"] ?? 0);
                var xpath = (string)i["xpath"];
                var etag = string.Empty;
                var bytes = data.GetPictureBySurrogateKey(entity, key, xpath, 120, 120, ref etag, null, null);
                return new { guidEntity = entity, surrogateKey = key, xpath, image = bytes == null ? null : Convert.ToBase64String(bytes) };
            }).ToList();
        }
    }
}

namespace PrireNor.Web.Services.Rest.EntityHandler.Facade
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using PrireNor.Defs;
    using PrireNor.Web.Services.Rest.Base.ValueObject;
    using PrireNor.Web.Services.Rest.EntityHandler.Model.ValueObject;

    public partial interface IEntityHandlerFacade
    {
        /// <summary>A page of the rows of a parameter entity (by id), filtered and ordered, with its column headers.</summary>
        EntityMetadata EntityInstances(ICredential credential, int idEntity, PaginationInfo paginationInfo, string orderType, string orderField, List<Filter> filters);
    }

    public partial class EntityHandlerFacade
    {
        public EntityMetadata EntityInstances(ICredential credential, int idEntity, PaginationInfo paginationInfo, string orderType, string orderField, List<Filter> filters)
        {
            var entity = PrireNor.EntityManager.CEntityManager.GetEntity(idEntity);
            IEnumerable<JObject> rows = Stubs.EntityData.Rows(entity.GuidEnt.ToString());
            foreach (var filter in filters ?? new List<Filter>())
            {
                if (string.IsNullOrEmpty(filter.Field) || filter.Value == null) continue;
                var field = filter.Field;
                var value = Convert.ToString(filter.Value, System.Globalization.CultureInfo.InvariantCulture);
                rows = rows.Where(r => string.Equals(r.Properties().FirstOrDefault(p => string.Equals(p.Name, field, StringComparison.OrdinalIgnoreCase))?.Value?.ToString(), value, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrEmpty(orderField))
            {
                rows = string.Equals(orderType, "DESC", StringComparison.OrdinalIgnoreCase) ? rows.OrderByDescending(r => r[orderField]?.ToString()) : rows.OrderBy(r => r[orderField]?.ToString());
            }

            var list = rows.ToList();
            var page = paginationInfo ?? new PaginationInfo();
            var size = page.PageSize > 0 ? page.PageSize : Math.Max(list.Count, 1);
            var current = page.ActualPage > 0 ? page.ActualPage : 1;
            return new EntityMetadata
            {
                EntityDataList = list.Skip((current - 1) * size).Take(size).Select(r => r.ToObject<Dictionary<string, object>>()).ToList(),
                EntityHeaderList = entity.Attributes.Select(a => new EntityHeader
                {
                    DisplayName = a.DisplayName,
                    FieldValue = a.Name,
                    DataType = a.Type.ToString(),
                    AttributeType = a.RelatedEntity != null ? "Relation" : "Attribute",
                    RelatedEntity = a.RelatedEntity?.GuidEnt,
                    GuidAttribute = a.GuidAttrib,
                    MasterEntity = entity.GuidEnt
                }).ToList(),
                PagInfo = new PaginationInfo(current, size, list.Count)
            };
        }
    }
}
