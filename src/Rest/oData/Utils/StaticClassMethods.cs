/*
 * Exposes the static CEntityManager.GetEntity lookup as a virtual instance method, so it can be
 * resolved through IStaticInterface and overridden.
 */
using Prirenor.Injection.Attributes;
using PrireNor.EntityManager;
using System;

namespace PrivaTo.Rest.oData.Utils
{

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Transient)]
    public class StaticClassMethods : IStaticInterface
    {
        public virtual CEntity GetEntity(Guid entityId)
        {
            return CEntityManager.GetEntity(entityId);
        }
    }
}
