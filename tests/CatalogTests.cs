using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrivaTo.Rest.Controllers.Deployment;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The metadata catalog on MariaDB (BABIZAGICATALOG and its side tables): catalog queries and change
    /// sets (api/catalog, rest/CatalogQL), the catalog viewer, and the post-deployment merge of a package
    /// (CatalogObjectsParser, CatalogMerge's procedure).
    /// </summary>
    public class CatalogTests
    {
        private const string PurchaseOrder = "e1e2e3e4-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string Country = "e1e2e3e4-0002-4a1b-8c2d-3e4f5a6b7c02";

        private static string ById(string id, bool references = false) =>
            new JObject
            {
                ["select"] = new JArray(new JObject
                {
                    ["type"] = "All", ["data"] = "*", ["where"] = new JObject { ["id"] = new JArray(id) },
                    ["references"] = references ? new JArray(new JObject { ["type"] = "All" }) : new JArray()
                })
            }.ToString(Formatting.None);

        private static JArray Query(Host host, string query) => (JArray)Host.Json(host.PostJson("api/catalog/query", JObject.Parse(query)));

        private static HttpResponseMessage ChangeSet(Host host, object changes) => host.PostJson("api/catalog/executeChangeset", new { changes });

        // R22: the seeded entity is found by id with its reference to Country.
        [Fact]
        public void CatalogQueryFindsObjectWithReferences()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var found = Query(host, ById(PurchaseOrder, true)).Single();
                Assert.Equal("PurchaseOrder", (string)found["name"]);
                Assert.Equal("Purchase order", (string)JObject.Parse((string)found["content"])["displayName"]);
                var reference = found["references"].Single();
                Assert.Equal(Country, (string)reference["target"]);
                Assert.Equal("Country", (string)reference["targetName"]);
            }
        }

        // R22: a change set inserts an object, a second one updates it (version up), a delete removes it.
        [Fact]
        public void ChangeSetUpsertsAndDeletes()
        {
            var id = Guid.NewGuid().ToString();
            using (var host = new Host())
            {
                host.SignIn();
                Assert.True(ChangeSet(host, new[] { new { operation = "upsert", id, type = "Entity", name = "Ent" + id.Substring(0, 8), content = new { v = 1 } } }).IsSuccessStatusCode);
                Assert.True(ChangeSet(host, new[] { new { operation = "upsert", id, type = "Entity", name = "Ent" + id.Substring(0, 8), content = new { v = 2 } } }).IsSuccessStatusCode);
                var found = Query(host, ById(id)).Single();
                Assert.Equal(2, (int)found["version"]);
                Assert.Equal(2, (int)JObject.Parse((string)found["content"])["v"]);

                Assert.True(ChangeSet(host, new[] { new { operation = "delete", id } }).IsSuccessStatusCode);
                Assert.Empty(Query(host, ById(id)));
            }
        }

        // R23: rest/CatalogQL takes the query and the change set as JSON text (EnableCatalogQL is "true").
        [Fact]
        public void CatalogQlQueriesAndAppliesChangeSets()
        {
            var id = Guid.NewGuid().ToString();
            using (var host = new Host())
            {
                host.SignIn();
                var changeSet = JsonConvert.SerializeObject(new { changes = new[] { new { operation = "upsert", id, type = "Rule", name = "Rule" + id.Substring(0, 8) } } });
                Assert.Equal("true", (string)Host.Json(host.PostJson("rest/CatalogQL/ExecuteChangeSet", changeSet))["result"]);

                var found = (JArray)Host.Json(host.PostJson("rest/CatalogQL/Query", ById(id)));
                Assert.Equal("Rule", (string)found.Single()["type"]);
                ChangeSet(host, new[] { new { operation = "delete", id } });
            }
        }

        // R23: a change set of an unknown object type is refused with a catalog error.
        [Fact]
        public void CatalogQlRefusesUnknownType()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var changeSet = JsonConvert.SerializeObject(new { changes = new[] { new { operation = "upsert", id = Guid.NewGuid().ToString(), type = "Bogus" } } });
                var response = host.PostJson("rest/CatalogQL/ExecuteChangeSet", changeSet);
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Equal("CATALOGQL_ERROR", (string)Host.Json(response)["code"]);
            }
        }

        // R24: the viewer (OAuth2 only) lists the object types but none and workflow, and browses objects
        // and their references with parsed contents.
        [Fact]
        public void CatalogViewerBrowsesObjects()
        {
            using (var host = new Host().Bearer())
            {
                var types = (JArray)host.GetJson("api/CatalogViewer/getObjectTypes");
                Assert.Contains(types, t => (string)t["name"] == "Entity" && (string)t["id"] == "1");
                Assert.DoesNotContain(types, t => (string)t["name"] == "none" || (string)t["name"] == "workflow");

                var found = (JArray)Host.Json(host.PostJson("api/CatalogViewer/query/" + Country, new { select = ById(Country) }));
                Assert.Equal("Country", (string)found.Single()["content"]["name"]);

                var refs = host.GetJson("api/CatalogViewer/queryReferences/" + PurchaseOrder + "/" + PurchaseOrder).Single();
                Assert.Equal(Country, (string)refs["references"].Single()["target"]);
            }
        }

        private static JObject Package(string id, string name, string type, string target)
        {
            return new JObject
            {
                ["Objects"] = new JArray(new JObject
                {
                    ["Id"] = id, ["ParentId"] = null, ["Name"] = name, ["DeployOnParent"] = 0, ["ModifiedByUser"] = "deployer",
                    ["Content"] = Convert.ToBase64String(Encoding.Unicode.GetBytes("{\"name\":\"" + name + "\"}")),
                    ["ContentFormat"] = 0, ["ObjectTypeName"] = type
                }),
                ["References"] = new JArray(new JObject { ["Pointer"] = Guid.NewGuid().ToString(), ["ObjectRef"] = id, ["ObjectTarget"] = target }),
                ["Indices"] = new JArray(),
                ["Tags"] = new JArray(new JObject { ["TagName"] = "color", ["Value"] = "red", ["TaggedObject"] = id, ["TagType"] = Guid.NewGuid().ToString() }),
                ["LocalizableProperties"] = new JArray(new JObject { ["ObjectId"] = id, ["URI"] = "displayName/es", ["Content"] = name })
            };
        }

        // R27: a deployed package is merged into the catalog (procedure on MariaDB) with its references.
        [Fact]
        public void PostDeploymentMergesThePackage()
        {
            var id = Guid.NewGuid().ToString();
            var name = "Dep" + id.Substring(0, 8);
            using (var host = new Host())
            {
                var deploy = host.PostJson("api/PostDeployment", Package(id, name, "Entity", Country));
                Assert.Equal("OK", (string)Host.Json(deploy)["processExecution"]);

                host.SignIn();
                var found = Query(host, ById(id, true)).Single();
                Assert.Equal(name, (string)found["name"]);
                Assert.Equal("Entity", (string)found["type"]);
                Assert.Equal(Country, (string)found["references"].Single()["target"]);
                ChangeSet(host, new[] { new { operation = "delete", id } });
            }
        }

        // R27: when the post-deployment step refuses the package (unknown object type), the merge is
        // rolled back with it and the message comes back as a 400; so does a package without its sections.
        [Fact]
        public void PostDeploymentRollsBackARefusedPackage()
        {
            var id = Guid.NewGuid().ToString();
            using (var host = new Host())
            {
                var deploy = host.PostJson("api/PostDeployment", Package(id, "Bad", "Bogus", Country));
                Assert.Equal(HttpStatusCode.BadRequest, deploy.StatusCode);
                Assert.Equal("The catalog object 'Bad' has no id or an unknown type.", deploy.Content.ReadAsStringAsync().Result);

                host.SignIn();
                Assert.Empty(Query(host, ById(id)));
                Assert.Equal(HttpStatusCode.BadRequest, host.PostJson("api/PostDeployment/Execute", new { Objects = new object[0] }).StatusCode);
            }
        }

        // CatalogObjectsParser: content is base64 UTF-16, LZ4-compressed when ContentFormat is 1; an
        // unknown type name becomes -1; the JSON names map to the entries' fields.
        [Theory]
        [InlineData(0, "Entity", 1)]
        [InlineData(1, "Rule", 7)]
        [InlineData(0, "NoSuchType", -1)]
        public void ParserReadsContentAndType(int format, string typeName, long type)
        {
            var content = "{\"name\":\"Ünïcode ✓\"}";
            var bytes = Encoding.Unicode.GetBytes(content);
            var package = Package(Guid.NewGuid().ToString(), "P", typeName, Country);
            package["Objects"][0]["ContentFormat"] = format;
            package["Objects"][0]["Content"] = Convert.ToBase64String(format == 1 ? Lz4Net.Lz4.CompressBytes(bytes) : bytes);

            var parser = new CatalogObjectsParser();
            var catalog = parser.GetCatalogFromJson(package);
            var row = parser.GetDataSetFromCatalog(catalog).Tables["BABIZAGICATALOG"].Rows[0];

            Assert.Equal(content, catalog.Objects.Single().Content);
            Assert.Equal(type, (long)row["objType"]);
            Assert.Equal(content, Encoding.Unicode.GetString((byte[])row["objContent"]));
            var reference = catalog.References.Single();
            Assert.Equal((string)package["Objects"][0]["Id"], reference.Referrer);
            Assert.Equal(Country, reference.Target);
        }

        // CatalogObjectsParser: the data set holds the five tables in order, each named for the
        // procedure's temporary table, with the package's rows.
        [Fact]
        public void ParserBuildsTheFiveTables()
        {
            var id = Guid.NewGuid().ToString();
            var parser = new CatalogObjectsParser();
            var dataSet = parser.GetDataSetFromCatalog(parser.GetCatalogFromJson(Package(id, "P", "Entity", Country)));

            Assert.Equal(new[] { "ObjectCatalog", "ObjectReferences", "ObjectTags", "ObjectLocalization", "ObjectIndexObj" },
                dataSet.Tables.Cast<DataTable>().Select(t => (string)t.ExtendedProperties["attributeName"]).ToArray());
            Assert.Equal(new Guid(id), dataSet.Tables["BATAGVALUE"].Rows[0]["taggedObject"]);
            Assert.Equal(new Guid(id), dataSet.Tables["BALOCALIZATION"].Rows[0]["idObject"]);
            Assert.Equal(0, dataSet.Tables["BACATALOGINDEXEDOBJECTS"].Rows.Count);
        }

        // CatalogObjectsParser: content that is not base64 text, or a tag whose object is not a guid,
        // stops the parse.
        [Theory]
        [InlineData("Objects[0].Content", null)]
        [InlineData("Objects[0].Content", "not base64!")]
        [InlineData("Tags[0].TaggedObject", "not a guid")]
        public void ParserRefusesBadEntries(string path, string value)
        {
            var package = Package(Guid.NewGuid().ToString(), "P", "Entity", Country);
            ((JValue)package.SelectToken(path)).Value = value;
            Assert.ThrowsAny<Exception>(() => new CatalogObjectsParser().GetCatalogFromJson(package));
        }
    }
}
