namespace PrivaTo.Rest.oData.Utils.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    using Prirenor.Injection.Attributes;
    using Prirenor.Interfaces.Templates.Model;
    using Prirenor.Metadata.Entities;

    using PrireNor.BL.EntityTemplates;
    using PrireNor.EntityManager;
    using PrireNor.PAL.Util;

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class NavigationIdsResolver : INavigationIdsResolver
    {

        private readonly ITemplates _templates;

        private readonly IEntitiesService _entitiesService;

        public NavigationIdsResolver(ITemplates templates, IEntitiesService entitiesService)
        {
            _templates = templates;
            _entitiesService = entitiesService;
        }

        /// <summary>
        /// Get the real target entity (according the navigation xpath) from the pointing object (xpath property or parent entity)
        /// e.g. Maintenance.Equipment => Equipment entity (if "Maintenance" is the pointing object)
        /// </summary>
        public Guid GetTargetEntityFromPointingObjectId(Guid objectId)
        {
            var selectedEntity = GetBelongingEntity(objectId); // Obtains Entity from xpath property or parentId (belonging entity)
            var templateXPathsSourceEntity = _templates.GetProcessEntityOdataTemplateXPaths(selectedEntity.GuidEnt, false);
            return GetTargetEntityGuid(objectId, selectedEntity, templateXPathsSourceEntity);
        }

        /// <summary>
        /// Resolves the target entities from pointing objects ids (property id and entity id)
        /// Get the real target entity (according the initial entity and the navigation xpath) from the pointing object (xpath property or parent entity)
        /// </summary>
        public Guid GetTargetEntityFromPointingObjectId(Guid initEntityGuid, List<Guid> initEncodedXPaths)
        {
            var selectedEntity = CEntityManager.GetEntity(initEntityGuid);
            // Each encoded xpath is resolved from the entity reached by the previous one, so the
            // list order is the navigation order. An empty list returns initEntityGuid unchanged.
            foreach (var encodedXPath in initEncodedXPaths)
            {
                var templateXPathsSourceEntity = _templates.GetProcessEntityOdataTemplateXPaths(initEntityGuid, false);
                initEntityGuid = GetTargetEntityGuid(encodedXPath, selectedEntity, templateXPathsSourceEntity);
                selectedEntity = CEntityManager.GetEntity(initEntityGuid);
            }
            return initEntityGuid;
        }

        /// <summary>
        /// Gets the belonging entity.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <returns></returns>
        public CEntity GetBelongingEntity(Guid objectId)
        {
            // The id is tried first as an attribute, then as a fact, and the entity owning either
            // is returned; otherwise the id is taken as an entity id.
            var attDao = _entitiesService.GetAttribMetadata(objectId);
            if (attDao != null)
                return CEntityManager.GetEntity((Guid)attDao.ParentId);

            var factDao = _entitiesService.GetFactMetadata(objectId);
            if (factDao != null)
                return CEntityManager.GetEntity((Guid)factDao.ParentId);

            return CEntityManager.GetEntity(objectId);
        }

        public Guid GetTargetEntityGuid(Guid encodedXPath, CEntity leftEntity, ProcessEntityTemplateXPath templateXPathsSourceEntity)
        {
            // An id equal to the left entity's own Guid points at that entity, so no xpath lookup
            // is needed.
            if (leftEntity.GuidEnt == encodedXPath)
                return encodedXPath;

            // Fast path: compare the encoded id against the hash of every template xpath of the
            // source entity.
            var xpathFind = templateXPathsSourceEntity.TemplateXPaths.FirstOrDefault(tx => GenerateGuidFromXPath(tx.XPath) == encodedXPath)?.XPath; // First is the optimistic way, try to find xpath directly

            if (xpathFind is null)
            {
                // Fallback: for each FactRelation xpath, match the id against the Guid of the
                // attribute or fact named by its first segment, e.g. "Maintenance" in
                // "Maintenance.Equipment".
                foreach (var templateXPath in templateXPathsSourceEntity.TemplateXPaths)
                {
                    string firstXPathElement = templateXPath.XPath.Contains(".") ? templateXPath.XPath.Substring(0, templateXPath.XPath.IndexOf(".")) : templateXPath.XPath;
                    if (templateXPath.ElementType == Prirenor.Interfaces.Templates.Model.EElementType.FactRelation)
                    {
                        if (leftEntity.TryGetEMAttXPath(firstXPathElement, out var att))
                        {
                            if (att.GuidAttrib == encodedXPath)
                                xpathFind = templateXPath.XPath;
                        }
                        else
                        {
                            var factElement = leftEntity.GetEMFactXPath(firstXPathElement);
                            if (factElement != null && factElement.GuidFact == encodedXPath)
                                xpathFind = templateXPath.XPath;
                        }
                    }
                }
            }
            // An attribute xpath leads to its related entity and a fact xpath to its right entity;
            // if neither resolves, the left entity itself is returned.
            Guid targetEntityGuid;
            if (leftEntity.TryGetEMAttXPath(xpathFind, out var attribute))
                targetEntityGuid = attribute.RelatedEntity.GuidEnt;
            else
            {
                var fact = leftEntity.GetEMFactXPath(xpathFind);
                if (fact != null)
                    targetEntityGuid = fact.RightEntity.GuidEnt;
                else
                    targetEntityGuid = leftEntity.GuidEnt;
                // By default if don't find it great XPath return the same entity given by parameter (safest path)
            }

            return targetEntityGuid;
        }

        /// <summary>
        /// Hashes the xpath with SHA1 and keeps the first 16 of its 20 bytes as a Guid, so the same
        /// xpath text always yields the same id. The text is encoded with Encoding.Default, the
        /// machine's ANSI code page.
        /// </summary>
        public Guid GenerateGuidFromXPath(string xpath)
        {
            var sha1 = SHA1.Create();
            var bytes = Encoding.Default.GetBytes(xpath);
            var b = sha1.ComputeHash(bytes);
            var hash = new byte[16];
            Array.Copy(b, hash, hash.Length);
            var guid = new Guid(hash);
            sha1.Dispose();
            return guid;
        }
    }
}
