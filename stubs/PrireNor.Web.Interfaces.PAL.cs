// Stand-in for the missing product library PrireNor.Web.Interfaces.PAL: entity-manager utilities over
// the entity metadata and data (ids, sources, types, lookups).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.DA.Defs;
using Prirenor.Injection.Attributes;
using PrireNor.EntityManager;
using PrireNor.EntityManager.Util;
using PrireNor.PAL;

namespace PrireNor.Web.Interfaces.PAL
{
    public partial interface IBACEntityManagerUtilServices
    {
        EDataType GetAttribType(Guid entityGuid, string xpath);

        string GetAttribTypeAsString(Guid entityGuid, string xpath);

        object GetAttribValue(Guid entityGuid, string attributeName, long surrogateKey);

        List<IBaseEntity> GetBaseEntity(PrireNor.Web.Interfaces.Entities.Model.EntityTemplateData templateData);

        List<string> GetBizKeyAttributesNames(Guid entityGuid);

        Guid GetEntityGuid(int idEntity);

        Guid GetEntityGuid(Guid contextEntityGuid, string xpath);

        int GetEntityID(Guid entityGuid);

        long? GetEntityIdByGuid(Guid entityGuid, Guid instanceGuid);

        object GetEntityInstanceIdFromBusinessKeyValue(Guid entityGuid, string businessKey, object value);

        string GetEntityName(Guid entityGuid);

        string GetEntitySource(Guid entityGuid);

        Prirenor.Interfaces.Entities.EntityType GetEntityType(Guid entityGuid);

        Guid GetGuidById(Guid entityGuid, long surrogateKey);

        string GetRelatedEntityDisplayName(Guid entityGuid, string xpath);

        bool HasAttribRelatedEntity(Guid entityGuid, string xpath);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class BACEntityManagerUtilServices : IBACEntityManagerUtilServices
    {
        private static CAttribute Attribute(Guid entityGuid, string xpath)
        {
            return CEntityManager.GetEntity(entityGuid).TryGetEMAttXPath(xpath, out var attribute) ? attribute : null;
        }

        public EDataType GetAttribType(Guid entityGuid, string xpath) => Attribute(entityGuid, xpath)?.Type ?? EDataType.Unknown;

        public string GetAttribTypeAsString(Guid entityGuid, string xpath) => GetAttribType(entityGuid, xpath).ToString();

        public object GetAttribValue(Guid entityGuid, string attributeName, long surrogateKey)
        {
            var token = Stubs.EntityData.Row(entityGuid.ToString(), surrogateKey)?[attributeName];
            return token == null || token.Type == JTokenType.Null ? null : ((JValue)token).Value;
        }

        /// <summary>The rows the template data names (its entity and surrogate key).</summary>
        public List<IBaseEntity> GetBaseEntity(PrireNor.Web.Interfaces.Entities.Model.EntityTemplateData templateData)
        {
            var result = new List<IBaseEntity>();
            if (templateData?.GuidEntity != null && Stubs.EntityData.Row(templateData.GuidEntity, templateData.SurrogateKey) != null)
            {
                result.Add(new BaseEntity(Guid.Parse(templateData.GuidEntity), templateData.SurrogateKey));
            }

            return result;
        }

        public List<string> GetBizKeyAttributesNames(Guid entityGuid) =>
            CEntityManager.GetEntity(entityGuid).Attributes.Where(a => a.BusinessKey).Select(a => a.Name).ToList();

        public Guid GetEntityGuid(int idEntity) => CEntityManager.GetEntity(idEntity).GuidEnt;

        /// <summary>The entity an xpath of the context entity leads to (the related entity of its last attribute).</summary>
        public Guid GetEntityGuid(Guid contextEntityGuid, string xpath) => Attribute(contextEntityGuid, xpath)?.RelatedEntity?.GuidEnt ?? Guid.Empty;

        public int GetEntityID(Guid entityGuid) => CEntityManager.GetEntity(entityGuid).Id;

        public long? GetEntityIdByGuid(Guid entityGuid, Guid instanceGuid)
        {
            var key = PrirenorIdUtil.GetIdByGuid(entityGuid, instanceGuid);
            return key < 0 ? null : key;
        }

        /// <summary>The surrogate key of the row whose business key has that value; null when none has.</summary>
        public object GetEntityInstanceIdFromBusinessKeyValue(Guid entityGuid, string businessKey, object value)
        {
            var text = value?.ToString();
            var row = (Stubs.EntityData.Rows(entityGuid.ToString()) ?? new List<JObject>())
                .FirstOrDefault(r => string.Equals(r[businessKey]?.ToString(), text, StringComparison.OrdinalIgnoreCase));
            return row == null ? null : (object)(long)row["surrogateKey"];
        }

        public string GetEntityName(Guid entityGuid) => CEntityManager.GetEntity(entityGuid).Name;

        /// <summary>The entity's source (its table name, which is its name).</summary>
        public string GetEntitySource(Guid entityGuid) => CEntityManager.GetEntity(entityGuid).Name;

        public Prirenor.Interfaces.Entities.EntityType GetEntityType(Guid entityGuid) => CEntityManager.GetEntity(entityGuid).Type;

        public Guid GetGuidById(Guid entityGuid, long surrogateKey) => PrirenorIdUtil.GetGuidById(entityGuid, surrogateKey);

        /// <summary>The display attribute of the entity an xpath leads to; null when the xpath is not a relation.</summary>
        public string GetRelatedEntityDisplayName(Guid entityGuid, string xpath) => Attribute(entityGuid, xpath)?.RelatedEntity?.DisplayAttrib?.Name;

        public bool HasAttribRelatedEntity(Guid entityGuid, string xpath) => Attribute(entityGuid, xpath)?.RelatedEntity != null;
    }
}
