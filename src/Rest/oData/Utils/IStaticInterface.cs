using PrireNor.EntityManager;
using System;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IStaticInterface
    {
        /// <summary>
        /// The single member, resolving a CEntity from its Guid.
        /// </summary>
        CEntity GetEntity(Guid entityId);
    }
}
