using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>What the list and portal pages' tests read (beside WebPage): field tables, case columns, the seed users.</summary>
    internal static class PageHtml
    {
        /// <summary>A two-column (field, value) table as a dictionary (the first of a repeated field).</summary>
        public static Dictionary<string, string> Fields(string html, string tableId) =>
            WebPage.Rows(html, tableId).GroupBy(r => r[0]).ToDictionary(g => g.Key, g => g.First()[1]);

        /// <summary>A column of the table (the case numbers of a case list).</summary>
        public static string[] Column(string html, string tableId, int index = 0) =>
            WebPage.Rows(html, tableId).Select(r => r[index]).ToArray();

        /// <summary>The case list holds the one case and not the other (other tests may start cases of their own).</summary>
        public static void Lists(string[] cases, string listed, string notListed)
        {
            Assert.Contains(listed, cases);
            Assert.DoesNotContain(notListed, cases);
        }

        public static Host Admin() => new Host().BasicAuth("admin", "admin123");

        public static Host Jdoe() => new Host().BasicAuth("jdoe", "secret");
    }

    /// <summary>
    /// The list, detail, analysis and log pages (App/Ajax, App/Cockpit, App/GraphicAnalysis,
    /// App/JoinSearch, App/ListaDetalle, App/Log, App/Render), signed in with HTTP Basic. The seed holds
    /// cases 101 (PO-1, Acme, pending "Approve order" for admin, created by jdoe) and 102 (PO-2,
    /// Globex, pending "Register order" for jdoe, created by admin).
    /// </summary>
    public class ListPagesTests
    {
        // P62: the gateway runs the numbered action on the query string's parameters, else on the form's.
        [Theory]
        [InlineData("GET")]
        [InlineData("POST")]
        public void AjaxGatewayRunsTheCaseActionOnTheRequestsParameters(string method)
        {
            using (var host = PageHtml.Admin())
            {
                var response = method == "GET"
                    ? host.Get("App/Ajax/AJAXGateway.aspx?action=2&idCase=102")
                    : host.PostForm("App/Ajax/AJAXGateway.aspx", ("action", "2"), ("idCase", "102"));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("no-cache", response.Headers.CacheControl?.ToString() ?? "");
                var json = Host.Json(response);
                Assert.Equal("102", (string)json["radNumber"]);
                Assert.Equal("Globex", (string)json["values"]["Customer"]);
            }
        }

        // P62: a query string hides the form entirely; repeated keys are joined with ","; a JSON action
        // that throws fails, as does a request without an action.
        [Fact]
        public void AjaxGatewayDispatchRules()
        {
            using (var host = PageHtml.Admin())
            {
                var queryWins = host.PostForm("App/Ajax/AJAXGateway.aspx?action=5&key=welcome", ("action", "2"), ("idCase", "101"));
                Assert.Equal("Welcome", Host.Text(queryWins));

                Assert.Equal(HttpStatusCode.InternalServerError, host.Get("App/Ajax/AJAXGateway.aspx?action=2&idCase=101&idCase=102").StatusCode);
                Assert.Equal(HttpStatusCode.InternalServerError, host.Get("App/Ajax/AJAXGateway.aspx?action=2&idCase=99999").StatusCode);

                Assert.Equal(HttpStatusCode.InternalServerError, host.Get("App/Ajax/AJAXGateway.aspx?idCase=101").StatusCode);
            }
        }

        // P63: the dimension editor lists the dimensions and renames one on a POST.
        [Fact]
        public void DimensionEditRenamesTheDimension()
        {
            using (var host = PageHtml.Admin())
            {
                Assert.Contains(WebPage.Rows(WebPage.Open(host, "App/Cockpit/DimensionEdit.aspx"), "dimensions"),
                    r => r[1] == "Customer" && r[3] == "PurchaseOrder.Customer");
                var name = WebPage.Unique("Client");
                var renamed = Host.Text(host.PostBack("App/Cockpit/DimensionEdit.aspx?idDimension=1", new[] { ("displayName", name) }));
                Assert.Equal(name, PageHtml.Fields(renamed, "dimension")["displayName"]);
                host.PostBack("App/Cockpit/DimensionEdit.aspx?idDimension=1", new[] { ("displayName", "Customer") });
                WebPage.Open(host, "App/Cockpit/DimensionEdit.aspx?idDimension=99", HttpStatusCode.NotFound);
            }
        }

        // P64: the graph page of ?CaseId: the case's workflow and the query service's URL on this host.
        [Fact]
        public void GraphicQueryShowsTheCasesWorkflowAndServiceUrl()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/Cockpit/GraphicQuery.aspx?CaseId=102");
                Assert.Contains("data-case=\"102\"", html);
                Assert.Contains("data-workflow=\"1\"", html);
                Assert.Contains("data-service=\"http://" + Host.BaseAddress.Host + ":" + Host.BaseAddress.Port + "/webservices/WFEQuery.asmx\"", html);
            }
        }

        // P65: the graph frame's buttons.
        [Fact]
        public void GraphicQueryFrameShowsItsButtons()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/Cockpit/graphicqueryframe.aspx");
                foreach (var id in new[] { "zoomin", "zoomout", "trail", "currentstate", "bimeasures", "close" })
                {
                    Assert.Contains("id=\"" + id + "\"", html);
                }
            }
        }

        // P66: the dimension filter hands on ?h_Dimension without the characters that could break out of it.
        [Fact]
        public void DimensionFilterSanitizesTheDimension()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/GraphicAnalysis/DimensionFilter.aspx?h_Dimension=" + Uri.EscapeDataString("Cust\"><script>alert(1)</script>"));
                Assert.Contains("value=\"Cust", html);
                Assert.DoesNotContain("<script>alert", html);
                Assert.Contains("Custscriptalert1/script", html);
            }
        }

        // P67, P79: the analysis counts the cases by the dimension, of the cases the filter keeps.
        [Theory]
        [InlineData("App/GraphicAnalysis/GraphicAnalysisWizard.aspx")]
        [InlineData("App/ListaDetalle/GraphicAnalysis.aspx")]
        public void GraphicAnalysisCountsTheCasesByDimension(string page)
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, page + "?h_Dimension=Customer&filter=" + Uri.EscapeDataString("RadNumber = 101|102"));
                var rows = WebPage.Rows(html, "analysis");
                Assert.Equal(new[] { "Acme|1", "Globex|1" }, rows.Select(r => r[0] + "|" + r[1]).ToArray());
                Assert.Contains("\"label\":\"Acme\",\"value\":1", html);
            }
        }

        // P66, P67, P85: the analysis designer pages are refused to a user without the designer's authorization.
        [Theory]
        [InlineData("App/GraphicAnalysis/DimensionFilter.aspx?h_Dimension=Customer")]
        [InlineData("App/GraphicAnalysis/GraphicAnalysisWizard.aspx")]
        [InlineData("App/ListaDetalle/ShowDateRanges.aspx?start=1-1-2026&end=3-1-2026")]
        [InlineData("App/Cockpit/DimensionEdit.aspx")]
        public void AnalysisDesignerPagesRefuseAUserWithoutTheAuthorization(string page)
        {
            using (var host = PageHtml.Jdoe())
            {
                Assert.Equal(HttpStatusCode.Forbidden, host.Get(page).StatusCode);
            }
        }

        // P75, P100: plain pages (no site base) open without a session and write nothing of their own.
        [Theory]
        [InlineData("App/JoinSearch/Empty.aspx")]
        [InlineData("App/Render/RenderResponse.aspx")]
        public void PlainPagesOpenWithoutASession(string page)
        {
            using (var host = new Host())
            {
                var html = WebPage.Open(host, page);
                Assert.Equal("", Regex.Replace(Regex.Match(html, "<body>(.*)</body>", RegexOptions.Singleline).Groups[1].Value, "\\s", ""));
            }
        }

        // P76: the error of the asynchronous execution of the activity, with its retries.
        [Fact]
        public void AsynchWorkitemErrorShowsTheExecutionsError()
        {
            using (var host = PageHtml.Admin())
            {
                Assert.Contains("Timeout calling the ERP service (retries: 2)", WebPage.Open(host, "App/ListaDetalle/AsynchWorkitemError.aspx?idWorkItem=1002"));
                WebPage.Open(host, "App/ListaDetalle/AsynchWorkitemError.aspx?idWorkItem=1003", HttpStatusCode.NotFound);
            }
        }

        // P77, P81, P83: the form of ?idCase: its data, entity values and activities; an unknown case is 404.
        [Theory]
        [InlineData("App/ListaDetalle/Detalle.aspx", "Case 101")]
        [InlineData("App/ListaDetalle/ListaItems.aspx", "Case 101")]
        [InlineData("App/ListaDetalle/PrintVersion.aspx", "Printable version of case 101")]
        public void CaseFormShowsTheCase(string page, string heading)
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, page + "?idCase=101");
                Assert.Contains("<h2>" + heading + "</h2>", html);
                var fields = PageHtml.Fields(html, "caseFields");
                Assert.Equal("PO-1", fields["OrderNumber"]);
                Assert.Equal("Acme", fields["Customer"]);
                Assert.Equal("John Doe", fields["Creator"]);
                Assert.Equal("Approve order (Ada Admin)", fields["Pending"]);
                Assert.Equal(new[] { "1001", "1002" }, PageHtml.Column(html, "caseActivities"));
                WebPage.Open(host, page + "?idCase=99999", HttpStatusCode.NotFound);
            }
        }

        // P83: with ?bEntity=1 the printable form is the entity's row.
        [Fact]
        public void PrintVersionPrintsTheEntityRow()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/ListaDetalle/PrintVersion.aspx?bEntity=1&idEntity=PurchaseOrder&surrogateKey=2");
                Assert.Equal("PO-2", PageHtml.Fields(html, "entityFields")["OrderNumber"]);
                Assert.Contains("window.print", html);
                WebPage.Open(host, "App/ListaDetalle/PrintVersion.aspx?bEntity=1&idEntity=PurchaseOrder&surrogateKey=99", HttpStatusCode.NotFound);
            }
        }

        // P78: the entities with their row counts; with ?idEntity and ?surrogateKey, that row.
        [Fact]
        public void EntityListaItemsListsEntitiesAndRows()
        {
            using (var host = PageHtml.Admin())
            {
                var count = WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/EntityListaItems.aspx?idEntity=PurchaseOrder"), "entityRows").Count;
                Assert.Contains(WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/EntityListaItems.aspx"), "entities"), r => r[1] == "PurchaseOrder" && r[3] == count.ToString());
                var row = WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/EntityListaItems.aspx?idEntity=PurchaseOrder&surrogateKey=2"), "entityRows").Single();
                Assert.Contains("Globex", row);
                WebPage.Open(host, "App/ListaDetalle/EntityListaItems.aspx?idEntity=NoSuchEntity", HttpStatusCode.NotFound);
            }
        }

        // P80: the invalid-session page opens without a session and says so.
        [Fact]
        public void InvalidSessionErrorOpensSignedOut()
        {
            using (var host = new Host())
            {
                Assert.Contains("Your session is not valid; sign in again.", WebPage.Open(host, "App/ListaDetalle/InvalidSessionError.aspx"));
            }
        }

        // P81: the inbox lists the cases the user takes part in.
        [Fact]
        public void ListaItemsListsTheUsersCases()
        {
            using (var host = PageHtml.Admin())
            {
                var cases = WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/ListaItems.aspx"), "cases");
                Assert.Contains(cases, r => r[0] == "101" && r[2] == "Approve order" && r[3] == "Ada Admin");
                Assert.Contains(cases, r => r[0] == "102" && r[2] == "Register order" && r[3] == "John Doe");
            }
        }

        // P82: the users and groups a query can be shared with, narrowed by ?filter.
        [Fact]
        public void PersonalizeColumnsListsUsersAndGroupsByFilter()
        {
            using (var host = PageHtml.Admin())
            {
                Assert.Contains(WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/PersonalizeColumns.aspx"), "usersAndGroups"), r => r[0] == "Group" && r[2] == "Sales");
                var rows = WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/PersonalizeColumns.aspx?filter=doe"), "usersAndGroups");
                Assert.Contains(rows, r => string.Join("|", r) == "User|2|John Doe");
                Assert.All(rows, r => Assert.Contains("doe", r[2], StringComparison.OrdinalIgnoreCase));
            }
        }

        // P84: the query form lists every case that meets the request's values.
        [Fact]
        public void QueryListsTheCasesThatMeetTheValues()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/ListaDetalle/Query.aspx?creator=jdoe&filter=" + Uri.EscapeDataString("Customer = Acme"));
                Assert.Contains("CREATORLOGINNAME = jdoe AND Customer = Acme", html);
                PageHtml.Lists(PageHtml.Column(html, "queryResults"), "101", "102");
                Assert.Empty(WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/Query.aspx?creator=jdoe&radNumber=102"), "queryResults"));
            }
        }

        // P85: the months between ?start and ?end under their year (the end month only when the end is
        // past its first day), the one named by ?selected marked.
        [Fact]
        public void ShowDateRangesBuildsTheMonthsTree()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/ListaDetalle/ShowDateRanges.aspx?start=11-20-2025&end=2-1-2026&selected=2025_Q4_M12");
                var nodes = Regex.Matches(html, "<li data-node=\"([^\"]*)\"( class=\"selected\")?").Cast<Match>().ToList();
                Assert.Equal(new[] { "", "2025", "2025_Q4_M11", "2025_Q4_M12", "2026", "2026_Q1_M1" }, nodes.Select(n => n.Groups[1].Value).ToArray());
                Assert.Equal(new[] { "2025_Q4_M12" }, nodes.Where(n => n.Groups[2].Success).Select(n => n.Groups[1].Value).ToArray());
                Assert.Contains("Year 2025", html);
                Assert.Contains("javascript:void(0);", html);
            }
        }

        // P85: an empty ?selected marks "All dates"; without ?selected no node is marked.
        [Theory]
        [InlineData("&selected=", "")]
        [InlineData("", null)]
        public void ShowDateRangesMarksAllOnlyForAnEmptySelection(string selected, string marked)
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/ListaDetalle/ShowDateRanges.aspx?start=1-15-2026&end=3-2-2026" + selected);
                var nodes = Regex.Matches(html, "<li data-node=\"([^\"]*)\" class=\"selected\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                Assert.Equal(marked == null ? new string[0] : new[] { marked }, nodes);
                Assert.Contains("data-node=\"2026_Q1_M3\"", html);
            }
        }

        // P88: the waiting page names the process and the case being created.
        [Fact]
        public void WaitingNamesTheProcessAndCase()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/ListaDetalle/Waiting.aspx?idWfClass=1&idCase=102");
                Assert.Contains("<span id=\"lblProcessName\">Purchase order</span>", html);
                Assert.Contains("<span id=\"lblRadNumberName\">102</span>", html);
            }
        }

        // P89, P108: the search lists the cases holding ?text; its category chooser keeps the chosen category.
        [Fact]
        public void SearchFindsTheCasesAndKeepsTheCategory()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/ListaDetalle/search.aspx?text=globex&idApplication=1&idCategory=1");
                PageHtml.Lists(PageHtml.Column(html, "searchResults"), "102", "101");
                Assert.Contains("<option value=\"1\" selected>Sales</option>", html);
                Assert.Contains("<option value=\"1\" data-application=\"1\" selected>Orders</option>", html);
                Assert.Empty(WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/search.aspx?text=globex&idCategory=7"), "searchResults"));
            }
        }

        // P91: the case's data as a script object.
        [Fact]
        public void CdJsDataWritesTheCasesValues()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/ListaDetalle/Forms/CDJSData.aspx?idCase=102");
                var data = JObject.Parse(Regex.Match(html, "var cdJSData = (\\{.*?\\});").Groups[1].Value);
                Assert.Equal(102, (int)data["idCase"]);
                Assert.Equal("PO-2", (string)data["OrderNumber"]);
                WebPage.Open(host, "App/ListaDetalle/Forms/CDJSData.aspx", HttpStatusCode.NotFound);
            }
        }

        // P94: the join search's grid holds the cases whose values hold ?text.
        [Fact]
        public void JoinSearchFillsTheGrid()
        {
            using (var host = PageHtml.Admin())
            {
                PageHtml.Lists(PageHtml.Column(WebPage.Open(host, "App/ListaDetalle/Forms/JoinSearch.aspx?text=PO-1"), "DataGridSearch"), "101", "102");
            }
        }

        // P97: the application's log, narrowed by ?text.
        [Fact]
        public void PrireNorLogFiltersTheEvents()
        {
            using (var host = PageHtml.Admin())
            {
                var rows = WebPage.Rows(WebPage.Open(host, "App/Log/PrireNorLog.aspx?text=SMTP"), "log");
                Assert.Equal("domain\\admin", rows.Single()[1]);
                Assert.Contains("SMTP server did not answer", rows.Single()[3]);
            }
        }

        // P99: the render page opens signed in and writes nothing of its own.
        [Fact]
        public void RenderOpensSignedIn()
        {
            using (var host = PageHtml.Admin())
            {
                Assert.Equal("", WebPage.Open(host, "App/Render/Render.aspx").Trim());
            }
        }

        // The site's pages send a request without a session to the login page, with the way back.
        [Theory]
        [InlineData("App/ListaDetalle/ListaItems.aspx")]
        [InlineData("App/Ajax/AJAXGateway.aspx?action=1")]
        [InlineData("App/Render/Render.aspx")]
        public void SignedOutPagesRedirectToLogin(string page)
        {
            using (var host = new Host())
            {
                var response = host.Get(page);
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                var location = new Uri(Host.BaseAddress, response.Headers.Location);
                Assert.Equal("/App/Inicio/Login.aspx", location.AbsolutePath);
                Assert.Equal("/" + page, System.Web.HttpUtility.ParseQueryString(location.Query)["ReturnUrl"]);
            }
        }
    }
}
