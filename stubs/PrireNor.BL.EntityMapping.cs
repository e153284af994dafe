// Stand-in for the missing product library PrireNor.BL.EntityMapping: the entity mapper (entity
// definitions by id, and the attribute of a case entity that points to another entity), over the
// seed data's entities.
using System;
using System.Linq;
using PrireNor.BL.Entity.ActionMapping;
using PrireNor.EntityManager;
using Prirenor.Injection.Attributes;

namespace PrireNor.BL.EntityMapping
{
    public partial interface IEntityMapper
    {
        CEntity GetEntity(int idEntity);

        /// <summary>The attribute of caseEntity that points to userEntity; null when there is none.</summary>
        EntityRelated GetAttributeToMap(CEntity caseEntity, CEntity userEntity);

        /// <summary>As GetAttributeToMap; the context (unused by the seed data's mappings) may be null.</summary>
        EntityRelated GetAttributeToMap(CEntity caseEntity, CEntity userEntity, object context);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class EntityMapper : IEntityMapper
    {
        public CEntity GetEntity(int idEntity)
        {
            return CEntityManager.GetEntity(idEntity);
        }

        public EntityRelated GetAttributeToMap(CEntity caseEntity, CEntity userEntity, object context) => GetAttributeToMap(caseEntity, userEntity);

        public EntityRelated GetAttributeToMap(CEntity caseEntity, CEntity userEntity)
        {
            var attribute = caseEntity?.Attributes.FirstOrDefault(a => a.RelatedEntity != null && userEntity != null && a.RelatedEntity.GuidEnt == userEntity.GuidEnt);
            return attribute == null ? null : new EntityRelated { Name = attribute.Name, AttributeType = "Attribute", RelatedEntity = userEntity.GuidEnt };
        }
    }
}
