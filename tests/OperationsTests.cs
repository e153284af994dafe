using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// Operations through their REST routes: ping, cache, environment, licences, loaders, maintenance
    /// window, background jobs, scheduler, scheduler client (JOB/JOBLOG on MariaDB), trace, replication,
    /// mail-inbox test and push registrations.
    /// </summary>
    public class OperationsTests
    {
        private static HttpResponseMessage Send(Host host, HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            return host.Client.SendAsync(request).Result;
        }

        private static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        // R53: api/Ping answers ok while no maintenance window is open, 503 while one is (the window's
        // state is read from rest/MaintenanceWindow/CustomizeMessage, which reads the same windows).
        [Fact]
        public void PingFollowsTheMaintenanceWindow()
        {
            using (var host = new Host())
            {
                var open = (bool)host.GetJson("rest/MaintenanceWindow/CustomizeMessage")["isOpen"];
                var ping = host.Get("api/Ping");
                Assert.Equal(open ? HttpStatusCode.ServiceUnavailable : HttpStatusCode.OK, ping.StatusCode);
                Assert.Equal(open ? "maintenance window" : "ok", (string)Host.Json(ping)["status_code"]);
            }
        }

        // R53, in process: while a maintenance window is open, PingController answers 503 "maintenance
        // window" (no route opens a window on the host).
        [Fact]
        public void PingAnswers503InAnOpenWindow()
        {
            var window = new Prirenor.Metadata.MaintenanceWindow.MaintenanceWindowSchedule
            {
                Id = Guid.NewGuid(), Start = DateTime.Now.AddMinutes(-5), End = DateTime.Now.AddMinutes(5), DownMessage = "down"
            };
            Prirenor.Metadata.MaintenanceWindow.MaintenanceWindowStore.Save(window);
            try
            {
                var request = new HttpRequestMessage();
                request.SetConfiguration(new System.Web.Http.HttpConfiguration());
                var ping = new PrivaTo.Rest.Controllers.Ping.PingController { Request = request }.GetStatus();
                Assert.Equal(HttpStatusCode.ServiceUnavailable, ping.StatusCode);
                Assert.Equal("maintenance window", (string)JObject.Parse(Text(ping))["status_code"]);
            }
            finally
            {
                Prirenor.Metadata.MaintenanceWindow.MaintenanceWindowStore.Remove(window.Id);
            }
        }

        // R14: api/Cache/CleanUpCache removes the posted region/key pairs from the global cache (the
        // entries are read back through the cache web service).
        [Fact]
        public void CleanUpCacheRemovesThePostedKey()
        {
            const string key = "PrivaTo.Rest.Controllers.Loader.LoaderController.Status";
            using (var host = new Host())
            {
                host.SignIn();
                Assert.Equal(HttpStatusCode.OK, host.Get("api/Loader/Status").StatusCode);
                Assert.Contains(key, CacheKeys(host, "RestActionContext"));

                var response = host.PostJson("api/Cache/CleanUpCache", new JObject { ["RestActionContext"] = key });

                Assert.True((bool)Host.Json(response)["result"]);
                var left = CacheKeys(host, "RestActionContext");
                Assert.DoesNotContain(key, left);
                Assert.Contains("PrivaTo.Rest.Controllers.Cache.CacheController.CleanUpCache-Newtonsoft.Json.Linq.JObject", left);
            }
        }

        private static string[] CacheKeys(Host host, string region)
        {
            var xml = XDocument.Parse(Text(host.Get("WebServices/Cache.asmx/GetCacheEntries?region=" + region)));
            return xml.Root.Elements().Select(e => e.Value).ToArray();
        }

        // R14, error path: a body that is not a map of region to key, or no body, is a 500.
        [Theory]
        [InlineData("{\"THM\":{\"key\":1}}")]
        [InlineData("")]
        public void CleanUpCacheRefusesOtherBodies(string body)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var response = host.Post("api/Cache/CleanUpCache", new StringContent(body, Encoding.UTF8, "application/json"));
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            }
        }

        // R38: the current environment (BIZAGIINFO on MariaDB) and the feature settings; signed-in only.
        [Fact]
        public void EnvironmentGivesCurrentEnvironmentAndFeatures()
        {
            using (var host = new Host())
            {
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get("api/Environment/Current").StatusCode);
                host.SignIn();
                Assert.Equal("Development", (string)host.GetJson("api/Environment/Current")["env"]);
                var features = (JObject)host.GetJson("api/Environment/Features");
                Assert.True((bool)features["LiveProcesses"]);
                Assert.False((bool)features["PushNotifications"]);
            }
        }

        // R45: with no valid licence, rest/Licenses says so, CanAddNewUser says no and the audit
        // download is license.enc; a user without the NewUser page is refused.
        [Fact]
        public void LicencesShowNoValidLicence()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var licence = host.GetJson("rest/Licenses");
                Assert.False((bool)licence["valid"]);
                Assert.False((bool)host.GetJson("rest/Licenses/CanAddNewUser")["canAddNewUser"]);
                var audit = host.Get("rest/Licenses/auditLicense");
                Assert.Equal("license.enc", audit.Content.Headers.ContentDisposition.FileName.Trim('"'));
                Assert.Contains("valid: false", Text(audit));
            }
            using (var seller = new Host())
            {
                seller.SignIn("jdoe", "secret");
                Assert.Equal(HttpStatusCode.Forbidden, seller.Get("rest/Licenses/CanAddNewUser").StatusCode);
            }
        }

        // R46: anonymous loader status, one state per loader step.
        [Fact]
        public void LoaderStatusListsTheLoadersStates()
        {
            using (var host = new Host())
            {
                var states = (JArray)host.GetJson("api/Loader/Status");
                var all = states.Cast<JObject>().SelectMany(o => o.Properties()).ToList();
                Assert.NotEmpty(all);
                Assert.All(all, p => Assert.Contains((string)p.Value, new[] { "Ready", "Working", "Done", "Error" }));
            }
        }

        // R47: the down message is anonymous (no window open: empty); the upcoming notice needs a
        // session and names the seeded window that starts within its notice period.
        [Fact]
        public void MaintenanceWindowMessages()
        {
            using (var host = new Host())
            {
                var down = host.GetJson("rest/MaintenanceWindow/CustomizeMessage");
                Assert.False((bool)down["isOpen"]);
                Assert.Equal("", (string)down["message"]);
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get("rest/MaintenanceWindow/ShowUpcoming").StatusCode);

                host.SignIn();
                var upcoming = host.GetJson("rest/MaintenanceWindow/ShowUpcoming");
                Assert.Equal("3a000001-0000-4000-8000-000000000001", (string)upcoming["id"]);
                Assert.Equal("Maintenance is planned in two days, for two hours.", (string)upcoming["message"]);
            }
        }

        // R72: a maintenance task of a type that needs no id is changed by type, and the list by type
        // shows the change; a custom job is enabled by its guid.
        [Fact]
        public void BackgroundJobUpdatesMaintenanceTaskAndCustomJob()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var task = host.GetJson("api/BackgroundJob/GetAllMaintenanceTask/3").Single();
                var interval = (int)task["intervalMinutes"] + 5;
                Assert.Equal("true", Text(host.PostJson("api/BackgroundJob/UpdateMaintenanceTask", new { type = 3, intervalMinutes = interval })));
                var changed = host.GetJson("api/BackgroundJob/GetAllMaintenanceTask/3").Single();
                Assert.Equal(interval, (int)changed["intervalMinutes"]);
                Assert.Equal("CleanUpLogs", (string)changed["type"]);
                host.PostJson("api/BackgroundJob/UpdateMaintenanceTask", new { type = 3, intervalMinutes = interval - 5 });

                const string guid = "c0000003-0000-4000-8000-000000000003";
                Func<bool> enabled = () => (bool)host.GetJson("api/BackgroundJob/GetAllCustomJobs").Single(j => (string)j["id"] == guid)["enabled"];
                var before = enabled();
                Assert.Equal("true", Text(host.PostJson("api/BackgroundJob/UpdateCustomJob", new { guid, enabled = !before })));
                Assert.Equal(!before, enabled());
                host.PostJson("api/BackgroundJob/UpdateCustomJob", new { guid, enabled = before });
            }
        }

        // R72, the controller's checks.
        [Theory]
        [InlineData("api/BackgroundJob/UpdateMaintenanceTask", "{\"type\":0}", "Scheduler API: The 'type' property is required.")]
        [InlineData("api/BackgroundJob/UpdateMaintenanceTask", "{\"type\":1}", "Scheduler API: The 'jobGuid' property is required.")]
        [InlineData("api/BackgroundJob/UpdateMaintenanceTask", "{\"type\":2}", "Scheduler API: The 'jobGuid' property is required.")]
        [InlineData("api/BackgroundJob/UpdateCustomJob", "{\"enabled\":true}", "Scheduler API: The 'jobGuid' property is required.")]
        [InlineData("api/BackgroundJob/GetAllMaintenanceTask/99", null, "Scheduler API: The type '99' is not valid.")]
        public void BackgroundJobRefusesIncompleteRequests(string path, string body, string message)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var response = body == null ? host.Get(path) : host.Post(path, new StringContent(body, Encoding.UTF8, "application/json"));
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                Assert.Equal(message, (string)Host.Json(response)["message"]);
            }
        }

        // R73: a scheduler run (anonymous) sets the status's last run to now; the Basic-auth trigger
        // asks for credentials (401) and runs it with the scheduler credentials of Web.config.
        [Fact]
        public void SchedulerRunSetsLastRun()
        {
            using (var host = new Host())
            {
                Assert.Equal(HttpStatusCode.OK, host.Post("api/Scheduler", new StringContent("")).StatusCode);
                var lastRan = (string)host.GetJson("api/Scheduler")["lastRanAt"];
                Assert.StartsWith(DateTime.Now.ToLongDateString(), lastRan);

                Assert.Equal(HttpStatusCode.Unauthorized, host.Post("api/Scheduler/Secure", new StringContent("")).StatusCode);
                var secure = host.BasicAuth("scheduler", "Sched-2026").Post("api/Scheduler/Secure", new StringContent(""));
                Assert.Contains("Started scheduler run at", Host.Text(secure));
            }
        }

        // R74: api/SchedulerMcClient/Data lists the JOB rows of the schema: waiting jobs (next run set)
        // and executed ones (no next run) with their last JOBLOG date; deleted jobs are left out.
        [Fact]
        public void SchedulerClientListsTheJobRows()
        {
            using (var host = new Host())
            {
                var jobs = (JArray)host.GetJson("api/SchedulerMcClient/Data");
                var ids = jobs.Select(j => (int)j["idJob"]).ToList();
                Assert.Contains(1, ids);
                Assert.Contains(2, ids);
                Assert.Contains(3, ids);
                Assert.DoesNotContain(4, ids);

                var waiting = jobs.Single(j => (int)j["idJob"] == 1);
                Assert.False((bool)waiting["jobExecuted"]);
                Assert.Equal("ApproveReminder", (string)waiting["jobName"]);
                Assert.Equal(new DateTime(2099, 1, 1, 8, 0, 0), (DateTime)waiting["jobNextRunTime"]);

                var executed = jobs.Single(j => (int)j["idJob"] == 2);
                Assert.True((bool)executed["jobExecuted"]);
                Assert.True((DateTime)executed["jobExecutionDate"] >= new DateTime(2026, 11, 21, 15, 31, 0));
            }
        }

        // R74: posting a job with another enabled state changes the JOB row (true); posting it as it is
        // changes nothing (false).
        [Fact]
        public void SchedulerClientEnablesADataJob()
        {
            using (var host = new Host())
            {
                host.SignIn();
                Func<JObject> job3 = () => (JObject)((JArray)host.GetJson("api/SchedulerMcClient/Data")).Single(j => (int)j["idJob"] == 3);
                var job = job3();
                var enabled = (bool)job["jobEnabled"];

                Assert.Equal("false", Text(host.PostJson("api/SchedulerMcClient", job)));
                job["jobEnabled"] = !enabled;
                Assert.Equal("true", Text(host.PostJson("api/SchedulerMcClient", job)));
                Assert.Equal(!enabled, (bool)job3()["jobEnabled"]);

                job["jobEnabled"] = enabled;
                Assert.Equal("true", Text(host.PostJson("api/SchedulerMcClient", job)));
                Assert.Equal(enabled, (bool)job3()["jobEnabled"]);
            }
        }

        // R74: a custom job (type Custom) is changed through the metadata's job and its data; no body is a 400.
        [Fact]
        public void SchedulerClientDisablesACustomJob()
        {
            using (var host = new Host())
            {
                host.SignIn();
                Func<JObject> nightly = () => (JObject)((JArray)host.GetJson("api/SchedulerMcClient/Metadata")).First(j => (string)j["jobName"] == "NightlyCleanup");
                var job = nightly();
                var enabled = (bool)job["jobEnabled"];
                job["jobEnabled"] = !enabled;
                Assert.Equal("true", Text(host.PostJson("api/SchedulerMcClient", job)));
                Assert.Equal(!enabled, (bool)nightly()["jobEnabled"]);
                job["jobEnabled"] = enabled;
                host.PostJson("api/SchedulerMcClient", job);

                Assert.Equal(HttpStatusCode.BadRequest, host.Post("api/SchedulerMcClient", new StringContent("", Encoding.UTF8, "application/json")).StatusCode);
            }
        }

        // R74: the custom jobs of the metadata with their next run; a job whose only schedule is not
        // recurring and far ahead keeps its next run.
        [Fact]
        public void SchedulerClientListsCustomJobs()
        {
            using (var host = new Host())
            {
                var jobs = (JArray)host.GetJson("api/SchedulerMcClient/Metadata");
                var yearEnd = jobs.First(j => (string)j["jobName"] == "YearEndClose");
                Assert.Equal(5, (int)yearEnd["jobType"]);
                Assert.Equal(new DateTime(2099, 12, 31, 23, 0, 0), (DateTime)yearEnd["jobNextRunTime"]);
                Assert.Contains(jobs, j => (string)j["jobName"] == "NightlyCleanup");
            }
        }

        // R79: a saved trace level is read back; a tree with an unknown level is refused (false).
        [Fact]
        public void TraceConfigurationIsSavedAndRead()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var tree = (JObject)host.GetJson("api/Trace/Configuration");
                var entity = (JObject)tree["nodes"].Single(n => (string)n["id"] == "Entities")["children"].First;
                var level = (string)entity["level"] == "Verbose" ? "Error" : "Verbose";
                entity["level"] = level;

                Assert.Equal("true", Text(host.PostJson("api/Trace/SaveConfiguration", tree.ToString(Formatting.None))));
                var saved = host.GetJson("api/Trace/Configuration")["nodes"].Single(n => (string)n["id"] == "Entities")["children"]
                    .Single(n => (string)n["id"] == (string)entity["id"]);
                Assert.Equal(level, (string)saved["level"]);

                entity["level"] = "Loud";
                Assert.Equal("false", Text(host.PostJson("api/Trace/SaveConfiguration", tree.ToString(Formatting.None))));
            }
        }

        // R67: a replication is shown, rescheduled (PUT) and shown again; its log and entities; an
        // unknown replication is an error.
        [Fact]
        public void ReplicationIsShownAndRescheduled()
        {
            const string path = "api/Replication/4e000001-0000-4000-8000-000000000001";
            using (var host = new Host())
            {
                host.SignIn();
                var before = host.GetJson(path)["result"];
                var next = new DateTime(2031, 5, 6, 7, 8, 0);
                var model = JsonConvert.SerializeObject(new { Enabled = !(bool)before["enabled"], NextRunTime = next });

                var put = Host.Json(Send(host, HttpMethod.Put, path, model));
                Assert.True((bool)put["result"]["result"]);
                var after = host.GetJson(path)["result"];
                Assert.Equal(!(bool)before["enabled"], (bool)after["enabled"]);
                Assert.Equal(next, (DateTime)after["curNextRunTime"]);

                var log = (JArray)host.GetJson(path + "/ExecutionLog")["result"]["results"];
                Assert.True(log.Count >= 2);
                Assert.True((DateTime)log[0]["executionDate"] >= (DateTime)log[1]["executionDate"]);
                Assert.Equal("Country", (string)host.GetJson(path + "/Entities")["result"]["results"].Single()["name"]);

                Send(host, HttpMethod.Put, path, JsonConvert.SerializeObject(new { Enabled = (bool)before["enabled"], NextRunTime = (DateTime?)before["curNextRunTime"] }));
                Assert.NotEqual(HttpStatusCode.OK, host.Get("api/Replication/" + Guid.NewGuid()).StatusCode);
            }
        }

        // R33: the inbox test checks the posted parameters against the known inboxes.
        [Fact]
        public void InboxTestChecksTheConnection()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var result = Host.Json(host.PostJson("api/emailIntegration/inbox-test", new
                {
                    Host = "imap.example.test", Port = "993", SSL = true, UserName = "inbox@example.test", Password = "mailpass", Protocol = "IMAP"
                }));
                Assert.True((bool)result["successful"]);
                Assert.Equal("", (string)result["message"]);
            }
        }

        // R33: SSL false is passed on as "0" (the plain port is then tried); a missing required parameter is a 500.
        [Fact]
        public void InboxTestDefaultsPortAndRequiresHost()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var plain = Host.Json(host.PostJson("api/emailIntegration/inbox-test", new
                {
                    Host = "imap.example.test", SSL = false, UserName = "inbox@example.test", Password = "mailpass", Protocol = "IMAP"
                }));
                Assert.False((bool)plain["successful"]);
                Assert.Contains("on port 143 without SSL", (string)plain["message"]);

                var missing = host.PostJson("api/emailIntegration/inbox-test", new { UserName = "u", Password = "p", Protocol = "IMAP" });
                Assert.Equal(HttpStatusCode.InternalServerError, missing.StatusCode);
            }
        }

        // R63: a signed-in user's device is registered, then unregistered once; a second unregistration fails.
        [Fact]
        public void PushDeviceIsRegisteredAndUnregistered()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var registered = Host.Json(host.PostJson("api/PushNotifications/RegisterDevice", new { deviceToken = "token-" + Guid.NewGuid(), provider = "FCM" }));
                Assert.True((bool)registered["isSuccessful"]);
                var id = (string)registered["registrationId"];

                var first = Host.Json(Send(host, HttpMethod.Delete, "api/PushNotifications/UnRegisterDevice/" + id));
                Assert.True((bool)first["isSuccessful"]);
                var second = Host.Json(Send(host, HttpMethod.Delete, "api/PushNotifications/UnRegisterDevice/" + id));
                Assert.False((bool)second["isSuccessful"]);
            }
        }
        private sealed class AgentStub : PrireNor.Scheduler.ISchedulerAgentService
        {
            public int Runs;

            public void Run() => Runs++;

            public PrireNor.Scheduler.SchedulerAgentStatus GetStatus() => new PrireNor.Scheduler.SchedulerAgentStatus();
        }

        private sealed class SettingsStub : Prirenor.Metadata.Settings.ISettingsFactory
        {
            public string GetSetting(string key) => key == "SchedulerUsername" ? "sched" : key == "SchedulerPassword" ? "pässword" : null;
        }

        // SchedulerController.CallFromAzureScheduler (R73's Basic-auth trigger) with scheduler credentials
        // set: no Basic scheme is a 401, other credentials a 403; the right ones (ISO-8859-1) run the agent.
        [Theory]
        [InlineData(null, null, HttpStatusCode.Unauthorized, 0)]
        [InlineData("Bearer", "sched:pässword", HttpStatusCode.Unauthorized, 0)]
        [InlineData("Basic", "sched:wrong", HttpStatusCode.Forbidden, 0)]
        [InlineData("basic", "sched:pässword", HttpStatusCode.OK, 1)]
        public void SchedulerSecureChecksBasicCredentials(string scheme, string keys, HttpStatusCode status, int runs)
        {
            var agent = new AgentStub();
            var controller = new PrivaTo.Rest.Controllers.Scheduler.SchedulerController(agent, new SettingsStub()) { Request = new HttpRequestMessage() };
            if (scheme != null)
            {
                controller.Request.Headers.Authorization = new AuthenticationHeaderValue(scheme, Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(keys)));
            }
            var response = controller.CallFromAzureScheduler();
            Assert.Equal(status, response.StatusCode);
            Assert.Equal(runs, agent.Runs);
            if (runs > 0)
            {
                Assert.Contains("Started scheduler run at", response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
