/*
 * Integration tests for the entity, plan, template, query, stored-query, RPA, report and rule
 * endpoints. Each test opens its own Host, signs in (as admin unless a user is given), calls the
 * endpoints and asserts on status codes and JSON. The tests rely on seed data shared with
 * CasesTests: the PurchaseOrder entity and its rows 1 and 2, the Approve action, and the jdoe and
 * admin users. Names and order numbers are built from new Guids so that lookups with Single match
 * only what the test itself created. Send, SendForm and IsZip cover requests and checks that the
 * Host helpers used here do not offer.
 */
using System;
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
    /// Entity actions (R34), entities (R35, R36, R37), plans and templates (R54, R55),
    /// queries and stored query forms (R64, R65), the RPA callback (R66), reports (R68, R69) and
    /// rules (R70), over the seed entity PurchaseOrder (rows PO-1, PO-2) and its action Approve.
    /// R56 (SitesController) has its tests in SitesTests.
    /// </summary>
    public class EntitiesTests
    {
        /// <summary>
        /// Reuses the CasesTests entity guid, so both test classes address the same seeded
        /// PurchaseOrder entity.
        /// </summary>
        private const string Entity = CasesTests.EntityGuid;
        /// <summary>
        /// Query form guid passed as queryFormGuid by the search, export, rule and stored-query
        /// tests; it is used as given.
        /// </summary>
        private const string QueryForm = "9f000001-0001-4a1b-8c2d-3e4f5a6b7c01";

        /// <summary>
        /// Sends a JSON body only when one is given, so GET and DELETE calls go out without
        /// content. The call blocks on .Result because these xUnit tests are synchronous.
        /// </summary>
        private static HttpResponseMessage Send(Host host, HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
            {
                // Json.NET writes anonymous objects and JObjects alike, so a plan read back as
                // JSON can be edited and sent again as it is.
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            return host.Client.SendAsync(request).Result;
        }

        /// <summary>
        /// Form-encoded request for any verb. It is needed for the PUT on stored query forms,
        /// because the form helper used elsewhere (PostForm) only posts.
        /// </summary>
        private static HttpResponseMessage SendForm(Host host, HttpMethod method, string path, params (string Key, string Value)[] fields)
        {
            var request = new HttpRequestMessage(method, path)
            {
                Content = new FormUrlEncodedContent(fields.Select(f => new System.Collections.Generic.KeyValuePair<string, string>(f.Key, f.Value)))
            };
            return host.Client.SendAsync(request).Result;
        }

        /// <summary>
        /// An xlsx file is a ZIP archive, and a ZIP starts with the bytes "PK". The length check
        /// makes an empty or 1-byte body give false instead of an index error.
        /// </summary>
        private static bool IsZip(HttpResponseMessage response)
        {
            var bytes = response.Content.ReadAsByteArrayAsync().Result;
            return bytes.Length > 4 && bytes[0] == (byte)'P' && bytes[1] == (byte)'K';
        }

        // R34
        [Fact]
        public void EntityInstanceListsItsActions()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Single() also asserts that instance 1 has exactly one action.
                var action = host.GetJson("api/Entities/" + Entity + "/1/actions").Single();
                Assert.Equal(CasesTests.ApproveAction, (string)action["id"]);
                Assert.Equal("Approve", (string)action["display"]);
                Assert.Equal("Rule", (string)action["type"]);

                var caseId = CasesTests.StartCase(host);
                // Passing idCase must not change the list: the same single Approve action comes
                // back.
                Assert.Equal(CasesTests.ApproveAction, (string)host.GetJson("api/Entities/" + Entity + "/1/actions?idCase=" + caseId).Single()["id"]);
                // An entity guid that does not exist gives a non-success status; the exact code is
                // not pinned down.
                Assert.False(host.Get("api/Entities/" + Guid.NewGuid() + "/1/actions").IsSuccessStatusCode);
            }
        }

        // R35
        [Fact]
        public void CasesBySurrogateKeysFindACaseOfTheInstance()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // An instance key of its own, so that the cases of the seed orders stay as they are.
                var key = new Random().Next(1000, 1000000);
                // The entityMapping JSON binds the new case to PurchaseOrder with the random key.
                // Keys of 1000 or more keep it apart from the seed rows 1 and 2.
                var caseId = CasesTests.StartCase(host, ("entityMapping", "[{\"Xpath\":\"PurchaseOrder\",\"SurrogateKey\":[" + key + "]}]"));
                // Looks up cases by (entity guid, surrogate key) pairs. Here there is one pair, so
                // exactly one matching case is expected back.
                var response = host.PostJson("api/Entities/Cases", new { ids = new[] { new { GuidEntity = Entity, SurrogateKey = key } } });
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var found = Host.Json(response).Single();
                Assert.Equal(caseId, (int)found["idCase"]);
                Assert.Equal(key, (int)found["surrogateKey"]);
            }
        }

        /// <summary>EntityController.GetPictureA: the picture comes with its ETag; asking again with
        /// that ETag gives 304, and an attribute without a file gives 404.</summary>
        [Fact]
        public void PictureAnswersNotModifiedForItsETag()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Asks for the Logo attribute of instance 1, which has a picture file.
                var path = "api/Entities/" + Entity + "/Picture/1/Array?xpath=Logo";
                var first = host.Get(path);
                Assert.Equal(HttpStatusCode.OK, first.StatusCode);
                var bytes = first.Content.ReadAsByteArrayAsync().Result;
                // 0x89 followed by 'P' is the start of the PNG signature, so the body is the image
                // itself and not an error page.
                Assert.Equal(0x89, bytes[0]);
                Assert.Equal((byte)'P', bytes[1]);
                var etag = first.Headers.ETag;
                Assert.NotNull(etag);

                var again = new HttpRequestMessage(HttpMethod.Get, path);
                // Sends the ETag from the first reply back as If-None-Match. The server must see
                // it is unchanged and answer 304 with no body.
                again.Headers.IfNoneMatch.Add(etag);
                Assert.Equal(HttpStatusCode.NotModified, host.Client.SendAsync(again).Result.StatusCode);

                // Instance 2 has no Logo file, so the same path for row 2 gives 404.
                Assert.Equal(HttpStatusCode.NotFound, host.Get("api/Entities/" + Entity + "/Picture/2/Array?xpath=Logo").StatusCode);
            }
        }

        // R36
        [Fact]
        public void EntityExcelDownloadsAndLoadsBack()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Downloads the entity's rows as a workbook; IsZip confirms it is a real xlsx.
                var download = host.Get("api/Entities/Excel/" + Entity);
                Assert.Equal(HttpStatusCode.OK, download.StatusCode);
                Assert.True(IsZip(download));

                // Uploads the downloaded workbook unchanged as the "file" part, so the load must
                // accept its own export format.
                var upload = new MultipartFormDataContent();
                var file = new ByteArrayContent(download.Content.ReadAsByteArrayAsync().Result);
                file.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                upload.Add(file, "file", "PurchaseOrder.xlsx");
                Assert.Equal(HttpStatusCode.OK, host.Post("api/Entities/Excel/" + Entity, upload).StatusCode);

                var state = host.GetJson("api/Entities/Excel/" + Entity + "/State");
                Assert.Equal(0, (int)state["rejected"]);
                // At least the two seed rows come back updated. The check uses >= because other
                // tests, such as the query search, add rows to the entity.
                Assert.True((int)state["updated"] >= 2);
            }
        }

        // R37
        [Fact]
        public void EntitiesRestListsEntitiesInstancesAndIdsByBusinessKey()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var entity = host.GetJson("rest/Entities").Single(e => (string)e["guid"] == Entity);
                Assert.Equal("PurchaseOrder", (string)entity["name"]);

                var brief = host.GetJson("rest/Entities/" + Entity + "/Instances/Brief");
                // Brief pairs each instance id with its display value; row 2 shows its order
                // number PO-2.
                Assert.Contains(brief, i => (int)i["id"] == 2 && (string)i["value"] == "PO-2");

                // The business key is the JSON {"OrderNumber":"PO-2"}, escaped into the query
                // string. It resolves to surrogate key 2.
                var id = host.GetJson("rest/Entities/Names/PurchaseOrder/BusinessKeysIds?businessKeys=" + Uri.EscapeDataString("{\"OrderNumber\":\"PO-2\"}"));
                Assert.Equal(2, (int)id["surrogateKey"]);

                // The accumulated context holds instance 1 of PurchaseOrder. The mapping must
                // offer Approve for it, with that same key.
                var mapping = Host.Json(host.PostForm("rest/Entities/Mapping",
                    ("accumulatedContext", "[{\"GuidEntity\":\"" + Entity + "\",\"SurrogateKey\":1,\"Xpath\":\"PurchaseOrder\"}]"),
                    ("guidEntity", Entity), ("xpathContext", "PurchaseOrder"),
                    ("collectionId", Guid.Empty.ToString()), ("collectionType", "Entity"))).Single();
                Assert.Equal(CasesTests.ApproveAction, (string)mapping["guidAction"]);
                Assert.Equal(1, (int)mapping["mapping"].Single()["surrogateKey"]);
            }
        }

        // R54
        [Fact]
        public void PlanIsCreatedUpdatedExecutedAndAborted()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var name = "Plan " + Guid.NewGuid().ToString("N");
                // Creating a plan answers 201 with the new plan's id in the body.
                var created = Send(host, HttpMethod.Post, "api/Plans/Guid", new
                {
                    Name = name,
                    Activities = new[] { new { Name = "Call the customer", UserGuid = CasesTests.JdoeGuid, Duration = 2 } }
                });
                Assert.Equal(HttpStatusCode.Created, created.StatusCode);
                var id = (string)Host.Json(created)["id"];

                var plan = host.GetJson("api/Plans/Guid/" + id);
                Assert.Equal(name, (string)plan["name"]);
                var activity = (JObject)plan["activities"].Single();
                Assert.Equal(CasesTests.JdoeGuid, (string)activity["userGuid"]);

                // The plan read back is edited in place and sent as the PUT body, so its id
                // matches the route. The next test checks what happens when they differ.
                plan["name"] = name + " v2";
                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Put, "api/Plans/Guid/" + id, plan).StatusCode);
                Assert.Equal(name + " v2", (string)host.GetJson("api/Plans/Guid/" + id)["name"]);

                // After Execute, both the plan and its single activity report state 1.
                Assert.Equal(HttpStatusCode.OK, host.PostForm("api/Plans/Execute", ("idPlan", id)).StatusCode);
                var running = host.GetJson("api/Plans/Guid/" + id);
                Assert.Equal(1, (int)running["currentState"]);
                Assert.Equal(1, (int)running["activities"].Single()["state"]);

                // The DELETE goes to api/Plans/{id}, not api/Plans/Guid. The plan stays readable,
                // and its currentState moves from 1 to 3.
                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Delete, "api/Plans/" + id).StatusCode);
                Assert.Equal(3, (int)host.GetJson("api/Plans/Guid/" + id)["currentState"]);
            }
        }

        /// <summary>PlansController: an update whose body names another plan is a bad request and
        /// changes nothing; an unknown plan is not found.</summary>
        [Fact]
        public void PlanUpdateNeedsTheSameIdAndUnknownPlanIsNotFound()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var id = (string)Host.Json(Send(host, HttpMethod.Post, "api/Plans/Guid", new { Name = "Kept" }))["id"];
                // The body's Id is a new Guid that differs from the route id. The server must
                // refuse with 400, and the re-read below shows the name stayed "Kept".
                var other = Send(host, HttpMethod.Put, "api/Plans/Guid/" + id, new { Id = Guid.NewGuid(), Name = "Changed" });
                Assert.Equal(HttpStatusCode.BadRequest, other.StatusCode);
                Assert.Equal("Kept", (string)host.GetJson("api/Plans/Guid/" + id)["name"]);

                // An unknown plan id gives a non-success status.
                Assert.False(host.Get("api/Plans/Guid/" + Guid.NewGuid()).IsSuccessStatusCode);
            }
        }

        // R55
        [Fact]
        public void PlanSavedAsTemplateMakesNewPlans()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var source = (string)Host.Json(Send(host, HttpMethod.Post, "api/Plans/Guid", new
                {
                    Name = "Source",
                    Activities = new[] { new { Name = "Prepare", UserGuid = CasesTests.AdminGuid, Duration = 1 } }
                }))["id"];
                var templateName = "Template " + Guid.NewGuid().ToString("N");
                // Saves the source plan as a template under a unique name; the server answers 201.
                Assert.Equal(HttpStatusCode.Created, host.PostJson("api/Plans/Templates", new { idPlan = source, name = templateName }).StatusCode);

                var template = host.GetJson("api/Templates").Single(t => (string)t["name"] == templateName);
                // The template records the plan it was made from.
                Assert.Equal(source, (string)template["idSourcePlan"]);

                // A plan made from the template takes its name from the body and its activities
                // from the source plan, so "Prepare" must reappear.
                var made = Send(host, HttpMethod.Post, "api/Templates/" + (string)template["id"] + "/PlansGuid", new { Name = "From template" });
                Assert.Equal(HttpStatusCode.Created, made.StatusCode);
                var plan = host.GetJson("api/Plans/Guid/" + (string)Host.Json(made)["planId"]);
                Assert.Equal("From template", (string)plan["name"]);
                Assert.Equal("Prepare", (string)plan["activities"].Single()["name"]);
            }
        }

        // R64
        [Fact]
        public void QueriesSearchCasesFormsAndExport()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var caseId = CasesTests.StartCase(host);
                // The number search holds the text: the case of its own among the cases whose number holds it.
                var found = host.GetJson("rest/Queries/SearchCases?i_radNumber=" + caseId)["cases"].Single(c => (int)c["idCase"] == caseId);
                // A freshly started case sits on its first task, Register order.
                Assert.Equal("Register order", (string)found["currentTasks"].Single());

                // A row of its own, with an order number no other row holds.
                var number = "PO-" + Guid.NewGuid().ToString("N");
                // Adds a row through the SOAP entity service. The result text is the new surrogate
                // key, parsed as an int.
                var key = int.Parse(WebServicesTests.Result(WebServicesTests.Call(host, "WebServices/EntityManagerSOA.asmx", null, "SaveEntityInstance", ("entityName", "PurchaseOrder"),
                    ("instanceJson", new JObject { ["OrderNumber"] = number, ["Amount"] = 5, ["Customer"] = "Acme" }.ToString())), "SaveEntityInstance").Value);
                // Filters on the unique order number, so Single proves the search matches exactly
                // one row: the new one.
                var parameters = "[{\"xpath\":\"OrderNumber\",\"value\":\"" + number + "\"}]";
                var search = Host.Json(host.PostForm("rest/Queries/Search", ("queryFormGuid", QueryForm), ("entityGuid", Entity), ("parameters", parameters)));
                var row = search["rows"].Single();
                Assert.Equal(key, (int)row["surrogateKey"]);

                // Exports with the same filter; the result must be an xlsx (ZIP) file.
                var excel = host.PostForm("rest/Queries/ExportToExcel", ("queryFormGuid", QueryForm), ("entityGuid", Entity), ("parameters", parameters));
                Assert.Equal(HttpStatusCode.OK, excel.StatusCode);
                Assert.True(IsZip(excel));

                // A seed cube is deleted once; then it, like an unknown one, is not there to delete.
                Assert.True((bool)Host.Json(host.Client.DeleteAsync("rest/Queries/Cubes/2").Result)["deleted"]);
                Assert.False((bool)Host.Json(host.Client.DeleteAsync("rest/Queries/Cubes/2").Result)["deleted"]);
                Assert.False((bool)Host.Json(host.Client.DeleteAsync("rest/Queries/Cubes/99").Result)["deleted"]);
            }
        }

        /// <summary>QueryController.ValidateMaxPageSizePagination: SearchCases takes up to 780 cases a page.</summary>
        [Theory]
        [InlineData(780, true)]
        [InlineData(781, false)]
        public void SearchCasesPageSizeIsBounded(int pageSize, bool accepted)
        {
            using (var host = new Host())
            {
                host.SignIn();
                // With 780 a page, the request succeeds. With 781 it is refused, and the error
                // text names the 780 limit.
                var response = host.Get("rest/Queries/SearchCases?pageSize=" + pageSize);
                Assert.Equal(accepted, response.IsSuccessStatusCode);
                if (!accepted)
                {
                    Assert.Contains("780", response.Content.ReadAsStringAsync().Result);
                }
            }
        }

        // R65
        [Fact]
        public void StoredQueryFormIsSavedUpdatedAndDeleted()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var name = "Query " + Guid.NewGuid().ToString("N");
                // Saves a form shared with user 2. The reply's response field holds the new id,
                // which Mine uses to find it.
                var id = (int)Host.Json(host.PostForm("rest/StoredQueryForms", ("guid", QueryForm), ("definition", "{\"name\":\"" + name + "\"}"), ("users", "2")))["response"];

                // Re-reads the list on each call and returns null once the form is gone, which the
                // delete check relies on.
                JToken Mine() => host.GetJson("rest/StoredQueryForms")["storedQueryForms"].SingleOrDefault(f => (int)f["id"] == id);
                var saved = Mine();
                Assert.Equal(name, (string)saved["definition"]["name"]);
                Assert.Equal(2, (int)saved["users"].Single());
                // idUser 1 is the signed-in admin, the same owner the transfer test expects for
                // AdminGuid.
                Assert.Equal(1, (int)saved["idUser"]);

                // The PUT's status is not checked; the re-read below shows whether the new
                // definition was stored.
                SendForm(host, HttpMethod.Put, "rest/StoredQueryForms", ("id", id.ToString()), ("guid", QueryForm), ("definition", "{\"name\":\"" + name + " v2\"}"));
                Assert.Equal(name + " v2", (string)Mine()["definition"]["name"]);

                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Delete, "rest/StoredQueryForms/" + id).StatusCode);
                Assert.Null(Mine());
            }
        }

        // R65 (transfer)
        [Fact]
        public void StoredQueriesTransferToAnotherOwner()
        {
            using (var jdoe = new Host())
            {
                jdoe.SignIn("jdoe", "secret");
                var name = "Query " + Guid.NewGuid().ToString("N");
                var id = (int)Host.Json(jdoe.PostForm("rest/StoredQueryForms", ("guid", QueryForm), ("definition", "{\"name\":\"" + name + "\"}")))["response"];

                // Moves all of jdoe's stored queries to admin, and the server answers 202. The
                // checks right after expect the move to be done by the time the reply arrives.
                var moved = jdoe.PostForm("rest/StoredQueryForms/TransferQueries", ("guidUserSource", CasesTests.JdoeGuid), ("guidUserTarget", CasesTests.AdminGuid));
                Assert.Equal(HttpStatusCode.Accepted, moved.StatusCode);
                var adminQueries = Host.Json(jdoe.PostForm("rest/StoredQueryForms/QueriesByUser", ("guidUser", CasesTests.AdminGuid)))["storedQueryForms"];
                Assert.Equal(1, (int)adminQueries.Single(f => (int)f["id"] == id)["idUser"]);
                // After the move, jdoe no longer owns the query.
                Assert.DoesNotContain(Host.Json(jdoe.PostForm("rest/StoredQueryForms/QueriesByUser", ("guidUser", CasesTests.JdoeGuid)))["storedQueryForms"], f => (int)f["id"] == id);
            }
        }

        // R66
        [Fact]
        public void RpaCallbackCompletesTheWorkItem()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var caseId = CasesTests.StartCase(host);
                // The work item of the case's current assignment; the callback must name it to
                // complete it.
                var workItem = (long)CasesTests.Assignee(host, caseId)["idWorkitem"];
                // OAuth2 password grant with scope RPA. The access token from it is the only
                // credential the callback request carries.
                var token = Host.Json(host.PostForm("oauth2/server/token", ("grant_type", "password"), ("username", "admin"), ("password", "admin123"),
                    ("client_id", "test-client"), ("client_secret", "test-secret"), ("scope", "RPA")))["access_token"];

                var request = new HttpRequestMessage(HttpMethod.Post, "api/rpa/automation/callback")
                {
                    Content = new StringContent("{\"result\":\"shipped\"}", Encoding.UTF8, "application/json")
                };
                // The callback names the work item, the case and a fresh RPA instance id in X-Biz
                // headers.
                request.Headers.Add("X-Biz-WorkItemId", workItem.ToString());
                request.Headers.Add("X-Biz-RPAInstanceId", Guid.NewGuid().ToString());
                request.Headers.Add("X-Biz-CaseId", caseId.ToString());
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)token);
                // Sent through a second Host that never signed in, so the bearer token alone has
                // to authorize the call.
                using (var bot = new Host())
                {
                    var response = bot.Client.SendAsync(request).Result;
                    // On failure, the response body is shown as the assertion message.
                    Assert.True(response.IsSuccessStatusCode, response.Content.ReadAsStringAsync().Result);
                }
                // Completing the work item moves the case on from Register order to Approve order.
                Assert.Equal("Approve order", (string)CasesTests.Assignee(host, caseId)["taskDisplayName"]);
            }
        }

        // R68
        [Fact]
        public void AnalyticsShowProcessLoadDimensionsAndSensors()
        {
            using (var host = new Host())
            {
                host.SignIn();
                CasesTests.StartCase(host);
                // The counts use >= because other cases of the process may also be open.
                var load = host.GetJson("rest/Reports/BAM/Process/LoadAnalysis")["processes"].Single(p => (string)p["DisplayName"] == "Purchase order");
                Assert.True((int)load["OpenCases"] >= 1);
                Assert.True((int)load["PendingByTask"]["Register order"] >= 1);

                // Other tests add dimensions to the process (DimensionIsCreatedEditedAndDeleted): the seed's is among them.
                Assert.Contains(Host.Json(host.PostForm("rest/Reports/Components/DimensionsList", ("filters", "{\"idWfClass\":1}")))["dimensions"], d => (string)d["entityPath"] == "PurchaseOrder.Customer");

                var sensors = host.GetJson("rest/Reports/Sensors")["sensors"];
                Assert.Contains(sensors, s => (string)s["name"] == "Orders approved" && (string)s["type"] == "Counter");

                // Analysis queries: the user's own are listed and deleted; another user's are neither.
                var queries = host.GetJson("rest/Reports/AnalysisQueries")["queries"];
                // Only the user's own analysis query, id 1, is listed.
                Assert.Equal(new[] { 1 }, queries.Select(q => (int)q["id"]));
                // Query 2 belongs to another user, so deleting it reports false and leaves it in
                // place.
                Assert.False((bool)Host.Json(host.Client.DeleteAsync("rest/Reports/AnalysisQueries?id=2").Result)["deleted"]);
                Assert.True((bool)Host.Json(host.Client.DeleteAsync("rest/Reports/AnalysisQueries?id=1").Result)["deleted"]);
                Assert.Empty(host.GetJson("rest/Reports/AnalysisQueries")["queries"]);
            }
        }

        // R69; the case list export needs a session.
        [Fact]
        public void ReportsExportExcelAndTheCaseSummaryDocument()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // filters=%7B%7D is "{}" URL-encoded, which means the report runs with no filters.
                var excel = host.Get("rest/Reports/reportToExcel?reportName=ProcessLoad&filters=%7B%7D");
                Assert.Equal(HttpStatusCode.OK, excel.StatusCode);
                Assert.True(IsZip(excel));

                var caseId = CasesTests.StartCase(host);
                Assert.True((bool)host.GetJson("rest/Reports/caseAccess?idCase=" + caseId)["canAccess"]);
                var pdf = host.Get("rest/Reports/CaseSummary/" + caseId);
                Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
                // The PDF is read as ASCII so that its uncompressed text can be searched for the
                // summary lines.
                var text = Encoding.ASCII.GetString(pdf.Content.ReadAsByteArrayAsync().Result);
                Assert.StartsWith("%PDF", text);
                Assert.Contains("Case summary " + caseId, text);
                Assert.Contains("Register order - Pending - John Doe", text);
            }
            // A new Host that has not signed in has no session, so the case list export answers
            // 401.
            Assert.Equal(HttpStatusCode.Unauthorized, new Host().PostForm("rest/Reports/caseListToExcel", ("filters", "{}"), ("user", CasesTests.AdminGuid)).StatusCode);
        }

        // R70
        [Fact]
        public void RulesRunOnOneOrSeveralInstances()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Runs the Approve rule on instance 1; the server answers with a bare JSON true.
                var one = host.PostForm("api/Rules/" + CasesTests.ApproveAction + "/Execute", ("entityId", Entity), ("surrogateKey", "1"));
                Assert.True((bool)Host.Json(one));
                // The same rule on keys 1 and 2 in one call, through ExecuteMultiple.
                var many = host.PostJson("api/Rules/" + CasesTests.ApproveAction + "/ExecuteMultiple", new { entityId = Entity, surrogateKey = new[] { 1, 2 } });
                Assert.True((bool)Host.Json(many));

                // Empty parameters list every row. Only the seed rows (keys 1 and 2) are checked,
                // since other rows were never approved.
                var approved = Host.Json(host.PostForm("rest/Queries/Search", ("queryFormGuid", QueryForm), ("entityGuid", Entity), ("parameters", "[]")))["rows"];
                Assert.All(approved.Where(r => (int)r["surrogateKey"] <= 2), r => Assert.Equal("Approved", (string)r["approval"]));

                // A rule guid that does not exist gives a non-success status.
                var unknown = host.PostForm("api/Rules/" + Guid.NewGuid() + "/Execute", ("entityId", Entity), ("surrogateKey", "1"));
                Assert.False(unknown.IsSuccessStatusCode);
            }
        }
    }
}
