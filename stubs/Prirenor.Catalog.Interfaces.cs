// Stand-in for the missing product library Prirenor.Catalog.Interfaces: the catalog query services. Queries
// ({"select":[{"type":..., "data":"*", "where":{"id":[...], "name":[...]}, "children":[...],
// "references":[{"type":"All"}]}]}) read the catalog tables of the database (BABIZAGICATALOG,
// BACATALOGREFERENCE); change sets ({"changes":[{"operation":"upsert"|"delete", "id", "parentId", "type",
// "name", "content"}]}) write BABIZAGICATALOG in one transaction.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prirenor.DA;
using Prirenor.Injection.Attributes;

namespace Prirenor.Catalog.Interfaces
{
    public partial interface ICatalogQLClientServices
    {
        /// <summary>Runs a query; the objects found as a JSON array, each content as JSON text.</summary>
        string QueryJson(string query);

        /// <summary>Runs a query; the objects found, each content parsed.</summary>
        JArray QueryjsonContent(string query);

        /// <summary>Applies a change set; true when applied.</summary>
        bool ExecuteChangeSet(string changeSet, bool validate, bool useTransaction);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CatalogQLClientServices : ICatalogQLClientServices
    {
        public string QueryJson(string query)
        {
            return Query(query, false).ToString(Formatting.None);
        }

        public JArray QueryjsonContent(string query)
        {
            return Query(query, true);
        }

        private static JArray Query(string query, bool parseContent)
        {
            var parsed = JObject.Parse(query);
            var selects = parsed["select"] as JArray ?? throw new ArgumentException("The query has no \"select\" array.");
            var result = new JArray();
            using (var provider = CDataServiceFactory.getDatabaseFactory().createDataProvider())
            {
                foreach (JObject select in selects)
                {
                    foreach (var item in Select(provider, select, null, parseContent))
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        private static List<JObject> Select(IDataProvider provider, JObject spec, string parentId, bool parseContent)
        {
            var sql = new StringBuilder("SELECT guidObject, guidObjectParent, objName, objType, objTypeName, mtdVersion, modifiedDate, objContent FROM BABIZAGICATALOG WHERE deleted = 0");
            var parameters = new Dictionary<string, object>();
            var type = spec.Value<string>("type");
            if (!string.IsNullOrEmpty(type) && !string.Equals(type, "All", StringComparison.OrdinalIgnoreCase))
            {
                sql.Append(" AND objTypeName = @type");
                parameters["type"] = type;
            }
            if (parentId != null)
            {
                sql.Append(" AND guidObjectParent = @parent");
                parameters["parent"] = parentId;
            }
            var where = spec["where"] as JObject;
            AddIn(sql, parameters, "guidObject", "id", where?["id"]);
            AddIn(sql, parameters, "objName", "name", where?["name"]);
            sql.Append(" ORDER BY objName, guidObject");

            var table = provider.RunQuery(sql.ToString(), "CATALOG", parameters).Tables["CATALOG"];
            var withContent = spec["data"] != null && spec.Value<string>("data") != "";
            var items = new List<JObject>();
            foreach (DataRow row in table.Rows)
            {
                var id = Convert.ToString(row["guidObject"]);
                var item = new JObject
                {
                    ["id"] = id,
                    ["parentId"] = row["guidObjectParent"] == DBNull.Value ? null : Convert.ToString(row["guidObjectParent"]),
                    ["name"] = row["objName"] == DBNull.Value ? null : Convert.ToString(row["objName"]),
                    ["type"] = row["objTypeName"] == DBNull.Value ? null : Convert.ToString(row["objTypeName"]),
                    ["version"] = row["mtdVersion"] == DBNull.Value ? 0 : Convert.ToInt32(row["mtdVersion"])
                };
                if (withContent)
                {
                    var text = row["objContent"] == DBNull.Value ? string.Empty : Encoding.Unicode.GetString((byte[])row["objContent"]);
                    item["content"] = parseContent && text.Length > 0 ? JToken.Parse(text) : (JToken)text;
                }
                var children = new JArray();
                foreach (JObject childSpec in spec["children"] as JArray ?? new JArray())
                {
                    foreach (var child in Select(provider, childSpec, id, parseContent))
                    {
                        children.Add(child);
                    }
                }
                item["children"] = children;
                if (spec["references"] is JArray referenceSpecs && referenceSpecs.Count > 0)
                {
                    item["references"] = References(provider, id, referenceSpecs);
                }
                items.Add(item);
            }
            return items;
        }

        private static void AddIn(StringBuilder sql, Dictionary<string, object> parameters, string column, string name, JToken values)
        {
            var list = values is JArray array ? array.Select(v => (string)v).ToList() : values != null ? new List<string> { (string)values } : null;
            if (list == null)
            {
                return;
            }
            if (list.Count == 0)
            {
                sql.Append(" AND 1 = 0");
                return;
            }
            var names = list.Select((v, i) => "@" + name + i).ToList();
            sql.Append(" AND " + column + " IN (" + string.Join(", ", names) + ")");
            for (var i = 0; i < list.Count; i++)
            {
                parameters[name + i] = list[i];
            }
        }

        private static JArray References(IDataProvider provider, string id, JArray specs)
        {
            var types = specs.Select(s => s.Value<string>("type")).ToList();
            var table = provider.RunQuery(
                "SELECT r.guidPointer, r.guidObjectTarget, c.objName, c.objTypeName FROM BACATALOGREFERENCE r " +
                "LEFT JOIN BABIZAGICATALOG c ON c.guidObject = r.guidObjectTarget WHERE r.deleted = 0 AND r.guidObjectRef = @id " +
                "ORDER BY r.guidObjectTarget", "REFS", new Dictionary<string, object> { { "id", id } }).Tables["REFS"];
            var result = new JArray();
            foreach (DataRow row in table.Rows)
            {
                var targetType = row["objTypeName"] == DBNull.Value ? null : Convert.ToString(row["objTypeName"]);
                if (!types.Any(t => string.Equals(t, "All", StringComparison.OrdinalIgnoreCase) || string.Equals(t, targetType, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                result.Add(new JObject
                {
                    ["pointer"] = Convert.ToString(row["guidPointer"]),
                    ["target"] = Convert.ToString(row["guidObjectTarget"]),
                    ["targetName"] = row["objName"] == DBNull.Value ? null : Convert.ToString(row["objName"]),
                    ["targetType"] = targetType
                });
            }
            return result;
        }

        public bool ExecuteChangeSet(string changeSet, bool validate, bool useTransaction)
        {
            var parsed = JObject.Parse(changeSet);
            var changes = parsed["changes"] as JArray ?? throw new ArgumentException("The change set has no \"changes\" array.");
            using (var provider = CDataServiceFactory.getDatabaseFactory().createDataProvider())
            {
                if (useTransaction)
                {
                    provider.BeginTransaction();
                }
                foreach (JObject change in changes)
                {
                    var id = change.Value<string>("id");
                    if (string.IsNullOrEmpty(id))
                    {
                        throw new ArgumentException("A change has no \"id\".");
                    }
                    var operation = (change.Value<string>("operation") ?? "upsert").ToLowerInvariant();
                    if (operation == "delete")
                    {
                        provider.RunNonQuery("DELETE FROM BABIZAGICATALOG WHERE guidObject = @id", new Dictionary<string, object> { { "id", id } });
                        provider.RunNonQuery("DELETE FROM BACATALOGREFERENCE WHERE guidObjectRef = @id", new Dictionary<string, object> { { "id", id } });
                        continue;
                    }
                    if (operation != "upsert" && operation != "insert" && operation != "update")
                    {
                        throw new ArgumentException("Unknown operation '" + operation + "'.");
                    }
                    var typeName = change.Value<string>("type");
                    Objects type;
                    if (validate && !Enum.TryParse(typeName ?? string.Empty, true, out type))
                    {
                        throw new ArgumentException("Unknown object type '" + typeName + "'.");
                    }
                    Enum.TryParse(typeName ?? string.Empty, true, out type);
                    var content = change["content"];
                    var text = content == null ? string.Empty : content.Type == JTokenType.String ? (string)content : content.ToString(Formatting.None);
                    provider.RunNonQuery(
                        "INSERT INTO BABIZAGICATALOG (guidObject, guidObjectParent, objName, objType, objTypeName, deployOnParent, modifiedDate, modifiedByUser, mtdVersion, objContent, rootObject, deleted, contentFormat) " +
                        "VALUES (@id, @parent, @name, @type, @typeName, 0, @now, @user, 1, @content, @root, 0, 0) " +
                        "ON DUPLICATE KEY UPDATE guidObjectParent = @parent, objName = @name, objType = @type, objTypeName = @typeName, modifiedDate = @now, " +
                        "modifiedByUser = @user, mtdVersion = mtdVersion + 1, objContent = @content, deleted = 0",
                        new Dictionary<string, object>
                        {
                            { "id", id },
                            { "parent", change.Value<string>("parentId") },
                            { "name", change.Value<string>("name") },
                            { "type", (long)type },
                            { "typeName", typeName },
                            { "now", DateTime.Now },
                            { "user", change.Value<string>("user") ?? System.Web.HttpContext.Current?.User?.Identity?.Name },
                            { "content", Encoding.Unicode.GetBytes(text) },
                            { "root", change.Value<string>("parentId") ?? id }
                        });
                }
                if (useTransaction)
                {
                    provider.Commit();
                }
            }
            return true;
        }
    }
}
