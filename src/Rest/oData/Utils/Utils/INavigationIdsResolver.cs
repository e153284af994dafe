using PrireNor.EntityManager;
using Prirenor.Interfaces.Templates.Model;
using System;
using System.Collections.Generic;

namespace PrivaTo.Rest.oData.Utils.Utils
{
    /// <summary>
    /// Resolves entities and entity Guids from navigation ids, relation ids and xpaths. Every
    /// member returns a CEntity or a Guid rather than a path, so callers get the target entity
    /// itself or an identifier for it. GenerateGuidFromXPath is the only member that builds a Guid
    /// from a string path, so that path must be in the form the other members expect.
    /// </summary>
    public interface INavigationIdsResolver
    {
        /// <summary>
        /// Get the entity that is belongs to the objectId is correct.
        /// Extract from the objectId the last serializedObject on it to get this.
        /// </summary>
        /// <param name="objectId">
        /// The object unique serializedObject.  
        /// This serializedObject is genereated when a navigation id is set.
        /// </param>
        /// <returns></returns>
        CEntity GetBelongingEntity(Guid objectId);

        /// <summary>
        /// To be used for collection attributes.
        /// Returns the target entity guid of the left entity
        /// </summary>
        /// <param name="relationId">The relationId is used for retrieve the metadata to build the xpath</param>
        /// <param name="leftEntity">Left entity needed for retrieve virtual attributes</param>
        /// <param name="templateXPathsSourceEntity">The template xpaths sources entity</param>
        /// <returns></returns>
        Guid GetTargetEntityGuid(Guid relationId, CEntity leftEntity, ProcessEntityTemplateXPath templateXPathsSourceEntity);

        /// <summary>
        /// Get the entity find by TargetEntityId based on adId or entityPK of the object in the navigationId list
        /// </summary>
        /// <param name="initEntityGuid">Begin entity</param>
        /// <param name="navigationId">List of adId or entityPK of objects</param>
        /// <returns></returns>
        Guid GetTargetEntityFromPointingObjectId(Guid initEntityGuid, List<Guid> navigationId);

        /// <summary>
        /// Create a guid from xpath
        /// </summary>
        /// <param name="xpath">Path</param>
        /// <returns></returns>
        Guid GenerateGuidFromXPath(string xpath);
    }
}
