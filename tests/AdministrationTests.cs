using System;
using System.IO;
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
    /// Administration: alarms (R06), applications (R07), business policies (R13), data mart
    /// (R26), dimensions (R32), languages (R48), crypto and other utilities (R83, R84), vocabularies
    /// (R85), holidays (R87) and working time (R88), with the controllers' own checks. The seed holds
    /// application 1 "Sales" (category 1 "Orders" with process 1 "Purchase order": tasks 1 Register,
    /// 2 Approve, 3 Ship), the default holiday schema "Colombia" and the standard week (Monday to
    /// Friday, 8:00 to 17:00) of every user; admin has every page, jdoe (Seller) only the work portal's.
    /// </summary>
    public class AdministrationTests
    {
        private const string Holidays = "401d0001-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string Vocabulary = "70c00001-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string Definition = "70c00001-0002-4a1b-8c2d-3e4f5a6b7c01";

        private static HttpResponseMessage Send(Host host, HttpMethod method, string path, HttpContent content = null) =>
            host.Client.SendAsync(new HttpRequestMessage(method, path) { Content = content }).Result;

        private static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) =>
            new FormUrlEncodedContent(fields.Select(f => new System.Collections.Generic.KeyValuePair<string, string>(f.Key, f.Value)));

        private static StringContent Json(object body) =>
            new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        private static JArray TaskAlarms(Host host, int idTask) => (JArray)host.GetJson("rest/alarm/TaskAlarms?idTask=" + idTask)["alarms"];

        private static bool Response(HttpResponseMessage response) => (bool)Host.Json(response)["response"];

        // R06: an alarm added to a task is listed with the modes it names; edited, it keeps its id
        // and takes the new values; deleted, it is gone.
        [Fact]
        public void AlarmIsAddedEditedAndDeleted()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var time = new Random().Next(1000, 100000);
                Assert.True(Response(Send(host, HttpMethod.Put, "rest/alarm",
                    Form(("idTask", "3"), ("idRecurrMode", "0"), ("idLapseMode", "1"), ("scheduleType", "2"), ("alarmTime", time.ToString())))));
                var alarm = TaskAlarms(host, 3).Single(a => (int)a["alarmTime"] == time);
                Assert.Equal("Calendar days", (string)alarm["displayNameLapseMode"]);
                Assert.Equal("Once", (string)alarm["displayNameRecurrMode"]);
                Assert.Equal("During the whole case", (string)alarm["displayNameScheduleType"]);
                Assert.False((bool)alarm["active"]);
                Assert.Equal(-1, (int)alarm["sendToCurrAssignee"]);

                var id = (int)alarm["idAlarm"];
                Assert.True(Response(Send(host, HttpMethod.Put, "rest/alarm/" + id,
                    Form(("idTask", "3"), ("idRecurrMode", "1"), ("idLapseMode", "0"), ("scheduleType", "1"), ("alarmRecurrTime", "15"), ("sendToCurrentAssignee", "1")))));
                var edited = TaskAlarms(host, 3).Single(a => (int)a["idAlarm"] == id);
                Assert.Equal("Recurrent", (string)edited["displayNameRecurrMode"]);
                Assert.Equal(time, (int)edited["alarmTime"]);
                Assert.Equal(15, (int)edited["alarmRecurrTime"]);
                Assert.True((bool)edited["active"]);

                Assert.True(Response(Send(host, HttpMethod.Delete, "rest/alarm", Form(("idAlarm", id.ToString())))));
                Assert.DoesNotContain(TaskAlarms(host, 3), a => (int)a["idAlarm"] == id);
            }
        }

        // R06: ToggleAlarm switches all of a task's alarms on when none is on, and off again.
        [Fact]
        public void ToggleAlarmSwitchesTheTasksAlarms()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var time = new Random().Next(1000, 100000);
                Send(host, HttpMethod.Put, "rest/alarm", Form(("idTask", "1"), ("idRecurrMode", "0"), ("idLapseMode", "0"), ("scheduleType", "1"), ("alarmTime", time.ToString())));
                var before = TaskAlarms(host, 1).Any(a => (bool)a["active"]);
                Assert.True(Response(host.Post("rest/alarm/Task/1/ToggleAlarm", null)));
                Assert.All(TaskAlarms(host, 1), a => Assert.Equal(!before, (bool)a["active"]));
                Assert.True(Response(host.Post("rest/alarm/Task/1/ToggleAlarm", null)));
                Assert.Equal(before, TaskAlarms(host, 1).Any(a => (bool)a["active"]));
                Assert.False(Response(host.Post("rest/alarm/Task/999/ToggleAlarm", null)));
                Send(host, HttpMethod.Delete, "rest/alarm", Form(("idAlarm", TaskAlarms(host, 1).Single(a => (int)a["alarmTime"] == time)["idAlarm"].ToString())));
            }
        }

        // R06: a recipient added to an alarm is listed by its user's name (once, however often it is
        // added); deleting recipients answers, for each id posted (a number or a numeric string),
        // whether it was deleted; deleting the alarm takes its recipients with it.
        [Fact]
        public void AlarmRecipientsAreAddedAndDeleted()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var time = new Random().Next(1000, 100000);
                Send(host, HttpMethod.Put, "rest/alarm", Form(("idTask", "3"), ("idRecurrMode", "0"), ("idLapseMode", "0"), ("scheduleType", "1"), ("alarmTime", time.ToString())));
                var id = (int)TaskAlarms(host, 3).Single(a => (int)a["alarmTime"] == time)["idAlarm"];
                var recipients = "rest/alarm/" + id + "/Recipient";

                Assert.True(Response(Send(host, HttpMethod.Put, recipients + "/" + CasesTests.JdoeGuid)));
                Assert.True(Response(Send(host, HttpMethod.Put, recipients + "/" + CasesTests.JdoeGuid)));
                Assert.False(Response(Send(host, HttpMethod.Put, recipients + "/0f0f0f0f-0000-4000-8000-00000000abcd")));
                Assert.Equal(new[] { "John Doe" }, host.GetJson(recipients)["recipients"].Select(r => (string)r["displayName"]));

                var deleted = Host.Json(Send(host, HttpMethod.Delete, "rest/alarm/Recipient",
                    Form(("idRecipients", "{\"recipients\":[\"999999\",999998]}"))))["deletedRecipients"];
                Assert.Equal(new[] { 999999, 999998 }, deleted.Select(d => (int)d["idAlarmRecipient"]));
                Assert.Equal(new[] { "false", "false" }, deleted.Select(d => (string)d["deleted"]));
                Assert.Single(host.GetJson(recipients)["recipients"]);

                Assert.True(Response(Send(host, HttpMethod.Delete, "rest/alarm", Form(("idAlarm", id.ToString())))));
                Assert.Empty(host.GetJson(recipients)["recipients"]);
            }
        }

        // R06, the controller's checks: idTask and the three modes are required (400); a mode id the
        // lists don't hold, or a task that does not exist, leaves the alarm unsaved.
        [Theory]
        [InlineData("idRecurrMode=0&idLapseMode=0&scheduleType=1", HttpStatusCode.BadRequest, null)]
        [InlineData("idTask=3&idRecurrMode=0&idLapseMode=0", HttpStatusCode.BadRequest, null)]
        [InlineData("idTask=3&idRecurrMode=0&idLapseMode=7&scheduleType=1", HttpStatusCode.OK, false)]
        [InlineData("idTask=999&idRecurrMode=0&idLapseMode=0&scheduleType=1", HttpStatusCode.OK, false)]
        public void AddAlarmChecksItsFields(string form, HttpStatusCode status, bool? saved)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var response = Send(host, HttpMethod.Put, "rest/alarm", new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded"));
                Assert.Equal(status, response.StatusCode);
                if (saved != null) Assert.Equal(saved, Response(response));
            }
        }

        // The page checks of the administration routes: jdoe (Seller) is refused with the page(s) the
        // action names; the routes without a page check answer him.
        [Theory]
        [InlineData("GET", "rest/alarm/Boss", "AlarmsRoleAndRoleEntityManagement")]
        [InlineData("GET", "rest/Application", "BackOfficeApplicationProcess or BackOfficeApplicationManegement")]
        [InlineData("GET", "rest/Application/1/Process", "BackOfficeApplicationProcess")]
        [InlineData("GET", "rest/Dimensions", "Dimensions")]
        [InlineData("GET", "rest/Multilanguage/Languages", "InterfaceTranslation or ParameterTranslation")]
        [InlineData("GET", "rest/Multilanguage/LanguageExcel", "InterfaceTranslation")]
        [InlineData("POST", "rest/Util/EncryptString", "Administration")]
        [InlineData("POST", "rest/Util/generateRandomPassword", "UserAdministration")]
        [InlineData("GET", "api/WorkingTimeSchema/Holidays", "AdministratorWorkingTimeCalendars")]
        [InlineData("GET", "api/WorkingTimeSchema/EffectiveDurationGuidForAdminUsers?idUser=" + CasesTests.JdoeGuid + "&fromDate=2027-03-01&toDate=2027-03-02", "NoPageSpecified")]
        [InlineData("GET", "rest/Application/Category", null)]
        [InlineData("GET", "rest/BusinessPolicy/Applications", null)]
        [InlineData("GET", "rest/Util/OperationStatus?opType=CasesExport", null)]
        [InlineData("GET", "api/vocabularies/applications", null)]
        public void AdministrationRoutesCheckTheCallersPages(string method, string path, string pages)
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                var response = Send(host, new HttpMethod(method), path, method == "POST" ? Form(("entry", "x")) : null);
                if (pages == null)
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    return;
                }
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                Assert.EndsWith("lacks the page permission " + pages + ".", (string)Host.Json(response)["message"]);
            }
        }

        // R07: the applications, an application's processes and the category tree: from the top a
        // category holds its processes as subcategories; below a category its processes are listed
        // themselves.
        [Fact]
        public void ApplicationsAndTheirProcessTree()
        {
            using (var host = new Host())
            {
                host.SignIn();
                Assert.Equal("Sales", (string)host.GetJson("rest/Application")["items"].Single(a => (int)a["id"] == 1)["displayName"]);
                Assert.Equal(new[] { "Purchase order" }, host.GetJson("rest/Application/1/Process")["processes"].Select(p => (string)p["displayName"]));
                Assert.Empty(host.GetJson("rest/Application/99/Process")["processes"]);

                var top = host.GetJson("rest/Application/Category?idApp=1")["processes"].Single();
                Assert.Equal("Orders", (string)top["displayName"]);
                Assert.False((bool)top["process"]);
                var child = top["subCategories"].Single();
                Assert.Equal("Purchase order", (string)child["categoryName"]);
                Assert.Equal("true", (string)child["isProcess"]);
                Assert.Equal(1, (int)child["idWorkflow"]);

                var below = host.GetJson("rest/Application/Category?idApp=1&idCategory=1")["processes"].Single();
                Assert.Equal("Purchase order", (string)below["displayName"]);
                Assert.True((bool)below["process"]);
                Assert.Null(below["subCategories"]);
            }
        }

        // R13: the applications, their processes and a process's workflows for business policies;
        // constant definitions and policies are always empty lists.
        [Fact]
        public void BusinessPolicyListsApplicationsProcessesAndWorkflows()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var app = host.GetJson("rest/BusinessPolicy/Applications")["Applications"].Single(a => (int)a["Id"] == 1);
                Assert.Equal("Sales", (string)app["Name"]);
                Assert.Equal("", (string)app["CreationDate"]);
                var process = host.GetJson("rest/BusinessPolicy/ApplicationProcesses/1")["ApplicationProcesses"].Single();
                Assert.Equal("PurchaseOrder", (string)process["ProcessName"]);
                var workflow = host.GetJson("rest/BusinessPolicy/ProcessWorkflows/" + (int)process["IdProcess"])["ProcessWorkflows"].Single();
                Assert.Equal(1, (int)workflow["IdProcess"]);
                Assert.Empty(host.GetJson("rest/BusinessPolicy/ProcessWorkflows/99")["ProcessWorkflows"]);
                Assert.Empty(host.GetJson("rest/BusinessPolicy/ConstantDefinitions/1/1/101")["ConstantDefinitions"]);
                Assert.Empty(host.GetJson("rest/BusinessPolicy/Policies/1/1/101")["Policies"]);
            }
        }

        // R26: a process's definition (its tasks, first and last, and transitions) and graphic info
        // (one shape per task); a process that does not exist is an error.
        [Fact]
        public void DataMartGivesTheProcessDefinitionAndGraphicInfo()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var definition = host.GetJson("rest/datamart/process/definition?processId=1");
                Assert.Equal("PurchaseOrder", (string)definition["name"]);
                Assert.Equal(new[] { "Register", "Approve", "Ship" }, definition["tasks"].Select(t => (string)t["name"]));
                Assert.True((bool)definition["tasks"][0]["isStart"]);
                Assert.True((bool)definition["tasks"][2]["isEnd"]);
                var graphic = host.GetJson("rest/datamart/process/graphic-info?processId=1");
                Assert.Equal(new[] { 1, 2, 3 }, graphic["shapes"].Select(s => (int)s["idTask"]));
                Assert.Equal(definition["transitions"].Count(), graphic["connectors"].Count());
                Assert.Equal(HttpStatusCode.InternalServerError, host.Get("rest/datamart/process/definition?processId=99").StatusCode);
            }
        }

        // R32: an administrable dimension is created (listed with its creator), edited and deleted;
        // deleting it as not administrable answers "false" and leaves it.
        [Fact]
        public void DimensionIsCreatedEditedAndDeleted()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var name = "Dim" + Guid.NewGuid().ToString("N").Substring(0, 8);
                var created = Host.Json(Send(host, HttpMethod.Put, "rest/Dimensions/Administrable",
                    Form(("name", name), ("displayName", "Order amount"), ("idWfClass", "1"), ("entityPath", "PurchaseOrder.Amount"))));
                var id = (int)created["id"];
                Assert.True((bool)created["administrable"]);
                var listed = host.GetJson("rest/Dimensions")["dimensions"].Single(d => (int)d["id"] == id);
                Assert.Equal("admin", (string)listed["creatorUser"]);
                Assert.Equal("PurchaseOrder.Amount", (string)listed["entityPath"]);

                var edited = Host.Json(host.Post("rest/Dimensions/" + id,
                    Form(("name", name), ("displayName", "Customer"), ("description", "By customer"), ("idWfClass", "1"), ("entityPath", "PurchaseOrder.Customer"))));
                Assert.Equal("PurchaseOrder.Customer", (string)edited["srcEntityPath"]);
                Assert.Equal("By customer", (string)host.GetJson("rest/Dimensions")["dimensions"].Single(d => (int)d["id"] == id)["description"]);

                Assert.Equal("false", (string)Host.Json(Send(host, HttpMethod.Delete, "rest/Dimensions/" + id + "?isAdministrable=false"))["response"]);
                Assert.Equal("true", (string)Host.Json(Send(host, HttpMethod.Delete, "rest/Dimensions/" + id + "?isAdministrable=true"))["response"]);
                Assert.DoesNotContain(host.GetJson("rest/Dimensions")["dimensions"], d => (int)d["id"] == id);
            }
        }

        // R32, the controller's checks and warnings: required fields (400); a name that exists, a path
        // outside the process's data model or an unknown dimension come back as a warning.
        [Theory]
        [InlineData("PUT", "rest/Dimensions/Administrable", "displayName=X&idWfClass=1&entityPath=PurchaseOrder.Amount", null)]
        [InlineData("PUT", "rest/Dimensions/Administrable", "name=X&displayName=X&idWfClass=1", null)]
        [InlineData("PUT", "rest/Dimensions/Administrable", "name=Customer&displayName=X&idWfClass=1&entityPath=PurchaseOrder.Amount", "A dimension named Customer already exists.")]
        [InlineData("PUT", "rest/Dimensions/Administrable", "name=Nowhere&displayName=X&idWfClass=1&entityPath=PurchaseOrder.Nowhere", "The entity path PurchaseOrder.Nowhere is not in the data model of process 1.")]
        [InlineData("POST", "rest/Dimensions/777", "name=X&displayName=X&idWfClass=1&entityPath=PurchaseOrder.Amount", "There is no dimension with id 777.")]
        public void DimensionChecksItsFields(string method, string path, string form, string warning)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var response = Send(host, new HttpMethod(method), path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded"));
                if (warning == null)
                {
                    Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                    return;
                }
                var body = Host.Json(response);
                Assert.Equal("warning", (string)body["status"]);
                Assert.Equal(warning, (string)body["message"]);
            }
        }

        // R32: the entity-path tree of a process starts at its entity, whose children are its
        // attributes with their paths.
        [Fact]
        public void DimensionEntityPathStartsAtTheProcessEntity()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var root = host.GetJson("rest/Dimensions/EntityChildNodes?idWfClass=1")["nodes"].Single();
                Assert.Equal("PurchaseOrder", (string)root["nodePath"]);
                Assert.Equal("Entity", (string)root["nodeType"]);
                Assert.Equal(new[] { "PurchaseOrder.OrderNumber", "PurchaseOrder.Amount", "PurchaseOrder.Customer" }, root["children"].Select(c => (string)c["nodePath"]));
                Assert.Empty(host.GetJson("rest/Dimensions/EntityChildNodes?idWfClass=99")["nodes"]);
            }
        }

        // R48: the client strings of a culture are anonymous (a specific culture falls back to its
        // language); a culture name with illegal characters is refused; the Excel export is named
        // after the categories it holds and the culture.
        [Theory]
        [InlineData("es", "Bienvenido")]
        [InlineData("es-CO", "Bienvenido")]
        [InlineData("en", "Welcome")]
        [InlineData("<script>", null)]
        public void ClientStringsOfACulture(string culture, string welcome)
        {
            using (var host = new Host())
            {
                var strings = host.GetJson("rest/Multilanguage/Client?cultureName=" + WebUtility.UrlEncode(culture));
                if (welcome == null) Assert.Equal("Some fields have illegal characters", (string)strings["error"]);
                else Assert.Equal(welcome, (string)strings["welcome"]);
            }
        }

        // R48: the languages (all, and the enabled ones); the Excel export of interface labels.
        [Theory]
        [InlineData("", "interfaceLabels_es.xlsx")]
        [InlineData("{\"elements\":[\"client.workportal\"]}", "client_es.xlsx")]
        public void LanguagesAndTheirExcelExport(string elements, string fileName)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var all = host.GetJson("rest/Multilanguage/Languages")["result"];
                var enabled = host.GetJson("rest/Multilanguage/EnabledLanguages")["result"];
                Assert.Equal(all.Where(l => (bool)l["enabled"]).Select(l => (string)l["code"]), enabled.Select(l => (string)l["code"]));
                var excel = host.Get("rest/Multilanguage/LanguageExcel?cultureName=es&elements=" + WebUtility.UrlEncode(elements));
                Assert.Equal(HttpStatusCode.OK, excel.StatusCode);
                Assert.Equal(fileName, excel.Content.Headers.ContentDisposition.FileName.Trim('"'));
                var bytes = excel.Content.ReadAsByteArrayAsync().Result;
                Assert.True(bytes.Length > 4 && bytes[0] == (byte)'P' && bytes[1] == (byte)'K');
            }
        }

        // R48: the Excel of one culture's interface texts, uploaded for another culture (it), gives that
        // culture the same client strings; an upload without a file is refused.
        [Fact]
        public void LanguageExcelUploadedForAnotherCultureGivesItsTexts()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var excel = host.Get("rest/Multilanguage/LanguageExcel?cultureName=es").Content.ReadAsByteArrayAsync().Result;
                var upload = new MultipartFormDataContent { { new ByteArrayContent(excel), "file", "interfaceLabels_es.xlsx" } };
                var result = Host.Json(host.Post("rest/Multilanguage/Resource?cultureName=it", upload));
                Assert.True((bool)result["success"]);
                Assert.Equal("it", (string)result["culture"]);
                Assert.True((int)result["updated"] > 0);
                var strings = host.GetJson("rest/Multilanguage/Client?cultureName=it");
                Assert.Equal("Bienvenido", (string)strings["welcome"]);
                Assert.Equal("Cerrar sesión", (string)strings["logout"]);
                Assert.Equal(HttpStatusCode.InternalServerError, host.Post("rest/Multilanguage/Resource?cultureName=it", new StringContent("")).StatusCode);
            }
        }

        // R83: a string encrypted through either route decrypts back to itself; the same string
        // encrypts differently each time; random passwords differ.
        [Fact]
        public void EncryptedStringDecryptsBack()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var text = "secret " + Guid.NewGuid();
                var posted = (string)Host.Json(host.Post("rest/Util/EncryptString", Form(("entry", text))))["encryptedPassword"];
                var put = (string)Host.Json(Send(host, HttpMethod.Put, "rest/Util/EncryptString", Json(text)))["encryptedPassword"];
                Assert.NotEqual(text, posted);
                Assert.NotEqual(posted, put);
                foreach (var encrypted in new[] { posted, put })
                {
                    Assert.Equal(text, (string)Host.Json(Send(host, HttpMethod.Put, "rest/Util/DecryptString", Json(encrypted)))["decryptedPassword"]);
                }
                var first = (string)Host.Json(host.Post("rest/Util/generateRandomPassword", null))["randomPassword"];
                var second = (string)Host.Json(host.Post("rest/Util/generateRandomPassword", null))["randomPassword"];
                Assert.False(string.IsNullOrEmpty(first));
                Assert.NotEqual(first, second);
            }
        }

        // R83, error paths: no entry to encrypt (400), a text that is not an encrypted string (500).
        [Theory]
        [InlineData("POST", "rest/Util/EncryptString", "other=1", "application/x-www-form-urlencoded", HttpStatusCode.BadRequest)]
        [InlineData("PUT", "rest/Util/DecryptString", "\"not encrypted!\"", "application/json", HttpStatusCode.InternalServerError)]
        public void CryptoRoutesRefuseBadInput(string method, string path, string body, string type, HttpStatusCode status)
        {
            using (var host = new Host())
            {
                host.SignIn();
                Assert.Equal(status, Send(host, new HttpMethod(method), path, new StringContent(body, Encoding.UTF8, type)).StatusCode);
            }
        }

        // R84: the feature flags are anonymous; a mail is sent to a valid address only; the mobile
        // versions of one device or of all; the status of an operation type, and none for another name.
        [Fact]
        public void UtilityRoutes()
        {
            using (var anonymous = new Host())
            using (var host = new Host())
            {
                var features = anonymous.GetJson("rest/Util/Features");
                Assert.False((bool)features["enableNewBusinessPoliciesAdministration"]);
                Assert.True((bool)features["enableOldBusinessPoliciesAdministration"]);

                host.SignIn();
                Assert.True((bool)Host.Json(host.Post("rest/Util/sendEmail", Form(("emailTo", "jdoe@example.test"), ("subject", "Hi"), ("body", "Hello"))))["executed"]);
                Assert.False((bool)Host.Json(host.Post("rest/Util/sendEmail", Form(("emailTo", "not an address"), ("subject", "Hi"), ("body", "Hello"))))["executed"]);
                Assert.Equal(HttpStatusCode.BadRequest, host.Post("rest/Util/sendEmail", Form(("subject", "Hi"), ("body", "Hello"))).StatusCode);

                Assert.Equal("1.2.0", (string)host.GetJson("rest/Util/MobileUpdates?device=android")["version"]);
                Assert.Equal("1.1.5", (string)host.GetJson("rest/Util/MobileUpdates")["ios.version"]);

                var status = host.GetJson("rest/Util/OperationStatus?opType=CasesExport");
                Assert.Equal(2, (int)status["id"]);
                var invalid = host.Get("rest/Util/OperationStatus?opType=Nothing");
                Assert.Equal(HttpStatusCode.InternalServerError, invalid.StatusCode);
                Assert.Equal("Invalid operation type", (string)Host.Json(invalid)["message"]);
            }
        }

        // R84: the proxy of a service described by a (local) WSDL comes back as base64 files: the
        // assembly file and its configuration naming the service; a service that can't be reached
        // is a 500.
        [Fact]
        public void ProxyOfAServiceIsGenerated()
        {
            var wsdl = Path.Combine(Path.GetTempPath(), "svc" + Guid.NewGuid().ToString("N") + ".wsdl");
            File.WriteAllText(wsdl, "<definitions name=\"Demo\" />");
            try
            {
                using (var host = new Host())
                {
                    host.SignIn();
                    var url = new Uri(wsdl).AbsoluteUri;
                    var model = JsonConvert.SerializeObject(new { Url = url, User = "u", Pwd = "p" });
                    var proxy = Host.Json(host.Post("rest/Util/GenerateDownloadingResourcesProxy", Json(model)));
                    Assert.Equal("<definitions name=\"Demo\" />", Encoding.UTF8.GetString(Convert.FromBase64String((string)proxy["proxyAssembly"])));
                    Assert.Contains("service=\"" + url + "\"", Encoding.UTF8.GetString(Convert.FromBase64String((string)proxy["proxyConfig"])));

                    var unreachable = JsonConvert.SerializeObject(new { Url = "http://unreachable.example.test/svc?wsdl" });
                    Assert.Equal(HttpStatusCode.InternalServerError, host.Post("rest/Util/GenerateDownloadingResourcesProxy", Json(unreachable)).StatusCode);
                }
            }
            finally
            {
                File.Delete(wsdl);
            }
        }

        // R84, ConnectRespository: the repositories of an ECM, or the folders of one; the failures the
        // controller tells apart come back as Failed with their reason.
        [Theory]
        [InlineData("ecm123", null, null, "Successful", "ec000001-0001-4a1b-8c2d-3e4f5a6b7c01=Documents")]
        [InlineData("ecm123", "ec000001-0001-4a1b-8c2d-3e4f5a6b7c01", "invoices", "Successful", "invoices-2026=2026")]
        [InlineData("wrong", null, null, "Failed", "Cannot connect with the specified repository")]
        [InlineData("ecm123", null, "url", "Failed", "The specified URL is invalid")]
        public void EcmRepositoriesAndFolders(string password, string repository, string folder, string status, string expected)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var url = folder == "url" ? "not a url" : "http://ecm.example.test/cmis";
                var model = JsonConvert.SerializeObject(new { Url = url, User = "ecm", Pwd = password, RepositoryExternalId = repository, FolderExternalId = folder == "url" ? null : folder });
                var body = Host.Json(host.Post("rest/Util/ConnectRespository", Json(model)));
                Assert.Equal(status, (string)body["status"]);
                var result = status == "Successful"
                    ? string.Join(";", ((JObject)body["result"]).Properties().Select(p => p.Name + "=" + p.Value))
                    : (string)body["errorReason"];
                Assert.Equal(expected, result);
            }
        }

        // R85: vocabularies browse by application and process; a definition updated through its
        // route reads back, also in the policy editor's vocabulary context (P54) (the seeded value is
        // restored); jdoe is refused the update (401).
        [Fact]
        public void VocabularyDefinitionIsUpdated()
        {
            using (var host = new Host())
            using (var seller = new Host())
            {
                host.SignIn();
                var application = host.GetJson("api/vocabularies/applications")["applications"].Single(a => (string)a["name"] == "Sales");
                var process = host.GetJson("api/vocabularies/applications/" + application["id"] + "/processes").Single();
                Assert.Equal(CasesTests.ProcessGuid, (string)process["id"]);
                Assert.Equal(Vocabulary, (string)process["vocabularies"].Single()["id"]);

                var path = "api/vocabularies/" + Vocabulary + "/definitions";
                var original = (string)host.GetJson(path)["definitions"].Single(d => (string)d["id"] == Definition)["value"];
                var value = "PO " + Guid.NewGuid().ToString("N");
                try
                {
                    Assert.Equal(HttpStatusCode.OK, Send(host, HttpMethod.Put, path + "/" + Definition, Json(new { value })).StatusCode);
                    Assert.Equal(value, (string)host.GetJson(path)["definitions"].Single(d => (string)d["id"] == Definition)["value"]);
                    Assert.Contains(new[] { "Purchasing terms", "PO", value },
                        WebPage.Rows(WebPage.Open(host, "App/Admin/BusinessPolicies/PolicyItemVocabularyContext.aspx?idPolicy=1"), "vocabulary"));

                    seller.SignIn("jdoe", "secret");
                    Assert.Equal(HttpStatusCode.Unauthorized, Send(seller, HttpMethod.Put, path + "/" + Definition, Json(new { value = "Hijacked" })).StatusCode);
                    Assert.Equal(value, (string)host.GetJson(path)["definitions"].Single(d => (string)d["id"] == Definition)["value"]);
                }
                finally
                {
                    Send(host, HttpMethod.Put, path + "/" + Definition, Json(new { value = original }));
                }
            }
        }

        // R85, error paths: an application id that is not a Guid, a definition the vocabulary does
        // not hold (500); an application that does not exist has no processes.
        [Theory]
        [InlineData("GET", "api/vocabularies/applications/not-a-guid/processes", HttpStatusCode.InternalServerError)]
        [InlineData("PUT", "api/vocabularies/" + Vocabulary + "/definitions/70c00001-0002-4a1b-8c2d-3e4f5a6b7c09", HttpStatusCode.InternalServerError)]
        [InlineData("GET", "api/vocabularies/applications/0f0f0f0f-0000-4000-8000-00000000abcd/processes", HttpStatusCode.OK)]
        public void VocabularyRoutesRefuseUnknownIds(string method, string path, HttpStatusCode status)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var response = Send(host, new HttpMethod(method), path, method == "PUT" ? Json(new { value = "x" }) : null);
                Assert.Equal(status, response.StatusCode);
                if (status == HttpStatusCode.OK) Assert.Empty((JArray)Host.Json(response));
            }
        }

        // R85: a vocabulary request serializes its own answer in camel case and leaves the others as
        // they are written: BusinessPolicy's workflows keep their property names (Serializer without
        // camel case), the forms designer's XPath nodes their one PascalCase member, DataType.
        [Fact]
        public void VocabularyRequestLeavesOtherAnswersAsTheyAreWritten()
        {
            using (var host = new Host())
            {
                host.SignIn();
                Assert.NotNull(host.GetJson("api/vocabularies/applications")["applications"]);
                Assert.NotNull(host.GetJson("api/vocabularies/" + Vocabulary + "/definitions")["definitions"]);

                var workflow = (JObject)host.GetJson("rest/BusinessPolicy/ProcessWorkflows/1")["ProcessWorkflows"].Single();
                Assert.NotNull(workflow.Property("IdWorkflow"));
                var request = new { ActionType = "XpathNavigatorFirstLoad", Parameters = new[] { new { Key = "adhocProcessId", Value = "7a1e0000-0001-4c3d-9e8f-1a2b3c4d5e01" } } };
                var response = Host.Json(host.PostJson("api/forms-designer/resources", request));
                var root = JObject.Parse((string)response["result"]["parameters"].Single(p => (string)p["key"] == "root")["value"]);
                Assert.NotNull(((JObject)root["nodes"][0]).Property("DataType"));
            }
        }

        private static string Duration(string user, string from, string to) =>
            "api/WorkingTimeSchema/EffectiveDurationGuid?idUser=" + user + "&fromDate=" + from + "&toDate=" + to;

        // R88: from Monday 8:00 to Tuesday 12:00 of a standard week a user works 540 + 240 minutes.
        [Fact]
        public void EffectiveDurationCountsWorkingMinutes()
        {
            using (var host = new Host())
            {
                host.SignIn();
                Assert.Equal(780, (int)host.GetJson(Duration(CasesTests.JdoeGuid, "2027-03-01T08:00:00", "2027-03-02T12:00:00"))["minutes"]);
                Assert.Equal(0, (int)host.GetJson(Duration(CasesTests.JdoeGuid, "2027-03-06T08:00:00", "2027-03-07T18:00:00"))["minutes"]);
            }
        }

        // R87 and R88: a date added to the default holiday schema is listed, takes its day out of the
        // working minutes and makes the day's end of work its last second; deleted, all comes back.
        [Fact]
        public void HolidayAddedTakesItsDayOutOfWorkingTime()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var path = "api/WorkingTimeSchema/Holidays/" + Holidays;
                var week = Duration(CasesTests.AdminGuid, "2027-04-05T08:00:00", "2027-04-09T17:00:00");
                var day = new DateTime(2027, 4, 7, 10, 0, 0, DateTimeKind.Local);
                var end = "api/WorkingTimeSchema/EndHourWorkingByDateGuid?idUser=" + CasesTests.AdminGuid + "&date=" + JavaScript(day);
                Assert.Equal(2700, (int)host.GetJson(week)["minutes"]);
                Assert.Equal(JavaScript(day.Date.AddHours(17).AddSeconds(-1)), (long)host.GetJson(end)["value"]);
                try
                {
                    Assert.Equal(HttpStatusCode.OK, host.Post(path, Json(new { add = new[] { new { date = "2027-04-07", description = "Test holiday" } } })).StatusCode);
                    Assert.Contains(host.GetJson(path)["dates"], d => (string)d["description"] == "Test holiday" && ((DateTime)d["date"]).Date == day.Date);
                    Assert.Contains(host.GetJson("api/WorkingTimeSchema/Holidays"), s => (string)s["id"] == Holidays);
                    Assert.Equal(2160, (int)host.GetJson(week)["minutes"]);
                    Assert.Equal(JavaScript(day.Date.AddDays(1).AddSeconds(-1)), (long)host.GetJson(end)["value"]);
                }
                finally
                {
                    Assert.Equal(HttpStatusCode.OK, host.Post(path, Json(new { delete = new[] { new { date = "2027-04-07" } } })).StatusCode);
                }
                Assert.DoesNotContain(host.GetJson(path)["dates"], d => (string)d["description"] == "Test holiday");
                Assert.Equal(2700, (int)host.GetJson(week)["minutes"]);
            }
        }

        private static long JavaScript(DateTime local) => (long)(local.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        // R87 and R88, the controllers' checks: a schema that does not exist can't be updated (500);
        // a user id that is not a Guid, or the empty Guid, is a 400 "Invalid user identifier".
        [Theory]
        [InlineData("POST", "api/WorkingTimeSchema/Holidays/0f0f0f0f-0000-4000-8000-00000000abcd", HttpStatusCode.InternalServerError, null)]
        [InlineData("GET", "api/WorkingTimeSchema/EffectiveDurationGuid?idUser=nobody&fromDate=2027-03-01&toDate=2027-03-02", HttpStatusCode.BadRequest, "Invalid user identifier")]
        [InlineData("GET", "api/WorkingTimeSchema/EffectiveDurationGuid?idUser=00000000-0000-0000-0000-000000000000&fromDate=2027-03-01&toDate=2027-03-02", HttpStatusCode.BadRequest, "Invalid user identifier")]
        [InlineData("GET", "api/WorkingTimeSchema/EffectiveDurationGuidForAdminUsers?idUser=nobody&fromDate=2027-03-01&toDate=2027-03-02", HttpStatusCode.BadRequest, "Invalid user identifier")]
        public void WorkingTimeRoutesRefuseUnknownIds(string method, string path, HttpStatusCode status, string reason)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var response = Send(host, new HttpMethod(method), path, method == "POST" ? Json(new { delete = new object[0] }) : null);
                Assert.Equal(status, response.StatusCode);
                if (reason != null) Assert.Equal(reason, response.ReasonPhrase);
            }
        }
    }
}
