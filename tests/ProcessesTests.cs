/*
 * Drives the process endpoints under api/Processes and rest/Processes over HTTP, each test with
 * its own Host sessions signed in as the default user or as jdoe. CasesTests supplies the seeded
 * process and entity guids and starts cases. Tests that need two users open two Hosts, so the user
 * who starts a case can be compared with the user who holds its work item. Most lookups filter by
 * the case id a test just created, so cases left by other tests don't break the Single() calls.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// Processes through api/Processes (R57) and rest/Processes (R58, R59, R60), with
    /// ProcessSerializer's and the controllers' own branches.
    /// </summary>
    public class ProcessesTests
    {
        // R57
        [Fact]
        public void StartContextNamesTheProcessEntityAndMyActivitiesListTheCase()
        {
            // Two hosts keep two separate sessions: admin starts the case and jdoe, who receives
            // its first work item, checks his activities.
            using (var admin = new Host())
            using (var jdoe = new Host())
            {
                admin.SignIn();
                var context = admin.GetJson("api/Processes/" + CasesTests.ProcessGuid + "/StartContext");
                Assert.Equal(CasesTests.EntityGuid, (string)context["contextId"]);
                Assert.Equal("PurchaseOrder", (string)context["contextName"]);

                var caseId = CasesTests.StartCase(admin);
                jdoe.SignIn("jdoe", "secret");
                // Filtering by idCase leaves only this case's row, so Single() holds even when
                // other tests have started cases of the same process.
                var row = jdoe.GetJson("api/Processes/CasesData/MyActivities?idCase=" + caseId)["rows"].Single();
                Assert.Equal(caseId, (int)row["idCase"]);
                Assert.Equal("Register order", (string)row["taskName"]);
                // The same query for admin is empty, because the activity belongs to jdoe, not to
                // the user who started the case.
                Assert.Empty(admin.GetJson("api/Processes/CasesData/MyActivities?idCase=" + caseId)["rows"]);
            }
        }

        /// <summary>ProcessesController.Get: the start context says whether the process has a start
        /// form, as rest/Processes/HasStartForm does; a process that doesn't exist fails.</summary>
        [Fact]
        public void StartContextAgreesWithHasStartForm()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // The two endpoints are compared with each other rather than with a fixed value,
                // so the check holds whether or not the seeded process has a start form.
                var context = host.GetJson("api/Processes/" + CasesTests.ProcessGuid + "/StartContext");
                var hasStartForm = host.GetJson("rest/Processes/HasStartForm?guidWFClass=" + CasesTests.ProcessGuid);
                Assert.Equal((bool)hasStartForm["hasStartForm"], (bool)context["hasStartForm"]);

                // A fresh guid names no process, and the failure comes back as 500, not 404.
                Assert.Equal(HttpStatusCode.InternalServerError, host.Get("api/Processes/" + Guid.NewGuid() + "/StartContext").StatusCode);
            }
        }

        // R58
        [Fact]
        public void ProcessListAndActivityMapShowTheProcessAndACase()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // The workflow list can also hold processes created by other tests, so the seeded
                // one is picked out by its guid.
                var workflow = host.GetJson("rest/Processes")["workflows"]["workflow"].Single(w => (string)w["guidWFClass"] == CasesTests.ProcessGuid);
                Assert.Equal("Purchase order", (string)workflow["name"]);
                Assert.Equal("Sales/Orders", (string)workflow["path"]);

                var caseId = CasesTests.StartCase(host);
                // The case id is passed as radNumber, and the map answers with the same id as
                // idCase.
                var map = host.GetJson("rest/Processes/ActivityMap?radNumber=" + caseId);
                Assert.Equal(caseId, (int)map["idCase"]);
                // A newly started case has exactly one activity, its first task.
                var activity = map["activities"].Single();
                Assert.Equal("Register order", (string)activity["taskName"]);
                Assert.Equal("John Doe", (string)activity["assignee"]);
            }
        }

        /// <summary>ProcessSerializer.Serialize(CategoriesData): the root of the tree is grouped by
        /// application and carries totalApps; a sub-category is a flat list without it.</summary>
        [Fact]
        public void CategoriesRootIsGroupedByApplicationWithTotalApps()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var root = host.GetJson("rest/Processes/Categories");
                // totalApps counts the applications at the root, and the seed has one, Sales.
                Assert.Equal(1, (int)root["totalApps"]);
                var app = root["category"].Single();
                Assert.Equal("Sales", (string)app["appName"]);
                Assert.Equal("Orders", (string)app["subCategories"].Single()["categoryName"]);

                var orders = host.GetJson("rest/Processes/Categories?idApp=1&idCategory=1");
                // Below the root the key is absent, so reading it gives null.
                Assert.Null(orders["totalApps"]);
                var process = orders["category"].Single();
                Assert.Equal("Purchase order", (string)process["categoryName"]);
                // isProcess is compared as text while isAdhocProcess is read as a JSON boolean,
                // which is how each comes back.
                Assert.Equal("true", (string)process["isProcess"]);
                Assert.False((bool)process["isAdhocProcess"]);
            }
        }

        /// <summary>ProcessSerializer.Serialize(CustomizedColumnsData): an inbox row's fields follow
        /// the columns (case number, process, creation date, then its work items), and the tasks of
        /// its work items get their quick actions.</summary>
        [Fact]
        public void InboxRowsFollowTheColumnsAndTheirTasksGetQuickActions()
        {
            using (var admin = new Host())
            using (var jdoe = new Host())
            {
                admin.SignIn();
                var caseId = CasesTests.StartCase(admin);
                jdoe.SignIn("jdoe", "secret");
                var data = jdoe.GetJson("rest/Processes/CustomizedColumnsData?idWFClass=1&idCase=" + caseId)["cases"];
                // Fields are read by position, so this column order fixes the indexes: 0 is the
                // case number, 1 the process, 3 the work items.
                Assert.Equal(new[] { "radNumber", "process", "creationDate", "workitems" }, data["columnTitle"].Select(c => (string)c["fieldName"]));
                var fields = data["rows"].Single()["fields"];
                // The case number comes back as a string, so it is compared with
                // caseId.ToString().
                Assert.Equal(caseId.ToString(), (string)fields[0]);
                Assert.Equal("Purchase order", (string)fields[1]);
                var workItem = fields[3]["workitems"].Single();
                Assert.Equal("Register order", (string)workItem["TaskName"]);
                Assert.Equal(1, (int)workItem["idTask"]);
                // Quick actions are matched to the work item through idTask 1, the task of
                // "Register order".
                Assert.Contains(data["quickActions"], q => (int)q["idTask"] == 1);

                // The case isn't in the inbox of admin, who holds none of its work items.
                Assert.Empty(admin.GetJson("rest/Processes/CustomizedColumnsData?idWFClass=1&idCase=" + caseId)["cases"]["rows"]);
            }
        }

        // R59
        [Fact]
        public void StartProcessCreatesACaseWithTheStartersWorkItem()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                // Here the process is named by its numeric id 1 in the route. The reply gives the
                // new case and the starter's work item.
                var started = Host.Json(host.PostForm("rest/Processes/StartProcess/1", ("idParentCase", "0")));
                Assert.Equal(1, (int)started["idProcess"]);
                var caseInfo = started["caseInfo"];
                var caseId = (int)caseInfo["idCase"];
                var workItem = caseInfo["workItems"].Single();
                Assert.Equal("Register order", (string)workItem["displayName"]);
                Assert.Equal(caseId, (int)workItem["idCase"]);

                // The summary is read back to check that jdoe is the creator and that the case's
                // current state is the same work item that StartProcess returned.
                var summary = host.GetJson("rest/Cases/" + caseId + "/Summary");
                Assert.Equal("jdoe", (string)summary["createdBy"]["userName"]);
                Assert.Equal((string)workItem["idWorkItem"], (string)summary["currentState"].Single()["idWorkItem"]);
            }
        }

        // R59 (live process): a case of a live process of its own starts at that process's first task, with
        // a workitem that the starter's inbox lists.
        [Fact]
        public void StartProcessByGuidStartsALiveProcessCase()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // The "N" format adds 32 hex digits without hyphens, so each run's process name is
                // unique and the name assertions can only match this process.
                var name = "Expense claim " + Guid.NewGuid().ToString("N");
                // The new live process's id comes back in "value" and is used in every later
                // route.
                var process = (string)Host.Json(host.PostJson("api/LiveProcesses", new { DisplayName = name }))["value"];
                // The Start element's displayName, "Fill claim", is what the started case should
                // report as its current task.
                var diagram = new { Elements = new object[] { new { Id = "fill", type = "Start", displayName = "Fill claim" }, new { Id = "check", type = "Middle", displayName = "Check claim" }, new { Id = "end", type = "End" } } };
                Assert.Equal(HttpStatusCode.OK, host.PostJson("api/LiveProcesses/" + process + "/Diagram", diagram).StatusCode);
                // The case is started only after the diagram has been saved and the state set to
                // Published.
                var publish = new HttpRequestMessage(HttpMethod.Put, "api/LiveProcesses/" + process + "/State") { Content = new StringContent("{\"State\":\"Published\"}", Encoding.UTF8, "application/json") };
                Assert.Equal(HttpStatusCode.OK, host.Client.SendAsync(publish).Result.StatusCode);

                // The same StartProcess route takes the live process's id in place of a numeric
                // one, and the reply has a flatter shape with isLiveProcess.
                var started = Host.Json(host.PostForm("rest/Processes/StartProcess/" + process, ("idOrganization", "0")));
                Assert.True((bool)started["isLiveProcess"]);
                Assert.Equal(name, (string)started["processName"]);
                Assert.Equal("Fill claim", (string)started["currentTask"]);
                var caseId = (int)started["idCase"];
                var found = host.GetJson("api/LiveProcesses/" + process + "/Cases")["cases"].Single(c => (int)c["idCase"] == caseId);
                // The creator is the display name of the default signed-in user.
                Assert.Equal("Ada Admin", (string)found["creator"]);
                Assert.Equal("Fill claim", (string)found["currentTask"]);

                // Unlike the earlier inbox query there is no idWFClass, only the idCase filter.
                var row = host.GetJson("rest/Processes/CustomizedColumnsData?idCase=" + caseId)["cases"]["rows"].Single();
                Assert.True((bool)row["isAdhocProcess"]);
                var workItem = row["fields"][3]["workitems"].Single();
                Assert.Equal((string)started["idWorkItem"], (string)workItem["idWorkItem"]);
                Assert.Equal("Fill claim", (string)workItem["TaskName"]);

                // CasesSerializer: a live-process case's summary names its live process and its workitem.
                var summary = host.GetJson("rest/Cases/" + caseId + "/Summary");
                Assert.True((bool)summary["isAdhocProcess"]);
                Assert.Equal(process, (string)summary["idAdhocProcess"]);
                Assert.Equal(name, (string)summary["process"]);
                Assert.Equal((string)workItem["idWorkItem"], (string)summary["currentState"].Single()["idWorkItem"]);
            }
        }

        // R60
        [Fact]
        public void DurationsOfWorkflowAndTaskChange()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Next's upper bound is exclusive, so minutes lies between 100 and 99999. A random
                // value keeps a duration left by an earlier run from passing the check by chance.
                var minutes = new Random().Next(100, 100000);
                var workflow = Host.Json(host.PostForm("rest/Processes/1/Duration", ("duration", minutes.ToString())))["workflow"];
                Assert.Equal(1, (int)workflow["id"]);
                Assert.Equal(minutes, (int)workflow["duration"]);

                // The task gets minutes + 1 so that its value differs from the workflow's.
                var task = Host.Json(host.PostForm("rest/Processes/Task/3/Duration", ("duration", (minutes + 1).ToString())))["task"];
                Assert.Equal("Ship order", (string)task["name"]);
                Assert.Equal(minutes + 1, (int)task["duration"]);
                // The value is read back through TasksByWorkflow to show it was stored, not just
                // echoed.
                var listed = host.GetJson("rest/Processes/TasksByWorkflow?idWorkflow=1")["Tasks"].Single(t => (int)t["id"] == 3);
                Assert.Equal(minutes + 1, (int)listed["duration"]);
            }
            // A separate session for jdoe shows that changing a duration is refused with 403 for
            // that user.
            using (var seller = new Host())
            {
                seller.SignIn("jdoe", "secret");
                Assert.Equal(HttpStatusCode.Forbidden, seller.PostForm("rest/Processes/1/Duration", ("duration", "5")).StatusCode);
            }
        }

        // R58: the categories are grouped by application, each with its categories.
        [Fact]
        public void CategoriesAreGroupedByApplication()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // Single() relies on the seed having one application, Sales.
                var application = host.GetJson("rest/Processes/getCategories")["items"].Single();
                Assert.Equal("Sales", (string)application["DisplayName"]);
                Assert.NotEmpty(application["subCategories"]);
            }
        }

        /// <summary>ProcessesRestController: a duration is required (the form value check).</summary>
        [Fact]
        public void DurationIsRequired()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // The current duration of task 3 is recorded so that the rejected request can be
                // shown to leave it unchanged.
                var before = (int)host.GetJson("rest/Processes/TasksByWorkflow?idWorkflow=1")["Tasks"].Single(t => (int)t["id"] == 3)["duration"];
                // The form carries no "duration" field at all, only an unrelated key.
                var response = host.PostForm("rest/Processes/Task/3/Duration", ("other", "1"));
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                // The duration is the same as before, so the 400 came before anything was written.
                Assert.Equal(before, (int)host.GetJson("rest/Processes/TasksByWorkflow?idWorkflow=1")["Tasks"].Single(t => (int)t["id"] == 3)["duration"]);
            }
        }
    }
}
