/*
 * Covers the diagnostics endpoints through Host clients: settings round trips, service health on
 * both api/ and rest/, the database benchmark, and the error-log list, content, zip export and
 * import. Items turns a date range into tick offsets from Epoch and puts them in the route
 * together with a text filter. One test makes a request fail so its error is logged, then finds
 * that entry by the random Guid it used. The import test polls Items until the background
 * registration shows the imported entry. Access checks sign in as jdoe and expect 403.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// Diagnostics: settings and service health (api/ and rest/), the database benchmark and the error
    /// logs (list, contents, zip export, import).
    /// </summary>
    public class DiagnosticsTests
    {
        /// <summary>
        /// Items subtracts this from both bounds, so each bound becomes ticks of 100 ns since then;
        /// a bound one day after Epoch gives 864000000000.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        // R28: anonymous settings: what is posted is read back.
        [Fact]
        public void DiagnosticsSettingsAreUpdatedAndRead()
        {
            using (var host = new Host())
            {
                // Settings are read and written without signing in.
                var original = (JObject)host.GetJson("api/Diagnostics/GetSettings");
                var changed = (JObject)original.DeepClone();
                // maxEvents becomes 100 plus the current second (100 to 159), and a new marker
                // property is added. DeepEquals then requires the stored settings to come back
                // exactly, extra property included.
                changed["maxEvents"] = 100 + DateTime.Now.Second;
                changed["marker"] = Guid.NewGuid().ToString();

                var update = Host.Json(host.PostJson("api/Diagnostics/UpdateSettings", changed.ToString(Formatting.None)));
                Assert.Equal("succeed", (string)update["result"]);
                Assert.True(JToken.DeepEquals(changed, host.GetJson("api/Diagnostics/GetSettings")));

                // The original settings are posted back so later reads see the seed values again.
                host.PostJson("api/Diagnostics/UpdateSettings", original.ToString(Formatting.None));
            }
        }

        // R28: service health tests the current environment's SMTP server (from the environments'
        // metadata) and the upload folder of the UploadPath setting.
        [Fact]
        public void ServiceHealthTestsSmtpAndUploadFolder()
        {
            using (var host = new Host())
            {
                // data holds one entry per test, identified by TestType; SMTP and FILESYSTEM must
                // each appear exactly once with their configured Name.
                var health = host.GetJson("api/Diagnostics/ServiceHealth");
                Assert.Equal("succeed", (string)health["result"]);
                var data = (JArray)health["data"];
                Assert.Equal("smtp.example.test", (string)data.Single(t => (string)t["TestType"] == "SMTP")["Name"]);
                Assert.Equal("App_Data/Uploads", (string)data.Single(t => (string)t["TestType"] == "FILESYSTEM")["Name"]);
            }
        }

        // R29: the rest/ routes take only OAuth2 callers; ServiceHealth goes through DiagnosticsController's
        // analyzer and gives the same tests; settings are read back.
        [Fact]
        public void RestDiagnosticsNeedOAuth2AndAnswerLikeApi()
        {
            using (var host = new Host())
            {
                // A cookie sign-in is not enough: the rest/ route answers 401.
                host.SignIn();
                Assert.Equal(HttpStatusCode.Unauthorized, host.Get("rest/Diagnostics/GetSettings").StatusCode);
            }
            // The Bearer host presents an OAuth2 token, and both route families answer it.
            using (var host = new Host().Bearer())
            {
                var api = (JArray)host.GetJson("api/Diagnostics/ServiceHealth")["data"];
                var rest = host.GetJson("rest/Diagnostics/ServiceHealth");
                Assert.Equal("succeed", (string)rest["result"]);
                // Both lists are compared as ordered TestType:Name pairs, so the two routes must
                // list the same tests in the same order.
                Assert.Equal(api.Select(t => (string)t["TestType"] + ":" + (string)t["Name"]),
                             ((JArray)rest["data"]).Select(t => (string)t["TestType"] + ":" + (string)t["Name"]));

                var settings = (JObject)host.GetJson("rest/Diagnostics/GetSettings");
                Assert.True(JToken.DeepEquals(settings, host.GetJson("api/Diagnostics/GetSettings")));
            }
        }

        // R30: the database benchmark runs its read tests the requested number of times on MariaDB; the
        // latency test runs the requested number of queries. Both need the Diagnostics page.
        [Fact]
        public void DatabaseBenchmarkRunsTheRequestedIterations()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // maxIterationsByTest=3 means every test entry must report 3 iterations. Casting
                // error to string gives null whether the property is missing or a JSON null.
                var bench = host.GetJson("rest/Diagnostics/Database?maxIterationsByTest=3");
                Assert.True((bool)bench["success"]);
                Assert.All((JArray)bench["tests"], t =>
                {
                    Assert.Equal(3, (int)t["iterations"]);
                    Assert.Null((string)t["error"]);
                });
                var latency = host.GetJson("rest/Diagnostics/Database/Latency?numQueries=7");
                // The latency run is a single test whose iteration count equals numQueries.
                Assert.Equal(7, (int)latency["tests"].Single()["iterations"]);
            }
            using (var seller = new Host())
            {
                seller.SignIn("jdoe", "secret");
                Assert.Equal(HttpStatusCode.Forbidden, seller.Get("rest/Diagnostics/Database?maxIterationsByTest=1").StatusCode);
                Assert.Equal(HttpStatusCode.Forbidden, seller.Get("rest/Diagnostics/Database/Latency?numQueries=1").StatusCode);
            }
        }

        /// <summary>
        /// The filter is the last route segment; tests pass a Guid or a unique title so only their
        /// own entry matches.
        /// </summary>
        private static JArray Items(Host host, DateTime from, DateTime to, string filter) =>
            (JArray)host.GetJson("api/ErrorLogs/Items/" + (from - Epoch).Ticks + "/" + (to - Epoch).Ticks + "/" + filter);

        // R31: the error of a failed request is logged (with its user) and listed by date range and
        // filter; its content is read, and exported as a password-protected zip holding that content.
        [Fact]
        public void ErrorLogIsListedReadAndExported()
        {
            // A fresh Guid that names nothing, so the replication request fails, and the logged
            // error's description contains it.
            var missing = Guid.NewGuid();
            using (var host = new Host())
            {
                host.SignIn();
                Assert.NotEqual(HttpStatusCode.OK, host.Get("api/Replication/" + missing).StatusCode);

                // A range from today to two days ahead covers the failed request, while a range
                // that ends yesterday must find nothing.
                var item = Items(host, DateTime.Today, DateTime.Today.AddDays(2), missing.ToString()).Single();
                Assert.Contains(missing.ToString(), (string)item["Description"]);
                Assert.Contains("admin", (string)item["UserName"]);
                Assert.Empty(Items(host, DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-1), missing.ToString()));
                var id = (Guid)item["Id"];
                var when = (DateTime)item["DateTime"];

                // Content takes an array of ids and returns each log's content as Base64, decoded
                // here as UTF-8.
                var content = (JArray)Host.Json(host.PostJson("api/ErrorLogs/Content", new[] { id }));
                var text = Encoding.UTF8.GetString(Convert.FromBase64String((string)content.Single()["Content"]));
                Assert.Contains(missing.ToString(), text);

                // Export returns a Base64 zip and its password. Its single entry is encrypted,
                // named with the log's date, an underscore and ending _{id}.baerror, and holds
                // exactly the decoded content.
                var export = Host.Json(host.PostJson("api/ErrorLogs/Export", new[] { id }));
                using (var zip = new ZipFile(new MemoryStream(Convert.FromBase64String((string)export["ZipContent"]))))
                {
                    zip.Password = (string)export["Password"];
                    var entry = zip.Cast<ZipEntry>().Single();
                    Assert.StartsWith(when.ToString("yyyyMMdd") + "_", entry.Name);
                    Assert.EndsWith("_" + id + ".baerror", entry.Name);
                    Assert.True(entry.IsCrypted);
                    using (var reader = new StreamReader(zip.GetInputStream(entry), Encoding.UTF8))
                    {
                        Assert.Equal(text, reader.ReadToEnd());
                    }
                }
            }
        }

        // R31: imported error logs are registered in the background and then listed with their content.
        [Fact]
        public void ErrorLogImportIsListed()
        {
            // The unique id and title make the listing filter match only this import. message is a
            // JSON object, and the log's content must equal it.
            var id = Guid.NewGuid();
            var title = "Import-" + id.ToString("N");
            var when = new DateTime(2001, 2, 3, 14, 5, 0);
            var message = new JObject { ["text"] = "boom " + id };
            using (var host = new Host())
            {
                host.SignIn();
                var import = host.PostJson("api/ErrorLogs/Import", new[]
                {
                    new { Id = id, DateTime = when, Username = "domain\\admin", Source = "node-t", Title = title, Message = message }
                });
                var answer = import.Content.ReadAsStringAsync().Result;
                Assert.True(import.IsSuccessStatusCode, (int)import.StatusCode + " " + answer);
                // The answer counts the entries sent, here one, before they are registered.
                Assert.Equal("Synchronizing 1 error logs.", (string)JToken.Parse(answer)["Result"]);

                JArray items = null;
                // Registration happens after the answer, so the list is polled up to 50 times, 100
                // ms apart (about 5 s). The range runs from the import's day to the next day.
                for (var i = 0; i < 50 && (items == null || items.Count == 0); i++)
                {
                    Thread.Sleep(100);
                    items = Items(host, when.Date, when.Date.AddDays(1), title);
                }
                // If polling ends with no entries, Single throws and the test fails here.
                Assert.Equal(id, (Guid)items.Single()["Id"]);
                Assert.Equal("node-t", (string)items.Single()["Node"]);
                var content = (JArray)Host.Json(host.PostJson("api/ErrorLogs/Content", new[] { id }));
                Assert.True(JToken.DeepEquals(message, JToken.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)content.Single()["Content"])))));
            }
        }

        // R31: exporting unknown logs gives an empty answer (no password, no zip); importing nothing is a 400.
        [Fact]
        public void ErrorLogExportAndImportOfNothing()
        {
            using (var host = new Host())
            {
                host.SignIn();
                // An unknown id exports nothing: both Password and ZipContent are null.
                var export = Host.Json(host.PostJson("api/ErrorLogs/Export", new[] { Guid.NewGuid() }));
                Assert.Null((string)export["Password"]);
                Assert.Null((string)export["ZipContent"]);

                // An empty array is a 400 with a Result message.
                var import = host.PostJson("api/ErrorLogs/Import", new object[0]);
                Assert.Equal(HttpStatusCode.BadRequest, import.StatusCode);
                Assert.Equal("No error logs were sent with the request.", (string)Host.Json(import)["Result"]);
            }
        }

        // R31: the error logs need the Diagnostics page.
        [Fact]
        public void ErrorLogsNeedTheDiagnosticsPage()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                // jdoe is refused even on the bare Items route, without a range or filter.
                Assert.Equal(HttpStatusCode.Forbidden, host.Get("api/ErrorLogs/Items").StatusCode);
            }
        }
    }
}
