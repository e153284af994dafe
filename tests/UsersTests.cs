/*
 * Integration tests that drive a Host over HTTP against the seed data: user settings, pictures,
 * working time, sync, authentication, reports and the current user's collections, shortcuts,
 * searches and entity navigation. Each test opens its own Host in a using block and usually signs
 * in, either with the default account or the seller account ("jdoe", "secret"), so sessions are
 * never shared. Values that persist are made with Unique, so reruns and other tests do not
 * collide. Where a test changes shared seed data, it puts the old value back where it can. The
 * small helpers here build form, JSON and filter content, and Send reaches HTTP methods by going
 * straight through the host's client.
 */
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
    /// Users (R89–R94: api/Users and rest/Users) and the current user's own items
    /// (R95–R98: api/CurrentUser collections, shortcuts, searches and entity navigation), over the seed
    /// users admin (1), jdoe (2) and locked (3, disabled), the process PurchaseOrder and its entity.
    /// </summary>
    public class UsersTests
    {
        /// <summary>
        /// These seed ids are taken from CasesTests so both test classes point at the same users,
        /// entity and process.
        /// </summary>
        private const string AdminGuid = CasesTests.AdminGuid;
        private const string JdoeGuid = CasesTests.JdoeGuid;
        private const string Entity = CasesTests.EntityGuid;
        /// <summary>
        /// Seed ids for a working-time schema, two collections and a saved query form; the tests
        /// below use them as route parts and expected values.
        /// </summary>
        private const string StandardSchema = "57a0d000-0001-4c1e-9a1d-000000000001";
        private const string CustomerOrders = "c0110001-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string BigOrders = "c0110002-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string OrdersByCustomer = "9f000001-0001-4a1b-8c2d-3e4f5a6b7c01";

        /// <summary>
        /// Format "N" gives 32 hex digits with no hyphens, and the first 8 are kept.
        /// Unique("page-") gives "page-" followed by 8 hex digits, and Unique("") gives just the 8
        /// digits.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Blocks on Result, so the test waits for the response. The request goes through
        /// host.Client, so it carries whatever that client holds for the signed-in session. Content
        /// is optional, which lets bodiless GET and DELETE calls use the same helper.
        /// </summary>
        private static HttpResponseMessage Send(Host host, HttpMethod method, string path, HttpContent content = null) =>
            host.Client.SendAsync(new HttpRequestMessage(method, path) { Content = content }).Result;

        /// <summary>
        /// Turns key and value pairs into a form-encoded body in the order given. A repeated key is
        /// sent twice.
        /// </summary>
        private static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) =>
            new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));

        /// <summary>
        /// A string is sent as given and anything else is serialized. So passing
        /// JsonConvert.SerializeObject(x) sends x's JSON as raw text, not as a quoted string.
        /// </summary>
        private static StringContent Json(object body) =>
            new StringContent(body is string s ? s : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>
        /// Builds a JSON array of objects with xpath and value fields, then escapes it for use as a
        /// query-string value.
        /// </summary>
        private static string Filters(params (string Xpath, string Value)[] filters) =>
            Uri.EscapeDataString(JsonConvert.SerializeObject(filters.Select(f => new { xpath = f.Xpath, value = f.Value })));

        // R89: the signed-in user's settings, picture and window preferences are saved and read back.
        [Fact]
        public void OwnSettingsPictureAndWindowPreferencesAreReadBack()
        {
            using (var host = new Host())
            {
                // SignIn with no arguments uses the account whose id is AdminGuid, as the picture
                // lookup below shows.
                host.SignIn();
                var before = host.GetJson("rest/Users/CurrentUser");
                var startPage = Unique("page-");
                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Put, "api/Users/UpdateSettings", Form(("startPage", startPage))).StatusCode);
                var after = host.GetJson("rest/Users/CurrentUser");
                // The old start page is put back before the assertions, so a failing assertion
                // does not leave the seed user's setting changed.
                Send(host, HttpMethod.Put, "api/Users/UpdateSettings", Form(("startPage", (string)before["startPage"])));
                Assert.Equal(startPage, (string)after["startPage"]);
                // Fields that the request leaves out stay as they were.
                Assert.Equal((string)before["email"], (string)after["email"]);
                Assert.Equal((string)before["fullName"], (string)after["fullName"]);

                // Sixteen random bytes in base64 make a picture value that no earlier run can have
                // stored.
                var picture = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                Assert.Equal("Success", (string)Host.Json(host.PostForm("api/Users/userPicture", ("content", picture)))["message"]);
                // The pictures are looked up by the admin's guid, and exactly one entry must come
                // back holding the stored content.
                var pictures = Host.Json(host.PostForm("rest/Users/UserPicturesGuid", ("userIds", AdminGuid)))["pictures"];
                Assert.Equal(picture, (string)pictures.Single()["picture"]);

                var rows = Unique("");
                // The preferences are sent as a JSON object and read back through the same route.
                // A fresh row count shows that the value really was written.
                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Put, "api/Users/data/WindowPreferences", Json(new { workportal = new { numberRows = rows } })).StatusCode);
                Assert.Equal(rows, (string)host.GetJson("api/Users/data/WindowPreferences")["workportal"]["numberRows"]);

                // The route takes the numeric user id 2, and one of the stakeholders it lists must
                // point at the seed entity.
                Assert.Contains(host.GetJson("api/Users/2/Stakeholders"), s => (string)s["guidEntity"] == Entity);
            }
        }

        // R90: a user's working-time data is saved under a schema and read back; the bulk sync (an OAuth2
        // client with the Content scope) updates a user that is there (the seed user locked) and counts the
        // entry without a user name; a user that is not there yet is not added without a licence (the
        // licence error through the controller's error path).
        [Fact]
        public void WorkingTimeDataAndUserSyncAreSaved()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var description = Unique("holiday ");
                var data = JsonConvert.SerializeObject(new { userData = new[] { new { from = "2031-05-01T00:00:00", to = "2031-05-02T00:00:00", working = false, description } } });
                // data is already JSON text, and it is serialized again here, so the body is a
                // JSON string literal that holds the JSON. The save route takes user id 3 and the
                // schema id in its path.
                var saved = Send(host, HttpMethod.Put, "api/Users/3/WorkingTimeSchemaData/" + StandardSchema, Json(JsonConvert.SerializeObject(data)));
                Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
                var read = host.GetJson("api/Users/3/WorkingTimeSchemaData");
                Assert.Equal(StandardSchema, (string)read["workingTimeSchema"]["id"]);
                Assert.Contains(read["workingTimeUserDataCollection"], d => (string)d["description"] == description);
                // An unknown schema is refused.
                Assert.Equal(HttpStatusCode.BadRequest, Send(host, HttpMethod.Put, "api/Users/3/WorkingTimeSchemaData/" + Guid.NewGuid(), Json(JsonConvert.SerializeObject(data))).StatusCode);
                // Another user's working time needs the ResourcesUsers page; one's own doesn't.
                using (var seller = new Host())
                {
                    seller.SignIn("jdoe", "secret");
                    // The seller gets 403 both reading and writing user 3's data, but 200 reading
                    // their own id, 2.
                    Assert.Equal(HttpStatusCode.Forbidden, seller.Get("api/Users/3/WorkingTimeSchemaData").StatusCode);
                    Assert.Equal(HttpStatusCode.Forbidden, Send(seller, HttpMethod.Put, "api/Users/3/WorkingTimeSchemaData/" + StandardSchema, Json(JsonConvert.SerializeObject(data))).StatusCode);
                    Assert.Equal(HttpStatusCode.OK, seller.Get("api/Users/2/WorkingTimeSchemaData").StatusCode);
                }

                // Registers a client-credentials application limited to the Content scope. Its
                // data holds the client id and secret that the token request needs.
                var app = Host.Json(host.PostJson("oauth2/server/application", new
                {
                    name = Unique("Sync "), description = "sync", authorization_grant_type = "client_credentials", redirect_uri = "http://localhost/cb",
                    default_userDomain = "domain", default_userName = "admin", allowed_scope = "Content"
                }))["data"];
                var token = (string)Host.Json(host.PostForm("oauth2/server/token", ("grant_type", "client_credentials"),
                    ("client_id", (string)app["client_id"]), ("client_secret", (string)app["client_secret"]), ("scope", "Content")))["access_token"];
                // The sync call uses a new HttpClient with no cookies from a sign-in, so only the
                // bearer token authenticates it. The users go in a Data array.
                JToken Sync(params object[] users)
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, "api/Users/sync") { Content = Json(new { Data = users }) };
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    using (var client = new HttpClient { BaseAddress = Host.BaseAddress })
                    {
                        return Host.Json(client.SendAsync(request).Result);
                    }
                }
                var fullName = Unique("Synced ");
                // Two entries are sent: an existing user is updated, and an empty user name counts
                // as an error. That gives 1 updated, 1 error and 2 processed in total.
                var result = Sync(new { UserName = "locked", Domain = "domain", FullName = fullName }, new { UserName = "" });
                Assert.Equal(1, (int)result["numberOfUsersUpdated"]);
                Assert.Equal(1, (int)result["numberOfUsersWithError"]);
                Assert.Equal(2, (int)result["totalUsersProcessed"]);
                // The admin search must show the new full name, which proves the update was
                // written and not only counted.
                Assert.Equal(fullName, (string)host.GetJson("rest/Users/SearchUsersForAdmin?userName=locked")["users"].Single()["fullName"]);

                var userName = Unique("sync_");
                // A new user name cannot be created without a licence. The call gives 0 created, 1
                // error carrying the licence message, and no user found by a later search.
                var refused = Sync(new { UserName = userName, Domain = "domain", FullName = "Synced " + userName });
                Assert.Equal(0, (int)refused["numberOfUsersCreated"]);
                Assert.Equal(1, (int)refused["numberOfUsersWithError"]);
                Assert.Equal("No valid licence is installed.", (string)refused["errors"].Single()["message"]);
                Assert.Empty(host.GetJson("rest/Users/SearchUsersForAdmin?userName=" + userName)["users"]);
            }
        }

        // R90: the authorization reports are Excel workbooks.
        [Theory]
        [InlineData("api/Users/Excel/Active")]
        [InlineData("api/Users/Excel/Inactive")]
        public void AuthorizationReportsAreWorkbooks(string path)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var response = host.Get(path);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var bytes = response.Content.ReadAsByteArrayAsync().Result;
                // An Excel workbook is a ZIP package, and every ZIP file starts with the bytes
                // "PK". Checking that the length is above 4 keeps the two index reads inside the
                // array.
                Assert.True(bytes.Length > 4 && bytes[0] == (byte)'P' && bytes[1] == (byte)'K');
            }
        }

        // R91: the current user comes with the session's XSRF token; the anonymous check answers for the
        // password given; logging off ends the session.
        [Fact]
        public void SessionUserAuthenticationCheckAndLogOff()
        {
            using (var host = new Host())
            {
                // SignIn returns the sign-in JSON, whose xsrfToken must equal the XSRFToken
                // reported by the current-user route.
                var signIn = host.SignIn("jdoe", "secret");
                var current = host.GetJson("rest/Users/CurrentUserGuid");
                Assert.Equal(JdoeGuid, (string)current["id"]);
                Assert.Equal("jdoe", (string)current["userName"]);
                Assert.Equal((string)signIn["xsrfToken"], (string)current["XSRFToken"]);
                Assert.Contains("domain", host.GetJson("rest/Users/Domains").Select(d => (string)d));

                // A separate Host that never signs in checks that UserAuthentication answers
                // without a session.
                using (var anonymous = new Host())
                {
                    // The password travels in the posted form, not in the address.
                    Assert.True((bool)Host.Json(anonymous.PostForm("rest/Users/UserAuthentication", ("userName", "jdoe"), ("password", "secret"), ("domain", "domain")))["authenticated"]);
                    // A wrong password does not fail the request. It gives authenticated false
                    // together with a message that is not empty.
                    var refused = Host.Json(anonymous.PostForm("rest/Users/UserAuthentication", ("userName", "jdoe"), ("password", "wrong"), ("domain", "domain")));
                    Assert.False((bool)refused["authenticated"]);
                    Assert.False(string.IsNullOrEmpty((string)refused["message"]));
                }

                Assert.Equal(HttpStatusCode.OK, host.Get("rest/Users/LogOff").StatusCode);
                // After LogOff the same host gets 401, so the session cookie no longer counts.
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get("rest/Users/CurrentUserGuid").StatusCode);
            }
        }

        // R91: a userIdentity that names nobody gives the anonymous user, still with the XSRF token.
        [Fact]
        public void CurrentUserGuidForAnUnknownIdentityIsAnonymous()
        {
            using (var host = new Host())
            {
                var signIn = host.SignIn();
                // An identity that matches no user gives the empty guid as the id, not an error,
                // and the session's XSRF token still comes back.
                var current = host.GetJson("rest/Users/CurrentUserGuid?userIdentity=" + Unique("nobody"));
                Assert.Equal(Guid.Empty.ToString(), (string)current["id"]);
                Assert.Equal((string)signIn["xsrfToken"], (string)current["XSRFToken"]);
            }
        }

        // R92: user search, users by ids and pictures follow the request.
        [Fact]
        public void UserLookupsFollowTheRequest()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // The partial name "jdo" must match exactly one user.
                var users = host.GetJson("rest/Users/SearchUsersForAdmin?userName=jdo")["users"];
                Assert.Equal("jdoe", (string)users.Single()["userName"]);
                Assert.Contains(host.GetJson("rest/Users?fullName=John")["users"], u => (int)u["idUser"] == 2);

                // The ids go as a JSON array in one form field. The result is sorted because the
                // order of the response is not fixed by the test.
                var byIds = Host.Json(host.PostForm("rest/Users/ByIds", ("ids", "[1,3]")))["users"];
                Assert.Equal(new[] { 1, 3 }, byIds.Select(u => (int)u["idUser"]).OrderBy(i => i));

                // The requested width comes back in the picture entry.
                var pictures = Host.Json(host.PostForm("rest/Users/UserPicturesGuid", ("userIds", JdoeGuid), ("width", "20")))["pictures"];
                Assert.Equal(JdoeGuid, (string)pictures.Single()["id"]);
                Assert.Equal(20, (int)pictures.Single()["width"]);
            }
        }

        // R92: a picture request whose fields hold characters that could carry a script is refused.
        [Theory]
        [InlineData("userIds", "\"onerror")]
        [InlineData("width", "50;")]
        [InlineData("square", "(true)")]
        public void PictureRequestWithIllegalCharactersIsRefused(string field, string value)
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Each row starts from a valid request, removes any field with the same key and
                // adds the bad value. So the "userIds" row replaces the guid, while the width and
                // square rows add a field next to it.
                var fields = new List<(string, string)> { ("userIds", JdoeGuid) };
                fields.RemoveAll(f => f.Item1 == field);
                fields.Add((field, value));
                var body = Host.Json(host.PostForm("rest/Users/UserPicturesGuid", fields.ToArray()));
                // The refusal comes back as an error field in the JSON body; the status code is
                // not checked.
                Assert.Equal("Some fields have illegal characters", (string)body["error"]);
            }
        }

        // R93: a refused sign-in appears in the authentication log; mass deletion answers for the prefix.
        [Fact]
        public void AuthenticationLogAndMassDeletion()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var since = DateTime.UtcNow.AddMinutes(-1);
                // A random wrong password fails sign-in for the disabled seed user 3, which must
                // add a LoginFailed entry for that user.
                host.PostForm("rest/Users/UserAuthentication", ("userName", "locked"), ("password", Unique("bad")), ("domain", "domain"));
                var logs = host.GetJson("rest/Users/AuthLog?userName=locked&pagSize=50")["logs"];
                Assert.Contains(logs, l => (string)l["eventType"] == "LoginFailed" && (int)l["idUser"] == 3);
                // When userName is given, every entry returned must belong to that user.
                Assert.All(logs, l => Assert.Equal("locked", (string)l["userName"]));

                // A random prefix matches no user, so the deletion succeeds and reports 0 users
                // deleted.
                var deletion = Send(host, HttpMethod.Delete, "rest/Users/MassUserDeletion", Form(("prefix", Unique("nobody_"))));
                Assert.Equal(HttpStatusCode.OK, deletion.StatusCode);
                Assert.Contains("Total users deleted: 0", Host.Text(deletion));
            }
        }

        // R93: mass deletion is refused to a user without the user-administration role.
        [Fact]
        public void MassDeletionIsRefusedWithoutTheAdminRole()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                var response = Send(host, HttpMethod.Delete, "rest/Users/MassUserDeletion", Form(("prefix", "jd")));
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                // The refusal's reason phrase includes the seller account's display name.
                Assert.Contains("John Doe", response.ReasonPhrase);
            }
        }

        // R94: the personal-information report holds the user's own data (a favorite saved just before);
        // deleting that data is refused to anyone but the administrator.
        [Fact]
        public void PersonalInformationReportAndItsDeletionCheck()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                var reference = Unique("query-");
                // The saved favorite gives the report something of the user's own to list; its id
                // is kept for the clean-up below.
                var favorite = (string)Host.Json(host.PostForm("rest/Favorites", ("idObject", reference), ("favoriteType", "3")))["idFavorites"];
                var report = Host.Json(host.Get("rest/Users/2/report"));
                Assert.Equal("jdoe", (string)report["user"]["userName"]);
                Assert.Contains(101, report["casesCreated"].Select(c => (int)c));
                Assert.Contains(report["favorites"], f => (string)f["ObjectReference"] == reference);
                // The favorite is removed only when the assertions before it pass.
                Send(host, HttpMethod.Delete, "rest/Favorites/" + favorite);

                // Even the user whose data it is cannot delete their own report; the call returns
                // code unauthorized_client.
                var refused = Host.Json(Send(host, HttpMethod.Delete, "rest/Users/2/report"));
                Assert.Equal("unauthorized_client", (string)refused["code"]);
                // Reading the report again still works, which shows that the refused delete
                // removed nothing.
                Assert.Equal("jdoe", (string)Host.Json(host.Get("rest/Users/2/report"))["user"]["userName"]);
            }
        }

        // R89/R92/R93: routes behind a page permission refuse a seller.
        [Theory]
        [InlineData("api/Users/2/Stakeholders")]
        [InlineData("api/Users/Excel/Active")]
        [InlineData("rest/Users/SearchUsersForAdmin?userName=a")]
        [InlineData("rest/Users/AuthLog")]
        public void PagePermissionRoutesRefuseASeller(string path)
        {
            // Each route needs a page permission that the seller account lacks, so each row
            // expects 403 rather than 401.
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                Assert.Equal(HttpStatusCode.Forbidden, host.Get(path).StatusCode);
            }
        }

        // R89–R98: nobody signed in gets 401 (only UserAuthentication is anonymous).
        [Theory]
        [InlineData("rest/Users/CurrentUserGuid")]
        [InlineData("api/Users/data/WindowPreferences")]
        [InlineData("rest/Users/2/report")]
        [InlineData("api/CurrentUser/Collections")]
        [InlineData("api/CurrentUser/Shortcuts")]
        [InlineData("api/CurrentUser/Searches")]
        public void AnonymousCallsAreRefused(string path)
        {
            // The host never signs in, so each route must answer 401.
            using (var host = new Host())
            {
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get(path).StatusCode);
            }
        }

        // R89: a window preference with a name that is no setting is refused.
        [Fact]
        public void UnknownWindowPreferenceIsRefused()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // A random setting name can never match a known preference, so the body's content
                // does not matter and 400 is expected.
                Assert.Equal(HttpStatusCode.BadRequest, Send(host, HttpMethod.Put, "api/Users/data/" + Unique("Nope"), Json(new { workportal = new { numberRows = "5" } })).StatusCode);
            }
        }

        // R95: each user sees the collections of their stakeholder context; an entity collection's data
        // is filtered and paged, and its action is the collection's own.
        [Fact]
        public void CollectionsFollowTheUsersContext()
        {
            // Two hosts hold two separate sessions, so the lists shown to each user can be
            // compared in the same test.
            using (var jdoe = new Host())
            using (var admin = new Host())
            {
                jdoe.SignIn("jdoe", "secret");
                admin.SignIn();
                var mine = jdoe.GetJson("api/CurrentUser/Collections?icon=true");
                // Single fails if the collection is missing or listed twice. With icon=true the
                // entry carries its icon name.
                var customerOrders = mine.Single(c => (string)c["id"] == CustomerOrders);
                Assert.Equal("Entity", (string)customerOrders["type"]);
                Assert.Equal(Entity, (string)customerOrders["guidEntity"]);
                Assert.Equal("bz-orders", (string)customerOrders["icon"]);
                // The collections differ by user: the admin does not see the customer collection
                // but does see the big-orders one.
                Assert.DoesNotContain(admin.GetJson("api/CurrentUser/Collections"), c => (string)c["id"] == CustomerOrders);
                Assert.Contains(admin.GetJson("api/CurrentUser/Collections"), c => (string)c["id"] == BigOrders);

                // The data is for page 1 with up to 50 rows. Every row must hold an amount of at
                // least 1000, and the NotEmpty check keeps that assertion from passing on an empty
                // page.
                var big = jdoe.GetJson("api/CurrentUser/Collections/" + BigOrders + "/Data/1?pagSize=50");
                Assert.NotEmpty(big["rows"]);
                Assert.All(big["rows"], r => Assert.True((double)r["amount"] >= 1000));

                // The actions for row 1 of the customer collection start the seed process, whose
                // guid comes back as smartFolder; the big-orders collection runs a Rule instead.
                var start = jdoe.GetJson("api/CurrentUser/Collections/" + CustomerOrders + "/1/Actions");
                Assert.Equal("Process", (string)start["action"]);
                Assert.Equal(CasesTests.ProcessGuid, (string)start["smartFolder"]);
                Assert.Equal("Rule", (string)jdoe.GetJson("api/CurrentUser/Collections/" + BigOrders + "/1/Actions")["action"]);
            }
        }

        // R96: the shortcuts list the processes the user may start, under their category.
        [Fact]
        public void ShortcutsListStartableProcesses()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                // Single fails unless the seed process is listed exactly once among the seller's
                // shortcuts.
                var order = host.GetJson("api/CurrentUser/Shortcuts").Single(s => (string)s["process"] == CasesTests.ProcessGuid);
                Assert.Equal("PurchaseOrder", (string)order["catalog"]);
                Assert.Equal("Orders", (string)order["category"]["caption"]);
            }
        }

        // R97: the saved search of the seed query form lists its data, filtered by `filters` and paged.
        [Fact]
        public void SavedSearchDataIsFilteredAndPaged()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                var search = host.GetJson("api/CurrentUser/Searches").Single(s => (string)s["idObject"] == OrdersByCustomer);
                Assert.Equal(Entity, (string)search["entity"]);

                // The filter matches by containing the text, so rows such as "PO-10" pass the
                // first check. The second check requires the exact row "PO-1" to be there.
                var filtered = host.GetJson("api/CurrentUser/Searches/" + OrdersByCustomer + "/Data?filters=" + Filters(("OrderNumber", "PO-1")));
                // The filter holds the text: other tests add rows (PO-1...) that it keeps too.
                Assert.All(filtered["rows"], r => Assert.Contains("PO-1", (string)r["orderNumber"]));
                Assert.Contains(filtered["rows"], r => (string)r["orderNumber"] == "PO-1");

                // "%5B%5D" is an escaped "[]", meaning no filters. With pag=2 and pagSize=1, the
                // page holds exactly one row, so totalPages must equal records.
                var page = host.GetJson("api/CurrentUser/Searches/" + OrdersByCustomer + "/Data?filters=%5B%5D&pag=2&pagSize=1");
                Assert.Equal(2, (int)page["page"]);
                Assert.Single(page["rows"]);
                Assert.Equal((int)page["records"], (int)page["totalPages"]);
            }
        }

        // R97: filters that are not a JSON array are refused before any search runs; a missing filters
        // parameter matches no action.
        [Theory]
        [InlineData("?filters=x", HttpStatusCode.InternalServerError)]
        [InlineData("", HttpStatusCode.NotFound)]
        public void SavedSearchDataNeedsAFilterArray(string query, HttpStatusCode expected)
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                // Text that is not a JSON array answers 500; leaving filters out answers 404
                // because no action matches the route.
                Assert.Equal(expected, host.Get("api/CurrentUser/Searches/" + OrdersByCustomer + "/Data" + query).StatusCode);
            }
        }

        // R98: the rows reached from an order through a collection, filtered, and their filter values.
        [Fact]
        public void EntityNavigationReachesFilteredRows()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                // The path goes from row 1 of the seed entity through its Countries collection,
                // with up to 50 rows per page.
                var all = host.GetJson("api/CurrentUser/Entities/" + Entity + "/Data/1/Countries?pagSize=50")["rows"];
                Assert.Contains(all, r => (string)r["code"] == "ES");
                var spain = host.GetJson("api/CurrentUser/Entities/" + Entity + "/Data/1/Countries?filters=" + Filters(("Code", "ES")))["rows"];
                Assert.Equal("Spain", (string)spain.Single()["name"]);

                // The Filters route lists each filterable xpath with its values, and the "Code"
                // entry must offer "ES".
                var code = host.GetJson("api/CurrentUser/Entities/" + Entity + "/Filters/1/Countries").Single(f => (string)f["xpath"] == "Code");
                Assert.Contains(code["values"], v => (string)v["value"] == "ES");
                // A random collection name matches nothing, so any status that is not a success is
                // accepted.
                Assert.False(host.Get("api/CurrentUser/Entities/" + Entity + "/Data/1/" + Unique("NoSuch")).IsSuccessStatusCode);
            }
        }
    }
}
