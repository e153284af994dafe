/*
 * Answers a forms modeler request to expand one node of an xpath navigator tree, and returns the
 * node's children as a JSON value under the "children" response parameter. Execute checks the
 * request parameters and hands a string dictionary of them to loadChildren. loadChildren picks one
 * of three sources by the "entityContext" value: the attributes of an ad hoc entity, the columns
 * of an ad hoc grid read from its data schema, or the attributes and facts of a metadata entity
 * together with the entities it extends. Each child becomes an XpathNavigatorNode whose render
 * type, style class, drag flag and expandability come from attribute types and related entity
 * types. All metadata is read through the injected metadata manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaTo.Rest.Controllers.FormModeler.Logic.XpathNavigator;
using Prirenor.Metadata;
using Prirenor.Metadata.Entities;
using Prirenor.Metadata.Entities.Enum;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Process.AdHoc;
using Prirenor.Injection;
using PrivaTo.Rest.Controllers.FormModeler.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    using Entity = Prirenor.Metadata.Entities.Entity;
    /// <summary>
    /// Fields are set only in the constructor, and each Execute call builds its result from the
    /// request parameters and metadata lookups alone.
    /// </summary>
    internal class XpathNavigatorExpandLoad : IFormsModelerAction
    {
        private IBuildCache _buildCache;
        /// <summary>
        /// Source of every entity, attribute, fact and schema lookup in this class, each made with
        /// LoadType.FullLoad.
        /// </summary>
        private readonly IMetadataManager _metadataManager;

        public XpathNavigatorExpandLoad(IBuildCache buildCache, IMetadataManager metadataManager)
        {
            _buildCache = buildCache;
            _metadataManager = metadataManager;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public BasResponse Execute(BasRequest request)
        {
            Dictionary<string, string> arguments = new Dictionary<string, string>();
            BasResponse basResponse = new BasResponse();
            basResponse.ActionType = request.ActionType;
            // The response starts as successful and turns to failure only when "guid" is absent;
            // later lookup or parse errors are not caught here and leave Execute as exceptions.
            basResponse.Result = new Result { Success = true };

            // Every branch of loadChildren needs the guid, and parses it as soon as it is present.
            if (!request.Parameters.Exists(p => p.Key == "guid")) {
                basResponse.Result.Success = false;
                return basResponse;
            }            

            // A grid is expanded by the column prefix in "xpathAdhoc"; without it there is nothing
            // to filter on, so an empty children array is returned and the schema is never read.
            // This early exit also means the grid branch in loadChildren always finds the
            // "xpathAdhoc" key.
            if (!request.Parameters.Exists(p => p.Key == "xpathAdhoc")) {
                if (request.Parameters.Exists(p => p.Key == "entityContext")) {
                    // The comparison is exact and case-sensitive, so only the literal "adhocgrid"
                    // takes this exit.
                    if (request.Parameters.Find(p => p.Key == "entityContext").Value == "adhocgrid") {
                        // Nothing to load, create and exit
                        basResponse.Result.Parameters.Add(new BasParameterItem { Key = "children", Value = "[]" });
                        return basResponse;
                    }
                }
            }

            // ToDictionary throws ArgumentException when the same key appears twice, so each
            // parameter key must be unique.
            arguments = request.Parameters.ToDictionary(parameter => parameter.Key, parameter => parameter.Value);
            XpathNavigatorData result = loadChildren(arguments);
            // The whole XpathNavigatorData object, not only its node list, is serialized as the
            // value of "children".
            basResponse.Result.Parameters.Add(new BasParameterItem { Key = "children", Value = Newtonsoft.Json.JsonConvert.SerializeObject(result) });

            return basResponse;
        }

        /// <summary>
        /// Maps an ad hoc schema property type to a style class. Each plain type and its
        /// "adhoccolumn" variant share a class, and any other type, "adhocsuggest" included, gets
        /// the generic "ui-prirenor-type-attribute".
        /// </summary>
        private string getRenderStyle(string propertyType)
        {
            switch (propertyType) {
                case "adhoctext":
                case "adhoccolumntext":
                    return "ui-prirenor-type-attribute-string";

                case "adhocnumber":
                case "adhoccolumnnumber":
                    return "ui-prirenor-type-attribute-number";

                case "adhocmoney":
                case "adhoccolumnmoney":
                    return "ui-prirenor-type-attribute-currency";

                case "adhocboolean":
                case "adhoccolumnboolean":
                    return "ui-prirenor-type-attribute-boolean";

                case "adhocdate":
                case "adhoccolumndate":
                    return "ui-prirenor-type-attribute-date";

                case "adhoccombo":
                case "adhoccolumncombo":
                    return "ui-prirenor-type-entity-parametric";

                case "adhocupload":
                case "adhoccolumnupload":
                    return "ui-prirenor-type-attribute-attachment";

                case "adhocimage":
                case "adhoccolumnimage":
                    return "ui-prirenor-type-attribute-image";
            }

            return "ui-prirenor-type-attribute";
        }

        /// <summary>
        /// Loads the children.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>XpathNavigatorData.</returns>
        private XpathNavigatorData loadChildren(Dictionary<string, string> args)
        {
            XpathNavigatorData result = new XpathNavigatorData();
            List<XpathNavigatorNode> nodes = new List<XpathNavigatorNode>();

            // Execute ensures the key exists; Guid.Parse throws FormatException when the value is
            // not a valid guid.
            if (args["guid"] != null) {
                Guid guid = Guid.Parse(args["guid"]);

                // "adhoc" and "adhocgrid" select the ad hoc sources, and any other value, or no
                // entityContext, falls to the metadata entity path. These values match the
                // entityContext that the node builders below write into their nodes.
                if (args.ContainsKey("entityContext") && args["entityContext"] == "adhoc") {
                    nodes = getChildNodesForAdhocEntity(guid);
                } else {
                    if (args.ContainsKey("entityContext") && args["entityContext"] == "adhocgrid") {
                        nodes = getChildNodesForGrid(guid, args["xpathAdhoc"]);
                    } else {
                        // On this path "contextScope", "xpath" and "isScopeAttribute" must all be
                        // present, since the dictionary indexer throws KeyNotFoundException for a
                        // missing key. A present but null contextScope becomes Guid.Empty.
                        Guid contextScope = args["contextScope"] != null ? Guid.Parse(args["contextScope"]) : Guid.Empty;
                        string xpath = args["xpath"];
                        // Convert.ToBoolean returns false for null and throws FormatException for
                        // any text other than "true" or "false" in any letter case.
                        bool isScopeAttribute = Convert.ToBoolean(args["isScopeAttribute"]);

                        Entity entity = _metadataManager.GetById<Entity>(guid, LoadType.FullLoad);
                        // Expanding the scope entity itself starts a fresh path: when contextScope
                        // equals the entity id, xpath is cleared and the children are named from
                        // the root.
                        xpath = entity.Id.Value.Equals(contextScope) ? string.Empty : xpath;

                        // With an empty xpath the entity becomes its own context scope; otherwise
                        // the caller's scope is kept. Example: expanding related entity E under
                        // scope S with xpath "Customer" gives child xpaths such as "Customer.Name"
                        // with scope S, while expanding S itself gives "Name" with scope S.
                        nodes = string.IsNullOrEmpty(xpath) ?
                            getChildNodesForEntity(entity.Id.Value, entity.Id.Value, xpath) :
                            getChildNodesForEntity(entity.Id.Value, contextScope, xpath);
                    }
                }
            }

            // If the guid value was null, nodes stays empty and the result has no children.
            result.nodes.AddRange(nodes);
            return result;
        }



        /// <summary>
        /// Builds leaf nodes for the columns of one grid inside an ad hoc data schema, where
        /// context is the grid's property name used as a prefix.
        /// </summary>
        private List<XpathNavigatorNode> getChildNodesForGrid(System.Guid guidRelatedEntity, string context)
        {
            List<XpathNavigatorNode> list = new List<XpathNavigatorNode>();

            List<AdhocDataSchema> adhocDataSchema = _metadataManager.GetByParentId<AdhocDataSchema>(guidRelatedEntity, LoadType.FullLoad);
            if (adhocDataSchema != null) {
                // Only the first schema returned for the related entity is read; a null or empty
                // list yields no columns.
                if (adhocDataSchema.Count > 0) {
                    // The trailing dot keeps out sibling properties whose names only begin with
                    // the same text. Example: with context "Lines", "Lines.Amount" matches but
                    // "LinesTotal.Amount" does not.
                    string gridPrefix = context + ".";
                    // The schema object is turned into JSON so its "properties" array can be
                    // filtered by name; each property needs a string "name".
                    List<JToken> properties = JToken.FromObject(adhocDataSchema[0])["properties"].Where(x => x["name"].Value<string>().StartsWith(gridPrefix)).ToList();
                    foreach (JToken property in properties) {
                        XpathNavigatorNode node = new XpathNavigatorNode();
                        // The node xpath is the first name segment after the prefix, relative to
                        // the grid. Example: "Lines.Amount" gives "Amount" and "Lines.Tax.Rate"
                        // gives "Tax".
                        string propertyName = property["name"].Value<string>().Substring(gridPrefix.Length).Split('.')[0];
                        node.renderType = property["type"].Value<string>();
                        // Grid columns are never expandable.
                        node.canHasChildren = "false";
                        // A missing displayName falls back to the relative property name.
                        node.displayName = property["displayName"] != null ? property["displayName"].Value<string>() : propertyName;
                        node.isDragabble = "true";
                        // The type-based style is a default, replaced below for combo and suggest
                        // columns that point at a related entity.
                        node.style = getRenderStyle(property["type"].Value<string>());
                        node.xpath = propertyName;

                        if (node.renderType == "adhoccombo" || node.renderType == "adhocsuggest" || node.renderType == "adhoccolumncombo" || node.renderType == "adhoccolumnsuggest") {
                            // Selection columns carry their data source, so for these types the
                            // "source" property must be present.
                            node.entityContext = property["source"].Value<string>();
                            // The related entity is looked up in the ad hoc store or the metadata
                            // entity store according to the source, and its entity type sets the
                            // style. A source other than "adhoc" or "prirenor", or an entity not
                            // found, keeps the type-based style. An entity type with no mapped
                            // style sets an empty style here, because this path does not fall back
                            // on an empty result.
                            if (property["relatedEntity"] != null) {
                                node.entityContext = property["source"].Value<string>();
                                node.guidRelatedEntity = property["relatedEntity"].Value<Guid>();

                                if (node.entityContext == "adhoc") {
                                    AdhocEntity entity = _metadataManager.GetById<AdhocEntity>(node.guidRelatedEntity.Value, LoadType.FullLoad);
                                    if (entity != null)
                                        node.style = getStyleByEntityType(entity.EntityType);
                                }
                                else if (node.entityContext == "prirenor") {
                                    Entity entity = _metadataManager.GetById<Entity>(node.guidRelatedEntity.Value, LoadType.FullLoad);
                                    if (entity != null)
                                        node.style = getStyleByEntityType(entity.EntityType);
                                }
                            }

                            if (property["predefinedValues"] != null) {
                                // Predefined values pass on as raw JSON text, not parsed.
                                node.predefinedValues = property["predefinedValues"].ToString();
                            }
                        }

                        list.Add(node);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the child nodes for adhoc entity.
        /// </summary>
        /// <param name="idEntity">The id entity.</param>
        /// <returns>List{XpathNavigatorNode}.</returns>
        private List<XpathNavigatorNode> getChildNodesForAdhocEntity(Guid idEntity)
        {
            List<XpathNavigatorNode> nodes = new List<XpathNavigatorNode>();
            // Loads the entity present in the evaluation model
            AdhocEntity entity = _metadataManager.GetById<AdhocEntity>(idEntity, LoadType.FullLoad);
            // Loads all attributes of the entity
            foreach (AdhocAttribute attribute in entity.Attributes) {
                XpathNavigatorNode node = new XpathNavigatorNode();
                // A null render type means the attribute references an application, master or
                // stakeholder entity. The node then keeps the render type XpathNavigatorNode
                // starts with and, by the drag rule below, cannot be dragged.
                string renderType = getAdhocRenderType(attribute.AttribType);
                if (renderType != null) {
                    node.renderType = renderType;
                }
                // An attribute with a non-empty related entity can be expanded further, and
                // guidRelatedEntity names the entity to expand; an empty guid is stored as null.
                node.canHasChildren = attribute.AttribType.RelatedEntity != null && attribute.AttribType.RelatedEntity != Guid.Empty ? "true" : "false";
                node.displayName = attribute.DisplayName;
                node.guid = attribute.AttribGuid;
                node.contextScope = Guid.Empty;
                node.guidRelatedEntity = attribute.AttribType.RelatedEntity != null && attribute.AttribType.RelatedEntity != Guid.Empty ? attribute.AttribType.RelatedEntity : null;
                // Drag is allowed only for attributes of a Master ad hoc entity that got a render
                // type.
                node.isDragabble = entity.EntityType.Equals(EntityType.Master) && renderType != null ? "true" : "false";
                node.style = getStyle(attribute.AttribType.Type, attribute.AttribType.RelatedEntity);
                // AdhocParameter attributes reference a metadata Entity, which is how they are
                // resolved in getAdhocRenderType and getStyle, so they are tagged "prirenor". All
                // other attributes stay "adhoc".
                node.entityContext = attribute.AttribType.Type.Equals(AttribType.AdhocParameter) ? "prirenor" : "adhoc";
                // Text attributes report -1 as max length; all others take the attribute size.
                node.maxLength = attribute.AttribType.Type == AttribType.Text ? -1 : attribute.Size;
                node.xpath = attribute.Name;
                // This assignment replaces the one above: the xpath is the entity name, a dot and
                // the attribute name, or only the attribute name when the entity has no name.
                // Example: entity "Survey" and attribute "Score" give "Survey.Score".
                node.xpath = (!string.IsNullOrEmpty(entity.Name) ? entity.Name + "." : string.Empty) + attribute.Name;
                nodes.Add(node);
            }
            // Brings every AdHoc attribute to the client side
            nodes = nodes.OrderBy(s => s.displayName).ToList();
            return nodes;
        }

        /// <summary>
        /// Gets the child nodes for entity.
        /// </summary>
        /// <param name="idEntity">The id entity.</param>
        /// <param name="contextScope">The context scope.</param>
        /// <returns>List{XpathNavigatorNode}.</returns>
        private List<XpathNavigatorNode> getChildNodesForEntity(Guid idEntity, Guid contextScope, string parentXpath)
        {
            // Builds the children of a metadata entity: its own attributes, the ones it inherits
            // through ExtendsFrom, and its facts other than N to M, all sorted by display name.
            // contextScope is copied into every node, and parentXpath is the prefix of every child
            // xpath.
            List<XpathNavigatorNode> nodes = new List<XpathNavigatorNode>();
            List<Attrib> attributes = new List<Attrib>();
            // Loads attributes from current entity and his extensions          
            for (Guid guidEntity = idEntity; guidEntity != null; ) {

                // The loop walks from the entity up its extension chain, so the entity's own
                // attributes are collected before inherited ones. It ends only at the break below.
                foreach (var attribute in _metadataManager.GetByParentId<Attrib>(guidEntity, LoadType.FullLoad)) {
                    // A Grouping attribute is skipped when any attribute already collected,
                    // grouping or not, has the same display name, so a grouping on the entity
                    // itself hides a like-named grouping from a parent. Other attributes are all
                    // kept, duplicates included.
                    if (Equals(attribute.AttribType, AttribType.Grouping)) {
                        if (attributes.Find(x => x.DisplayName == attribute.DisplayName) == null) {
                            attributes.Add(attribute);
                        }
                    }
                    else {
                        attributes.Add(attribute);
                    }
                }

                // Each step loads the entity to read ExtendsFrom, and a null or empty value marks
                // the top of the chain.
                var entity = _metadataManager.GetById<Entity>(guidEntity, LoadType.FullLoad);
                var extendsFrom = entity.ExtendsFrom;
                if (extendsFrom == null || extendsFrom == Guid.Empty) {
                    // no parent, end of recursion
                    break;
                }
                guidEntity = extendsFrom.Value;
            }

            // foreach attribute, creates a node
            foreach (Attrib attribute in attributes) {
                XpathNavigatorNode node = new XpathNavigatorNode();
                Entity RelatedEntity = null;
                if (attribute.RelatedEntity != null) {
                    // The related entity, once loaded, drives the render type, expandability and
                    // style of the node.
                    RelatedEntity = _metadataManager.GetById<Entity>(attribute.RelatedEntity.Value, LoadType.FullLoad);
                }
                node.isEncrypted = attribute.Encrypted;
                // Passing false lets references to application, master or stakeholder entities
                // render as "search" rather than "combo".
                node.renderType = suggestRenderType(attribute, RelatedEntity, false);
                node.canHasChildren = getCanHasChildren(attribute, RelatedEntity);
                node.displayName = attribute.DisplayName;
                node.guid = attribute.Id.Value;
                node.contextScope = contextScope;
                // guidRelatedEntity comes from the loaded entity, so a reference whose lookup
                // returns null gets neither a related guid nor children.
                node.guidRelatedEntity = RelatedEntity == null ? null as Guid? : RelatedEntity.Id;
                node.isDragabble = "true";
                node.style = getStyle(attribute, RelatedEntity);
                node.entityContext = "prirenor";
                // Text attributes report -1; all others read the size from the attribute's Column,
                // which must be set.
                node.maxLength = attribute.AttribType == AttribType.Text ? -1 : attribute.Column.Size;
                // File attributes that also carry a non-empty content type id switch to the
                // "uploadecm" render type and its matching style.
                if (node.renderType == "upload") {
                    if (attribute.IdContentType != null && attribute.IdContentType != Guid.Empty) {
                        node.renderType = "uploadecm";
                        node.style = "ui-prirenor-type-attribute-uploadecm";
                    }
                }

                // Example: parentXpath "Customer" and catalog name "Email" give "Customer.Email";
                // an empty parentXpath gives "Email".
                node.xpath = (!string.IsNullOrEmpty(parentXpath) ? parentXpath + "." : string.Empty) + attribute.CatalogName;
                nodes.Add(node);
            }
            
            // Facts share the same scope and xpath prefix, and adding them before the sort mixes
            // them with the attributes by display name.
            nodes.AddRange(getFactNodes(idEntity, contextScope, parentXpath));
            // order by name attribute
            nodes = nodes.OrderBy(s => s.displayName).ToList();
            return nodes;
        }

        /// <summary>
        /// Suggests a render type for the property
        /// </summary>
        /// <param name="attribute">Attribute reference</param>
        /// <param name="relatedEntity">Attribute's related entity</param>
        /// <param name="gridColumn">Column in grid ?</param>
        /// <returns>Rendering type for the attribute</returns>
        private string suggestRenderType(Attrib attribute, Entity relatedEntity, bool gridColumn)
        {
            // If entity is a foreign reference, suggests a configurator or combo
            if (relatedEntity != null) {
                // Grid columns always get "combo". Elsewhere only application, master and
                // stakeholder references become "search", and references to any other entity type
                // get "combo".
                if (!gridColumn) {
                    if (relatedEntity.EntityType == EntityType.Application ||
                        relatedEntity.EntityType == EntityType.Master ||
                        relatedEntity.EntityType == EntityType.Stakeholder) {
                        return "search";
                    }
                }

                return "combo";
            }

            // Normal attribute, take render type from the attribute
            return getRenderType(attribute.AttribType);
        }

        /// <summary>
        /// Gets the render type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>System.String.</returns>
        private string getRenderType(AttribType type)
        {
            // SingleColumnNumber becomes "letter", and any type not listed, Grouping included,
            // becomes "label".
            switch (type) {
                case AttribType.Varchar:
                case AttribType.Char:
                case AttribType.Memo:
                case AttribType.MediumText:
                case AttribType.Text:
                    return "text";

                case AttribType.LogicalBoolean:
                    return "boolean";

                case AttribType.DateTime:
                case AttribType.Date:
                    return "date";

                case AttribType.Currency:
                    return "money";

                case AttribType.SingleColumnNumber:
                    return "letter";

                case AttribType.MultiFile:
                case AttribType.ImageMultiFile:
                case AttribType.SingleFile:
                case AttribType.TaskActivityAttachment:
                    return "upload";

                case AttribType.Image:
                    return "image";

                case AttribType.Float:
                case AttribType.Integer:
                case AttribType.LongInteger:
                case AttribType.Maestra:
                case AttribType.Numeric:
                case AttribType.Money:
                case AttribType.DoublePrecision:
                case AttribType.Decimal:
                case AttribType.OracleNumber:
                    return "number";

                default:
                    return "label";
            }
        }

        /// <summary>
        /// Gets the adhoc render type.
        /// </summary>
        /// <param name="attribType">Type of the attrib.</param>
        /// <returns>System.String.</returns>
        private string getAdhocRenderType(AdhocAttribType attribType)
        {
            // Ad hoc references are resolved before the type switch: AdhocParameter references are
            // looked up as metadata entities, others as ad hoc entities, and the referenced entity
            // must exist. Application, master and stakeholder references return null, which the
            // caller reads as not draggable, and any other entity type gives "adhoccombo".
            if (attribType.RelatedEntity != null && attribType.RelatedEntity != Guid.Empty) {
                EntityType relatedEntityType;
                if (attribType.Type.Equals(AttribType.AdhocParameter)) {
                    relatedEntityType = _metadataManager.GetById<Entity>(attribType.RelatedEntity.Value, LoadType.FullLoad).EntityType;
                }
                else {
                    relatedEntityType = _metadataManager.GetById<AdhocEntity>(attribType.RelatedEntity.Value, LoadType.FullLoad).EntityType;
                }

                if (relatedEntityType == EntityType.Application || relatedEntityType == EntityType.Master || relatedEntityType == EntityType.Stakeholder) {
                    return null;
                }

                return "adhoccombo";
            }

            // Unlike getRenderType, ad hoc types have no file, image or letter mapping here, so
            // those fall to "adhoclabel".
            switch (attribType.Type) {
                case AttribType.Varchar:
                case AttribType.Char:
                case AttribType.Memo:
                case AttribType.MediumText:
                case AttribType.Text:
                    return "adhoctext";

                case AttribType.LogicalBoolean:
                    return "adhocboolean";

                case AttribType.DateTime:
                case AttribType.Date:
                    return "adhocdate";

                case AttribType.Currency:
                    return "adhocmoney";

                case AttribType.Float:
                case AttribType.Integer:
                case AttribType.LongInteger:
                case AttribType.Maestra:
                case AttribType.Numeric:
                case AttribType.Money:
                case AttribType.DoublePrecision:
                case AttribType.Decimal:
                case AttribType.OracleNumber:
                    return "adhocnumber";

                default:
                    return "adhoclabel";
            }
        }

        /// <summary>
        /// Tells whether the attribute can have children
        /// </summary>
        /// <param name="attribute">Attribute</param>
        /// <param name="relatedEntity">Related entity</param>
        /// <returns>"true" when there is a related entity, otherwise "false"</returns>
        private string getCanHasChildren(Attrib attribute, Entity relatedEntity)
        {
            if (relatedEntity != null) {
                return "true";
            }

            return "false";
        }

        /// <summary>
        /// Gets the style for the entity of the attribute
        /// </summary>
        /// <param name="attribute">Attribute</param>
        /// <param name="relatedEntity">Related entity</param>
        /// <returns>Style name</returns>
        private string getStyle(Attrib attribute, Entity relatedEntity)
        {
            // The entity-type style wins when it is not empty; references to entity types with no
            // mapped style fall back to the attribute-type style.
            if (relatedEntity != null) {
                // Based on the entity's type
                string style = getStyleByEntityType(relatedEntity.EntityType);

                if (style.Length > 0) {
                    return style;
                }
            }

            // Based on the attribute's type
            return getStyle(attribute.AttribType);
        }

        /// <summary>
        /// Gets the style for the entity of the attribute adhoc and prirenor
        /// </summary>
        /// <returns>Style name</returns>
        private string getStyle(AttribType attribType, Guid? relatedEntity)
        {
            // attribute is Entity reference
            if (relatedEntity != null && relatedEntity != Guid.Empty) {
                // Same order of precedence as the overload above, but the related id is resolved
                // first: AdhocParameter references in the metadata entity store, others in the ad
                // hoc store. The entity must exist, since its EntityType is read directly.
                string style = "";
                if (attribType.Equals(AttribType.AdhocParameter)) {
                    Entity entity = _metadataManager.GetById<Entity>(relatedEntity.Value, LoadType.FullLoad);
                    style = getStyleByEntityType(entity.EntityType);
                }
                else {
                    AdhocEntity entity = _metadataManager.GetById<AdhocEntity>(relatedEntity.Value, LoadType.FullLoad);
                    style = getStyleByEntityType(entity.EntityType);
                }
                if (style.Length > 0) {
                    return style;
                }
            }

            // Based on the attribute's type
            return getStyle(attribType);
        }

        /// <summary>
        /// Gets the style for the entity of the attribute
        /// </summary>
        /// <param name="type">Type of attribute</param>
        /// <returns>Style name</returns>
        private string getStyle(AttribType type)
        {
            // Float and DoublePrecision get a float style and OracleNumber its own, though
            // getRenderType gives all of them "number". MediumText is not listed here and gets the
            // generic style.
            switch (type) {
                case AttribType.Varchar:
                case AttribType.Char:
                case AttribType.Memo:
                case AttribType.Text:
                    return "ui-prirenor-type-attribute-string";

                case AttribType.LogicalBoolean:
                    return "ui-prirenor-type-attribute-boolean";

                case AttribType.DateTime:
                case AttribType.Date:
                    return "ui-prirenor-type-attribute-date";

                case AttribType.Currency:
                    return "ui-prirenor-type-attribute-currency";

                case AttribType.Float:
                case AttribType.DoublePrecision:
                    return "ui-prirenor-type-attribute-float";

                case AttribType.OracleNumber:
                    return "ui-prirenor-type-attribute-oracleNumber";

                case AttribType.Integer:
                case AttribType.LongInteger:
                case AttribType.Maestra:
                case AttribType.Numeric:
                case AttribType.Money:
                case AttribType.Decimal:
                    return "ui-prirenor-type-attribute-number";

                case AttribType.SingleColumnNumber:
                    return "ui-prirenor-type-attribute-letter";

                case AttribType.MultiFile:
                case AttribType.ImageMultiFile:
                case AttribType.SingleFile:
                case AttribType.TaskActivityAttachment:
                    return "ui-prirenor-type-attribute-attachment";

                case AttribType.Image:
                    return "ui-prirenor-type-attribute-image";

                default:
                    return "ui-prirenor-type-attribute";
            }
        }

        /// <summary>
        /// Brings facts nodes from an EntityID
        /// </summary>
        /// <param name="idEntity">Entity's ID</param>
        /// <param name="parentXpath">Parent's xpath</param>
        /// <param name="contextScope">Context</param>
        /// <param name="isScopeAttribute">Is scope attribute</param>
        /// <returns>List of facts nodes</returns>
        private List<XpathNavigatorNode> getFactNodes(Guid idEntity, Guid contextScope, string parentXpath, bool isScopeAttribute = false)
        {
            List<XpathNavigatorNode> nodes = new List<XpathNavigatorNode>();

            List<Fact> facts = new List<Fact>();

            // Facts are gathered from the entity and from each entity it extends, nearest first,
            // until the break when ExtendsFrom is null or empty.
            for (Guid guidEntityCurrent = idEntity; guidEntityCurrent != null;) {
                facts.AddRange(_metadataManager.GetByParentId<Fact>(guidEntityCurrent, LoadType.FullLoad));
                Guid? extendsFrom = _metadataManager.GetById<Entity>(guidEntityCurrent, LoadType.FullLoad).ExtendsFrom;
                if (extendsFrom == null || extendsFrom == Guid.Empty) {
                    // no parent, end of recursion
                    break;
                }
                guidEntityCurrent = extendsFrom.Value;
            }

            // Do not include any facts if there are no facts
            if (facts.Count == 0) return nodes;

            // Every fact except N to M relations becomes a node
            foreach (Fact fact in facts) {
                // N to M facts are left out; every other fact becomes an expandable "grid" node
                // whose related entity is the fact's right entity.
                if (fact.RelationalType != FactRelationalType.NToM) {
                    XpathNavigatorNode node = new XpathNavigatorNode();
                    node.renderType = "grid";
                    node.canHasChildren = "true";
                    node.displayName = fact.DisplayName;
                    node.guid = fact.Id.Value;
                    node.guidRelatedEntity = fact.RightEntity;
                    node.contextScope = contextScope;
                    node.isDragabble = "true";
                    // The call in getChildNodesForEntity does not pass isScopeAttribute, so nodes
                    // built there get the plain collection style.
                    node.style = isScopeAttribute ? "ui-prirenor-type-scope-collection" : "ui-prirenor-type-collection";
                    node.xpath = (!string.IsNullOrEmpty(parentXpath) ? parentXpath + "." : string.Empty) + fact.CatalogName;
                    nodes.Add(node);
                }
            }

            // Order the nodes by displayname
            return nodes.OrderBy(s => s.displayName).ToList();
        }

        /// <summary>
        /// Returns the empty string for entity types with no style. The getStyle overloads test for
        /// that and fall back to attribute-type styles, while getChildNodesForGrid assigns the
        /// result as it is.
        /// </summary>
        private string getStyleByEntityType(EntityType entityType)
        {
            switch (entityType) {
                case EntityType.Application:
                    return "ui-prirenor-type-entity-application";

                case EntityType.Master:
                    return "ui-prirenor-type-entity-master";

                case EntityType.Stakeholder:
                    return "ui-prirenor-type-entity-stakeholder";

                case EntityType.System:
                    return "ui-prirenor-type-entity-system";

                case EntityType.AdhocParameter:
                case EntityType.Adhoc:
                    return "ui-prirenor-type-entity-parametric";

                default:
                    return "";
            }
        }
    }
}
