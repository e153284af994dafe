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
        public ProcessEntityTemplateXPath GetProcessEntityOdataTemplateXPaths(Guid entityGuid) => Build(entityGuid, true);

        public ProcessEntityTemplateXPath GetProcessEntityOnlyOdataTemplateXPaths(Guid entityGuid) => Build(entityGuid, true);

        public ProcessEntityTemplateXPath GetProcessEntityOnlyOdataTemplateXPaths(Guid entityGuid, bool includeRelations) => Build(entityGuid, includeRelations);

        public ProcessEntityTemplateXPath GetProcessEntityOdataTemplateXPaths(Guid entityGuid, bool includeRelations) => Build(entityGuid, includeRelations);

        private static ProcessEntityTemplateXPath Build(Guid entityGuid, bool includeRelations)
        {
            var entity = CEntityManager.GetEntity(entityGuid);
            var template = new ProcessEntityTemplateXPath { EntityGuid = entityGuid, IsDefaultTemplate = true };
            foreach (var attribute in entity.Attributes)
            {
                if (attribute.RelatedEntity != null && !includeRelations)
                {
                    continue;
                }

                template.TemplateXPaths.Add(new TemplateXPath
                {
                    XPath = attribute.Name,
                    Name = attribute.DisplayName,
                    AttribType = attribute.Type,
                    ElementType = attribute.RelatedEntity != null ? EElementType.Relation
                        : attribute.Type == EDataType.Image ? EElementType.Image
                        : attribute.Type == EDataType.File || attribute.Type == EDataType.Files ? EElementType.File
                        : attribute.AttributeType.IsDateTime ? EElementType.Text
                        : EElementType.Attribute
                });
            }

            if (includeRelations)
            {
                // The facts (collections) of the entity are relations too: they lead to the rows of their right entity.
                foreach (var fact in entity.Facts)
                {
                    template.TemplateXPaths.Add(new TemplateXPath { XPath = fact.Name, Name = fact.DisplayName, ElementType = EElementType.Relation, AttribType = EDataType.Unknown });
                }
            }

            return template;
        }
    }
}
