using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The oData controllers (R99–R107) under odata/data, odata/metadata, odata/query, odata/rules,
    /// odata/workportal, odata/file and odata/image, called with OAuth2 bearer tokens of the seeded client.
    /// </summary>
    public class ODataTests
    {
        private const string Process = "a1b2c3d4-0001-4e5f-8a9b-0c1d2e3f4a01";
        private const string OrderEntity = "e1e2e3e4-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string CountryEntity = "e1e2e3e4-0002-4a1b-8c2d-3e4f5a6b7c02";
        private const string Search = "9f000001-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string BigOrders = "c0110002-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string Countries = "c0110003-0001-4a1b-8c2d-3e4f5a6b7c01";

        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>A token of the seeded client for a user (password grant), optionally with fewer scopes.</summary>
        private static Host As(string user, string password, string scope = null)
        {
            var host = new Host();
            var fields = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("username", user),
                new KeyValuePair<string, string>("password", password)
            };
            if (scope != null)
            {
                fields.Add(new KeyValuePair<string, string>("scope", scope));
            }
            var request = new HttpRequestMessage(HttpMethod.Post, "oauth2/server/token") { Content = new FormUrlEncodedContent(fields) };
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("test-client:test-secret")));
            var token = (string)Host.Json(host.Client.SendAsync(request).Result)["access_token"];
            host.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return host;
        }

        /// <summary>An oData action whose parameters go in the body ({"parameters": ...}).</summary>
        private static JToken Call(Host host, string path, object parameters)
        {
            var response = host.PostJson(path, new { parameters });
            var text = Host.Text(response);
            Assert.True(response.IsSuccessStatusCode, (int)response.StatusCode + " " + path + ": " + text);
            return JToken.Parse(text);
        }

        private static object Field(string xpath, object value) => new { xpath, value };

        private static int StartOrder(Host host, string customer, decimal amount) =>
            (int)Call(host, $"odata/data/processes({Process})/start(parameters=)",
                new[] { Field("PurchaseOrder.Customer", customer), Field("PurchaseOrder.Amount", amount), Field("PurchaseOrder.OrderNumber", customer + "-PO") })["value"];

        private static Dictionary<string, JToken> Parameters(JToken entry, string member = "parameters") =>
            ((JArray)entry[member]).ToDictionary(p => (string)p["id"], p => p["value"]);

        // R99: a virtual stuff lists the rows its condition keeps (Amount >= 1000); the search's results
        // hold every order, and performSearch keeps those whose customer matches.
        [Fact]
        public void StuffAndSearchesReadTheOrders()
        {
            using (var host = new Host().Bearer())
            {
                var stuff = (JArray)host.GetJson("odata/data/stuff")["value"];
                Assert.Contains(stuff, s => (string)s["id"] == BigOrders && (string)s["name"] == "BigOrders");
                var big = (JArray)host.GetJson($"odata/data/stuff({BigOrders})/values")["value"];
                Assert.Contains(big, v => (string)Parameters(v, "Properties")["Customer"] == "Acme");
                Assert.All(big, v => Assert.True((decimal)Parameters(v, "Properties")["Amount"] >= 1000));

                var customer = Unique("Search");
                StartOrder(host, customer, 5);
                var results = (JArray)host.GetJson($"odata/data/searches({Search})/results")["value"];
                Assert.Contains(results, r => (string)Parameters(r, "Properties")["Customer"] == customer);
                var found = (JArray)Call(host, $"odata/data/searches({Search})/performSearch(parameters=)", new[] { Field("Customer", customer) })["value"];
                Assert.Equal(customer, (string)Parameters(found.Single(), "Properties")["Customer"]);
            }
        }

        // R99: stakeholders are those the caller belongs to and is enabled in: jdoe sees Customer, admin
        // (disabled there) sees none; relevants list the process entity with its forms.
        [Fact]
        public void StakeholdersFollowTheCaller()
        {
            using (var jdoe = As("jdoe", "secret"))
            using (var admin = As("admin", "admin123"))
            {
                var mine = (JArray)jdoe.GetJson("odata/data/stakeholders")["value"];
                Assert.Equal(OrderEntity, (string)mine.Single()["id"]);
                Assert.Empty((JArray)admin.GetJson("odata/data/stakeholders")["value"]);
                var relevant = ((JArray)admin.GetJson("odata/data/relevants")["value"]).Single(r => (string)r["name"] == "PurchaseOrder");
                Assert.Equal(new[] { "PurchaseOrder.OrderNumber", "PurchaseOrder.Amount", "PurchaseOrder.Customer" },
                    relevant["forms"].Select(f => (string)f["xpath"]).ToArray());
            }
        }

        // R100: start with field values creates a case that reads back with them and its "Register"
        // workitem; next with a value moves it to "Approve" and keeps the value.
        [Fact]
        public void StartAndNextCarryFieldValues()
        {
            using (var host = new Host().Bearer())
            {
                var customer = Unique("Start");
                var caseId = StartOrder(host, customer, 450.25m);
                var created = host.GetJson($"odata/data/cases({caseId})");
                Assert.Equal(customer, (string)Parameters(created)["Customer"]);
                Assert.Equal(450.25m, (decimal)Parameters(created)["Amount"]);
                var listed = host.GetJson($"odata/data/processes({Process})/cases?$filter=" + Uri.EscapeDataString($"id eq {caseId}"))["value"].Single();
                Assert.Equal(customer, (string)Parameters(listed)["Customer"]);

                var register = ((JArray)host.GetJson($"odata/data/cases({caseId})/workitems")["value"]).Single();
                Assert.Equal("Register", (string)register["LABEL"]);
                Assert.Equal(caseId, (int)Call(host, $"odata/data/cases({caseId})/workitems({(long)register["ID"]})/next(parameters=)",
                    new[] { Field("PurchaseOrder.Amount", 999) })["value"]);

                var approve = ((JArray)host.GetJson($"odata/data/cases({caseId})/workitems")["value"]).Single();
                Assert.Equal("Approve", (string)approve["LABEL"]);
                Assert.Equal(999m, (decimal)Parameters(host.GetJson($"odata/data/cases({caseId})"))["Amount"]);
                var withItems = host.GetJson($"odata/data/casesWithWorkitems({caseId})");
                Assert.Equal((long)approve["ID"], (long)withItems["workitems"].Single()["ID"]);
            }
        }

        // R100: save stores the values and leaves the workitem where it is; a value in the query alias
        // (parameters=@p) is read as the body is.
        [Fact]
        public void SaveKeepsTheWorkitem()
        {
            using (var host = new Host().Bearer())
            {
                var customer = Unique("Alias");
                var alias = JsonConvert.SerializeObject(new[] { Field("PurchaseOrder.Customer", customer) });
                var caseId = (int)Host.Json(host.Post($"odata/data/processes({Process})/start(parameters=@p)?@p=" + Uri.EscapeDataString(alias), new StringContent("")))["value"];
                Assert.Equal(customer, (string)Parameters(host.GetJson($"odata/data/cases({caseId})"))["Customer"]);

                var item = (long)host.GetJson($"odata/data/cases({caseId})/workitems")["value"].Single()["ID"];
                Call(host, $"odata/data/cases({caseId})/workitems({item})/save(parameters=)", new[] { Field("PurchaseOrder.OrderNumber", customer + "-S") });
                Assert.Equal(customer + "-S", (string)Parameters(host.GetJson($"odata/data/cases({caseId})"))["OrderNumber"]);
                var still = host.GetJson($"odata/data/cases({caseId})/workitems")["value"].Single();
                Assert.Equal(item, (long)still["ID"]);
                Assert.Equal("Register", (string)still["LABEL"]);
            }
        }

        // R100: the routes by task name find the case's pending workitem of that task: save by task name,
        // next through events(name) (as a pending activity, or as a task with $getEventAsTask); a name
        // with no pending workitem is refused.
        [Fact]
        public void TaskNameRoutesFindThePendingWorkitem()
        {
            using (var host = new Host().Bearer())
            {
                var customer = Unique("Task");
                var caseId = StartOrder(host, customer, 7);
                Call(host, $"odata/data/cases({caseId})/taskName(Register)/save(parameters=)", new[] { Field("PurchaseOrder.OrderNumber", customer + "-T") });
                Assert.Equal(customer + "-T", (string)Parameters(host.GetJson($"odata/data/cases({caseId})"))["OrderNumber"]);

                Call(host, $"odata/data/cases({caseId})/events(Register)/next(parameters=)", new object[0]);
                Assert.Equal("Approve", (string)host.GetJson($"odata/data/cases({caseId})/workitems")["value"].Single()["LABEL"]);
                Call(host, $"odata/data/cases({caseId})/events(Approve)/next(parameters=)?$getEventAsTask=true", new object[0]);
                Assert.Equal("Ship", (string)host.GetJson($"odata/data/cases({caseId})/workitems")["value"].Single()["LABEL"]);

                var refused = host.PostJson($"odata/data/cases({caseId})/events(Register)/next(parameters=)", new { parameters = new object[0] });
                Assert.Equal("The event 'Register' doesn't exist in current activities", (string)Host.Json(refused)["error"]["message"]);
            }
        }

        // R100 (FilterToQueryDefinition): the cases' $filter on the creation date keeps the cases from that
        // day on (the seed's case 101 was created on 2026-11-02, 102 on 2026-11-20), and before it.
        [Theory]
        [InlineData("creationDate ge 2026-11-10", 102, 101)]
        [InlineData("@CreationDate le 2026-11-10", 101, 102)]
        public void CasesFilterOnTheCreationDate(string filter, int kept, int dropped)
        {
            using (var host = new Host().Bearer())
            {
                var ids = host.GetJson("odata/data/cases?$top=1000&$filter=" + Uri.EscapeDataString(filter))["value"].Select(c => (int)c["ID"]).ToList();
                Assert.Contains(kept, ids);
                Assert.DoesNotContain(dropped, ids);
            }
        }

        // R100 (WorkflowServices): a value its attribute's validator refuses, or an xpath the process
        // entity lacks, stops the start with the reason.
        [Theory]
        [InlineData("PurchaseOrder.Amount", "abc", "The given value is not valid for PurchaseOrder.Amount")]
        [InlineData("PurchaseOrder.Nope", "x", "has no attribute PurchaseOrder.Nope")]
        public void StartRefusesBadFields(string xpath, string value, string reason)
        {
            using (var host = new Host().Bearer())
            {
                var response = host.PostJson($"odata/data/processes({Process})/start(parameters=)", new { parameters = new[] { Field(xpath, value) } });
                Assert.False(response.IsSuccessStatusCode);
                Assert.Contains(reason, (string)Host.Json(response)["error"]["message"]);
            }
        }

        // R101: create adds a Country row that lists back (under a $filter on its code); update changes it;
        // the creation parameters are the entity's attributes.
        [Fact]
        public void EntitiesCreateAndUpdateRows()
        {
            using (var host = new Host().Bearer())
            {
                Assert.Equal(new[] { "Code", "Name" },
                    host.GetJson($"odata/data/entities({CountryEntity})/creationParameters")["value"].Select(p => (string)p["xpath"]).ToArray());
                var code = Unique("Z");
                var id = (string)Call(host, $"odata/data/entities({CountryEntity})/create(parameters=)", new[] { Field("Code", code), Field("Name", "Land " + code) })["value"];
                var filter = Uri.EscapeDataString($"Code eq '{code}'");
                Assert.Equal(id, (string)host.GetJson($"odata/data/entities({CountryEntity})/values?$filter=" + filter)["value"].Single()["id"]);

                Call(host, $"odata/data/entities({CountryEntity})/values({id})/update(parameters=)", new[] { Field("Name", "Renamed " + code) });
                Assert.Equal("Renamed " + code, (string)Parameters(host.GetJson($"odata/data/entities({CountryEntity})/values({id})"), "Properties")["Name"]);
            }
        }

        // R101: a $filter keeps the matching rows only: of an entity's values (with functions, or in the "any"
        // form that becomes the entity query) and of a stuff's, before $orderby, $skip and $top.
        [Theory]
        [InlineData("entities", "startswith(Code,'{0}') and contains(Name,'2')", "", "2")]
        [InlineData("entities", "parameters/any(p: p/xpath eq 'Code' and p/value eq '{0}2')", "", "2")]
        [InlineData("stuff", "startswith(Code,'{0}')", "&$orderby=Name%20desc&$skip=1&$top=1", "1")]
        public void ValuesKeepTheRowsTheFilterMatches(string set, string filter, string options, string kept)
        {
            using (var host = new Host().Bearer())
            {
                var code = Unique("F");
                foreach (var n in new[] { "1", "2" })
                {
                    Call(host, $"odata/data/entities({CountryEntity})/create(parameters=)", new[] { Field("Code", code + n), Field("Name", "Land " + n) });
                }
                var path = (set == "entities" ? $"odata/data/entities({CountryEntity})" : $"odata/data/stuff({Countries})")
                    + "/values?$filter=" + Uri.EscapeDataString(string.Format(filter, code)) + options;
                Assert.Equal(code + kept, (string)Parameters(host.GetJson(path)["value"].Single(), "Properties")["Code"]);
            }
        }

        // R102: a query form lists its parameters and, run with a customer, returns that customer's cases;
        // $top and $skip page them (the count stays the total).
        [Fact]
        public void QueryFormRunsWithItsParameters()
        {
            using (var host = new Host().Bearer())
            {
                Assert.Equal(new[] { "Customer", "Amount" },
                    host.GetJson($"odata/data/queries({Search})/parameters")["value"].Select(p => (string)p["xpath"]).ToArray());
                var customer = Unique("Query");
                var first = StartOrder(host, customer, 12);
                var second = StartOrder(host, customer, 13);
                var path = $"odata/data/queries({Search})/executeQuery(parameters=)";
                Assert.Equal(new[] { first, second }, Call(host, path, new[] { Field("Customer", customer) })["value"].Select(r => (int)r["ID"]));
                var page = Call(host, path + "?$top=1&$skip=1", new[] { Field("Customer", customer) });
                Assert.Equal(second, (int)page["value"].Single()["ID"]);
                Assert.Equal(2, (int)page["@odata.count"]);
            }
        }

        // R103: metadata lists the caller's stakeholders with their contexts, searches and relevants, the
        // processes (only with the Processes page permission: jdoe has none), a process's navigations
        // (its collections) and the project name.
        [Fact]
        public void MetadataDescribesStakeholdersAndProcesses()
        {
            using (var jdoe = As("jdoe", "secret"))
            using (var host = new Host().Bearer())
            {
                var stakeholder = jdoe.GetJson("odata/metadata/stakeholders")["value"].Single();
                Assert.Equal("Customer", (string)stakeholder["name"]);
                Assert.Equal("CustomerOrders", (string)stakeholder["contexts"].Single()["name"]);
                Assert.Contains(jdoe.GetJson($"odata/metadata/stakeholders({OrderEntity})/searches")["value"], q => (string)q["id"] == Search);
                Assert.Contains(jdoe.GetJson($"odata/metadata/stakeholders({OrderEntity})/relevants")["value"], r => (string)r["name"] == "PurchaseOrder");
                Assert.Equal(HttpStatusCode.Forbidden, jdoe.Get("odata/metadata/processes").StatusCode);
                Assert.Contains(host.GetJson("odata/metadata/processes")["value"], p => (string)p["id"] == Process);
                var navigations = host.GetJson($"odata/metadata/processes({Process})/navigations")["value"].Select(n => (string)n["name"]).ToArray();
                Assert.Equal(new[] { "CustomerOrders", "BigOrders", "Countries" }, navigations);
                Assert.Equal("PrivaTo", (string)host.GetJson("odata/metadata/getProject()")["value"]);
            }
        }

        // R104: entity data by xpaths with a $filter, and with a process xpath (@CaseNumber) that goes
        // through the case query; an unknown instance is not found.
        [Fact]
        public void EntityQueryFiltersAndReadsProcessXPaths()
        {
            using (var host = new Host().Bearer())
            {
                var entities = host.GetJson("odata/query/entity")["value"];
                var order = entities.Single(e => (string)e["entityName"] == "PurchaseOrder");
                Assert.True((bool)order["isProcessEntity"]);
                Assert.Equal(HttpStatusCode.NotFound, host.Get($"odata/query/entity({order["entityId"]})/entityInstance({Guid.NewGuid()})").StatusCode);
                var customer = Unique("Entity");
                var caseId = StartOrder(host, customer, 3);
                var filter = Uri.EscapeDataString($"Customer eq '{customer}'");
                var plain = Call(host, "odata/query/executeEntityQuery(parameters=)?$filter=" + filter,
                    new { entity = "PurchaseOrder", xpaths = new[] { new { xpath = "Customer" }, new { xpath = "Amount" } } })["value"].Single();
                Assert.Equal(3m, (decimal)plain["Amount"]);
                var withCase = Call(host, "odata/query/executeEntityQuery(parameters=)?$filter=" + Uri.EscapeDataString($"@CaseNumber eq '{caseId}'"),
                    new { entity = "PurchaseOrder", xpaths = new[] { new { xpath = "Customer" }, new { xpath = "@CaseNumber" } } })["value"].Single();
                Assert.Equal(customer, (string)withCase["Customer"]);
                Assert.Equal(caseId.ToString(), (string)withCase["@CaseNumber"]);
            }
        }

        // R104 (ODataQueryController, FilterInboxToQueryDefinition): process xpaths only on process
        // entities; "gt" is not a query-engine operator.
        [Theory]
        [InlineData("Country", "@CaseNumber", "", "Process xpaths are allowed only for process entities")]
        [InlineData("PurchaseOrder", "@CaseNumber", "Amount gt 100", "Greater than operator not supported")]
        public void EntityQueryRefuses(string entity, string xpath, string filter, string reason)
        {
            using (var host = new Host().Bearer())
            {
                var response = host.PostJson("odata/query/executeEntityQuery(parameters=)" + (filter == "" ? "" : "?$filter=" + Uri.EscapeDataString(filter)),
                    new { parameters = new { entity, xpaths = new[] { new { xpath } } } });
                Assert.False(response.IsSuccessStatusCode);
                Assert.Contains(reason, (string)Host.Json(response)["error"]["message"]);
            }
        }

        private static string Code(object o) => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)));

        // R105: the base64 code names an entity file (streamed with its content type) or picture
        // (with an ETag that answers 304 when sent back).
        [Fact]
        public void FilesAndImagesStreamTheSeedData()
        {
            using (var host = new Host().Bearer())
            {
                var file = host.Get("odata/file?code=" + Uri.EscapeDataString(Code(new { entity = OrderEntity, key = 1, xpath = "Invoice", field = "1" })));
                Assert.Equal(HttpStatusCode.OK, file.StatusCode);
                Assert.Equal("text/plain", file.Content.Headers.ContentType.MediaType);
                Assert.Equal("Invoice of PO-1: 1200.50", Host.Text(file));

                var path = "odata/image?code=" + Uri.EscapeDataString(Code(new { entity = OrderEntity, key = 1, xpath = "Logo" }));
                var image = host.Get(path);
                Assert.Equal(HttpStatusCode.OK, image.StatusCode);
                var png = image.Content.ReadAsByteArrayAsync().Result;
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
                var again = new HttpRequestMessage(HttpMethod.Get, path);
                again.Headers.TryAddWithoutValidation("If-None-Match", image.Headers.ETag.Tag);
                Assert.Equal(HttpStatusCode.NotModified, host.Client.SendAsync(again).Result.StatusCode);
            }
        }

        // R106: library rules list their parameters (without the implicit first one) and run with the
        // values given, typed by the rule's declared parameters.
        [Fact]
        public void LibraryRulesRun()
        {
            using (var host = new Host().Bearer())
            {
                var total = host.GetJson("odata/rules/libraryRules")["value"].Single(r => (string)r["catalogName"] == "OrderTotal");
                Assert.Equal(new[] { "Amount", "Tax" }, total["parameters"].Select(p => (string)p["name"]).ToArray());
                var sum = Call(host, $"odata/rules/libraryRules({(string)total["id"]})/execute(parameters=)", new[] { new { value = "10.5" }, new { value = "2" } });
                Assert.True((bool)sum["success"]);
                Assert.Equal(12.5m, (decimal)sum["response"]);
                var echo = Call(host, "odata/rules/libraryRules(a0a0a0a0-0003-4b1c-8d2e-3f4a5b6c7d03)/execute(parameters=)", new[] { new { value = "hi" } });
                Assert.Equal("hi", (string)echo["response"]["Text"]);
            }
        }

        // R106 (RuleServices, RuleParametersService): a parameter without a value, or one its declared
        // type can't hold, answers success=false with the reason.
        [Theory]
        [InlineData("{\"type\":\"Decimal\"}", "parameter 1 value expected")]
        [InlineData("{\"value\":\"abc\"}", "Input string was not in a correct format.")]
        public void LibraryRuleRefusesBadParameters(string parameter, string reason)
        {
            using (var host = new Host().Bearer())
            {
                var answer = Call(host, "odata/rules/libraryRules(a0a0a0a0-0001-4b1c-8d2e-3f4a5b6c7d01)/execute(parameters=)", new[] { JObject.Parse(parameter) });
                Assert.False((bool)answer["success"]);
                Assert.Equal(reason, (string)answer["message"]);
            }
        }

        // R107: the inbox has the case columns; a new case shows in the cases, and in the caller's inbox
        // once its workitem reaches the caller's task (Approve, for admin).
        [Fact]
        public void WorkPortalShowsANewCase()
        {
            using (var host = new Host().Bearer())
            {
                Assert.Contains(host.GetJson("odata/workportal/inboxHeaders")["value"], h => (string)h["field"] == "@CaseNumber");
                var caseId = StartOrder(host, Unique("Inbox"), 1);
                var inbox = "odata/workportal/inboxData?$filter=" + Uri.EscapeDataString($"@IdCase eq {caseId}");
                Assert.Empty(host.GetJson(inbox)["value"]);
                var register = (long)host.GetJson($"odata/data/cases({caseId})/workitems")["value"].Single()["ID"];
                Call(host, $"odata/data/cases({caseId})/workitems({register})/next(parameters=)", new object[0]);
                var item = host.GetJson(inbox)["value"].Single();
                Assert.Equal(caseId, (int)item["@IdCase"]);
                Assert.True(JToken.DeepEquals(item, host.GetJson($"odata/workportal/inboxData({(int)item["id"]})")));
                Assert.Equal("Approve order", (string)item["@TaskDisplayName"]);
                Assert.Equal(caseId.ToString(), (string)item["@CaseNumber"]);
                Assert.Contains(host.GetJson("odata/workportal/cases")["value"], c => (int)c["id"] == caseId);
            }
        }

        // The oData controllers are OAuth2-only: no token (or only a session) gets 401; file and image
        // check for a caller themselves (CheckAuthentication).
        [Theory]
        [InlineData("odata/data/processes", true)]
        [InlineData("odata/metadata/stakeholders", true)]
        [InlineData("odata/query/entity", true)]
        [InlineData("odata/rules/libraryRules", true)]
        [InlineData("odata/workportal/inboxHeaders", true)]
        [InlineData("odata/file?code=e30=", false)]
        [InlineData("odata/image?code=e30=", false)]
        public void RoutesNeedACaller(string path, bool oauth2Only)
        {
            using (var host = new Host())
            {
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get(path).StatusCode);
                if (oauth2Only)
                {
                    host.SignIn();
                    Assert.Equal(HttpStatusCode.Unauthorized, host.Get(path).StatusCode);
                }
            }
        }

        // odata/query also needs the ReadOData scope: a token with Api only is refused there.
        [Fact]
        public void EntityQueryNeedsTheReadODataScope()
        {
            using (var host = As("admin", "admin123", "Api"))
            {
                Assert.Equal(HttpStatusCode.OK, host.Get("odata/data/processes").StatusCode);
                Assert.Equal(HttpStatusCode.Forbidden, host.Get("odata/query/entity").StatusCode);
            }
        }
    }
}
