/*
 * Drives the live-process HTTP API end to end. Each test opens its own Host, signs in and sends
 * requests through it, then asserts on status codes and on the JSON it reads back. The private
 * helpers build requests and return ids, and later steps put those ids into URLs, so the steps in
 * a test must run in order. Tests that change a design work on new processes or groups with
 * Guid-suffixed names, or on copies of the seeded Travel request. The seeded process itself is
 * only read, copied or started as a case.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// Live processes through api/LiveProcesses (R03 design, R04 user groups, R05 cases),
    /// with LiveProcessesRestManager's own rules and the controller's checks. The seed holds the
    /// published live process "Travel request" (schema Destination, Cost, Approver).
    /// </summary>
    public class LiveProcessesTests
    {
        /// <summary>
        /// Id of the seeded Travel request. Tests that delete attributes or set alarms and
        /// assignees do so on a copy of it, and the attribute test checks that the original still
        /// holds Cost afterwards.
        /// </summary>
        private const string TravelRequest = "7a1e0000-0001-4c3d-9e8f-1a2b3c4d5e01";

        /// <summary>
        /// Covers the PUT and DELETE calls and raw JSON bodies. A null body sends no content at
        /// all; any other body goes out as UTF-8 application/json.
        /// </summary>
        private static HttpResponseMessage Send(Host host, HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
            {
                // A string body is sent exactly as written, and any other object is serialized by
                // Json.NET. This is how "{\"State\":7}" reaches the server as a number, where an
                // anonymous object with "7" would send a quoted string.
                request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            // Blocking on Result keeps the tests synchronous; a transport failure surfaces as an
            // AggregateException.
            return host.Client.SendAsync(request).Result;
        }

        private static string Create(Host host, string displayName)
        {
            var response = host.PostJson("api/LiveProcesses", new { DisplayName = displayName });
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            // A process id comes back under "value", while CreateGroup reads a group id from "id".
            return (string)Host.Json(response)["value"];
        }

        private static string CreateGroup(Host host, string displayName)
        {
            var response = host.PostJson("api/LiveProcesses/UserGroups", new { DisplayName = displayName });
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            return (string)Host.Json(response)["id"];
        }

        // R03
        [Fact]
        public void LiveProcessIsCreatedEditedDrawnCopiedAndDeleted()
        {
            // Walks one process through its whole design life. Each step uses the id returned by
            // the step before it.
            using (var host = new Host())
            {
                host.SignIn();
                // The "N" format gives 32 hex digits without hyphens, so each run uses a name that
                // no earlier run has used.
                var name = "Leave request " + Guid.NewGuid().ToString("N");
                var id = Create(host, name);
                var created = host.GetJson("api/LiveProcesses/" + id);
                Assert.Equal(name, (string)created["displayName"]);
                Assert.Equal("Draft", (string)created["state"]);

                // The PUT sends both fields, and the GET below checks that each was stored.
                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Put, "api/LiveProcesses/" + id, new { DisplayName = name + " v2", Description = "Days off" }).StatusCode);
                var edited = host.GetJson("api/LiveProcesses/" + id);
                Assert.Equal(name + " v2", (string)edited["displayName"]);
                Assert.Equal("Days off", (string)edited["description"]);

                // Elements are posted as an array, but they read back at the next GET as an object
                // keyed by each element's Id ("start", "end"). Canvas is stored and returned as
                // sent.
                var diagram = new { Elements = new object[] { new { Id = "start", type = "Start", displayName = "Ask" }, new { Id = "end", type = "End" } }, Canvas = new { zoom = 2 } };
                Assert.Equal(HttpStatusCode.OK, host.PostJson("api/LiveProcesses/" + id + "/Diagram", diagram).StatusCode);
                var drawn = host.GetJson("api/LiveProcesses/" + id + "/Diagram");
                Assert.Equal("Ask", (string)drawn["elements"]["start"]["displayName"]);
                Assert.Equal(2, (int)drawn["canvas"]["zoom"]);

                // Copy takes an empty body. Its response carries both the new id under "value" and
                // the copy's display name.
                var copy = Host.Json(host.Post("api/LiveProcesses/" + id + "/Copy", new StringContent("")));
                var copyId = (string)copy["value"];
                Assert.NotEqual(id, copyId);
                // Only the prefix is checked, so any text the server appends to the copy's name
                // still passes.
                Assert.StartsWith(name + " v2", (string)copy["displayName"]);
                // The copy's elements get ids of their own.
                var copied = ((JObject)host.GetJson("api/LiveProcesses/" + copyId + "/Diagram")["elements"]).Properties().ToList();
                // Both elements are carried over. Because their keys change, the test finds the
                // "Ask" element by display name rather than by its old key "start".
                Assert.Equal(2, copied.Count);
                Assert.Contains(copied, p => (string)p.Value["displayName"] == "Ask");

                var deleted = Host.Json(Send(host, HttpMethod.Delete, "api/LiveProcesses/" + id));
                // The delete result is a list of item1/item2 pairs, and the test looks for a pair
                // of "Deleted" with true.
                Assert.Contains(deleted, r => (string)r["item1"] == "Deleted" && (bool)r["item2"]);
                Assert.False(host.Get("api/LiveProcesses/" + id).IsSuccessStatusCode);
                // Deleting the original leaves the copy readable, so the copy does not depend on
                // it.
                Assert.True(host.Get("api/LiveProcesses/" + copyId).IsSuccessStatusCode);
            }
        }

        /// <summary>A copy of Travel request and the id of its "Approve trip" task.</summary>
        private static (string Process, string Task) CopyWithTask(Host host)
        {
            var copyId = (string)Host.Json(host.Post("api/LiveProcesses/" + TravelRequest + "/Copy", new StringContent("")))["value"];
            var elements = ((JObject)host.GetJson("api/LiveProcesses/" + copyId + "/Diagram")["elements"]).Properties();
            // Single throws unless exactly one element is named "Approve trip". The property Name
            // is the element's key, which serves as the task id in the Tasks URLs.
            return (copyId, elements.Single(p => (string)p.Value["displayName"] == "Approve trip").Name);
        }

        // R03 (assignees)
        [Fact]
        public void TaskAssigneesAreSavedAndReadWithGuids()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var (process, task) = CopyWithTask(host);
                var path = "api/LiveProcesses/" + process + "/Tasks/" + task + "/AssignationGuid";
                // Before anything is saved, the assignation reads as 404.
                Assert.Equal(HttpStatusCode.NotFound, host.Get(path).StatusCode);

                // The users go in as Guids under Users. The GET returns them under "rule",
                // together with the saved method and condition type.
                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Put, path, new { Users = new[] { CasesTests.JdoeGuid }, Method = "LoadBalancing", ConditionType = "User" }).StatusCode);
                var assignation = host.GetJson(path);
                Assert.Equal("LoadBalancing", (string)assignation["method"]);
                Assert.Equal(CasesTests.JdoeGuid, (string)assignation["rule"].Single());
                Assert.Equal("User", (string)assignation["conditionType"]);
            }
        }

        /// <summary>LiveProcessesRestManager.GetAlarm (R03 alarms): a task without alarms has none
        /// (404) unless its process enables alarms, when a default one (to the assignee, in working
        /// days) stands in; a saved alarm wins, and deleting it brings the default back.</summary>
        [Fact]
        public void TaskAlarmDefaultsOnlyWhenTheProcessEnablesAlarms()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var (process, task) = CopyWithTask(host);
                var path = "api/LiveProcesses/" + process + "/Tasks/" + task + "/Alarm";
                // A fresh copy of Travel request has no alarm for this task, so the first read is
                // 404.
                Assert.Equal(HttpStatusCode.NotFound, host.Get(path).StatusCode);

                // This PUT also renames the process to "Alarms"; its status is not asserted. Only
                // the EnableAlarms flag matters for what follows.
                Send(host, HttpMethod.Put, "api/LiveProcesses/" + process, new { DisplayName = "Alarms", EnableAlarms = true });
                var standIn = host.GetJson(path);
                Assert.True((bool)standIn["enabled"]);
                Assert.Equal(JTokenType.Null, standIn["id"].Type);
                Assert.Equal(1, (int)standIn["lapseMode"]);
                Assert.Equal(0, (int)standIn["recipients"].Single());

                // LapseMode and Recipients go in as names but come back as numbers. For example,
                // "Initiator" reads back as 1.
                Assert.Equal(HttpStatusCode.OK, host.PostJson(path, new { Enabled = true, Lapse = 3, LapseMode = "Hours", Recipients = new[] { "Initiator" }, Subject = "Late" }).StatusCode);
                var saved = host.GetJson(path);
                Assert.Equal(3, (int)saved["lapse"]);
                Assert.Equal("Late", (string)saved["subject"]);
                Assert.Equal(1, (int)saved["recipients"].Single());

                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Delete, path).StatusCode);
                Assert.Equal(JTokenType.Null, host.GetJson(path)["id"].Type);
            }
        }

        /// <summary>LiveProcessesRestManager.ChangeProcessState: a known state moves the process; a
        /// state it has no command for is refused with its value in the message.</summary>
        [Fact]
        public void StateChangesOnlyThroughKnownTransitions()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var id = Create(host, "State " + Guid.NewGuid().ToString("N"));
                // The state is sent as its name here, and the following GET reports it as
                // "Published".
                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Put, "api/LiveProcesses/" + id + "/State", new { State = "Published" }).StatusCode);
                Assert.Equal("Published", (string)host.GetJson("api/LiveProcesses/" + id)["state"]);

                // The raw string body makes State the number 7. The server answers 500 with 7 in
                // the message, and the state stays "Published".
                var unknown = Send(host, HttpMethod.Put, "api/LiveProcesses/" + id + "/State", "{\"State\":7}");
                Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
                Assert.Contains("Invalid process state transition: 7", unknown.Content.ReadAsStringAsync().Result);
                Assert.Equal("Published", (string)host.GetJson("api/LiveProcesses/" + id)["state"]);
            }
        }

        /// <summary>LiveProcessesRestManager.DeleteAttributeFromProcess: an attribute the schema
        /// doesn't hold is a bad request; one that nothing uses leaves the schema.</summary>
        [Fact]
        public void AttributeIsDeletedOnlyWhenTheSchemaHasIt()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var copyId = (string)Host.Json(host.Post("api/LiveProcesses/" + TravelRequest + "/Copy", new StringContent("")))["value"];
                // Each route reads as deleteAttribute/{name}/attribute with an empty body.
                // "Missing" names no attribute in the schema.
                Assert.Equal(HttpStatusCode.BadRequest, host.Post("api/LiveProcesses/" + copyId + "/deleteAttribute/Missing/attribute", new StringContent("")).StatusCode);
                // Only the exact name counts.
                Assert.Equal(HttpStatusCode.BadRequest, host.Post("api/LiveProcesses/" + copyId + "/deleteAttribute/cost/attribute", new StringContent("")).StatusCode);

                // After this, the copy's schema still lists Destination but not Cost.
                Assert.Equal(HttpStatusCode.OK, host.Post("api/LiveProcesses/" + copyId + "/deleteAttribute/Cost/attribute", new StringContent("")).StatusCode);
                var names = host.GetJson("api/LiveProcesses/" + copyId + "/DataSchema")["properties"].Select(p => (string)p["name"]).ToList();
                Assert.DoesNotContain("Cost", names);
                Assert.Contains("Destination", names);
                // The seeded original still lists Cost, so the deletion touched only the copy.
                Assert.Contains("Cost", host.GetJson("api/LiveProcesses/" + TravelRequest + "/DataSchema")["properties"].Select(p => (string)p["name"]));
            }
        }

        /// <summary>LiveProcessesController: a process without a diagram has none (404), and the
        /// live-process pages are refused to a user without them (jdoe).</summary>
        [Fact]
        public void DiagramMissingIsNotFoundAndDesignNeedsThePage()
        {
            // Two hosts keep two separate sign-ins, so the admin and jdoe act at the same time
            // without sharing a session.
            using (var admin = new Host())
            using (var jdoe = new Host())
            {
                admin.SignIn();
                var id = Create(admin, "Empty " + Guid.NewGuid().ToString("N"));
                // A freshly created process has no diagram yet.
                Assert.Equal(HttpStatusCode.NotFound, admin.Get("api/LiveProcesses/" + id + "/Diagram").StatusCode);

                // jdoe is refused both creating a process and reading the one admin just made.
                jdoe.SignIn("jdoe", "secret");
                Assert.Equal(HttpStatusCode.Forbidden, jdoe.PostJson("api/LiveProcesses", new { DisplayName = "Not allowed" }).StatusCode);
                Assert.Equal(HttpStatusCode.Forbidden, jdoe.Get("api/LiveProcesses/" + id).StatusCode);
            }
        }

        // R04
        [Fact]
        public void UserGroupIsCreatedFilledRenamedAndDeleted()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var name = "Travellers " + Guid.NewGuid().ToString("N");
                var id = CreateGroup(host, name);
                // Groups created through this endpoint are ad hoc.
                Assert.True((bool)host.GetJson("api/LiveProcesses/UserGroups/" + id)["isAdhoc"]);

                // The member's Guid goes in the path and the body is empty. The members listing
                // wraps users in "data", and Single requires exactly one.
                Assert.Equal(HttpStatusCode.OK, host.Post("api/LiveProcesses/UserGroups/" + id + "/UsersGuid/" + CasesTests.JdoeGuid, new StringContent("")).StatusCode);
                var member = host.GetJson("api/LiveProcesses/UserGroups/" + id + "/UsersGuid")["data"].Single();
                Assert.Equal("jdoe", (string)member["userName"]);

                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Put, "api/LiveProcesses/UserGroups/" + id, new { DisplayName = name + " v2" }).StatusCode);
                Assert.Equal(name + " v2", (string)host.GetJson("api/LiveProcesses/UserGroups/" + id)["displayName"]);

                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Delete, "api/LiveProcesses/UserGroups/" + id + "/UsersGuid/" + CasesTests.JdoeGuid).StatusCode);
                // Removing the only member leaves "data" empty rather than missing.
                Assert.Empty(host.GetJson("api/LiveProcesses/UserGroups/" + id + "/UsersGuid")["data"]);

                Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Delete, "api/LiveProcesses/UserGroups/" + id).StatusCode);
                // Once the group is deleted, reading it gives 404.
                Assert.Equal(HttpStatusCode.NotFound, host.Get("api/LiveProcesses/UserGroups/" + id).StatusCode);
            }
        }

        /// <summary>LiveProcessesRestManager.GetAllUserGroups: the filter matches a part of the name
        /// regardless of case and accents; "%%" or blank means no filter.</summary>
        [Theory]
        [InlineData("GESTION {0}", true)]
        [InlineData("tión {0}", true)]
        [InlineData("Gestion {0}x", false)]
        [InlineData("%%", true)]
        [InlineData(" ", true)]
        public void UserGroupFilterIgnoresCaseAndAccents(string filter, bool found)
        {
            // The Guid tag makes the group name unique, so Any checks only this test's group.
            // "GESTION tag" matches despite case and the accent, and "tión tag" matches as a
            // substring. "Gestion tagx" fails because the name does not contain it, and "%%" and "
            // " apply no filter.
            using (var host = new Host())
            {
                host.SignIn();
                var tag = Guid.NewGuid().ToString("N");
                var id = CreateGroup(host, "Gestión " + tag);
                // EscapeDataString encodes the spaces, "ó" and "%" so the filter reaches the
                // server unchanged.
                var groups = host.GetJson("api/LiveProcesses/UserGroups?DisplayName=" + Uri.EscapeDataString(string.Format(filter, tag)));
                Assert.Equal(found, groups.Any(g => (string)g["id"] == id));
            }
        }

        /// <summary>LiveProcessesController.CreateAdhocGroup: a group needs a display name (400).</summary>
        [Fact]
        public void UserGroupNeedsADisplayName()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var description = "No name " + Guid.NewGuid().ToString("N");
                // A body with only a Description is rejected. The unique description then confirms
                // that no group was stored.
                Assert.Equal(HttpStatusCode.BadRequest, host.PostJson("api/LiveProcesses/UserGroups", new { Description = description }).StatusCode);
                Assert.DoesNotContain(host.GetJson("api/LiveProcesses/UserGroups"), g => (string)g["description"] == description);
            }
        }

        /// <summary>LiveProcessesRestManager.SearchUsersByGuid: comma-separated Guids (empty entries
        /// skipped) pick those users; a value that isn't a Guid fails.</summary>
        [Fact]
        public void UsersAreLookedUpByGuids()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // The trailing ",," adds empty entries that are skipped, so exactly one user comes
                // back.
                var users = host.GetJson("api/LiveProcesses/UsersGuid?guidids=" + CasesTests.JdoeGuid + ",,");
                Assert.Equal("jdoe", (string)users.Single()["userName"]);
                // Two Guids give two users.
                var both = host.GetJson("api/LiveProcesses/UsersGuid?guidids=" + CasesTests.JdoeGuid + "," + CasesTests.AdminGuid);
                Assert.Equal(2, both.Count());
                // The fullName filter "Doe" finds jdoe alone.
                Assert.Equal("jdoe", (string)host.GetJson("api/LiveProcesses/UsersGuid?fullName=Doe").Single()["userName"]);
                // Any non-success status passes for a value that is not a Guid.
                Assert.False(host.Get("api/LiveProcesses/UsersGuid?guidids=not-a-guid").IsSuccessStatusCode);
            }
        }

        // R05
        [Fact]
        public void LiveProcessCasesAreSearchedAndExported()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // The case is started through the rest/Processes form route with idOrganization 0.
                // The new case number is read from "idCase".
                var started = Host.Json(host.PostForm("rest/Processes/StartProcess/" + TravelRequest, ("idOrganization", "0")));
                var caseId = (int)started["idCase"];

                var cases = host.GetJson("api/LiveProcesses/" + TravelRequest + "/Cases?Status=Open");
                var found = cases["cases"].Single(c => (int)c["idCase"] == caseId);
                Assert.Equal("Travel request", (string)found["processDisplayName"]);
                // Filtering on Open returns no closed cases.
                Assert.DoesNotContain(cases["cases"], c => (string)c["status"] == "Closed");
                // Filtering on Closed includes the seeded closed case 302.
                Assert.Contains(host.GetJson("api/LiveProcesses/" + TravelRequest + "/Cases?Status=Closed")["cases"], c => (int)c["idCase"] == 302);

                var excel = host.Get("api/LiveProcesses/" + TravelRequest + "/CasesExcel");
                Assert.Equal(HttpStatusCode.OK, excel.StatusCode);
                var bytes = excel.Content.ReadAsByteArrayAsync().Result;
                // An .xlsx file is a ZIP archive, so its first two bytes are "P" and "K".
                Assert.Equal((byte)'P', bytes[0]);
                Assert.Equal((byte)'K', bytes[1]);
            }
        }
    }
}
