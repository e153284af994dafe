/*
 * Drives the case, action, comment and case-security routes end to end. Each test opens one or two
 * Host clients, signs them in and, for most tests, starts a fresh purchase-order case through
 * StartCase, then reads it back through the api/ and rest/ routes and asserts on statuses and JSON
 * shapes. Assignee finds the case's single pending workitem, and Cases builds the JSON list that
 * the Reassign, Abort and AbortFromActivity forms take in their cases field. Tests that act as two
 * users keep a separate Host for each, so each keeps its own sign-in. The RPA job test puts back
 * the flag it toggles in a finally block.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// Actions (R01, R02), case collaboration (R15), case security (R16), cases through
    /// api/Cases (R17, R18) and rest/Cases (R19, R20, R21), with CasesSerializer's and the
    /// controllers' own branches. The seed holds process 1 "Purchase order" (tasks Register, role
    /// Seller -> Approve -> Ship) over the entity PurchaseOrder; a case that admin starts gets its
    /// first workitem (Register order) assigned to jdoe.
    /// </summary>
    public class CasesTests
    {
        /// <summary>
        /// Route segment of api/Cases/{processId}/Start, used by StartCase and by the test with a
        /// non-numeric parent.
        /// </summary>
        internal const string ProcessGuid = "a1b2c3d4-0001-4e5f-8a9b-0c1d2e3f4a01";
        /// <summary>
        /// Sent as GuidEntity or guidEntity to the action routes, together with ApproveAction.
        /// </summary>
        internal const string EntityGuid = "e1e2e3e4-0001-4a1b-8c2d-3e4f5a6b7c01";
        /// <summary>
        /// The action that R01 and R02 run; after it, R01 expects the row's Approval field to read
        /// "Approved".
        /// </summary>
        internal const string ApproveAction = "ac000001-0001-4a1b-8c2d-3e4f5a6b7c01";
        /// <summary>
        /// The Guid expected wherever admin, the default sign-in, appears as a comment's user or as
        /// the creator in SummaryGuid.
        /// </summary>
        internal const string AdminGuid = "6d2b1c1e-0001-4a52-9d4e-1f1a2b3c4d01";
        /// <summary>
        /// The Guid of the first workitem's assignee. It is also used as a signer other than the
        /// caller in the refused comment.
        /// </summary>
        internal const string JdoeGuid = "6d2b1c1e-0002-4a52-9d4e-1f1a2b3c4d02";

        /// <summary>Starts a case of the purchase-order process through api/Cases/{processId}/Start.</summary>
        internal static int StartCase(Host host, params (string Key, string Value)[] fields)
        {
            // With no fields, one ("none", "") pair is posted so the request still carries a form.
            // The answer must be 200, and its caseId property is cast to int.
            var response = host.PostForm("api/Cases/" + ProcessGuid + "/Start", fields.Length == 0 ? new[] { ("none", "") } : fields);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return (int)Host.Json(response)["caseId"];
        }

        /// <summary>The case's pending workitem, as api/Cases/{id}/UsersGuid lists its assignees.</summary>
        internal static JToken Assignee(Host host, int caseId) =>
            host.GetJson("api/Cases/" + caseId + "/UsersGuid")["assignees"].Single();

        /// <summary>
        /// Cases((5, 42)) gives an object whose cases array holds {"idCase":5,"idWorkItem":42},
        /// serialized by JObject.ToString and posted as one form value.
        /// </summary>
        private static string Cases(params (int IdCase, long IdWorkItem)[] items) =>
            new JObject { ["cases"] = new JArray(items.Select(i => new JObject { ["idCase"] = i.IdCase, ["idWorkItem"] = i.IdWorkItem })) }.ToString();

        // R01
        [Fact]
        public void ActionExecuteRunsTheEntityActionOnTheMappedInstance()
        {
            // A new Host is not signed in, as the anonymous host in the comment test shows with
            // its 401, so each test calls SignIn first.
            using (var host = new Host())
            {
                // SignIn with no arguments acts as admin; later tests confirm this through
                // AdminGuid and the createdBy userName "admin".
                host.SignIn();
                // Mapping is a JSON string, not a nested object. It holds one entry with surrogate
                // key 2 and an empty xpath, so the action targets instance 2 alone.
                var response = host.PostJson("api/Action/Execute", new
                {
                    ActionGuid = ApproveAction,
                    GuidEntity = EntityGuid,
                    Mapping = "[{\"surrogateKey\":[2],\"xpath\":\"\"}]"
                });
                var body = Host.Json(response);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // The answer lists the rows the action touched. Exactly one row, with surrogateKey
                // 2 and Approval "Approved", shows that only the mapped instance changed.
                Assert.True((bool)body["executed"]);
                var row = body["rows"].Single();
                Assert.Equal(2, (int)row["surrogateKey"]);
                Assert.Equal("Approved", (string)row["Approval"]);
            }
        }

        // R02
        [Fact]
        public void ActionRuleRunsTheRuleOnOneInstance()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // rest/Action/Rule takes form fields rather than JSON, and acts on one instance
                // named by surrogateKey.
                var done = host.PostForm("rest/Action/Rule", ("surrogateKey", "1"), ("guidEntity", EntityGuid), ("guidAction", ApproveAction));
                Assert.Equal(HttpStatusCode.OK, done.StatusCode);
                Assert.True((bool)Host.Json(done)["executed"]);

                // An instance the entity doesn't hold is refused.
                var missing = host.PostForm("rest/Action/Rule", ("surrogateKey", "999"), ("guidEntity", EntityGuid), ("guidAction", ApproveAction));
                // Only the failure class of the status is checked here, plus the message naming
                // the missing key.
                Assert.False(missing.IsSuccessStatusCode);
                Assert.Contains("no instance 999", missing.Content.ReadAsStringAsync().Result);
            }
        }

        // R15
        [Fact]
        public void CommentOnACaseShowsInItsTimeLine()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var caseId = StartCase(host);
                // The random suffix makes the text unique, so the description comparison can only
                // match this comment.
                var text = "Comment " + Guid.NewGuid().ToString("N");
                // globalParent carries the case id as a string. No user is sent, so the comment is
                // attributed to the caller, and the check below expects AdminGuid. The save
                // answers 201 Created.
                var saved = host.PostJson("api/CaseResource/CommentGuid", new
                {
                    content = new { guid = Guid.NewGuid().ToString(), globalParent = caseId.ToString(), text, attachments = new object[0] }
                });
                Assert.Equal(HttpStatusCode.Created, saved.StatusCode);

                // The time line holds both this comment and the case's Create event for its first
                // task, Register order.
                var events = host.GetJson("api/CaseResource/TimeLineGuid?idCase=" + caseId)["events"];
                var comment = events.Single(e => (string)e["type"] == "Comment");
                Assert.Equal(text, (string)comment["description"]);
                Assert.Equal(AdminGuid, (string)comment["user"]);
                Assert.Contains(events, e => (string)e["type"] == "Create" && (string)e["task"] == "Register order");

                // The mobile download of an attachment needs a signed-in caller.
                var attachment = Guid.NewGuid().ToString();
                // The upload is multipart: the attachment's Guid goes in a guid field and the
                // bytes go in a file part. That same Guid is the download key below.
                var upload = new MultipartFormDataContent { { new StringContent(attachment), "guid" }, { new ByteArrayContent(Encoding.UTF8.GetBytes("note")), "file", "note.txt" } };
                Assert.Equal(HttpStatusCode.Created, host.Post("api/CaseResource/Attachment", upload).StatusCode);
                // The same path and query are sent by the anonymous host below, so the sign-in is
                // the only difference between the 200 with the text and the 401.
                Assert.Equal("note", Host.Text(host.Get("api/CaseResource/Mobile/Attachment/" + attachment + "?sessionId=x")));
                using (var anonymous = new Host())
                {
                    Assert.Equal(HttpStatusCode.Unauthorized, anonymous.Get("api/CaseResource/Mobile/Attachment/" + attachment + "?sessionId=x").StatusCode);
                }
            }
        }

        /// <summary>CaseResourcesController: a comment signed by someone else than the caller is
        /// refused (406), and one whose attachment name holds markup (400); a time line needs
        /// idCase or radNumber (400); a case that doesn't exist
        /// gives an empty time line with the message.</summary>
        [Fact]
        public void CaseResourceRefusesForeignCommentsAndTimeLinesWithoutACase()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var caseId = StartCase(host);
                // user names jdoe while the caller is admin. Because the signer differs from the
                // caller, the server answers 406 Not Acceptable.
                var foreign = host.PostJson("api/CaseResource/CommentGuid", new
                {
                    content = new { guid = Guid.NewGuid().ToString(), globalParent = caseId.ToString(), user = JdoeGuid, text = "not mine" }
                });
                Assert.Equal(HttpStatusCode.NotAcceptable, foreign.StatusCode);
                // The attachment name contains angle brackets and is refused with 400. The
                // following time-line read shows that neither refused comment was stored.
                var script = host.PostJson("api/CaseResource/CommentGuid", new
                {
                    content = new { guid = Guid.NewGuid().ToString(), globalParent = caseId.ToString(), text = "file", attachments = new[] { new { guid = Guid.NewGuid().ToString(), name = "<script>.txt" } } }
                });
                Assert.Equal(HttpStatusCode.BadRequest, script.StatusCode);
                Assert.DoesNotContain(host.GetJson("api/CaseResource/TimeLineGuid?idCase=" + caseId)["events"], e => (string)e["type"] == "Comment");

                // A request with neither idCase nor radNumber in the query is a 400.
                Assert.Equal(HttpStatusCode.BadRequest, host.Get("api/CaseResource/TimeLineGuid").StatusCode);

                // An unknown case id is not an error status: the body carries an empty events list
                // and a message that includes the id.
                var none = host.GetJson("api/CaseResource/TimeLineGuid?idCase=987654");
                Assert.Empty(none["events"]);
                Assert.Contains("987654", (string)none["message"]);
            }
        }

        // R16
        [Fact]
        public void CaseSecurityListsTheUsersApplicationsAndProcessTree()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // idUser=2 is the numeric id that Assignees reports for jdoe, so admin asks about
                // another user's applications.
                var apps = host.GetJson("Api/CaseSecurity/Applications?idUser=2");
                Assert.Equal("application", (string)apps["type"]);
                Assert.Contains(apps["items"], a => (string)a["displayName"] == "Sales" && (int)a["id"] == 1);

                // Orders is a category (process false). Its subCategories hold the Purchase order
                // process, whose isProcess is the string "true" rather than a JSON boolean.
                var tree = host.GetJson("Api/CaseSecurity/Applications/1/Categories?idUser=2");
                Assert.Equal("processes", (string)tree["type"]);
                var orders = tree["processes"].Single(c => (string)c["displayName"] == "Orders");
                Assert.False((bool)orders["process"]);
                Assert.Contains(orders["subCategories"], p => (string)p["categoryName"] == "Purchase order" && (string)p["isProcess"] == "true");
            }
        }

        // R17
        [Fact]
        public void StartedCaseReadsBackWithItsCreatorAndParent()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // parentCaseId is posted as text and read back from the summary as the number 101.
                var caseId = StartCase(host, ("parentCaseId", "101"));
                var summary = host.GetJson("rest/Cases/" + caseId + "/Summary");
                Assert.Equal(caseId, (int)summary["idCase"]);
                Assert.Equal("Purchase order", (string)summary["process"]);
                Assert.Equal(101, (int)summary["idParentCase"]);
                // isOpen comes back as a string, so it is compared with "true"; the same holds for
                // isAborted in R20.
                Assert.Equal("true", (string)summary["isOpen"]);
                Assert.Equal("admin", (string)summary["createdBy"]["userName"]);
                // admin created the case, but Assignee shows that the first workitem, Register
                // order, belongs to someone else (jdoe).
                Assert.Equal("Register order", (string)Assignee(host, caseId)["taskDisplayName"]);
            }
        }

        /// <summary>CasesController.Post: the entity mapping's surrogate keys. A single key is stored
        /// unwrapped (the case's entity instance becomes that key), several keys stay a list (no
        /// single instance), and a repeated xpath keeps its last entry.</summary>
        [Theory]
        [InlineData("[{\"Xpath\":\"PurchaseOrder\",\"SurrogateKey\":[7]}]", 7)]
        [InlineData("[{\"Xpath\":\"PurchaseOrder\",\"SurrogateKey\":[7,9]}]", 0)]
        [InlineData("[{\"Xpath\":\"PurchaseOrder\",\"SurrogateKey\":[9]},{\"Xpath\":\"PurchaseOrder\",\"SurrogateKey\":[7]}]", 7)]
        public void StartMapsTheEntityInstanceFromTheMapping(string entityMapping, int surrogateKey)
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Tracing the three rows: [7] is unwrapped, so the instance is 7. [7,9] stays a
                // list with no single instance, and the search reports 0. Two entries on the same
                // xpath keep the last one, [7], which again gives 7.
                var caseId = StartCase(host, ("entityMapping", entityMapping));
                // SearchCases filtered by i_radNumber returns a cases list, and the entry whose
                // idCase is this case is picked from it.
                var found = host.GetJson("rest/Queries/SearchCases?i_radNumber=" + caseId)["cases"].Single(c => (int)c["idCase"] == caseId);
                Assert.Equal(surrogateKey, (int)found["surrogateKey"]);
            }
        }

        /// <summary>CasesController.Post: a parent case id that isn't a number fails on its conversion.</summary>
        [Fact]
        public void StartWithANonNumericParentFails()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // The text "abc" is not turned into a 400. The failed conversion surfaces as a 500
                // whose body mentions "format".
                var response = host.PostForm("api/Cases/" + ProcessGuid + "/Start", ("parentCaseId", "abc"));
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("format", response.Content.ReadAsStringAsync().Result);
            }
        }

        // R18
        [Fact]
        public void NewCaseHasItsEventsAndIsInTheAssigneesActivities()
        {
            using (var admin = new Host())
            using (var jdoe = new Host())
            {
                admin.SignIn();
                var caseId = StartCase(admin);
                // CurrentEvents is a bare array that names the event CancelOrder.
                // rest/Cases/{id}/Events instead keys the same event by its display name, "Cancel
                // order".
                var events = admin.GetJson("api/Cases/" + caseId + "/CurrentEvents");
                Assert.Contains(events, e => (string)e["name"] == "CancelOrder" && (int)e["idCase"] == caseId);

                jdoe.SignIn("jdoe", "secret");
                // radNumber filters the paged activities to this case's id, so exactly one
                // activity remains, the Register order task.
                var activities = jdoe.GetJson("api/Cases/Activities?page=1&pageSize=10&radNumber=" + caseId);
                var activity = activities["activities"].Single();
                Assert.Equal(caseId, (int)activity["idCase"]);
                Assert.Equal("Register order", (string)activity["taskName"]);
                // The case also appears in jdoe's offline tasks. The count is only checked as at
                // least one, because other cases assigned to jdoe add to it.
                Assert.Contains(jdoe.GetJson("api/Cases/GetOfflineTasks")["cases"], c => (int)c["idCase"] == caseId);
                Assert.True((int)jdoe.GetJson("api/Cases/Activities/Count")["total"] >= 1);
            }
        }

        // R19
        [Fact]
        public void CaseWorkItemsAreTheCallersPendingTasks()
        {
            using (var admin = new Host())
            using (var jdoe = new Host())
            {
                admin.SignIn();
                var caseId = StartCase(admin);
                jdoe.SignIn("jdoe", "secret");
                // WorkItems answers for the caller. jdoe holds the pending workitem, so it is
                // listed and currentUserIsCurrentAsignee is true.
                var mine = jdoe.GetJson("rest/Cases/" + caseId + "/WorkItems");
                Assert.Equal(caseId, (int)mine["idCase"]);
                Assert.True((bool)mine["currentUserIsCurrentAsignee"]);
                Assert.Equal("Register order", (string)mine["workItems"].Single()["displayName"]);

                // admin created the case but holds no workitem, so the list is empty and the flag
                // is false.
                var theirs = admin.GetJson("rest/Cases/" + caseId + "/WorkItems");
                Assert.Empty(theirs["workItems"]);
                Assert.False((bool)theirs["currentUserIsCurrentAsignee"]);
            }
        }

        /// <summary>CasesSerializer: events are wrapped in an object keyed by their display name;
        /// the assignees carry the user id as a number (Assignees) or a Guid (AssigneesGuid), and the
        /// task id since they have no activity; SummaryGuid gives the creator's Guid.</summary>
        [Fact]
        public void CasesSerializerShapesEventsAssigneesAndCreator()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var caseId = StartCase(host);
                // events is an array of single-property objects keyed by display name. The Cancel
                // order entry's idTask comes back as the string "10".
                var cancel = host.GetJson("rest/Cases/" + caseId + "/Events")["events"].Single()["Cancel order"];
                Assert.Equal("10", (string)cancel["idTask"]);
                Assert.Equal(caseId, (int)cancel["idCase"]);

                // One assignee read two ways: Assignees gives idUser 2, read here as a string, and
                // AssigneesGuid gives jdoe's Guid.
                var byId = host.GetJson("rest/Cases/" + caseId + "/Assignees")["assignees"].Single();
                var byGuid = host.GetJson("rest/Cases/" + caseId + "/AssigneesGuid")["assignees"].Single();
                Assert.Equal("2", (string)byId["idUser"]);
                Assert.Equal(JdoeGuid, (string)byGuid["idUser"]);
                Assert.Equal(1, (int)byGuid["idTask"]);
                // Assert.Null passes only when the property is missing from the object; a JSON
                // null would be a JValue and fail. The same applies to idAdhocProcess, idPlan and
                // parentProcess below.
                Assert.Null(byGuid["idActivity"]);

                var summary = host.GetJson("rest/Cases/" + caseId + "/Summary");
                // Summary reports the creator's numeric id 1, while SummaryGuid reports the same
                // creator as AdminGuid.
                Assert.Equal(1, (int)summary["createdBy"]["userId"]);
                Assert.False((bool)summary["isAdhocProcess"]);
                Assert.Null(summary["idAdhocProcess"]);
                Assert.Null(summary["idPlan"]);
                Assert.Equal(AdminGuid, (string)host.GetJson("rest/Cases/" + caseId + "/SummaryGuid")["createdBy"]["userId"]);
            }
        }

        /// <summary>CasesSerializer.Serialize(CaseSubprocesses): a parent lists its child cases with
        /// their customized data, indexed into CustFields; a child names its parent and, with no
        /// children, sends empty lists.</summary>
        [Fact]
        public void SubprocessesLinkParentAndChild()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var parent = StartCase(host);
                // Passing the first case's id as parentCaseId links the two cases as parent and
                // child.
                var child = StartCase(host, ("parentCaseId", parent.ToString()));

                var ofParent = host.GetJson("rest/Cases/" + parent + "/Subprocesses");
                Assert.Null(ofParent["parentProcess"]);
                var sub = ofParent["subProcesses"].Single();
                Assert.Equal(child, (int)sub["idCase"]);
                Assert.Equal("true", (string)sub["isOpen"]);
                // idCustData is an index into CustFields, and the element at that index is an
                // object keyed by the same index as a string. With idCustData 0,
                // CustFields[0]["0"] must hold as many entries as the child's custData.
                var index = (int)sub["idCustData"];
                Assert.Equal(sub["custData"].Count(), ofParent["CustFields"][index][index.ToString()].Count());

                var ofChild = host.GetJson("rest/Cases/" + child + "/Subprocesses");
                Assert.Equal(parent, (int)ofChild["parentProcess"]["idCase"]);
                // A case without children gets empty arrays rather than missing properties.
                Assert.Empty(ofChild["subProcesses"]);
                Assert.Empty(ofChild["CustFields"]);
            }
        }

        // R20
        [Fact]
        public void CreatedCaseCanBeReassignedAndAborted()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // rest/Cases starts a case from a form field idWFClass and echoes the process as
                // idWfClass. This uses a different route from StartCase.
                var created = Host.Json(host.PostForm("rest/Cases", ("idWFClass", "1")));
                var caseId = (int)created["idCase"];
                Assert.Equal(1, (int)created["idWfClass"]);
                // idWorkitem is read as a long, matching the long idWorkItem that Cases sends.
                var workItem = (long)Assignee(host, caseId)["idWorkitem"];

                // idNewUser 1 is admin (createdBy userId 1 in the summary test). Each answer entry
                // gives idCase as a string plus a reassigned flag.
                var reassigned = Host.Json(host.PostForm("rest/Cases/Reassign", ("cases", Cases((caseId, workItem))), ("idNewUser", "1")));
                var item = reassigned["response"].Single();
                Assert.Equal(caseId.ToString(), (string)item["idCase"]);
                Assert.True((bool)item["reassigned"]);
                // The same workitem id now shows in admin's own WorkItems, so reassigning moves
                // the existing item to the new user.
                Assert.Equal(workItem, (long)host.GetJson("rest/Cases/" + caseId + "/WorkItems")["workItems"].Single()["idWorkItem"]);

                // Abort takes the same cases body plus a reason. Its answer marks each case with
                // deleted.
                var aborted = Host.Json(host.PostForm("rest/Cases/Abort", ("cases", Cases((caseId, workItem))), ("reason", "duplicate order")));
                Assert.True((bool)aborted["response"].Single()["deleted"]);
                var summary = host.GetJson("rest/Cases/" + caseId + "/Summary");
                Assert.Equal("true", (string)summary["isAborted"]);
                Assert.Equal("duplicate order", (string)summary["abortReason"]);
                Assert.Equal("false", (string)summary["isOpen"]);
            }
        }

        /// <summary>CasesRestController: the admin-console and asynchronous-execution pages are
        /// refused to a user without them (jdoe, role Seller).</summary>
        [Theory]
        [InlineData("POST", "rest/Cases/Reassign")]
        [InlineData("POST", "rest/Cases/Abort")]
        [InlineData("GET", "rest/Cases/Asynchronous/Activities")]
        [InlineData("GET", "rest/Cases/Asynchronous/Activities/Task")]
        public void CasesAdminRoutesNeedTheirPage(string method, string path)
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                // GET routes are called bare, while POST routes get a well-formed empty cases
                // list, so the 403 comes from the missing page rather than from the input.
                var response = method == "GET" ? host.Get(path) : host.PostForm(path, ("cases", "{\"cases\":[]}"));
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            }
        }

        /// <summary>CasesRestController.cancelCases: outside production the invalidation starts and
        /// answers status and message (SerializeCancelledCases); it needs the admin-console page.</summary>
        [Fact]
        public void InvalidateAnswersSuccessOutsideProductionToAdminsOnly()
        {
            using (var admin = new Host())
            using (var jdoe = new Host())
            {
                admin.SignIn();
                // Invalidate is posted with idProcess 0 and a reason. The answer carries a boolean
                // status and the message "success".
                var body = Host.Json(admin.PostForm("rest/Cases/Invalidate", ("idProcess", "0"), ("reason", "test")));
                Assert.True((bool)body["status"]);
                Assert.Equal("success", (string)body["message"]);

                jdoe.SignIn("jdoe", "secret");
                // jdoe is refused with 403 before any result is returned.
                Assert.Equal(HttpStatusCode.Forbidden, jdoe.PostForm("rest/Cases/Invalidate", ("idProcess", "0")).StatusCode);
            }
        }

        /// <summary>CasesRestController.abortFromActivity: a workitem id that isn't a number is a bad
        /// request (400); a workitem the caller neither holds nor created is refused (401), and the
        /// case stays open.</summary>
        [Fact]
        public void AbortFromActivityChecksTheWorkItem()
        {
            using (var admin = new Host())
            using (var jdoe = new Host())
            {
                admin.SignIn();
                var caseId = StartCase(admin);
                var workItem = (long)Assignee(admin, caseId)["idWorkitem"];
                // admin first takes the workitem from jdoe. After that, jdoe neither holds the
                // workitem nor created the case.
                admin.PostForm("rest/Cases/Reassign", ("cases", Cases((caseId, workItem))), ("idNewUser", "1"));

                jdoe.SignIn("jdoe", "secret");
                // The non-numeric idWorkitem gives 400, and the numeric id of a workitem admin now
                // holds gives 401.
                Assert.Equal(HttpStatusCode.BadRequest, jdoe.PostForm("rest/Cases/AbortFromActivity", ("idWorkitem", "abc"), ("cases", Cases((caseId, workItem)))).StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, jdoe.PostForm("rest/Cases/AbortFromActivity", ("idWorkitem", workItem.ToString()), ("cases", Cases((caseId, workItem)))).StatusCode);
                // Neither refused call changed the case, so it is still open.
                Assert.Equal("true", (string)admin.GetJson("rest/Cases/" + caseId + "/Summary")["isOpen"]);
            }
        }

        /// <summary>CasesRestController.WorkitemsFromCaseGuid and the task's AssigneesGuid: a user who
        /// takes no part in the case is refused (403); the assignee reads its path with the users' Guids.</summary>
        [Fact]
        public void WorkitemsGuidNeedsAccessToTheCase()
        {
            using (var admin = new Host())
            using (var jdoe = new Host())
            {
                admin.SignIn();
                jdoe.SignIn("jdoe", "secret");
                var caseId = StartCase(admin);
                // While jdoe holds the first workitem, it may read the case's path, and each path
                // step lists its assignees by Guid.
                var path = jdoe.GetJson("rest/Cases/WorkitemsGuid?idCase=" + caseId + "&idWorkFlow=1")["pathWorkItems"].Single();
                Assert.Equal(JdoeGuid, (string)path["usersAssignees"].Single()["idUser"]);

                var workItem = (long)Assignee(admin, caseId)["idWorkitem"];
                // Once admin takes the workitem, jdoe has no part in the case, so both the path
                // and the task's AssigneesGuid answer 403.
                admin.PostForm("rest/Cases/Reassign", ("cases", Cases((caseId, workItem))), ("idNewUser", "1"));
                Assert.Equal(HttpStatusCode.Forbidden, jdoe.Get("rest/Cases/WorkitemsGuid?idCase=" + caseId + "&idWorkFlow=1").StatusCode);
                Assert.Equal(HttpStatusCode.Forbidden, jdoe.Get("rest/Cases/" + caseId + "/Tasks/1/AssigneesGuid").StatusCode);
            }
        }

        // R21
        [Fact]
        public void AsynchronousActivitiesAndRpaJobsCanBeMonitoredAndEnabled()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Rows are matched by idAsynchWorkitem rather than by position, since the list may
                // hold other rows.
                var activity = host.GetJson("rest/Cases/Asynchronous/Activities")["rows"].Single(r => (int)r["idAsynchWorkitem"] == 1);
                Assert.Equal(101, (int)activity["idCase"]);
                Assert.Equal("Approve order", (string)activity["tskDisplayName"]);
                // AsynchExecution reports the stored error message for the case and workitem given
                // in the route.
                var state = host.GetJson("rest/Cases/101/Workitem/1002/AsynchExecution");
                Assert.Equal("Timeout calling the ERP service", (string)state["errorMessage"]);

                var job = host.GetJson("rest/Cases/Asynchronous/Rpa/Jobs")["rows"].Single(r => (string)r["name"] == "ShipBot");
                Assert.Equal(102, (int)job["idCase"]);
                // The current flag is kept so the finally block can write it back, even if an
                // assertion in between fails.
                var enabled = (bool)job["enabled"];
                try
                {
                    // The update posts the inverted flag as its string form and answers executed;
                    // the list is then read again for job 1.
                    var update = host.PostForm("rest/Cases/Asynchronous/Rpa/Job/Update", ("id", "1"), ("enabled", (!enabled).ToString()), ("nextRunTime", "2026-12-20T10:00:00"));
                    Assert.True((bool)Host.Json(update)["executed"]);
                    Assert.Equal(!enabled, (bool)host.GetJson("rest/Cases/Asynchronous/Rpa/Jobs")["rows"].Single(r => (int)r["id"] == 1)["enabled"]);
                }
                finally
                {
                    host.PostForm("rest/Cases/Asynchronous/Rpa/Job/Update", ("id", "1"), ("enabled", enabled.ToString()), ("nextRunTime", "2026-12-20T10:00:00"));
                }
            }
        }
    }
}
