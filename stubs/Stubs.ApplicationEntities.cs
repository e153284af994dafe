// Stand-in helper: the application entities (the "PV" entity of a process). Each application of seed.json
// "applications" has one, holding one attribute per process of the application: named after the process's
// entity and related to it. A case's scope starts at its application entity, so that the attribute named
// after the process entity reaches the case's row of the process entity. They are not seed entities: they
// hold no rows of their own (the value of a process's attribute is the case's surrogate key).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.EntityManager;

namespace Stubs
{
    public static partial class ApplicationEntities
    {
        private const int IdBase = 100000;

        /// <summary>The id of an application's entity.</summary>
        public static int IdOf(int applicationId) => IdBase + applicationId;

        /// <summary>The application entity with that id; null when the id is not one.</summary>
        public static CEntity Find(int idEntity)
        {
            if (idEntity <= IdBase)
            {
                return null;
            }

            var applicationId = idEntity - IdBase;
            var application = SeedData.Array("applications").OfType<JObject>().FirstOrDefault(a => (int?)a["id"] == applicationId);
            if (application == null)
            {
                return null;
            }

            var name = (string)application["name"];
            var entity = new CEntity
            {
                Id = idEntity,
                GuidEnt = ProcessEngine.StableGuid("applicationEntity", applicationId),
                Name = name,
                DisplayName = (string)application["displayName"] ?? name,
                Kind = "Application"
            };
            var index = 0;
            foreach (var process in ProcessEngine.Processes().Where(p => p.ApplicationId == applicationId))
            {
                index++;
                var processEntity = CEntityManager.GetEntity(process.EntityGuid);
                if (entity.Attributes.Any(a => a.RelatedEntity?.GuidEnt == processEntity.GuidEnt))
                {
                    continue;
                }

                entity.Attributes.Add(new CAttribute
                {
                    Id = idEntity * 10 + index,
                    GuidAttrib = ProcessEngineGuid.For("attribute", name + "." + processEntity.Name),
                    Name = processEntity.Name,
                    DisplayName = processEntity.DisplayName,
                    Type = Prirenor.DA.Defs.EDataType.BigInt,
                    RelatedEntity = processEntity,
                    Entity = entity
                });
            }

            return entity;
        }

        /// <summary>The attribute of the process's application entity that relates it to the process's entity.</summary>
        public static CAttribute AttributeFor(ProcessRecord process)
        {
            var entity = Find(IdOf(process.ApplicationId));
            return entity?.Attributes.FirstOrDefault(a => a.RelatedEntity?.GuidEnt == process.EntityGuid);
        }
    }
}
