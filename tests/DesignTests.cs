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
    /// Design: the forms designer (R40, api/forms-designer with the actions that
    /// FormsModelerActionsFactoryMapService binds, the XPath navigator), the render test definition
    /// (R41), themes (R77 rest/Theme, R78 api/Theme/Current) and the project name (R62). The seed holds
    /// the published live process "Travel request" (properties Destination, Cost, Approver -> WFUser;
    /// tasks Request trip, Approve trip, End), the ad hoc entity Priority (AdHocMaster: Code, Name),
    /// the entity PurchaseOrder (OrderNumber, Amount, Customer) and the published theme "Default".
    /// </summary>
    public class DesignTests
    {
        private const string TravelRequest = "7a1e0000-0001-4c3d-9e8f-1a2b3c4d5e01";
        private const string ApproveTrip = "7a1e0000-0102-4c3d-9e8f-1a2b3c4d5e01";
        private const string Priority = "ad0c0001-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string PurchaseOrder = CasesTests.EntityGuid;
        private const string DefaultTheme = "7e000001-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string Logo = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

        private static HttpResponseMessage Send(Host host, HttpMethod method, string path, HttpContent content = null) =>
            host.Client.SendAsync(new HttpRequestMessage(method, path) { Content = content }).Result;

        private static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) =>
            new FormUrlEncodedContent(fields.Select(f => new System.Collections.Generic.KeyValuePair<string, string>(f.Key, f.Value)));

        private static JObject Request(string action, params (string Key, string Value)[] parameters) => new JObject
        {
            ["ActionType"] = action,
            ["Parameters"] = new JArray(parameters.Select(p => new JObject { ["Key"] = p.Key, ["Value"] = p.Value }))
        };

        /// <summary>One designer action through api/forms-designer/resources; answers its response.</summary>
        private static JObject Designer(Host host, string action, params (string Key, string Value)[] parameters)
        {
            var response = host.PostJson("api/forms-designer/resources", Request(action, parameters));
            Assert.True(response.StatusCode == HttpStatusCode.OK, action + ": " + Host.Text(response));
            var body = (JObject)Host.Json(response);
            Assert.Equal(action, (string)body["actionType"]);
            return body;
        }

        private static string Param(JObject response, string key) =>
            (string)response["result"]["parameters"].Single(p => (string)p["key"] == key)["value"];

        /// <summary>A draft copy of Travel request (api/LiveProcesses/{id}/Copy) and its Approve trip task.</summary>
        private static (string Process, string Task) DraftProcess(Host host)
        {
            var copy = Host.Json(host.Post("api/LiveProcesses/" + TravelRequest + "/Copy", null));
            var process = (string)copy["value"];
            var diagram = host.GetJson("api/LiveProcesses/" + process + "/Diagram");
            var task = ((JObject)diagram["elements"]).Properties().Select(p => p.Value).Single(e => (string)e["type"] == "Middle");
            return (process, (string)task["id"]);
        }

        // R40: a form saved on a task of a draft live process loads back by its task (loadByParent)
        // and by its id; saving again updates the same form; a summary form saved on the process loads
        // back as the process's summary form.
        [Fact]
        public void FormSavedThroughTheDesignerLoadsBack()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var (process, task) = DraftProcess(host);
                var name = "Form " + Guid.NewGuid().ToString("N");
                var form = new JObject { ["adhocform"] = new JObject { ["displayname"] = name, ["elements"] = new JArray(new JObject { ["type"] = "adhoctext", ["properties"] = new JObject { ["xpath"] = "Destination" } }) } };
                Func<JObject, JObject> save = json => Designer(host, "SaveForm", ("adhocProcessId", process), ("isAdhocSummaryForm", "false"),
                    ("adhocTaskId", task), ("json", WebUtility.HtmlEncode(json.ToString(Formatting.None))));

                var idForm = Param(save(form), "idForm");

                Assert.True(JToken.DeepEquals(form, JToken.Parse(Param(Designer(host, "LoadForm", ("id", task), ("loadByParent", "true")), "form"))));
                Assert.True(JToken.DeepEquals(form, JToken.Parse(Param(Designer(host, "LoadForm", ("id", idForm)), "form"))));

                form["adhocform"]["displayname"] = name + " v2";
                Assert.Equal(idForm, Param(save(form), "idForm"));
                Assert.True(JToken.DeepEquals(form, JToken.Parse(Param(Designer(host, "LoadForm", ("id", idForm)), "form"))));

                var summary = new JObject { ["adhocform"] = new JObject { ["displayname"] = "Summary of " + name } };
                Designer(host, "SaveForm", ("adhocProcessId", process), ("isAdhocSummaryForm", "true"), ("json", WebUtility.HtmlEncode(summary.ToString())));
                var loaded = Designer(host, "LoadForm", ("id", null), ("adhocProcessId", process), ("isAdhocSummaryForm", "true"));
                Assert.True(JToken.DeepEquals(summary, JToken.Parse(Param(loaded, "form"))));
            }
        }

        // R40: the controls of a saved form shape the process's data, which the designer's other
        // actions read: the data schema; a combo's predefined values; the navigator's first load,
        // which leaves grid columns out (isColumn) and hands a combo's values on; the expansion of a
        // grid, which keeps only the columns under its name ("Items." and not "ItemsOld.").
        [Fact]
        public void SavedFormShapesTheDataTheNavigatorShows()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var (process, task) = DraftProcess(host);
                var form = JObject.Parse(@"{'adhocform':{'displayname':'Order','elements':[
                    {'type':'adhoccombo','xpath':'Urgency','displayName':'Urgency','predefinedValues':['Low','High']},
                    {'type':'adhocgrid','xpath':'Items','elements':[{'type':'adhoccolumnnumber','xpath':'Amount','displayName':'Amount'}]},
                    {'type':'adhocgrid','xpath':'ItemsOld','elements':[{'type':'adhoccolumntext','xpath':'Note'}]}]}}");
                Designer(host, "SaveForm", ("adhocProcessId", process), ("isAdhocSummaryForm", "false"), ("adhocTaskId", task),
                    ("json", WebUtility.HtmlEncode(form.ToString(Formatting.None))));

                var schema = JObject.Parse(Param(Designer(host, "GetAdhocDataSchema", ("adhocProcessId", process)), "dataSchema"));
                Assert.Superset(new[] { "Destination", "Urgency", "Items", "Items.Amount", "ItemsOld", "ItemsOld.Note" }.ToHashSet(),
                    schema["properties"].Select(p => (string)p["name"]).ToHashSet());
                var values = Param(Designer(host, "GetPredefinedValues", ("adhocProcessId", process), ("property", "Urgency")), "predefinedValues");
                Assert.Equal(new[] { "Low", "High" }, JArray.Parse(values).Select(v => (string)v));
                Assert.Empty(Designer(host, "GetPredefinedValues", ("adhocProcessId", process), ("property", "Destination"))["result"]["parameters"]);

                var attributes = JObject.Parse(Param(Designer(host, "XpathNavigatorFirstLoad", ("adhocProcessId", process)), "root"))["nodes"][0]["nodes"];
                var xpaths = attributes.Select(n => (string)n["xpath"]).ToList();
                Assert.Contains("Items", xpaths);
                Assert.DoesNotContain("Items.Amount", xpaths);
                Assert.Equal("ui-prirenor-type-collection", (string)attributes.Single(n => (string)n["xpath"] == "Items")["style"]);
                var urgency = attributes.Single(n => (string)n["xpath"] == "Urgency");
                Assert.Equal("ui-prirenor-type-entity-parametric", (string)urgency["style"]);
                Assert.Equal(new[] { "Low", "High" }, JArray.Parse((string)urgency["predefinedValues"]).Select(v => (string)v));

                var grid = Designer(host, "XpathNavigatorExpandLoad", ("guid", process), ("entityContext", "adhocgrid"), ("xpathAdhoc", "Items"));
                var column = JObject.Parse(Param(grid, "children"))["nodes"].Single();
                Assert.Equal("Amount", (string)column["xpath"]);
                Assert.Equal("ui-prirenor-type-attribute-number", (string)column["style"]);
            }
        }

        // R40, the ad hoc entities the designer offers: as data sources, and an entity's attributes
        // (none for an entity that does not exist).
        [Theory]
        [InlineData(Priority, "Code,Name")]
        [InlineData("0f0f0f0f-0000-4000-8000-00000000abcd", null)]
        public void AdhocEntityAttributesAndDataSources(string entity, string names)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var sources = JArray.Parse(Param(Designer(host, "GetAdhocDataSources", ("adhocProcessId", TravelRequest)), "dataSources"));
                Assert.Contains(sources, s => (string)s["Id"] == Priority);
                var response = Designer(host, "GetAdhocEntityAttribs", ("guid", entity));
                if (names == null) Assert.Empty(response["result"]["parameters"]);
                else Assert.Equal(names, string.Join(",", JArray.Parse(Param(response, "attributes")).Select(a => (string)a["Name"])));
            }
        }

        // R40, LoadForm with no saved form: an empty form named after the process (summary form),
        // after the task (load by parent), or unnamed (a form id that does not exist).
        [Theory]
        [InlineData(null, null, true, "Travel request")]
        [InlineData(ApproveTrip, "true", false, "Approve trip")]
        [InlineData("0f0f0f0f-0000-4000-8000-00000000abcd", null, false, "")]
        public void LoadFormWithoutSavedFormGivesAnEmptyNamedForm(string id, string loadByParent, bool summary, string displayName)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var parameters = new[] { ("id", id) }.ToList();
                if (loadByParent != null) parameters.Add(("loadByParent", loadByParent));
                if (summary) parameters.AddRange(new[] { ("adhocProcessId", TravelRequest), ("isAdhocSummaryForm", "true") });
                var form = Param(Designer(host, "LoadForm", parameters.ToArray()), "form");
                Assert.Equal("{\"adhocform\":{\"displayname\":\"" + displayName + "\"}}", form);
            }
        }

        // R40, the actions' own checks: a request they can't run is a 500 with their message, and an
        // action type that the factory map does not bind is refused.
        [Theory]
        [InlineData("LoadForm", "", "id is empty")]
        [InlineData("SaveForm", "isAdhocSummaryForm=true", "form json is empty")]
        [InlineData("SaveForm", "isAdhocSummaryForm=false;adhocTaskId=" + ApproveTrip + ";json={}", "does not belong to the process")]
        [InlineData("XpathNavigatorFirstLoad", "", null)]
        [InlineData("99", "", null)]
        public void DesignerRefusesRequestsItCannotRun(string action, string parameters, string message)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var fields = parameters.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => (p.Split('=')[0], p.Split('=')[1])).ToList();
                if (action == "SaveForm")
                {
                    fields.Insert(0, ("adhocProcessId", DraftProcess(host).Process));
                }
                var body = Request(action, fields.ToArray());
                if (action == "99") body["ActionType"] = 99;
                var response = host.PostJson("api/forms-designer/resources", body);
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                if (message != null) Assert.Contains(message, (string)Host.Json(response)["message"]);
            }
        }

        // R40, multiresources: the requests run in order and each response carries its request's tag.
        [Fact]
        public void MultiresourcesAnswersEachRequestWithItsTag()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var tags = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
                var actions = new[] { "GetLayoutDefinitions", "GetAvailableLanguages", "GetLayoutDefinitions" };
                var body = new JArray(actions.Select((a, i) => new JObject { ["request"] = new JObject { ["ActionType"] = a, ["Tag"] = tags[i] } }));
                var responses = (JArray)Host.Json(host.PostJson("api/forms-designer/multiresources", body));
                Assert.Equal(actions, responses.Select(r => (string)r["response"]["actionType"]));
                Assert.Equal(tags, responses.Select(r => (Guid)r["response"]["tag"]));
            }
        }

        // R40: the designer's routes need a session and the ControlsDesigner page.
        [Theory]
        [InlineData("api/forms-designer/resources", "{\"ActionType\":\"GetLayoutDefinitions\"}")]
        [InlineData("api/forms-designer/multiresources", "[]")]
        public void DesignerNeedsTheControlsDesignerPage(string path, string body)
        {
            using (var anonymous = new Host())
            using (var seller = new Host())
            {
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.Post(path, new StringContent(body, Encoding.UTF8, "application/json")).StatusCode);
                seller.SignIn("jdoe", "secret");
                var response = seller.Post(path, new StringContent(body, Encoding.UTF8, "application/json"));
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                Assert.Contains("ControlsDesigner", (string)Host.Json(response)["message"]);
            }
        }

        // R41: the render test form lists every render definition; the designer's control
        // definitions keep those of the types a live process form can hold, its layouts those of type
        // layout; its languages are the enabled ones (rest/Multilanguage/EnabledLanguages).
        [Fact]
        public void RenderTestAndDesignerDefinitionsComeFromTheRenderDefinitions()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var elements = host.GetJson("rest/RenderDefinitions/GetRenderTestDefinition")["form"]["elements"];
                var types = elements.Select(e => (string)e["type"]).ToList();
                Assert.Equal(Enumerable.Range(1, types.Count).Select(i => "control" + i), elements.Select(e => (string)e["id"]));

                var live = new[] { "adhoc", "adhoccolumn", "layout", "adhoccontainer", "container" };
                var definitions = JObject.Parse(Param(Designer(host, "GetControlDefinitions"), "definitions"))["definitions"];
                Assert.Equal(types.Where(live.Contains), definitions.Select(d => (string)d["type"]));
                Assert.Contains(types, t => !live.Contains(t));

                var layouts = JArray.Parse(Param(Designer(host, "GetLayoutDefinitions"), "layouts"));
                Assert.Equal(types.Where(t => t == "layout"), layouts.Select(l => (string)l["type"]));

                var enabled = host.GetJson("rest/Multilanguage/EnabledLanguages")["result"];
                var languages = Designer(host, "GetAvailableLanguages")["result"]["parameters"];
                Assert.Equal(enabled.Select(l => (string)l["code"]), languages.Select(p => (string)p["key"]));
                foreach (var language in languages)
                {
                    var value = JObject.Parse((string)language["value"]);
                    Assert.Equal((string)language["key"], (string)value["key"]);
                    Assert.Equal((string)enabled.Single(l => (string)l["code"] == (string)language["key"])["displayName"], (string)value["displayname"]);
                    Assert.Equal("False", (string)value["IsRightToLeft"]);
                }
            }
        }

        // R40, XpathNavigatorFirstLoad: the "Attributes" root holds the process's properties, styled by
        // type (a combo related to a regular entity takes that entity's style); the "Adhoc Entities"
        // root lists the ad hoc entities, an AdHocMaster one as a draggable combo.
        [Fact]
        public void XpathNavigatorFirstLoadListsPropertiesAndAdhocEntities()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var root = JObject.Parse(Param(Designer(host, "XpathNavigatorFirstLoad", ("adhocProcessId", TravelRequest)), "root"));
                var roots = (JArray)root["nodes"];
                Assert.Equal(new[] { "Attributes", "Adhoc Entities" }, roots.Select(n => (string)n["displayName"]));

                var properties = roots[0]["nodes"].ToDictionary(n => (string)n["xpath"]);
                Assert.Equal(new[] { "Destination", "Cost", "Approver" }, properties.Keys);
                Assert.Equal("ui-prirenor-type-attribute-string", (string)properties["Destination"]["style"]);
                Assert.Equal("ui-prirenor-type-attribute-currency", (string)properties["Cost"]["style"]);
                var approver = properties["Approver"];
                Assert.Equal("adhoccombo", (string)approver["renderType"]);
                Assert.Equal("prirenor", (string)approver["entityContext"]);
                Assert.Equal("ui-prirenor-type-entity-stakeholder", (string)approver["style"]);

                var priority = roots[1]["nodes"].Single(n => (string)n["guidRelatedEntity"] == Priority);
                Assert.Equal("Priority", (string)priority["xpath"]);
                Assert.Equal("adhoccombo", (string)priority["renderType"]);
                Assert.Equal("true", (string)priority["isDragabble"]);
                Assert.Equal("ui-prirenor-type-entity-parametric", (string)priority["style"]);
                Assert.Equal("adhoc", (string)priority["entityContext"]);
            }
        }

        // R40, XpathNavigatorExpandLoad of a regular entity: children's paths extend the given xpath,
        // under the given scope; when the entity is itself the scope, or no xpath is given, the paths
        // start at the entity and the entity is the scope.
        [Theory]
        [InlineData(null, "Order", "Order.", "00000000-0000-0000-0000-000000000000")]
        [InlineData(PurchaseOrder, "Order", "", PurchaseOrder)]
        [InlineData(null, "", "", PurchaseOrder)]
        public void XpathNavigatorExpandsAnEntityUnderItsScope(string contextScope, string xpath, string prefix, string scope)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var response = Designer(host, "XpathNavigatorExpandLoad", ("guid", PurchaseOrder), ("entityContext", "prirenor"),
                    ("contextScope", contextScope), ("xpath", xpath), ("isScopeAttribute", "false"));
                var nodes = JObject.Parse(Param(response, "children"))["nodes"];
                Assert.Equal(new[] { "Amount", "Customer", "OrderNumber" }.Select(n => prefix + n), nodes.Select(n => (string)n["xpath"]));
                Assert.All(nodes, n => Assert.Equal(scope, (string)n["contextScope"]));
                Assert.All(nodes, n => Assert.Equal("prirenor", (string)n["entityContext"]));
                Assert.Equal("ui-prirenor-type-attribute-number", (string)nodes.Single(n => ((string)n["xpath"]).EndsWith("Amount"))["style"]);
            }
        }

        // R40, XpathNavigatorExpandLoad of an ad hoc entity: its attributes, qualified with the
        // entity's name, with their sizes; not draggable, as the entity is not a Master one.
        [Fact]
        public void XpathNavigatorExpandsAnAdhocEntity()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var response = Designer(host, "XpathNavigatorExpandLoad", ("guid", Priority), ("entityContext", "adhoc"));
                var nodes = JObject.Parse(Param(response, "children"))["nodes"];
                Assert.Equal(new[] { "Priority.Code", "Priority.Name" }, nodes.Select(n => (string)n["xpath"]));
                Assert.Equal(new[] { 10, 100 }, nodes.Select(n => (int)n["maxLength"]));
                Assert.All(nodes, n => Assert.Equal("adhoctext", (string)n["renderType"]));
                Assert.All(nodes, n => Assert.Equal("false", (string)n["isDragabble"]));
            }
        }

        // R40, XpathNavigatorExpandLoad's own branches: no guid is an unsuccessful answer with no
        // children; an ad hoc grid without xpathAdhoc has no children; a regular entity without the
        // contextScope key can't be expanded.
        [Theory]
        [InlineData(false, "adhocgrid", "false", null)]
        [InlineData(true, "adhocgrid", "true", "[]")]
        [InlineData(true, "prirenor", null, null)]
        public void XpathNavigatorExpandLoadEdgeCases(bool withGuid, string entityContext, string success, string children)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var parameters = withGuid ? new[] { ("guid", PurchaseOrder), ("entityContext", entityContext) } : new[] { ("entityContext", entityContext) };
                var response = host.PostJson("api/forms-designer/resources", Request("XpathNavigatorExpandLoad", parameters));
                if (success == null)
                {
                    Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                    return;
                }
                var body = (JObject)Host.Json(response);
                Assert.Equal(success, ((bool)body["result"]["success"]).ToString().ToLower());
                if (children == null) Assert.Empty(body["result"]["parameters"]);
                else Assert.Equal(children, Param(body, "children"));
            }
        }

        /// <summary>A theme with a unique name and the logo, as the theme designer posts it.</summary>
        private static JObject NewTheme(string displayName) => new JObject
        {
            ["Id"] = Guid.NewGuid(),
            ["Name"] = "T" + Guid.NewGuid().ToString("N"),
            ["DisplayName"] = displayName,
            ["Logo"] = Logo,
            ["primaryColor"] = "#336699"
        };

        private static JObject Listed(Host host, JObject theme) =>
            (JObject)host.GetJson("rest/Theme").SingleOrDefault(t => (string)t["id"] == (string)theme["Id"]);

        // R77: a theme created through rest/Theme is listed unpublished with its logo; PUT
        // rest/Theme/{id} changes it; DELETE removes it.
        [Fact]
        public void ThemeIsCreatedUpdatedAndDeleted()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var theme = NewTheme("Ocean");
                var created = host.Post("rest/Theme", Form(("json", theme.ToString())));
                Assert.Equal("saveTheme", (string)Host.Json(created)["item1"]);
                var listed = Listed(host, theme);
                Assert.Equal("Ocean", (string)listed["displayName"]);
                Assert.False((bool)listed["published"]);
                Assert.Equal(Logo, (string)listed["logo"]);

                theme["DisplayName"] = "Deep ocean";
                var updated = Send(host, HttpMethod.Put, "rest/Theme/" + theme["Id"], Form(("json", theme.ToString())));
                Assert.Equal("updateTheme", (string)Host.Json(updated)["item1"]);
                Assert.Equal("Deep ocean", (string)Listed(host, theme)["displayName"]);

                Assert.Equal("deleteTheme", (string)Host.Json(Send(host, HttpMethod.Delete, "rest/Theme/" + theme["Id"]))["item1"]);
                Assert.Null(Listed(host, theme));
            }
        }

        // R78 (and R77's publish): the published theme is api/Theme/Current (signed in), with its logo
        // also at api/Theme/Current/Logo for anyone; it is the only published one; with none published
        // both answer an empty object. The seeded Default theme is published again at the end.
        [Fact]
        public void PublishedThemeIsTheCurrentThemeWithItsLogo()
        {
            using (var host = new Host())
            using (var anonymous = new Host())
            {
                host.SignIn();
                var theme = NewTheme("Sunset");
                var defaultTheme = host.GetJson("rest/Theme").Single(t => (string)t["id"] == DefaultTheme);
                try
                {
                    var published = Send(host, HttpMethod.Put, "rest/Theme/Publish/Theme", Form(("json", theme.ToString())));
                    Assert.Equal("PublishTheme", (string)Host.Json(published)["item1"]);

                    var current = host.GetJson("api/Theme/Current");
                    Assert.Equal((string)theme["Id"], (string)current["id"]);
                    Assert.Equal("Sunset", (string)current["displayName"]);
                    Assert.Equal(Logo, (string)current["logo"]);
                    Assert.Equal(Logo, (string)anonymous.GetJson("api/Theme/Current/Logo")["logo"]);
                    Assert.Equal(HttpStatusCode.Unauthorized, anonymous.Get("api/Theme/Current").StatusCode);
                    Assert.Equal(new[] { (string)theme["Id"] }, host.GetJson("rest/Theme").Where(t => (bool)t["published"]).Select(t => (string)t["id"]));

                    Send(host, HttpMethod.Delete, "rest/Theme/" + theme["Id"]);
                    Assert.Empty((JObject)host.GetJson("api/Theme/Current"));
                    Assert.Empty((JObject)anonymous.GetJson("api/Theme/Current/Logo"));
                }
                finally
                {
                    Send(host, HttpMethod.Put, "rest/Theme/Publish/Theme", Form(("json", defaultTheme.ToString())));
                }
                Assert.Equal(DefaultTheme, (string)host.GetJson("api/Theme/Current")["id"]);
                Assert.Empty((JObject)anonymous.GetJson("api/Theme/Current/Logo"));
            }
        }

        // R77, the controller's checks: the json field is required; a theme that does not exist
        // can't be deleted.
        [Theory]
        [InlineData("POST", "rest/Theme", HttpStatusCode.BadRequest)]
        [InlineData("PUT", "rest/Theme/Publish/Theme", HttpStatusCode.BadRequest)]
        [InlineData("DELETE", "rest/Theme/0f0f0f0f-0000-4000-8000-00000000abcd", HttpStatusCode.InternalServerError)]
        public void ThemeRoutesRefuseIncompleteRequests(string method, string path, HttpStatusCode status)
        {
            using (var host = new Host())
            {
                host.SignIn();
                var content = method == "DELETE" ? null : Form(("other", "1"));
                Assert.Equal(status, Send(host, new HttpMethod(method), path, content).StatusCode);
            }
        }

        // R62: the project name set through api/Project/Name reads back; the original is restored.
        [Fact]
        public void ProjectNameIsSetAndReadBack()
        {
            using (var host = new Host())
            {
                host.SignIn();
                var original = (string)host.GetJson("api/Project/Name")["value"];
                var name = "Project" + Guid.NewGuid().ToString("N").Substring(0, 8);
                try
                {
                    Assert.Equal(HttpStatusCode.OK, host.PostForm("api/Project/Name", ("projectName", name)).StatusCode);
                    Assert.Equal(name, (string)host.GetJson("api/Project/Name")["value"]);
                }
                finally
                {
                    host.PostForm("api/Project/Name", ("projectName", original));
                }
                Assert.Equal(original, (string)host.GetJson("api/Project/Name")["value"]);
            }
        }

        // R62, the controller's branches: a name that can't be set is a 400; a user without the
        // IntegrationWebToolAdminPage page is refused before anything is read or changed.
        [Theory]
        [InlineData("admin", "admin123", "projectName=", HttpStatusCode.BadRequest)]
        [InlineData("admin", "admin123", "name=Other", HttpStatusCode.BadRequest)]
        [InlineData("jdoe", "secret", "projectName=Hijacked", HttpStatusCode.Forbidden)]
        [InlineData("jdoe", "secret", null, HttpStatusCode.Forbidden)]
        public void ProjectNameChecks(string user, string password, string form, HttpStatusCode status)
        {
            using (var host = new Host())
            using (var admin = new Host())
            {
                admin.SignIn();
                var before = (string)admin.GetJson("api/Project/Name")["value"];
                host.SignIn(user, password);
                var response = form == null
                    ? host.Get("api/Project/Name")
                    : host.Post("api/Project/Name", new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded"));
                Assert.Equal(status, response.StatusCode);
                Assert.Equal(before, (string)admin.GetJson("api/Project/Name")["value"]);
            }
        }
    }
}
