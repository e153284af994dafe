using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The web services (P114-P124): the seven ASMX services under WebServices/ (SOAP 1.1),
    /// WorkflowEngineSOA also at the route webservices/WorkflowEngineSOA, and the four WCF services
    /// (.svc, basic HTTP binding) secured with HTTP Basic user credentials.
    /// </summary>
    public class WebServicesTests
    {
        private static readonly XNamespace Tempuri = "http://tempuri.org/";

        /// <summary>
        /// A SOAP 1.1 call of method with its arguments (in order); the SOAPAction is
        /// http://tempuri.org/ + contract + "/" + method for a WCF contract, else http://tempuri.org/ + method.
        /// </summary>
        internal static HttpResponseMessage Call(Host host, string path, string contract, string method, params (string Name, object Value)[] args)
        {
            var body = string.Concat(args.Select(a => "<" + a.Name + ">" + SecurityElement.Escape(Convert.ToString(a.Value)) + "</" + a.Name + ">"));
            var envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                           + "<" + method + " xmlns=\"http://tempuri.org/\">" + body + "</" + method + "></soap:Body></soap:Envelope>";
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(envelope, Encoding.UTF8, "text/xml") };
            request.Headers.Add("SOAPAction", "\"http://tempuri.org/" + (contract == null ? "" : contract + "/") + method + "\"");
            return host.Client.SendAsync(request).Result;
        }

        /// <summary>The result element of the call's answer (methodResult), which must be a success.</summary>
        internal static XElement Result(HttpResponseMessage response, string method)
        {
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, (int)response.StatusCode + ": " + text);
            return XDocument.Parse(text).Descendants(Tempuri + (method + "Result")).Single();
        }

        private static string[] Strings(XElement result) => result.Elements().Where(e => e.Name.LocalName == "string").Select(e => e.Value).ToArray();

        private static JObject CreateCase(Host host, string login)
        {
            return JObject.Parse(Result(Call(host, "WebServices/WorkflowEngineSOA.asmx", null, "CreateCase", ("processName", "PurchaseOrder"), ("userLogin", login)), "CreateCase").Value);
        }

        private static Host Wcf() => new Host().BasicAuth("domain\\admin", "admin123");

        /// <summary>
        /// Keeps an error for a fresh session (the refused Rest/Session/User), which the REST framework
        /// caches as WKPL/LastException + session id; answers that key.
        /// </summary>
        private static string KeepAnError()
        {
            using (var visitor = new Host())
            {
                visitor.Get("Rest/Session/User");
                return "LastException" + visitor.Cookies.GetCookies(Host.BaseAddress)["ASP.NET_SessionId"].Value;
            }
        }

        // Every service serves its WSDL, with its operations.
        [Theory]
        [InlineData("WebServices/Cache.asmx", "http://tempuri.org/CleanUpCache")]
        [InlineData("WebServices/EntityManagerSOA.asmx", "http://tempuri.org/SaveEntityInstance")]
        [InlineData("WebServices/Localization.asmx", "http://tempuri.org/GetLocalizedText")]
        [InlineData("WebServices/QueryFormSOA.asmx", "http://tempuri.org/QueryCases")]
        [InlineData("WebServices/VirtualTest.asmx", "http://tempuri.org/TestConnection")]
        [InlineData("WebServices/WFAsynch.asmx", "http://tempuri.org/ExecuteAsynchActivity")]
        [InlineData("WebServices/WorkflowEngineSOA.asmx", "http://tempuri.org/CreateCase")]
        [InlineData("webservices/WorkflowEngineSOA", "http://tempuri.org/GetCaseInfo")]
        [InlineData("WebServices/SecureCacheSOA.svc", "http://tempuri.org/ISecureCacheSOA/GetCacheEntries")]
        [InlineData("WebServices/SecureEntityManagerSOA.svc", "http://tempuri.org/ISecureEntityManagerSOA/GetEntityInstances")]
        [InlineData("WebServices/SecureQuerySOA.svc", "http://tempuri.org/ISecureQuerySOA/QueryCases")]
        [InlineData("WebServices/SecureWorkflowEngineSOA.svc", "http://tempuri.org/ISecureWorkflowEngineSOA/CreateCase")]
        public void ServiceServesItsWsdl(string path, string soapAction)
        {
            using (var host = new Host())
            {
                var wsdl = XDocument.Parse(Host.Text(host.Get(path + "?wsdl")));
                Assert.Equal("definitions", wsdl.Root.Name.LocalName);
                Assert.Contains(soapAction, wsdl.Descendants().Select(e => (string)e.Attribute("soapAction")));
            }
        }

        // P114: the cache service lists a region's keys and removes one (a session's kept error).
        [Fact]
        public void CacheServiceListsAndRemovesCachedKeys()
        {
            var key = KeepAnError();
            using (var host = new Host())
            {
                const string path = "WebServices/Cache.asmx";
                Assert.Contains(key, Strings(Result(Call(host, path, null, "GetCacheEntries", ("region", "WKPL")), "GetCacheEntries")));
                Assert.Equal("1", Result(Call(host, path, null, "CleanUpCache", ("region", "WKPL"), ("key", key)), "CleanUpCache").Value);
                Assert.DoesNotContain(key, Strings(Result(Call(host, path, null, "GetCacheEntries", ("region", "WKPL")), "GetCacheEntries")));
            }
        }

        // P115: the same through WCF, for a caller with user credentials ("*" lists region/key).
        [Fact]
        public void SecureCacheServiceListsAndRemovesCachedKeys()
        {
            var key = KeepAnError();
            using (var host = Wcf())
            {
                const string path = "WebServices/SecureCacheSOA.svc";
                Assert.Contains("WKPL/" + key, Strings(Result(Call(host, path, "ISecureCacheSOA", "GetCacheEntries", ("region", "*")), "GetCacheEntries")));
                Assert.Equal("1", Result(Call(host, path, "ISecureCacheSOA", "CleanUpCache", ("region", "WKPL"), ("key", key)), "CleanUpCache").Value);
                Assert.DoesNotContain("WKPL/" + key, Strings(Result(Call(host, path, "ISecureCacheSOA", "GetCacheEntries", ("region", "*")), "GetCacheEntries")));
            }
        }

        // P116: the entity manager saves a row (answering its key) and reads it back with the others.
        [Fact]
        public void EntityManagerServiceSavesAndReadsRows()
        {
            var number = "PO-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (var host = new Host())
            {
                const string path = "WebServices/EntityManagerSOA.asmx";
                var row = new JObject { ["OrderNumber"] = number, ["Amount"] = 10.5, ["Customer"] = "Acme" }.ToString();
                var key = int.Parse(Result(Call(host, path, null, "SaveEntityInstance", ("entityName", "PurchaseOrder"), ("instanceJson", row)), "SaveEntityInstance").Value);

                var rows = JArray.Parse(Result(Call(host, path, null, "GetEntityInstances", ("entityName", "PurchaseOrder")), "GetEntityInstances").Value);
                Assert.Equal(number, (string)rows.Single(r => (int)r["surrogateKey"] == key)["OrderNumber"]);
                Assert.Contains(rows, r => (string)r["OrderNumber"] == "PO-1" && (string)r["Customer"] == "Acme");
            }
        }

        // P117: the entity rows through WCF, for a caller with user credentials.
        [Fact]
        public void SecureEntityManagerServiceReadsRows()
        {
            using (var host = Wcf())
            {
                var rows = JArray.Parse(Result(Call(host, "WebServices/SecureEntityManagerSOA.svc", "ISecureEntityManagerSOA", "GetEntityInstances", ("entityName", "Country")), "GetEntityInstances").Value);
                Assert.Contains(rows, r => (string)r["Code"] == "CO" && (string)r["Name"] == "Colombia");
            }
        }

        // P118: a localized text in the culture asked for (through its neutral culture); a key
        // without a text answers itself.
        [Fact]
        public void LocalizationServiceAnswersTheText()
        {
            using (var host = new Host())
            {
                const string path = "WebServices/Localization.asmx";
                Assert.Equal("Bienvenido", Result(Call(host, path, null, "GetLocalizedText", ("category", "client.workportal"), ("key", "welcome"), ("culture", "es-CO")), "GetLocalizedText").Value);
                Assert.Equal("noSuchKey", Result(Call(host, path, null, "GetLocalizedText", ("category", "client.workportal"), ("key", "noSuchKey"), ("culture", "es")), "GetLocalizedText").Value);
            }
        }

        // P119: the query service finds the cases of a process by status.
        [Fact]
        public void QueryServiceFindsCasesByStatus()
        {
            using (var host = new Host())
            {
                var caseId = (int)CreateCase(host, "domain\\jdoe")["caseId"];
                Func<string, JArray> query = status => JArray.Parse(Result(Call(host, "WebServices/QueryFormSOA.asmx", null, "QueryCases", ("processName", "PurchaseOrder"), ("status", status)), "QueryCases").Value);

                Assert.Contains(query("Open"), c => (int)c["caseId"] == caseId);
                Assert.DoesNotContain(query("Closed"), c => (int)c["caseId"] == caseId);
            }
        }

        // P120: the query service through WCF, for a caller with user credentials.
        [Fact]
        public void SecureQueryServiceFindsCases()
        {
            using (var host = Wcf())
            {
                var cases = JArray.Parse(Result(Call(host, "WebServices/SecureQuerySOA.svc", "ISecureQuerySOA", "QueryCases", ("processName", "PurchaseOrder"), ("status", "")), "QueryCases").Value);
                Assert.Equal("jdoe", (string)cases.Single(c => (int)c["caseId"] == 101)["creator"]);
            }
        }

        // P121: the test service answers the message it is given.
        [Fact]
        public void VirtualTestServiceAnswersTheMessage()
        {
            var message = "ping " + Guid.NewGuid().ToString("N");
            using (var host = new Host())
            {
                Assert.StartsWith(message + " (", Result(Call(host, "WebServices/VirtualTest.asmx", null, "TestConnection", ("message", message)), "TestConnection").Value);
            }
        }

        // P122: the asynchronous service runs a pending activity: the case moves on to the next task.
        [Fact]
        public void AsynchServiceRunsThePendingActivity()
        {
            using (var host = new Host())
            {
                var created = CreateCase(host, "domain\\jdoe");
                var workItem = created["pendingActivities"].Single();
                Assert.Equal("Register", (string)workItem["task"]);

                var state = JObject.Parse(Result(Call(host, "WebServices/WFAsynch.asmx", null, "ExecuteAsynchActivity", ("workItemId", (long)workItem["workItemId"])), "ExecuteAsynchActivity").Value);
                Assert.Equal((int)created["caseId"], (int)state["caseId"]);
                Assert.Equal("Approve", (string)state["pendingActivities"].Single()["task"]);
            }
        }

        // P123: the workflow engine creates a case for a user and reads it back.
        [Fact]
        public void WorkflowEngineServiceCreatesAndReadsACase()
        {
            using (var host = new Host())
            {
                var created = CreateCase(host, "domain\\jdoe");
                Assert.Equal("jdoe", (string)created["creator"]);
                Assert.Equal("Open", (string)created["status"]);

                var read = JObject.Parse(Result(Call(host, "WebServices/WorkflowEngineSOA.asmx", null, "GetCaseInfo", ("caseId", (int)created["caseId"])), "GetCaseInfo").Value);
                Assert.Equal("PurchaseOrder", (string)read["process"]);
                Assert.Equal((string)created["created"], (string)read["created"]);
            }
        }

        // P123: Global.RegisterRoutes maps webservices/WorkflowEngineSOA to the same service.
        [Fact]
        public void WorkflowEngineServiceAnswersAtItsRoute()
        {
            using (var host = new Host())
            {
                var read = JObject.Parse(Result(Call(host, "webservices/WorkflowEngineSOA", null, "GetCaseInfo", ("caseId", 102)), "GetCaseInfo").Value);
                Assert.Equal(102, (int)read["caseId"]);
                Assert.Equal("admin", (string)read["creator"]);
            }
        }

        // P124: the workflow engine through WCF, for a caller with user credentials.
        [Fact]
        public void SecureWorkflowEngineServiceCreatesACase()
        {
            using (var host = Wcf())
            {
                const string path = "WebServices/SecureWorkflowEngineSOA.svc";
                var created = JObject.Parse(Result(Call(host, path, "ISecureWorkflowEngineSOA", "CreateCase", ("processName", "PurchaseOrder"), ("userLogin", "admin")), "CreateCase").Value);
                Assert.Equal("admin", (string)created["creator"]);
                var read = JObject.Parse(Result(Call(host, path, "ISecureWorkflowEngineSOA", "GetCaseInfo", ("caseId", (int)created["caseId"])), "GetCaseInfo").Value);
                Assert.Equal("Register", (string)read["pendingActivities"].Single()["task"]);
            }
        }

        // P115, P117, P120, P124: the WCF services are secured through user credentials: a call
        // without them, or with a wrong password, is a SOAP fault.
        [Theory]
        [InlineData(null, null)]
        [InlineData("domain\\admin", "wrong")]
        public void SecureServicesRefuseCallsWithoutValidCredentials(string user, string password)
        {
            using (var host = user == null ? new Host() : new Host().BasicAuth(user, password))
            {
                var response = Call(host, "WebServices/SecureQuerySOA.svc", "ISecureQuerySOA", "QueryCases", ("processName", "PurchaseOrder"), ("status", ""));
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                var fault = XDocument.Parse(Host.Text(response)).Descendants().Single(e => e.Name.LocalName == "Fault");
                Assert.Equal("the user is not authenticated", (string)fault.Element("faultstring"));
                Assert.Empty(fault.Parent.Descendants(Tempuri + "QueryCasesResult"));
            }
        }
    }
}
