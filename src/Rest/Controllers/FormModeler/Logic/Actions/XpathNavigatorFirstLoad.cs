/*
 * Builds the first tree of the form modeler's xpath navigator for one ad hoc process and returns
 * it as JSON under "root". The first root node, "Attributes", holds one draggable node for each
 * non-column property of the process's data schema. Each node is styled by its type and, for combo
 * and suggest properties, by the kind of entity it refers to. A second root, "Adhoc Entities", is
 * added only when ad hoc entities exist. Node flags such as canHasChildren and isDragabble are the
 * strings "true" and "false".
 */
using System;
using System.Collections.Generic;
using Prirenor.Metadata.Entities.Enum;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Process.AdHoc;
using PrivaTo.Rest.Controllers.FormModeler.Logic.XpathNavigator;
using PrivaTo.Rest.Controllers.FormModeler.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    internal class XpathNavigatorFirstLoad : IFormsModelerAction
    {
        private IBuildCache _buildCache;
        private readonly IMetadataManager _metadataManager;

        public XpathNavigatorFirstLoad(IBuildCache buildCache, IMetadataManager metadataManager)
        {
            _buildCache = buildCache;
            _metadataManager = metadataManager;
        }

        public BasResponse Execute(BasRequest request)
        {
            // A missing adhocProcessId key, or a value that is not a Guid, throws before any
            // response is built.
            var adhocProcessId = new Guid(request.Parameters.Find(p => p.Key == "adhocProcessId").Value);
            var response = new BasResponse();
            response.ActionType = request.ActionType;
            response.Result = new Result();
            response.Result.Success = true;

            var xpath = new XpathNavigatorData();
            xpath.nodes.Add(getRootPropertiesNode());
            // Index 0 is the Attributes node just added, so the property nodes become its
            // children.
            xpath.nodes[0].nodes.AddRange(getChildPropertiesNode(adhocProcessId));

            var entities = getAdhocEntities();
            // With no ad hoc entities, the tree holds only the Attributes root.
            if (entities.Count > 0)
            {
                xpath.nodes.Add(getRootMasterEntitiesNode(entities));
            }

            response.Result.Parameters.Add(new BasParameterItem
            {
                Key = "root",
                Value = JsonConvert.SerializeObject(xpath)
            });

            return response;
        }

        /// <summary>
        /// Maps ad hoc property types to style classes through nested inequality checks, which work
        /// like a switch. Any type not listed, such as "adhocsuggest" or null, gets the generic
        /// attribute style. For example, "adhocgrid" passes the first six checks and returns the
        /// collection style. "adhoccombo" gets the parametric entity style, which
        /// getChildPropertiesNode may replace.
        /// </summary>
        private string getRenderStyle(string propertyType)
        {
            if (propertyType != "adhoctext")
            {
                if (propertyType != "adhocnumber")
                {
                    if (propertyType != "adhocmoney")
                    {
                        if (propertyType != "adhocboolean")
                        {
                            if (propertyType != "adhocdate")
                            {
                                if (propertyType != "adhoccombo")
                                {
                                    if (propertyType != "adhocgrid")
                                    {
                                        if (propertyType != "adhocupload")
                                        {
                                            if (propertyType != "adhocimage")
                                            {
                                                return "ui-prirenor-type-attribute";
                                            }
                                            return "ui-prirenor-type-attribute-image";
                                        }
                                        return "ui-prirenor-type-attribute-attachment";
                                    }
                                    return "ui-prirenor-type-collection";
                                }
                                return "ui-prirenor-type-entity-parametric";
                            }
                            return "ui-prirenor-type-attribute-date";
                        }
                        return "ui-prirenor-type-attribute-boolean";
                    }
                    return "ui-prirenor-type-attribute-currency";
                }
                return "ui-prirenor-type-attribute-number";
            }
            return "ui-prirenor-type-attribute-string";
        }

        /// <summary>
        /// Both ad hoc parameter and ad hoc master map to the parametric style. Entity types not
        /// listed yield an empty style string.
        /// </summary>
        private string getStyleByEntityType(EntityType entityType)
        {
            switch (entityType)
            {
                case EntityType.Application:
                    return "ui-prirenor-type-entity-application";
                case EntityType.Master:
                    return "ui-prirenor-type-entity-master";
                case EntityType.Stakeholder:
                    return "ui-prirenor-type-entity-stakeholder";
                case EntityType.System:
                    return "ui-prirenor-type-entity-system";
                case EntityType.AdHocParameter:
                case EntityType.AdHocMaster:
                    return "ui-prirenor-type-entity-parametric";
                default:
                    return "";
            }
        }

        private XpathNavigatorNode getRootPropertiesNode()
        {
            XpathNavigatorNode node = new XpathNavigatorNode();
            node.canHasChildren = "false";
            node.displayName = "Attributes";
            node.isDragabble = "false";
            node.style = "ui-prirenor-type-form";
            // Root nodes have an empty xpath and cannot be dragged; only their children carry a
            // path.
            node.xpath = "";
            return node;
        }

        private XpathNavigatorNode getRootMasterEntitiesNode(List<XpathNavigatorNode> entities)
        {
            var node = new XpathNavigatorNode();
            node.canHasChildren = "true";
            node.displayName = "Adhoc Entities";
            node.isDragabble = "false";
            node.style = "ui-prirenor-type-entity-application";
            node.xpath = "";
            node.nodes.AddRange(entities);
            return node;
        }

        private List<XpathNavigatorNode> getChildPropertiesNode(Guid adhocProcessId)
        {
            List<XpathNavigatorNode> nodes = new List<XpathNavigatorNode>();
            // Only the first data schema under the process is read. A null or empty result leaves
            // Attributes with no children.
            var dataSchema = _metadataManager.GetByParentId<AdhocDataSchema>(adhocProcessId);
            if (dataSchema?.Count > 0)
            {
                // Converting the schema to a JToken lets properties be read by their JSON names.
                // Each property is expected to have "type" and "name", which are read without a
                // presence check.
                JToken jAdhocSchema = JToken.FromObject(dataSchema[0]);
                foreach (var property in jAdhocSchema["properties"])
                {
                    // Only properties whose isColumn flag is missing or false become nodes.
                    if (property["isColumn"] == null || !property["isColumn"].Value<bool>())
                    {
                        XpathNavigatorNode node = new XpathNavigatorNode();
                        node.renderType = property["type"].Value<string>();
                        node.canHasChildren = "false";
                        // The display name falls back to name when displayName is absent or empty.
                        // For example, {name:"amount", displayName:""} shows "amount". The xpath
                        // is always the name.
                        node.displayName = property["displayName"] != null && property["displayName"].Value<string>().Length > 0 ? property["displayName"].Value<string>() : property["name"].Value<string>();
                        node.isDragabble = "true";
                        node.style = getRenderStyle(property["type"].Value<string>());
                        node.xpath = property["name"].Value<string>();

                        if (node.renderType == "adhoccombo" || node.renderType == "adhocsuggest")
                        {
                            // When relatedEntity is set, "source" is read as well, so both are
                            // expected together.
                            if (property["relatedEntity"] != null)
                            {
                                node.entityContext = property["source"].Value<string>();
                                node.guidRelatedEntity = property["relatedEntity"].Value<Guid?>();

                                // Only the two known source values restyle the node, each looked
                                // up in its own metadata type. Any other source keeps the style
                                // from getRenderStyle.
                                if (node.entityContext == "adhoc")
                                {
                                    var relatedEntity = _metadataManager.GetById<AdhocEntity>(node.guidRelatedEntity.Value);
                                    // If the referenced ad hoc entity no longer exists, the
                                    // property keeps its default style.
                                    if (relatedEntity != null)
                                        node.style = getStyleByEntityType(relatedEntity.EntityType);
                                }
                                else if (node.entityContext == "prirenor")
                                {
                                    // The related entity is looked up as an Entity rather than an
                                    // AdhocEntity. It is styled through the same entity-type
                                    // mapping, and a missing one keeps the default style.
                                    var relatedEntity = _metadataManager.GetById<Prirenor.Metadata.Entities.Entity>(node.guidRelatedEntity.Value);
                                    if (relatedEntity != null)
                                        node.style = getStyleByEntityType(relatedEntity.EntityType);
                                }
                            }

                            if (property["predefinedValues"] != null)
                            {
                                // ToString writes the raw JSON token, which JToken indents by
                                // default.
                                node.predefinedValues = property["predefinedValues"].ToString();
                            }
                        }

                        nodes.Add(node);
                    }
                }
            }

            return nodes;

        }

        /// <summary>
        /// Lists every ad hoc entity, with no filter by process. Only AdHocMaster entities can be
        /// dragged and get the "adhoccombo" render type. Master gets the master style and every
        /// other type the parametric style, which differs from getStyleByEntityType. The node's
        /// xpath is the entity name, its guidRelatedEntity is the entity id, and entityContext is
        /// "adhoc", the value that getChildPropertiesNode checks.
        /// </summary>
        private List<XpathNavigatorNode> getAdhocEntities()
        {
            List<XpathNavigatorNode> nodes = new List<XpathNavigatorNode>();
            var adhocEntities = _metadataManager.GetAll<AdhocEntity>();
            if (adhocEntities != null && adhocEntities.Count > 0)
            {
                var Entities = adhocEntities;
                foreach (var entity in Entities)
                {
                    XpathNavigatorNode node = new XpathNavigatorNode();
                    if (entity.EntityType.Equals(EntityType.AdHocMaster))
                    {
                        node.renderType = "adhoccombo";
                    }

                    node.canHasChildren = "true";
                    node.displayName = entity.DisplayName;
                    node.isDragabble = entity.EntityType.Equals(EntityType.AdHocMaster) ? "true" : "false";
                    node.style = entity.EntityType.Equals(EntityType.Master) ? "ui-prirenor-type-entity-master" : "ui-prirenor-type-entity-parametric";
                    node.guidRelatedEntity = entity.Id;
                    node.xpath = entity.Name;
                    node.entityContext = "adhoc";
                    nodes.Add(node);
                }
            }

            return nodes;

        }
    }
}
