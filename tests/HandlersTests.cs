using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The HTTP handlers and the REST framework dispatch (R108-R116): the offline-forms and
    /// document-template handlers under Rest/, the legacy REST handler (Rest/{path}) and the config
    /// handler (.../Config/Authentication/PrirenorConfig) on BaseHandlerController, and the .ashx
    /// handlers (error, rule tracer, cache, file rendering).
    /// </summary>
    public class HandlersTests
    {
        private static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        private static HttpResponseMessage Send(Host host, string method, string path, HttpContent content = null)
        {
            return host.Client.SendAsync(new HttpRequestMessage(new HttpMethod(method), path) { Content = content }).Result;
        }

        private static string SessionId(Host host) => host.Cookies.GetCookies(Host.BaseAddress)["ASP.NET_SessionId"]?.Value;

        private static Host SignedIn(string user = "admin", string password = "admin123")
        {
            var host = new Host();
            host.SignIn(user, password);
            return host;
        }

        /// <summary>The PDF as text (its lines show as "(line) Tj").</summary>
        private static string PdfText(HttpResponseMessage response) =>
            Encoding.ASCII.GetString(response.Content.ReadAsByteArrayAsync().Result);

        // R108: the offline forms: a change set (here the seed process's forms, from its tasks and its
        // entity's attributes) and the refresh, which rebuilds them with a higher version.
        [Fact]
        public void OfflineFormsGivesTheChangeSetAndTheRefreshRebuildsIt()
        {
            using (var host = SignedIn())
            {
                var forms = host.GetJson("Rest/RenderForm/OfflineForms?idChangeSet=1");
                Assert.Equal(1, (int)forms["changeSet"]);
                Assert.Equal(1, (int)forms["changeSetType"]);
                Assert.Equal(1, (int)forms["result"]["wfClass"]);
                var data = forms["result"]["data"];
                Assert.Equal("PurchaseOrder", (string)data["process"]);
                Assert.Equal(new[] { "Register", "Approve", "Ship" }, data["tasks"].Select(t => (string)t["name"]));
                Assert.Contains("Customer", data["tasks"][0]["fields"].Select(f => (string)f["name"]));

                Assert.True((bool)host.GetJson("Rest/RenderForm/FormsOffline")["success"]);

                var after = host.GetJson("Rest/RenderForm/OfflineForms?idChangeSet=1");
                Assert.True((int)after["result"]["data"]["version"] > (int)data["version"]);
            }
        }

        // R109: CaseTemplates fills a template with a case into a stored document; TemplatesConcatFilesToPDF
        // joins stored files into one PDF, sent as concatFile.pdf.
        [Fact]
        public void CaseTemplateGeneratesTheCaseDocumentAndConcatJoinsItIntoAPdf()
        {
            using (var host = SignedIn())
            {
                var generated = Host.Json(host.PostForm("Rest/DocumentTemplates/CaseTemplates", ("idCase", "101"), ("templateName", "OrderSummary")));
                Assert.Equal("Success", (string)generated["type"]);
                Assert.Equal("OrderSummary_101.pdf", (string)generated["message"]);

                var pdf = host.Get("Rest/DocumentTemplates/TemplatesConcatFilesToPDF?files=OrderSummary_101.pdf");
                Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
                Assert.Equal("attachment", pdf.Content.Headers.ContentDisposition.DispositionType);
                Assert.Equal("\"concatFile.pdf\"", pdf.Content.Headers.ContentDisposition.FileName);
                var text = PdfText(pdf);
                Assert.StartsWith("%PDF", text);
                Assert.Contains("(Order case 101 of Purchase order) Tj", text);
            }
        }

        // R110: an uploaded template is stored and listed; uploading it again overrides it, and the
        // restore drops the override (only once).
        [Fact]
        public void TemplatesAreUploadedStoredAndRestored()
        {
            var name = "Tpl" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var host = SignedIn())
            {
                Func<JToken> stored = () => host.GetJson("Rest/DocumentTemplates/StoreDocumentTemplates")["documentTemplate"]
                    .Single(t => (string)t["templateName"] == name);

                Assert.True((bool)Host.Json(host.PostForm("Rest/DocumentTemplates/UploadDocumentTemplate", ("templateName", name), ("content", "First {caseId}")))["success"]);
                Assert.Equal("False", (string)stored()["hasOverride"]);

                Assert.True((bool)Host.Json(host.PostForm("Rest/DocumentTemplates/UploadDocumentTemplate", ("templateName", name), ("content", "Second {caseId}")))["success"]);
                var overridden = stored();
                Assert.Equal("True", (string)overridden["hasOverride"]);

                var restore = "Rest/DocumentTemplates/RestoreDocumentTemplate?idTemplate=" + (string)overridden["id"];
                Assert.True((bool)host.GetJson(restore)["success"]);
                Assert.Equal("False", (string)stored()["hasOverride"]);
                Assert.False((bool)host.GetJson(restore)["success"]);
            }
        }

        // R111: the legacy REST handler hands the path after "Rest" to the REST framework: an open
        // resource computed from the path, and one for the signed-in caller only.
        [Fact]
        public void RestHandlerDispatchesToTheRestResources()
        {
            using (var host = new Host())
            {
                var texts = host.GetJson("Rest/Multilanguage/client.workportal/es-CO");
                Assert.Equal("Bienvenido", (string)texts["welcome"]);

                host.SignIn("jdoe", "secret");
                var user = host.GetJson("Rest/Session/User");
                Assert.Equal("jdoe", (string)user["userName"]);
                Assert.Equal("John Doe", (string)user["fullName"]);
            }
        }

        // R112: the config handler answers the login configuration at a path with a leading segment,
        // for the caller of the request.
        [Fact]
        public void ConfigHandlerAnswersTheLoginConfiguration()
        {
            using (var host = SignedIn("jdoe", "secret"))
            {
                var config = host.GetJson("PrivaTo/Config/Authentication/PrirenorConfig");
                Assert.Equal(Host.BaseAddress.ToString(), (string)config["applicationUrl"]);
                Assert.Equal("domain\\jdoe", (string)config["userName"]);
                Assert.True((bool)config["isAuthenticated"]);
            }
        }

        // R113: the error handler reports the error kept for the session (here the refused
        // Rest/Session/User) as its status and description.
        [Fact]
        public void ErrorHandlerReportsTheSessionsLastError()
        {
            using (var host = new Host())
            {
                Assert.Equal("AUTHENTICATION_ERROR", (string)Host.Json(host.Get("Rest/Session/User"))["code"]);

                var error = host.Get("RestServices/ErrorHandler.ashx?sessionNumber=" + SessionId(host));
                Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
                Assert.Equal("the user is not authenticated", error.ReasonPhrase);
            }
        }

        // R113, error paths: no session number, or a session with no error kept, is a 500.
        [Theory]
        [InlineData("")]
        [InlineData("?sessionNumber=NoSuchSession")]
        public void ErrorHandlerWithoutAKeptErrorIs500(string query)
        {
            using (var host = new Host())
            {
                var error = host.Get("RestServices/ErrorHandler.ashx" + query);
                Assert.Equal(HttpStatusCode.InternalServerError, error.StatusCode);
                Assert.Equal("Could not display the error", error.ReasonPhrase);
            }
        }

        // R114: the rule tracer checks the session first (401 with a JSON error without one); a
        // signed-in request that is no WebSocket gets an empty reply.
        [Fact]
        public void DynamicRulesTracerNeedsASession()
        {
            using (var host = new Host())
            {
                var refused = host.Get("RestServices/DynamicRulesTracer.ashx");
                Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
                Assert.Equal("AUTH_ERROR", (string)Host.Json(refused)["code"]);

                host.SignIn();
                var accepted = host.Get("RestServices/DynamicRulesTracer.ashx");
                Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
                Assert.Equal("", Text(accepted));
            }
        }

        // R115: the cache handler runs the synchronization check on any verb and answers empty.
        [Fact]
        public void CacheHandlerAnswersEmptyOnAnyVerb()
        {
            using (var host = new Host())
            {
                foreach (var method in new[] { "GET", "POST" })
                {
                    var response = Send(host, method, "CacheHandler.ashx", method == "POST" ? new StringContent("") : null);
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal("", Text(response));
                }
            }
        }

        // R116: the file handler serves a document that the templates generated, by its name.
        [Fact]
        public void RenderFileHandlerServesAGeneratedDocument()
        {
            using (var host = SignedIn())
            {
                host.PostForm("Rest/DocumentTemplates/CaseTemplates", ("idCase", "102"), ("templateName", "OrderSummary"));

                var file = host.Get("App/Render/RenderFileHandler.ashx?file=OrderSummary_102.pdf");
                Assert.Equal(HttpStatusCode.OK, file.StatusCode);
                Assert.Equal("application/pdf", file.Content.Headers.ContentType.MediaType);
                Assert.Contains("(Order case 102 of Purchase order) Tj", PdfText(file));
            }
        }

        // R108-R110: both handlers check the session before they read the action: without one, even an
        // unknown action gets the 401 JSON reply.
        [Theory]
        [InlineData("Rest/RenderForm/Nope")]
        [InlineData("Rest/DocumentTemplates/Nope")]
        public void HandlersRefuseRequestsWithoutASession(string path)
        {
            using (var host = new Host())
            {
                var response = host.Get(path);
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                Assert.Equal("AUTHENTICATION_ERROR", (string)Host.Json(response)["code"]);
            }
        }

        // R108-R110: the action is the last segment of the path, in any case for the offline forms but
        // exactly for the templates; an unknown one escapes the handler as a 500 "Action not found".
        [Theory]
        [InlineData("Rest/RenderForm/offlineforms?idChangeSet=1", HttpStatusCode.OK)]
        [InlineData("Rest/RenderForm/Nope", HttpStatusCode.InternalServerError)]
        [InlineData("Rest/DocumentTemplates/storedocumenttemplates", HttpStatusCode.InternalServerError)]
        public void HandlersTakeTheActionFromTheLastSegment(string path, HttpStatusCode status)
        {
            using (var host = SignedIn())
            {
                var response = host.Get(path);
                Assert.Equal(status, response.StatusCode);
                if (status == HttpStatusCode.OK)
                {
                    Assert.Equal(1, (int)Host.Json(response)["changeSet"]);
                }
                else
                {
                    Assert.Contains("Action not found", Text(response));
                }
            }
        }

        // R108, R109: the verb each action names is enforced (a POST does not read the offline forms,
        // a GET does not generate a document).
        [Theory]
        [InlineData("POST", "Rest/RenderForm/OfflineForms?idChangeSet=2")]
        [InlineData("GET", "Rest/DocumentTemplates/CaseTemplates?idCase=101&templateName=OrderSummary")]
        public void HandlersEnforceTheActionsVerb(string method, string path)
        {
            using (var host = SignedIn())
            {
                var response = Send(host, method, path, method == "POST" ? new StringContent("") : null);
                Assert.Equal("E1UNKNOWN", (string)Host.Json(response)["code"]);
                Assert.Contains("Method not allowed", Text(response));
            }
        }

        // HandleExceptions: an argument error (no idChangeSet) renders its own code without inner
        // exceptions; any other failure (not a number) renders as E1UNKNOWN with the failure in
        // innerExceptions.
        [Theory]
        [InlineData("", "INVALID_ARGUMENTS", "ServiceArgumentException", null)]
        [InlineData("?idChangeSet=abc", "E1UNKNOWN", "UnknownException", "System.FormatException")]
        public void HandleExceptionsRendersEachKindOfError(string query, string code, string type, string inner)
        {
            using (var host = SignedIn())
            {
                var response = host.Get("Rest/RenderForm/OfflineForms" + query);
                Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
                var error = Host.Json(response);
                Assert.Equal("error", (string)error["status"]);
                Assert.Equal(code, (string)error["code"]);
                Assert.Equal(type, (string)error["type"]);
                if (inner == null)
                {
                    Assert.Null(error["innerExceptions"]);
                }
                else
                {
                    Assert.StartsWith(inner, (string)error["innerExceptions"]);
                }
            }
        }

        // HandleExceptions and BaseHandlerController: an unknown failure during an IE upload
        // (isIE=true, action=uploadECMFile) is answered once, as plain text; otherwise as JSON.
        [Theory]
        [InlineData("Rest/RenderForm/OfflineForms?idChangeSet=abc&isIE=true&action=uploadECMFile", "text/plain")]
        [InlineData("Rest/RenderForm/OfflineForms?idChangeSet=abc&isIE=true&action=other", "application/json")]
        [InlineData("One/Two/Config/Authentication/PrirenorConfig?isIE=true&action=uploadECMFile", "text/plain")]
        [InlineData("One/Two/Config/Authentication/PrirenorConfig?isIE=false&action=uploadECMFile", "application/json")]
        public void UnknownErrorsOfAnIeUploadAreAnsweredAsPlainText(string path, string mediaType)
        {
            using (var host = SignedIn())
            {
                var response = host.Get(path);
                Assert.Equal(mediaType, response.Content.Headers.ContentType.MediaType);
                Assert.Equal("E1UNKNOWN", (string)JObject.Parse(Text(response))["code"]);
            }
        }

        // BaseHandlerController: a session error renders as AUTHENTICATION_ERROR JSON that no cache
        // keeps.
        [Fact]
        public void RestHandlerRendersTheSessionError()
        {
            using (var host = new Host())
            {
                var response = host.Get("Rest/Session/User");
                Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
                Assert.Contains("no-cache", response.Headers.CacheControl.ToString());
                Assert.True(response.Content.Headers.Expires <= DateTimeOffset.UtcNow);
                var error = Host.Json(response);
                Assert.Equal("AUTHENTICATION_ERROR", (string)error["code"]);
                Assert.Equal("UIAuthenticationException", (string)error["type"]);
                Assert.Equal("the user is not authenticated", (string)error["message"]);
            }
        }

        // RestServicesHttpHandler: the REST path is what follows the first segment that is "Rest" in
        // any letter case; HEAD runs as GET; an unknown verb or path is a 404 that names them.
        [Theory]
        [InlineData("GET", "Other/Rest/Multilanguage/client.workportal/es", HttpStatusCode.OK, "Bienvenido")]
        [InlineData("GET", "rest/Authentication/PrirenorConfig", HttpStatusCode.OK, "applicationUrl")]
        [InlineData("GET", "Rest/Rest/Authentication/PrirenorConfig", HttpStatusCode.NotFound, "GET /Rest/Authentication/PrirenorConfig")]
        [InlineData("HEAD", "Rest/Authentication/PrirenorConfig", HttpStatusCode.OK, "")]
        [InlineData("POST", "Rest/Authentication/PrirenorConfig", HttpStatusCode.NotFound, "POST /Authentication/PrirenorConfig")]
        public void RestHandlerTakesThePathAfterRest(string method, string path, HttpStatusCode status, string expected)
        {
            using (var host = new Host())
            {
                var response = Send(host, method, path, method == "POST" ? new StringContent("") : null);
                Assert.Equal(status, response.StatusCode);
                Assert.Contains(expected, Text(response));
            }
        }

        // ConfigServicesHttpHandler: other config paths get an empty reply; the config path needs
        // "Config" as the second segment (else an unknown error).
        [Theory]
        [InlineData("PrivaTo/Config/Other/Thing", "")]
        [InlineData("One/Two/Config/Authentication/PrirenorConfig", "E1UNKNOWN")]
        public void ConfigHandlerAnswersOnlyTheConfigPath(string path, string expected)
        {
            using (var host = new Host())
            {
                var response = host.Get(path);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                if (expected == "")
                {
                    Assert.Equal("", Text(response));
                }
                else
                {
                    Assert.Equal(expected, (string)Host.Json(response)["code"]);
                }
            }
        }
        /// <summary>
        /// The one service that HandleExceptions resolves (as it is loaded), for a test process where
        /// no application is built.
        /// </summary>
        private sealed class EnvironmentOnly : Prirenor.Injection.Applications.IApplicationBuilder<PrireNor.Defs.BAEnvironment.IBusinessEnvironmentService>, Prirenor.Injection.Registration.IModule
        {
            public System.Collections.Generic.List<Prirenor.Injection.Registration.IModule> GetApplicationModules() =>
                new System.Collections.Generic.List<Prirenor.Injection.Registration.IModule> { this };

            public void Configure(Prirenor.Injection.Registration.IBinder binder) =>
                ((Prirenor.Injection.Container)binder).RegisterType<PrireNor.Defs.BAEnvironment.IBusinessEnvironmentService, PrireNor.Defs.BAEnvironment.BusinessEnvironmentService>(Prirenor.Injection.Attributes.LifetimeScopeType.Singleton);
        }

        /// <summary>Runs render on a request of its own (in process) and answers the content type and the body written.</summary>
        private static (string ContentType, string Body) InProcess(Action<HttpContext> render)
        {
            var writer = new StringWriter();
            var context = new HttpContext(new HttpRequest("", "http://localhost/Rest/Test", ""), new HttpResponse(writer));
            var previous = HttpContext.Current;
            HttpContext.Current = context;
            try
            {
                render(context);
                context.Response.Flush();
            }
            finally
            {
                HttpContext.Current = previous;
            }
            return (context.Response.ContentType, writer.ToString());
        }

        /// <summary>The exception that a case of the theory below names.</summary>
        private static Exception Failure(string kind)
        {
            switch (kind)
            {
                case "licence": return new PrireNor.Defs.Licensing.ExceptionManagement.CLicenseException("LIC_EXPIRED", "No valid licence");
                case "resource": return new PrireNor.Resources.CResourceException("RES_MISSING", "No such resource");
                default: return new PrireNor.Authentication.ExceptionManagement.UIAuthenticationException("the user is not authenticated");
            }
        }

        // HandleExceptions (in process: no request of the host raises these; BaseHandlerController's
        // own renderers cannot run outside the host, a Page needs its configuration): a licence
        // error renders as licenseError with its code as type; a resource error as result false with
        // its code; a session error as AUTHENTICATION_ERROR.
        [Theory]
        [InlineData("licence", "licenseError", "LIC_EXPIRED", "No valid licence")]
        [InlineData("resource", "RES_MISSING", null, "No such resource")]
        [InlineData("session", "AUTHENTICATION_ERROR", "UIAuthenticationException", "the user is not authenticated")]
        public void HandleExceptionsRendersLicenceResourceAndSessionErrors(string kind, string code, string type, string message)
        {
            if (Prirenor.DependencyInjector.ApplicationFactory.Instance.Container == null)
            {
                Prirenor.DependencyInjector.ApplicationFactory.Instance.BuildApplication(new EnvironmentOnly(), false);
            }
            var reply = InProcess(context => PrivaTo.Rest.Handlers.HandleExceptions.RenderException(context, Failure(kind)));
            Assert.Equal("application/json", reply.ContentType);
            var error = JObject.Parse(reply.Body);
            Assert.Equal(code, (string)error["code"]);
            Assert.Equal(type, (string)error["type"]);
            Assert.Equal(message, (string)error["message"]);
            Assert.Equal(kind == "resource" ? null : "error", (string)error["status"]);
        }
    }
}
