/*
 * These tests check the user's personal items against a running application, with each test
 * opening its own Host and signing in before it sends requests. The small helpers build form or
 * JSON bodies and send them synchronously, and Host.Json or GetJson turns each answer into a
 * JToken so the tests can assert on it. Most tests create their own data under unique names or
 * random years, find it again with Single, and delete it at the end. The static Random is shared
 * by all the tests and is only used under a lock. The seed data shows up as users 1 (Ada Admin)
 * and 2 (jdoe), process 1 "Purchase order", and the constants below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The user's personal items: delegations (R80, UserDelegatesSerializer), user fields
    /// (R81), user filters (R82), profiles (R61), favorites (R39) and the home list of them (R43), the
    /// inbox summary (R44), smart folders (R75) and smart inboxes (R76).
    /// </summary>
    public class PersonalItemsTests
    {
        /// <summary>
        /// Id of the user field whose device dependencies and resource files are requested in
        /// UserFieldDependenciesAndResources.
        /// </summary>
        private const string ColorPicker = "0f000001-0001-4a1b-8c2d-3e4f5a6b7c01";
        /// <summary>
        /// Id of the Role profile that the name search "Sel" must return, and to which the user
        /// below is added and then removed.
        /// </summary>
        private const string SellerRole = "00000002-0f0f-4a4a-524f-4c4500000000";
        /// <summary>
        /// Id of the user whose userName is "locked"; the administration log for that user is read
        /// with idUser=3.
        /// </summary>
        private const string LockedGuid = "6d2b1c1e-0003-4a52-9d4e-1f1a2b3c4d03";

        /// <summary>
        /// System.Random instances are not thread-safe, so every call on this one is made inside
        /// lock (Random).
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// Takes the first 8 of the 32 hex digits of a new GUID in "N" format, so Unique("Inbox ")
        /// gives something like "Inbox 3f2a9c1b". That keeps each name distinct, so a later Single
        /// lookup by name finds exactly one item.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Blocks on SendAsync with .Result and returns the response as it comes, without checking
        /// the status. The tests send all PUT, DELETE and PATCH requests through this helper, with
        /// a null body when there is none.
        /// </summary>
        private static HttpResponseMessage Send(Host host, HttpMethod method, string path, HttpContent content = null) =>
            host.Client.SendAsync(new HttpRequestMessage(method, path) { Content = content }).Result;

        /// <summary>
        /// Keeps the tuples in the given order and allows repeated keys, because the body is built
        /// from a sequence of pairs and not from a dictionary.
        /// </summary>
        private static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) =>
            new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));

        /// <summary>
        /// Serializes the anonymous object with Newtonsoft and sends it as UTF-8 with the
        /// application/json media type; it supplies the PATCH and PUT bodies for the smart inbox
        /// routes.
        /// </summary>
        private static StringContent Json(object body) =>
            new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>A year of its own, so that delegations of different tests never overlap.</summary>
        private static int FreeYear()
        {
            // Random is not thread-safe, so the call is made under the same lock that
            // EndedDelegationIsNotEditableAndOverlapsAreRefused takes.
            lock (Random)
            {
                // The upper bound of Next is exclusive, so the year is between 2100 and 8999. Such
                // a year lies in the future, which keeps the delegation editable. Two tests can
                // still draw the same year, but it is unlikely.
                return Random.Next(2100, 9000);
            }
        }

        /// <summary>
        /// Asks for up to 1000 delegations of the user in one page and returns only the
        /// "delegations" array.
        /// </summary>
        private static JToken Delegations(Host host, int idUser) => host.GetJson("rest/UserDelegate/" + idUser + "/delegates?pagSize=1000")["delegations"];

        // R80: a delegation is created, listed, updated and deleted.
        [Fact]
        public void DelegationIsCreatedListedUpdatedAndDeleted()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var year = FreeYear();
                // Delegates process 1 from user 2 to user 1 for ten days, with dates posted as
                // yyyy-MM-dd and sub-delegation turned on.
                var created = host.PostForm("rest/UserDelegate", ("idUser", "2"), ("idDelegate", "1"), ("idProcess", "1"),
                    ("startDate", year + "-03-01"), ("endDate", year + "-03-10"), ("enableSub", "1"));
                Assert.True((bool)Host.Json(created)["assignated"]);
                // The list gives dates back as MM/dd/yyyy, so a start posted as "2345-03-01" is
                // found as "03/01/2345".
                var delegation = Delegations(host, 2).Single(d => (string)d["startDate"] == "03/01/" + year);
                Assert.Equal("Ada Admin", (string)delegation["delegatedName"]);
                Assert.Equal("Purchase order", (string)delegation["processName"]);
                // Editable because the end date lies in a future year.
                Assert.True((bool)delegation["editable"]);
                var id = (int)delegation["idDelegation"];

                // The PUT sends only endDate and enableSub; success is reported in the same
                // assignated flag that the POST uses.
                Assert.True((bool)Host.Json(Send(host, HttpMethod.Put, "rest/UserDelegate/" + id, Form(("endDate", year + "-03-20"), ("enableSub", "0"))))["assignated"]);
                delegation = Delegations(host, 2).Single(d => (int)d["idDelegation"] == id);
                // The new end date comes back in list format, and enableSub "0" shows up as
                // enableSubDelegate false.
                Assert.Equal("03/20/" + year, (string)delegation["endDate"]);
                Assert.False((bool)delegation["enableSubDelegate"]);

                Assert.True((bool)Host.Json(Send(host, HttpMethod.Delete, "rest/UserDelegate/" + id))["deleted"]);
                Assert.DoesNotContain(Delegations(host, 2), d => (int)d["idDelegation"] == id);
                // A second delete of the same id answers deleted false and does not throw, so
                // Host.Json can still read a body.
                Assert.False((bool)Host.Json(Send(host, HttpMethod.Delete, "rest/UserDelegate/" + id))["deleted"]);
            }
        }

        // R80: a delegation for several processes at once; each refused process comes back as a numbered
        // message (UserDelegatesSerializer) with 400.
        [Fact]
        public void DelegationForSeveralProcessesReportsEachRefusal()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var year = FreeYear();
                // idsProcess is a JSON array inside one form field: "1" is process 1, "x" is not a
                // number, and "999" is refused as not found.
                var response = host.PostForm("rest/UserDelegate/MultipleProcess", ("idUser", "2"), ("idDelegate", "1"),
                    ("idsProcess", "[\"1\",\"x\",\"999\"]"), ("startDate", year + "-06-01"), ("endDate", year + "-06-05"));
                // The whole request answers 400 even though the valid process is saved, as the
                // lookup below shows.
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                var messages = Host.Json(response)["messages"];
                // Each entry of messages is an object keyed by its own position in messages, not
                // by the position in idsProcess. So "x", the second id sent, sits under
                // messages[0]["0"], and "999" sits under messages[1]["1"], each with the refused
                // id as its message.
                Assert.Equal("workportal-widget-userdelegation-error-ProcessNotFound", (string)messages[0]["0"]["error"]);
                Assert.Equal("x", (string)messages[0]["0"]["message"]);
                Assert.Equal("999", (string)messages[1]["1"]["message"]);
                // Only process 1 was saved for that start date; deleting it keeps the year free
                // for no later reuse.
                var saved = Delegations(host, 2).Single(d => (string)d["startDate"] == "06/01/" + year);
                Assert.Equal(1, (int)saved["idProcess"]);
                Send(host, HttpMethod.Delete, "rest/UserDelegate/" + (int)saved["idDelegation"]);
            }
        }

        // R80: refused delegations answer 400 with the reason; nothing is saved.
        [Theory]
        [InlineData("2", "2", "1", "03-01", "03-10", "SameUser")]
        [InlineData("2", "1", "1", "03-10", "03-01", "InvalidDates")]
        [InlineData("2", "1", "999", "03-01", "03-10", "ProcessNotFound")]
        [InlineData("2", "999", "1", "03-01", "03-10", "DelegateNotFound")]
        public void RefusedDelegationAnswersBadRequest(string idUser, string idDelegate, string idProcess, string start, string end, string error)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var year = FreeYear();
                var response = host.PostForm("rest/UserDelegate", ("idUser", idUser), ("idDelegate", idDelegate), ("idProcess", idProcess),
                    ("startDate", year + "-" + start), ("endDate", year + "-" + end));
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                Assert.Equal("workportal-widget-userdelegation-error-" + error, (string)Host.Json(response)["messages"][0]["0"]["error"]);
                // The year comes from FreeYear, so any delegation in user idUser's list that ends
                // with "/year" could only have come from this request.
                Assert.DoesNotContain(Delegations(host, int.Parse(idUser)), d => ((string)d["startDate"]).EndsWith("/" + year));
            }
        }

        // R80: a delegation that has ended is no longer editable; an overlapping one is refused.
        [Fact]
        public void EndedDelegationIsNotEditableAndOverlapsAreRefused()
        {
            using (var host = new Host())
            {
                host.SignIn();
                int year;
                lock (Random)
                {
                    // Next(1950, 2000) gives a year from 1950 to 1999, so the delegation has
                    // already ended when it is listed and must not be editable.
                    year = Random.Next(1950, 2000);
                }
                // The response is not checked; the Single on the next line fails if nothing was
                // saved.
                host.PostForm("rest/UserDelegate", ("idUser", "2"), ("idDelegate", "1"), ("idProcess", "1"), ("startDate", year + "-01-01"), ("endDate", year + "-12-31"));
                var ended = Delegations(host, 2).Single(d => (string)d["startDate"] == "01/01/" + year);
                Assert.False((bool)ended["editable"]);

                // The dates fall inside the year-long delegation created above, so this request is
                // refused as an overlap.
                var overlap = host.PostForm("rest/UserDelegate", ("idUser", "2"), ("idDelegate", "1"), ("idProcess", "0"), ("startDate", year + "-06-01"), ("endDate", year + "-06-02"));
                Assert.Equal(HttpStatusCode.BadRequest, overlap.StatusCode);
                Assert.Equal("workportal-widget-userdelegation-error-Overlap", (string)Host.Json(overlap)["messages"][0]["0"]["error"]);
                // Deletes the ended delegation, so a later run that draws the same year finds no
                // overlap.
                Send(host, HttpMethod.Delete, "rest/UserDelegate/" + (int)ended["idDelegation"]);
            }
        }

        // R81: a user field's dependencies per device, and its resource files served anonymously.
        [Fact]
        public void UserFieldDependenciesAndResources()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var desktop = host.GetJson("rest/Userfields/" + ColorPicker + "/UserfieldDependency/Desktop");
                // Desktop returns the script before the stylesheet, and Assert.Equal compares the
                // sequence in that order.
                Assert.Equal(new[] { "colorpicker.js", "colorpicker.css" }, desktop.Select(d => (string)d["name"]));
                Assert.Equal("colorpicker.mobile.js", (string)host.GetJson("rest/Userfields/" + ColorPicker + "/UserfieldDependency/Mobile").Single()["name"]);
                // A device with no dependencies answers an empty array and not an error.
                Assert.Empty(host.GetJson("rest/Userfields/" + ColorPicker + "/UserfieldDependency/Tablet"));
            }
            // This second Host is never signed in, so its requests show that resources are served
            // anonymously.
            using (var anonymous = new Host())
            {
                var image = anonymous.Get("rest/Userfields/" + ColorPicker + "/resource/Desktop/img__icon.png");
                Assert.Equal(HttpStatusCode.OK, image.StatusCode);
                Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
                var bytes = image.Content.ReadAsByteArrayAsync().Result;
                // PNG files begin with byte 0x89, so this shows the body is the image and not an
                // error page.
                Assert.Equal(0x89, bytes[0]);
                // The name is random, so no such file exists; only a non-success status is
                // required.
                Assert.False(anonymous.Get("rest/Userfields/" + ColorPicker + "/resource/Desktop/" + Unique("none") + ".png").IsSuccessStatusCode);
            }
        }

        // R82: a user's filter preferences next to all options, the processes filter and the user search
        // by organization attributes.
        [Fact]
        public void UserFiltersAndSearchByOrganization()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Preferences holds the options chosen for user 2, while AllOptions holds every
                // option available.
                var filters = host.GetJson("rest/UserFilters?idUser=2");
                Assert.Contains(filters["Preferences"]["Roles"], r => (string)r["displayName"] == "Seller");
                Assert.Equal("Ada Admin", (string)filters["Preferences"]["Boss"].Single()["displayName"]);
                Assert.Equal("domain", (string)filters["Preferences"]["Domain"].Single()["id"]);
                Assert.Contains(filters["AllOptions"]["Roles"], r => (string)r["displayName"] == "Admin");
                Assert.Contains(host.GetJson("rest/UserFilters/2/process")["process"], p => (string)p["displayName"] == "Purchase order");

                // roles is sent as the URL-escaped JSON array "[2]"; that role lists jdoe but not
                // admin.
                var sellers = host.GetJson("rest/UserFilters/SearchUser?roles=" + Uri.EscapeDataString("[2]"))["users"];
                Assert.Contains(sellers, u => (string)u["user"] == "jdoe");
                Assert.DoesNotContain(sellers, u => (string)u["user"] == "admin");
                // The partial name "jdo" matches exactly one user.
                Assert.Equal("jdoe", (string)host.GetJson("rest/UserFilters/SearchUser?userName=jdo")["users"].Single()["user"]);
            }
        }

        // R82: an organization filter that is not a JSON array of ids is refused.
        [Theory]
        [InlineData("roles")]
        [InlineData("skills")]
        [InlineData("locations")]
        [InlineData("positions")]
        public void UserSearchFilterMustBeAnArray(string field)
        {
            using (var host = new Host())
            {
                host.SignIn();
                // A plain "x" is not a JSON array; the test only requires a non-success status.
                Assert.False(host.Get("rest/UserFilters/SearchUser?" + field + "=x").IsSuccessStatusCode);
            }
        }

        // R61: profiles are searched by type and name; a user is added to a profile and removed again.
        [Fact]
        public void ProfileSearchAndMembership()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // The partial name "Sel" within type Role yields exactly one profile, which is
                // SellerRole.
                Assert.Equal(SellerRole, (string)host.GetJson("rest/Profile?type=Role&name=Sel")["response"].Single()["id"]);
                Assert.Contains(host.GetJson("rest/Profile/Types")["response"], t => (string)t["name"] == "Role");

                // The same route adds the user with PUT and removes the user with DELETE,
                // answering with added or removed.
                var added = Host.Json(Send(host, HttpMethod.Put, "rest/Profile/Role/" + SellerRole + "/User/" + LockedGuid));
                Assert.True((bool)added["added"]);
                Assert.Contains(host.GetJson("rest/Users/Profile/Role/" + SellerRole)["users"], u => (string)u["userName"] == "locked");
                Assert.True((bool)Host.Json(Send(host, HttpMethod.Delete, "rest/Profile/Role/" + SellerRole + "/User/" + LockedGuid))["removed"]);
                Assert.DoesNotContain(host.GetJson("rest/Users/Profile/Role/" + SellerRole)["users"], u => (string)u["userName"] == "locked");
                // Both changes are in the user's administration log, with the administrator who made them.
                var log = host.GetJson("rest/Users/UserAdminLog?idUser=3&pagSize=100")["logs"];
                // detail combines the profile type and name, for example "Role Seller", and admin
                // names who made the change.
                Assert.Contains(log, l => (string)l["action"] == "AddToProfile" && (string)l["detail"] == "Role Seller" && (string)l["admin"] == "Ada Admin");
                Assert.Contains(log, l => (string)l["action"] == "RemoveFromProfile" && (string)l["detail"] == "Role Seller");
            }
        }

        // R61: a seller may list locations (type 11) and organizations but not manage profiles.
        [Theory]
        [InlineData("rest/Profile?type=11", HttpStatusCode.OK)]
        [InlineData("rest/Profile/OrganizationsByUser", HttpStatusCode.OK)]
        [InlineData("rest/Profile?type=8", HttpStatusCode.Forbidden)]
        [InlineData("rest/Profile/Types", HttpStatusCode.Forbidden)]
        [InlineData("rest/Profile/OrganizationsForAdminUsers", HttpStatusCode.Forbidden)]
        public void ProfileRoutesCheckTheSellersPages(string path, HttpStatusCode expected)
        {
            using (var host = new Host())
            {
                // Signs in as jdoe instead of the administrator, so each row shows whether a
                // seller may reach that route.
                host.SignIn("jdoe", "secret");
                Assert.Equal(expected, host.Get(path).StatusCode);
            }
        }

        // R39: a case is marked as favorite (once, however often it is marked) and removed again.
        [Fact]
        public void FavoriteIsSavedOnceAndDeleted()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                // StartCase returns the new case id; ToString makes it comparable with the idCase
                // strings in the rows.
                var caseId = CasesTests.StartCase(host).ToString();
                var id = (string)Host.Json(host.PostForm("rest/Favorites", ("idObject", caseId), ("favoriteType", "1")))["idFavorites"];
                // Marking the same case a second time returns the same idFavorites, so no
                // duplicate is stored.
                Assert.Equal(id, (string)Host.Json(host.PostForm("rest/Favorites", ("idObject", caseId), ("favoriteType", "1")))["idFavorites"]);
                Assert.Contains(host.GetJson("rest/Home/MyFavorites?pageSize=1000")["rows"], r => (string)r["idCase"] == caseId);

                Assert.True((bool)Host.Json(Send(host, HttpMethod.Delete, "rest/Favorites/" + id))["deleted"]);
                Assert.DoesNotContain(host.GetJson("rest/Home/MyFavorites?pageSize=1000")["rows"], r => (string)r["idCase"] == caseId);
                Assert.False((bool)Host.Json(Send(host, HttpMethod.Delete, "rest/Favorites/" + id))["deleted"]);
                // A case that does not exist is refused.
                Assert.False(host.PostForm("rest/Favorites", ("idObject", "99999999"), ("favoriteType", "1")).IsSuccessStatusCode);
            }
        }

        // R43: the home page counts and pages the user's favorite cases.
        [Fact]
        public void HomeCountsAndPagesFavorites()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Two new cases make the count at least 2, whatever favorites the user already
                // had.
                var ids = Enumerable.Range(0, 2).Select(i => CasesTests.StartCase(host).ToString()).ToList();
                var favorites = ids.Select(c => (string)Host.Json(host.PostForm("rest/Favorites", ("idObject", c), ("favoriteType", "1")))["idFavorites"]).ToList();
                var count = (int)host.GetJson("rest/Home/MyFavorites/Count")["count"];
                // The check uses >= because the user's favorites can include ones made outside
                // this test.
                Assert.True(count >= 2);
                var page = host.GetJson("rest/Home/MyFavorites?page=1&pageSize=1");
                Assert.Single(page["rows"]);
                // With pageSize 1 each page holds one row, so the page count equals the record
                // count; for example, 5 favorites give 5 pages.
                Assert.Equal((int)page["totalRecords"], (int)page["totalPages"]);
                var all = host.GetJson("rest/Home/MyFavorites?pageSize=1000")["rows"];
                var row = all.Single(r => (string)r["idCase"] == ids[0]);
                Assert.Equal(CasesTests.ProcessGuid, (string)row["idWfClass"]);
                // fields is an array of strings, and the case id is among them.
                Assert.Contains(ids[0], row["fields"].Select(f => (string)f));
                // Only the favorites are deleted; the started cases remain.
                foreach (var favorite in favorites)
                {
                    Send(host, HttpMethod.Delete, "rest/Favorites/" + favorite);
                }
            }
        }

        // R44: the summary's All is the sum of its states; a case the user starts counts among the open
        // ones; the full summary adds processes, stored queries and the user's smart inboxes.
        [Fact]
        public void InboxSummaryCountsTheUsersCases()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                var before = (JObject)host.GetJson("rest/Inbox/Summary")["inboxSummary"];
                // All must equal the sum of every other property; for example, states of 3 and 2
                // give an All of 5.
                Assert.Equal((int)before["All"], before.Properties().Where(p => p.Name != "All").Sum(p => (int)p.Value));
                CasesTests.StartCase(host);
                var after = host.GetJson("rest/Inbox/Summary")["inboxSummary"];
                // The check allows more than one new open case, not exactly one.
                Assert.True((int)after["Open"] >= (int)before["Open"] + 1);

                var name = Unique("Inbox ");
                // A smart inbox with only a name is accepted with 201 Created.
                Assert.Equal(HttpStatusCode.Created, host.PostJson("api/SmartInbox", new { name }).StatusCode);
                var full = host.GetJson("rest/Inbox/FullSummary");
                Assert.NotNull(full["summary"]["inboxSummary"]["All"]);
                Assert.Contains(full["processes"]["workflows"]["workflow"], w => (string)w["guidWFClass"] == CasesTests.ProcessGuid);
                Assert.NotNull(full["storedQueries"]["storedQueryForms"]);
                // The unique name picks out this test's inbox, which is then deleted.
                var inbox = full["smartInbox"].Single(i => (string)i["name"] == name);
                Send(host, HttpMethod.Delete, "api/SmartInbox/" + (string)inbox["id"]);
            }
        }

        // R75: a smart folder the user saves is listed as theirs and removed; removing it again, or
        // another user's folder, is not done.
        [Fact]
        public void SmartFolderIsListedAndRemoved()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                var name = Unique("Folder ");
                // The postback saves only because h_Button is "save". The page text then shows the
                // folder as "name (id)".
                var saved = Host.Text(host.PostBack("App/WorkPortal/ConfigureCustomFolder.aspx?idWfClass=1", new[] { ("name", name), ("filter", "Customer = Acme"), ("h_Button", "save") }));
                // Regex.Escape guards the name, and the group takes the number in brackets, so
                // "Folder 1a2b3c4d (57)" gives 57.
                var id = int.Parse(Regex.Match(saved, Regex.Escape(name) + " \\((\\d+)\\)").Groups[1].Value);
                var folders = host.GetJson("rest/SmartFolders")["smartFolders"];
                // Every folder returned belongs to user 2, the signed-in jdoe.
                Assert.All(folders, f => Assert.Equal(2, (int)f["idUser"]));
                var folder = folders.Single(f => (int)f["id"] == id);
                Assert.Equal(name, (string)folder["name"]);
                Assert.Equal("Purchase order", (string)folder["processName"]);
                Assert.Equal("Customer = Acme", (string)folder["filter"]);

                // The administrator's seed folder 2 is not jdoe's to remove.
                Assert.False((bool)Host.Json(Send(host, HttpMethod.Delete, "rest/SmartFolders/2", Form(("idUser", "1"))))["done"]);
                // Without an idUser body the delete applies to jdoe's own folder and echoes its id
                // back as idSmartFolder.
                var removed = Host.Json(Send(host, HttpMethod.Delete, "rest/SmartFolders/" + id));
                Assert.True((bool)removed["done"]);
                Assert.Equal(id, (int)removed["idSmartFolder"]);
                Assert.DoesNotContain(host.GetJson("rest/SmartFolders")["smartFolders"], f => (int)f["id"] == id);
                // A second delete answers done false.
                Assert.False((bool)Host.Json(Send(host, HttpMethod.Delete, "rest/SmartFolders/" + id))["done"]);
            }
        }

        // R76: a smart inbox is created, changed in part, shared, and deleted.
        [Fact]
        public void SmartInboxIsCreatedPatchedSharedAndDeleted()
        {
            using (var admin = new Host())
            using (var jdoe = new Host())
            {
                admin.SignIn();
                jdoe.SignIn("jdoe", "secret");
                var name = Unique("Inbox ");
                // The inbox is created with exactly one process.
                Assert.Equal(HttpStatusCode.Created, admin.PostJson("api/SmartInbox", new { name, processes = new[] { CasesTests.ProcessGuid } }).StatusCode);
                // Posting the same name again is refused with 409 Conflict, even without
                // processes.
                Assert.Equal(HttpStatusCode.Conflict, admin.PostJson("api/SmartInbox", new { name }).StatusCode);
                // The id is read from the administrator's list, found by the unique name.
                var id = (string)admin.GetJson("api/SmartInbox/All").Single(i => (string)i["name"] == name)["id"];
                // jdoe does not see the inbox before it is shared.
                Assert.DoesNotContain(jdoe.GetJson("api/SmartInbox/All"), i => (string)i["id"] == id);

                var renamed = name + " renamed";
                // PATCH sends only the name; the process list stays as it was, as the read below
                // shows.
                Assert.Equal(HttpStatusCode.NoContent, Send(admin, new HttpMethod("PATCH"), "api/SmartInbox/" + id, Json(new { name = renamed })).StatusCode);
                // The read names the owner with the owner query parameter.
                var read = admin.GetJson("api/SmartInbox/" + id + "?owner=" + CasesTests.AdminGuid);
                Assert.Equal(renamed, (string)read["name"]);
                Assert.Equal(CasesTests.ProcessGuid, (string)read["processes"].Single());

                // The share body is a JSON array of user ids, and success is 204 No Content.
                Assert.Equal(HttpStatusCode.NoContent, admin.PostJson("api/SmartInbox/Share/" + id, new[] { CasesTests.JdoeGuid }).StatusCode);
                Assert.Contains(jdoe.GetJson("api/SmartInbox/All"), i => (string)i["id"] == id);
                // An unknown user id is not answered with an error status: the reply is 200, with
                // a body keyed by the refused id.
                var refused = admin.PostJson("api/SmartInbox/Share/" + id, new[] { "nobody" });
                Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
                Assert.NotNull(Host.Json(refused)["nobody"]);

                // After the delete, both reading and deleting the same id answer 404.
                Assert.Equal(HttpStatusCode.NoContent, Send(admin, HttpMethod.Delete, "api/SmartInbox/" + id).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, admin.Get("api/SmartInbox/" + id).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, Send(admin, HttpMethod.Delete, "api/SmartInbox/" + id).StatusCode);
            }
        }

        // R76: the smart inbox routes refuse the empty id with 400 and an unknown one with 404.
        [Theory]
        [InlineData("GET", "00000000-0000-0000-0000-000000000000", HttpStatusCode.BadRequest)]
        [InlineData("PUT", "00000000-0000-0000-0000-000000000000", HttpStatusCode.BadRequest)]
        [InlineData("PATCH", "00000000-0000-0000-0000-000000000000", HttpStatusCode.BadRequest)]
        [InlineData("DELETE", "00000000-0000-0000-0000-000000000000", HttpStatusCode.BadRequest)]
        [InlineData("GET", "0d0d0d0d-0000-4000-8000-00000000dead", HttpStatusCode.NotFound)]
        [InlineData("PUT", "0d0d0d0d-0000-4000-8000-00000000dead", HttpStatusCode.NotFound)]
        [InlineData("PATCH", "0d0d0d0d-0000-4000-8000-00000000dead", HttpStatusCode.NotFound)]
        public void SmartInboxIdIsChecked(string method, string id, HttpStatusCode expected)
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Only PUT and PATCH get a JSON body; GET and DELETE are sent without one.
                var body = method == "PUT" || method == "PATCH" ? Json(new { name = "x" }) : null;
                Assert.Equal(expected, Send(host, new HttpMethod(method), "api/SmartInbox/" + id, body).StatusCode);
            }
        }

        // R76: a smart inbox without a name is not created and says why; sharing an unknown inbox is 404.
        [Fact]
        public void SmartInboxWithoutNameAndUnknownShare()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // A missing name is answered with 200 and an error text in the body, not with an
                // error status.
                var response = host.PostJson("api/SmartInbox", new { processes = new string[0] });
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.False(string.IsNullOrEmpty((string)Host.Json(response)["error"]));
                // A fresh random GUID names an inbox that does not exist.
                Assert.Equal(HttpStatusCode.NotFound, host.PostJson("api/SmartInbox/Share/" + Guid.NewGuid(), new[] { CasesTests.JdoeGuid }).StatusCode);
                Assert.Equal(HttpStatusCode.BadRequest, host.Get("api/SmartInbox/Detail/EntityValues/" + Guid.Empty).StatusCode);
            }
        }
    }
}
