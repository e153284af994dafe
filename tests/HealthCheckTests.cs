/*
 * Exercises the health-check API over HTTP through a Host test server, and also calls the
 * cloud-monitor result and server-environment module classes directly. Most HTTP tests chain
 * Bearer after new Host(), so every request in the using block carries an OAuth2 token. Run posts
 * a module-and-test payload, checks the envelope and returns the per-test outcomes. The direct
 * tests write into the shared CSettingsFactory.Settings store before reading the module, so values
 * set there stay in that store after the test ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// An OAuth2 access token of the seeded client (client credentials), for the routes that take only
    /// OAuth2 callers.
    /// </summary>
    internal static class OAuth2Token
    {
        /// <summary>
        /// Returns the same host so it can be chained after new Host(), and must run before the
        /// first request that needs the token.
        /// </summary>
        public static Host Bearer(this Host host)
        {
            // The client-credentials grant is sent as a form-urlencoded body, not as JSON.
            var request = new HttpRequestMessage(HttpMethod.Post, "oauth2/server/token")
            {
                Content = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("grant_type", "client_credentials") })
            };
            // The client's id and secret travel as HTTP Basic credentials: the ASCII bytes of
            // "id:secret", base64-encoded.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("test-client:test-secret")));
            // Blocks on the send with .Result. A reply without access_token makes the indexer
            // return null, and the string cast then gives a null token.
            var token = (string)Host.Json(host.Client.SendAsync(request).Result)["access_token"];
            // Setting DefaultRequestHeaders rather than the header of one message makes every
            // later request of this client send the bearer token.
            host.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return host;
        }
    }

    /// <summary>
    /// api/HealthCheck (R42, P125): the project's collector with its four modules, run through the
    /// health-check handler.
    /// </summary>
    public class HealthCheckTests
    {
        /// <summary>
        /// Fails the test at once unless the envelope's status is Successful, so callers only need
        /// to inspect the outcomes in the result array.
        /// </summary>
        private static JArray Run(Host host, object payload)
        {
            var body = Host.Json(host.PostJson("api/HealthCheck/run", payload));
            Assert.Equal("Successful", (string)body["status"]);
            return (JArray)body["result"];
        }

        // R42/P125: HealthMotor times a full read of BIZAGIINFO on MariaDB and reports the time.
        [Fact]
        public void RunHealthReportsTheQueryTime()
        {
            using (var host = new Host().Bearer())
            {
                // Single also asserts that asking for one test returns exactly one outcome.
                var outcome = Run(host, new { modules = new[] { new { id = "Health", tests = new[] { "HealthMotor" } } } }).Single();
                Assert.Equal("OK", (string)outcome["status"]);
                Assert.Equal("a0f31495-8619-4150-b062-046b9a93a354", (string)outcome["testId"]);
                // The check is only non-negative, since a fast read can measure 0 ms.
                Assert.True((long)outcome["data"]["timeExecutionForPrirenorInfoMs"] >= 0);
            }
        }

        // P125: discover lists the project's four modules with their tests (beside the library collectors').
        [Fact]
        public void DiscoverListsTheFourModules()
        {
            using (var host = new Host().Bearer())
            {
                var tests = (JArray)host.GetJson("api/HealthCheck/discover")["tests"];
                // Only the four project module ids are kept, so collectors from other libraries
                // don't affect the comparison. Each entry becomes "moduleId.name", e.g. Cache with
                // GlobalCacheSummary gives "Cache.GlobalCacheSummary". Sorting removes any
                // dependence on the order of the discover reply.
                var own = tests.Where(t => new[] { "ServerEnvironment", "Cache", "Health", "LogTrace" }.Contains((string)t["moduleId"]))
                    .Select(t => (string)t["moduleId"] + "." + (string)t["name"]).OrderBy(n => n).ToArray();
                // The expected names are written in the order OrderBy produces, so Assert.Equal
                // compares them position by position.
                Assert.Equal(new[]
                {
                    "Cache.GlobalCacheSummary", "Health.HealthMotor", "LogTrace.CHelperTrace", "LogTrace.WriteMessageInEventViewer",
                    "ServerEnvironment.AppSettings", "ServerEnvironment.MachineInformation", "ServerEnvironment.PrirenorInformation"
                }, own);
            }
        }

        // P125: AppSettings shows the settings but hides DSNDB, PROVIDERTYPE, CloudPath, EngineRunningInCloud
        // and anything naming a password.
        [Fact]
        public void AppSettingsHidesPrivateKeys()
        {
            using (var host = new Host().Bearer())
            {
                var data = (JObject)Run(host, new { modules = new[] { new { id = "ServerEnvironment", tests = new[] { "AppSettings" } } } }).Single()["data"];
                // Names are lower-cased so the hidden-key checks below hold whatever case the
                // module writes them in.
                var keys = data.Properties().Select(p => p.Name.ToLowerInvariant()).ToList();
                // The project key is matched case-insensitively, and Single fails if no property
                // or more than one matches.
                Assert.Equal("PrivaTo", (string)data.Properties().Single(p => p.Name.Equals("project", StringComparison.OrdinalIgnoreCase)).Value);
                Assert.Contains("enablecatalogql", keys);
                foreach (var hidden in new[] { "dsndb", "providertype", "cloudpath", "enginerunningincloud" })
                {
                    Assert.DoesNotContain(hidden, keys);
                }
                // Fails on any name holding "password" or any value holding "pwd", in any case.
                // Null values are read as empty strings.
                Assert.DoesNotContain(data.Properties(), p => p.Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0
                                                             || ((string)p.Value ?? "").IndexOf("pwd", StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        // P125: PrirenorInformation reads the information table (environment, project name, version).
        [Fact]
        public void PrirenorInformationReadsTheInfoTable()
        {
            using (var host = new Host().Bearer())
            {
                var data = Run(host, new { modules = new[] { new { id = "ServerEnvironment", tests = new[] { "PrirenorInformation" } } } }).Single()["data"];
                Assert.Equal("Development", (string)data["environment"]);
                Assert.Equal("PrivaTo", (string)data["projectName"]);
                Assert.Equal("11.2.5", (string)data["prirenorInfo"]["versionClass"]);
                Assert.Equal("11.2.5.1148", (string)data["assemblyVersion"]);
            }
        }

        // P125: runModules runs every test of the named modules (Cache's summary, LogTrace's two writes);
        // an unknown module is reported as not found.
        [Fact]
        public void RunModulesRunsEachModulesTests()
        {
            using (var host = new Host().Bearer())
            {
                // Modules are comma-separated, and "Nope" names no module.
                var body = host.GetJson("api/HealthCheck/runModules?modules=Cache,LogTrace,Nope");
                var result = (JArray)body["result"];
                // One entry per test, in request order: Cache's single test, LogTrace's two, then
                // one entry for the unknown module, four in all.
                Assert.Equal(new[] { "Cache", "LogTrace", "LogTrace", "Nope" }, result.Select(r => (string)r["moduleId"]).ToArray());
                Assert.True((bool)result[0]["data"]["globalCacheEnabled"]);
                Assert.True((int)result[0]["data"]["globalCacheCountElements"] > 0);
                // Merges the data properties of the two LogTrace entries into one dictionary, so
                // the checks don't depend on which entry comes first. ToDictionary throws if both
                // entries carry the same property name.
                var logTrace = result.Skip(1).Take(2).SelectMany(r => ((JObject)r["data"]).Properties()).ToDictionary(p => p.Name, p => (string)p.Value);
                Assert.Equal("OK", logTrace["eventViewer"]);
                Assert.Equal("OK", logTrace["chelper"]);
                // Index 3 is the entry for the unknown module "Nope".
                Assert.Equal("NOT_FOUND", (string)result[3]["status"]);
            }
        }

        // R42: the controller's checks of its arguments.
        [Theory]
        [InlineData("GET", "api/HealthCheck/runModules", null, "Parameter 'modules' required")]
        [InlineData("GET", "api/HealthCheck/runModules?modules=", null, "Parameter 'modules' required")]
        [InlineData("POST", "api/HealthCheck/run", "{}", "Invalid payload")]
        [InlineData("POST", "api/HealthCheck/run", "", "Invalid payload")]
        public void BadArgumentsAreRefused(string verb, string path, string body, string reason)
        {
            using (var host = new Host().Bearer())
            {
                // The body is null only for the GET rows. For POST, both "{}" and the empty string
                // must give "Invalid payload".
                var response = verb == "GET" ? host.Get(path) : host.Post(path, new StringContent(body, Encoding.UTF8, "application/json"));
                var json = Host.Json(response);
                Assert.Equal("BadArguments", (string)json["status"]);
                Assert.Equal(reason, (string)json["errorReason"]);
            }
        }

        // R42: the test routes carry AllowOAuth2, which overrides the controller's AllowAnonymous: no
        // token, no answer (a signed-in session is not enough either).
        [Fact]
        public void TestRoutesNeedAnOAuth2Token()
        {
            // No Bearer here, so requests carry no token.
            using (var host = new Host())
            {
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get("api/HealthCheck/discover").StatusCode);
                // SignIn gives a session but no Authorization header, and the route still answers
                // 401.
                host.SignIn();
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get("api/HealthCheck/runAll").StatusCode);
            }
        }

        // R42/P125: the cloud probe is anonymous: one critical "ping" check, always UP.
        [Fact]
        public void HealthProbeIsUp()
        {
            // No token and no sign-in, since the probe is anonymous.
            using (var host = new Host())
            {
                var health = host.GetJson("api/HealthCheck/health");
                Assert.Equal("UP", (string)health["status"]);
                var check = ((JArray)health["checks"]).Single();
                Assert.Equal("ping", (string)check["name"]);
                Assert.True((bool)check["critical"]);
                Assert.Equal("UP", (string)check["status"]);
            }
        }
        // HealthCheckCloudMonitorResult: the overall status is ERROR over MAINTENANCE (reported as
        // DEGRADED) over DOWN over UP, whatever the Critical flags.
        [Theory]
        [InlineData("", "UP")]
        [InlineData("UP,UP", "UP")]
        [InlineData("UP,DOWN", "DOWN")]
        [InlineData("DOWN,MAINTENANCE", "DEGRADED")]
        [InlineData("MAINTENANCE,ERROR,DOWN", "ERROR")]
        public void CloudMonitorStatusFollowsTheWorstCheck(string checks, string expected)
        {
            var result = new PrivaTo.HealthCheck.HealthCheckCloudMonitorResult();
            // RemoveEmptyEntries makes the empty row add no checks, so an empty result must report
            // UP.
            foreach (var status in checks.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Critical is false on every check, showing that the overall status does not
                // depend on it. Enum.Parse needs each name to match an enum member exactly.
                result.AddCheck(new PrivaTo.HealthCheck.HealthCheckCloudMonitorCheckResult
                {
                    Name = status, Critical = false,
                    MonitorStatus = (PrivaTo.HealthCheck.HealthCheckCloudMonitorStatus)Enum.Parse(typeof(PrivaTo.HealthCheck.HealthCheckCloudMonitorStatus), status)
                });
            }
            Assert.Equal(expected, result.Status);
            // Serializing with JObject.FromObject checks that the JSON "status" matches the Status
            // property.
            Assert.Equal(expected, (string)JObject.FromObject(result)["status"]);
        }

        // HealthCheckServerEnvironmentModule.AppSettings: listed keys are hidden whatever their case, and
        // any key or value holding "password" or "pwd"; other settings are shown with their values.
        [Theory]
        [InlineData("OpsTestVisible", "plain value", true)]
        [InlineData("opstestSmtpPassword", "x", false)]
        [InlineData("OpsTestKey", "Server=db;Pwd=secret", false)]
        [InlineData("OpsTestKey2", "my PASSWORD here", false)]
        public void AppSettingsRuleHidesCredentials(string key, string value, bool shown)
        {
            // Writes into the shared settings store, where the key stays after the test.
            Prirenor.Settings.CSettingsFactory.Settings[key] = value;
            // providertype is set so that its absence in the data proves it was hidden, not merely
            // unset.
            Prirenor.Settings.CSettingsFactory.Settings["providertype"] = "MySql";
            var module = new PrivaTo.HealthCheck.HealthCheckServerEnvironmentModule(null);
            module.PrepareModule();
            var data = module.AppSettings(null).Data;
            // Traced per row: OpsTestVisible is shown with its value; opstestSmtpPassword is
            // hidden by its key; OpsTestKey is hidden by "Pwd" in its value; OpsTestKey2 is hidden
            // by "PASSWORD" in its value.
            Assert.Equal(shown, data.ContainsKey(key));
            if (shown)
            {
                Assert.Equal(value, data[key]);
            }
            Assert.False(data.ContainsKey("providertype"));
        }
        /// <summary>
        /// Answers only ProjectName, with the string it was given, returns null for every other key
        /// and ignores SetValue.
        /// </summary>
        private sealed class InfoStub : Prirenor.Metadata.Configuration.IPrirenorInfoManager
        {
            private readonly string _project;

            public InfoStub(string project) { _project = project; }

            public string GetValue(Prirenor.Metadata.Configuration.PrirenorInfoKeys key) =>
                key == Prirenor.Metadata.Configuration.PrirenorInfoKeys.ProjectName ? _project : null;

            public void SetValue(Prirenor.Metadata.Configuration.PrirenorInfoKeys key, string value) { }
        }

        // HealthCheckServerEnvironmentModule.GetProjectName: the information table first, then the
        // Project setting, then a fixed name.
        [Theory]
        [InlineData("FromInfo", "FromSetting", "FromInfo")]
        [InlineData("", "FromSetting", "FromSetting")]
        [InlineData(null, "", "Contoso Project")]
        public void ProjectNameFallsBack(string info, string setting, string expected)
        {
            // Traced per row: "FromInfo" wins over the setting; an empty info value falls through
            // to "FromSetting"; a null info value with an empty setting gives the fixed name. An
            // empty string therefore counts as missing at both steps.
            Prirenor.Settings.CSettingsFactory.Settings["Project"] = setting;
            Assert.Equal(expected, new PrivaTo.HealthCheck.HealthCheckServerEnvironmentModule(new InfoStub(info)).GetProjectName());
        }
    }
}
