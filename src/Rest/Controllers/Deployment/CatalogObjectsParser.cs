/*
 * Converts deployment content between two forms: a dynamic JSON document whose Objects,
 * References, Indices, Tags and LocalizableProperties arrays are mapped item by item into a
 * Prirenor.MD.Deployment.Catalog, and a Catalog flattened into a DataSet of five named DataTables.
 * The JSON path fills five instance lists created once in the constructor and hands them to the
 * Catalog; nothing clears them, so a second call on the same parser adds to the first call's
 * entries. Object content arrives as Base64, LZ4-compressed when its format is 1, and is held as a
 * UTF-16 string; the DataSet path turns it back into UTF-16 bytes without compressing them.
 */
using Prirenor.Catalog;
using Prirenor.Catalog.Entities;
using Lz4Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace PrivaTo.Rest.Controllers.Deployment
{
    public class CatalogObjectsParser
    {        
        /// <summary>
        /// Filled only by GetCatalogFromJson; this and the four lists below are passed to the
        /// Catalog constructor.
        /// </summary>
        private readonly List<CatalogObject> _catalogObjects;

        private readonly List<Reference> _references;

        private readonly List<IndexObject> _indexObjects;

        private readonly List<IndexValue> _indexValues;

        private readonly List<LocalizableProperty> _localizableProperties;

        public CatalogObjectsParser()
        {
            _catalogObjects = new List<CatalogObject>();
            _references = new List<Reference>();
            _indexObjects = new List<IndexObject>();
            _indexValues = new List<IndexValue>();
            _localizableProperties = new List<LocalizableProperty>();
        }

        /// <summary>
        /// Reads the arrays in a fixed order with no null checks, so every array must be present in
        /// the JSON; an empty array simply leaves its list unchanged.
        /// </summary>
        public Prirenor.MD.Deployment.Catalog GetCatalogFromJson(dynamic json)
        {
            foreach (dynamic obj in json.Objects)
                _catalogObjects.Add(this.GetCatalogObjectFromJson(obj));

            foreach (dynamic obj in json.References)
                _references.Add(this.GetReferenceFromJson(obj));

            foreach (dynamic obj in json.Indices)
                _indexObjects.Add(this.GetIndexFromJson(obj));

            // Tags become IndexValue entries, kept apart from the IndexObject entries built from
            // Indices.
            foreach (dynamic obj in json.Tags)
                _indexValues.Add(this.AddTagFromJsonToCatalogObject(obj));

            foreach (dynamic obj in json.LocalizableProperties)
                _localizableProperties.Add(this.AddLocalizablePropertyFromJsonToCatalogObject(obj));

            // The constructor takes tag values before localizable properties and index objects
            // last, which differs from the order the arrays are read, so keep this argument order
            // when changing it.
            return new Prirenor.MD.Deployment.Catalog(_catalogObjects, _references, _indexValues, _localizableProperties, _indexObjects);
        }

        /// <summary>
        /// Each table is built independently from the catalog; only the Add calls below decide the
        /// tables' order in the DataSet.
        /// </summary>
        public DataSet GetDataSetFromCatalog(Prirenor.MD.Deployment.Catalog content)
        {
            DataSet dataSet = new DataSet();
            //Add the objects table
            DataTable dTables = this.GetCatalogDataTable(content);
            //Add the references
            DataTable dReferences = this.GetReferencesDataTable(content);
            //Add the tags
            DataTable dTags = this.GetTagsDataTable(content);
            //Add the localization
            DataTable dLocalization = this.GetLocalizationDataTable(content);
            //Add the indexed
            DataTable dIndexes = this.GetIndexDataTable(content);

            // Table positions follow this order: 0 objects, 1 references, 2 tags, 3 localization,
            // 4 indexes.
            dataSet.Tables.Add(dTables);
            dataSet.Tables.Add(dReferences);
            dataSet.Tables.Add(dTags);
            dataSet.Tables.Add(dLocalization);
            dataSet.Tables.Add(dIndexes);

            return dataSet;
        }

        private IndexValue AddTagFromJsonToCatalogObject(dynamic json)
        {
            // Dynamic values are converted to the property types at runtime, so a JSON value that
            // cannot convert throws here rather than at compile time.
            var indexTag = new IndexValue
            {
                IndexName = json.TagName,
                Value = json.Value,
                ObjectId = json.TaggedObject,
                TagType = json.TagType
            };

            return indexTag;
        }

        private IndexObject GetIndexFromJson(dynamic json)
        {
            var indexObject = new IndexObject
            {
                IndexName = json.Name,
                SourceGuid = json.Source,
                TargetGuid = json.Target
            };

            return indexObject;
        }

        private Reference GetReferenceFromJson(dynamic json)
        {
            // ObjectRef maps to Referrer and ObjectTarget to Target, matching the guidObjectRef
            // and guidObjectTarget columns later.
            var reference = new Reference
            {
                Pointer = json.Pointer,
                Referrer = json.ObjectRef,
                Target = json.ObjectTarget
            };

            return reference;
        }

        private CatalogObject GetCatalogObjectFromJson(dynamic json)
        {
            var catalogObject = new CatalogObject
            {
                Id = json.Id,
                ParentId = json.ParentId,
                Name = json.Name,
                DeployOnParent = json.DeployOnParent,
                ModifiedByUser = json.ModifiedByUser
            };


            // Content is read through JValue.Value; a null or non-Base64 string makes
            // FromBase64String throw, failing the whole GetCatalogFromJson call.
            byte[] bContent = Convert.FromBase64String((string)((JValue)json.Content).Value);
            // Format 1 means LZ4-compressed bytes; any other format value is taken as
            // uncompressed.
            if (json.ContentFormat.Value == 1)
                bContent = Lz4.DecompressBytes(bContent);


            // Bytes are decoded as UTF-16 little-endian, two bytes per code unit: 41 00 42 00
            // gives "AB".
            string content = Encoding.Unicode.GetString(bContent);
            catalogObject.Content = content;

            Objects type;
            // TryParse accepts a member name or a numeric string; anything else, including null,
            // falls back to (Objects)(-1).
            catalogObject.Type = Enum.TryParse((string)((JValue)json.ObjectTypeName).Value, out type) ? type : (Objects)(-1);

            return catalogObject;
        }

        private LocalizableProperty AddLocalizablePropertyFromJsonToCatalogObject(dynamic json)
        {
            var localizable = new LocalizableProperty
            {
                ObjectId = json.ObjectId,
                URI = json.URI,
                Content = json.Content
            };

            return localizable;
        }

        /// <summary>
        /// Builds one row per catalog object, storing content as bytes and filling modifiedDate at
        /// build time.
        /// </summary>
        private DataTable GetCatalogDataTable(Prirenor.MD.Deployment.Catalog catalog)
        {
            DataTable objectCatalog = new DataTable("BABIZAGICATALOG");

            objectCatalog.Columns.Add(new DataColumn("guidObject", typeof(string)));
            objectCatalog.Columns.Add(new DataColumn("guidObjectParent", typeof(string)));
            objectCatalog.Columns.Add(new DataColumn("objName", typeof(string)));
            objectCatalog.Columns.Add(new DataColumn("objType", typeof(long)));
            objectCatalog.Columns.Add(new DataColumn("objTypeName", typeof(string)));
            objectCatalog.Columns.Add(new DataColumn("deployOnParent", typeof(int)));
            objectCatalog.Columns.Add(new DataColumn("modifiedDate", typeof(DateTime)));
            objectCatalog.Columns.Add(new DataColumn("modifiedByUser", typeof(string)));
            objectCatalog.Columns.Add(new DataColumn("mtdVersion", typeof(int)));
            objectCatalog.Columns.Add(new DataColumn("objContent", typeof(byte[])));
            objectCatalog.Columns.Add(new DataColumn("objContentResolved", typeof(byte[])));
            objectCatalog.Columns.Add(new DataColumn("rootObject", typeof(string)));
            objectCatalog.Columns.Add(new DataColumn("changesetId", typeof(int)));
            objectCatalog.Columns.Add(new DataColumn("deleted", typeof(int)));
            objectCatalog.Columns.Add(new DataColumn("contentFormat", typeof(int)));

            foreach (var item in catalog.Objects)
            {
                // Re-encodes the string the same way GetCatalogObjectFromJson decoded it, so "AB"
                // becomes four bytes, 41 00 42 00.
                byte[] bContent = System.Text.Encoding.Unicode.GetBytes(item.Content);
                
                // Values are positional and must stay in column order; Convert.ToInt64 stores the
                // enum's numeric value (-1 for an unparsed type), modifiedDate takes the local
                // time when this table is built, and objContentResolved is always left null.
                objectCatalog.Rows.Add(item.Id,
                    item.ParentId,
                    item.Name,
                    Convert.ToInt64(item.Type),
                    item.Type,
                    item.DeployOnParent,
                    DateTime.Now,
                    item.ModifiedByUser,
                    item.Version,
                    bContent,
                    DBNull.Value,
                    item.Root,
                    item.ChangeSetId,
                    item.Deleted,
                    item.ContentFormat);
            }

            // Each table carries its own attributeName in ExtendedProperties alongside its table
            // name.
            objectCatalog.ExtendedProperties["attributeName"] = "ObjectCatalog";

            return objectCatalog;
        }

        /// <summary>
        /// Builds one row per localizable property, keyed by the owning object's id and a URI.
        /// </summary>
        private DataTable GetLocalizationDataTable(Prirenor.MD.Deployment.Catalog catalog)
        {
            DataTable localization = new DataTable("BALOCALIZATION");

            // idObject is typed Guid here, while the object table stores ids as strings, so
            // ObjectId must convert to Guid when the row is added.
            localization.Columns.Add(new DataColumn("idObject", typeof(Guid)));
            localization.Columns.Add(new DataColumn("uri", typeof(string)));
            localization.Columns.Add(new DataColumn("objContent", typeof(string)));

            foreach (var item in catalog.LocalizableProperties)
            {
                localization.Rows.Add(item.ObjectId,
                    item.URI,
                    item.Content
                );
            }

            localization.ExtendedProperties["attributeName"] = "ObjectLocalization";

            return localization;
        }

        /// <summary>
        /// Builds one row per tag value, adding rootObject and deleted, which GetCatalogFromJson
        /// never sets from JSON.
        /// </summary>
        private DataTable GetTagsDataTable(Prirenor.MD.Deployment.Catalog catalog)
        {
            DataTable tags = new DataTable("BATAGVALUE");

            tags.Columns.Add(new DataColumn("rootObject", typeof(string)));
            // tagType and taggedObject are Guid columns, so TagType and ObjectId must convert to
            // Guid when each row is added.
            tags.Columns.Add(new DataColumn("tagType", typeof(Guid)));
            tags.Columns.Add(new DataColumn("tagName", typeof(string)));
            tags.Columns.Add(new DataColumn("taggedObject", typeof(Guid)));
            tags.Columns.Add(new DataColumn("value", typeof(string)));
            tags.Columns.Add(new DataColumn("deleted", typeof(int)));

            foreach (var item in catalog.IndexValues)
            {
                // Values are positional and must match the column order above.
                tags.Rows.Add(item.Root,
                    item.TagType,
                    item.IndexName,
                    item.ObjectId,
                    item.Value,
                    item.Deleted
                );
            }

            tags.ExtendedProperties["attributeName"] = "ObjectTags";

            return tags;
        }

        /// <summary>
        /// Builds one row per index object linking a source and a target by index name.
        /// </summary>
        private DataTable GetIndexDataTable(Prirenor.MD.Deployment.Catalog catalog)
        {
            DataTable indexedObjects = new DataTable("BACATALOGINDEXEDOBJECTS");

            indexedObjects.Columns.Add(new DataColumn("rootObject", typeof(string)));
            indexedObjects.Columns.Add(new DataColumn("name", typeof(string)));
            // sourceGuid and targetGuid are typed Guid, unlike the string GUID columns in the
            // references table.
            indexedObjects.Columns.Add(new DataColumn("sourceGuid", typeof(Guid)));
            indexedObjects.Columns.Add(new DataColumn("targetGuid", typeof(Guid)));
            indexedObjects.Columns.Add(new DataColumn("deleted", typeof(int)));

            foreach (var item in catalog.IndexObjects)
            {
                // Values are positional and must match the column order above.
                indexedObjects.Rows.Add(item.Root,
                    item.IndexName,
                    item.SourceGuid,
                    item.TargetGuid,
                    item.Deleted
                );
            }

            indexedObjects.ExtendedProperties["attributeName"] = "ObjectIndexObj";

            return indexedObjects;
        }

        /// <summary>
        /// Builds one row per reference, with every identifier stored as a string.
        /// </summary>
        private DataTable GetReferencesDataTable(Prirenor.MD.Deployment.Catalog catalog)
        {
            DataTable catalogReference = new DataTable("BACATALOGREFERENCE");

            catalogReference.Columns.Add(new DataColumn("rootObject", typeof(string)));
            catalogReference.Columns.Add(new DataColumn("guidPointer", typeof(string)));
            catalogReference.Columns.Add(new DataColumn("guidObjectRef", typeof(string)));
            catalogReference.Columns.Add(new DataColumn("guidObjectTarget", typeof(string)));
            catalogReference.Columns.Add(new DataColumn("deleted", typeof(int)));

            foreach (var item in catalog.References)
            {
                // Values are positional and must match the column order above: Pointer, then
                // Referrer, then Target.
                catalogReference.Rows.Add(item.Root,
                    item.Pointer,
                    item.Referrer,
                    item.Target,
                    item.Deleted
                );
            }

            catalogReference.ExtendedProperties["attributeName"] = "ObjectReferences";

            return catalogReference;
        }
    }
}
