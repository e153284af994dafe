// Stand-in for the missing product library PrireNor.BL.EntityTemplates: the templates of entities and
// process entities, computed from the entity metadata.
using System;
using Prirenor.Injection.Attributes;

namespace PrireNor.BL.EntityTemplates
{
    public partial interface ITemplates
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class Templates : ITemplates
    {
    }
}

namespace PrireNor.BL.EntityTemplates
{
    using System.Linq;
    using Prirenor.DA.Defs;
    using Prirenor.Interfaces.Templates.Model;
    using PrireNor.EntityManager;

    public partial interface ITemplates
    {
        /// <summary>The xpaths shown for an entity over oData: its attributes (relations included).</summary>
        ProcessEntityTemplateXPath GetProcessEntityOdataTemplateXPaths(Guid entityGuid);

        /// <summary>The xpaths of the entity's own attributes.</summary>
        ProcessEntityTemplateXPath GetProcessEntityOnlyOdataTemplateXPaths(Guid entityGuid);

        ProcessEntityTemplateXPath GetProcessEntityOnlyOdataTemplateXPaths(Guid entityGuid, bool includeRelations);

        ProcessEntityTemplateXPath GetProcessEntityOdataTemplateXPaths(Guid entityGuid, bool includeRelations);
    }

    public partial class Templates
    {
        /// <summary>The entity's attributes and facts; relations (related attributes and facts) as links.</summary>
        public ProcessEntityTemplateXPath GetProcessEntityOdataTemplateXPaths(Guid entityGuid) => Build(entityGuid, true, true);

        /// <summary>The entity's own attributes (no facts); related attributes as links.</summary>
        public ProcessEntityTemplateXPath GetProcessEntityOnlyOdataTemplateXPaths(Guid entityGuid) => Build(entityGuid, false, true);

        public ProcessEntityTemplateXPath GetProcessEntityOnlyOdataTemplateXPaths(Guid entityGuid, bool relationsAsLinks) => Build(entityGuid, false, relationsAsLinks);

        /// <summary>The entity's attributes and facts; with relationsAsLinks false, relations are fact relations (the form the
        /// navigation resolver reads).</summary>
        public ProcessEntityTemplateXPath GetProcessEntityOdataTemplateXPaths(Guid entityGuid, bool relationsAsLinks) => Build(entityGuid, true, relationsAsLinks);

        private static ProcessEntityTemplateXPath Build(Guid entityGuid, bool includeFacts, bool relationsAsLinks)
        {
            var entity = CEntityManager.GetEntity(entityGuid);
            var relation = relationsAsLinks ? EElementType.Relation : EElementType.FactRelation;
            var template = new ProcessEntityTemplateXPath { EntityGuid = entityGuid, IsDefaultTemplate = true };
            foreach (var attribute in entity.Attributes)
            {
                template.TemplateXPaths.Add(new TemplateXPath
                {
                    XPath = attribute.Name,
                    Name = attribute.DisplayName,
                    AttribType = attribute.Type,
                    ElementType = attribute.RelatedEntity != null ? relation
                        : attribute.Type == EDataType.Image ? EElementType.Image
                        : attribute.Type == EDataType.File || attribute.Type == EDataType.Files ? EElementType.File
                        : attribute.AttributeType.IsDateTime ? EElementType.Text
                        : EElementType.Attribute
                });
            }

            if (includeFacts)
            {
                // The facts (collections) of the entity lead to the rows of their right entity.
                foreach (var fact in entity.Facts)
                {
                    template.TemplateXPaths.Add(new TemplateXPath { XPath = fact.Name, Name = fact.DisplayName, ElementType = relation, AttribType = EDataType.Unknown });
                }
            }

            return template;
        }
    }
}
