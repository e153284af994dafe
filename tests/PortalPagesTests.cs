using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The work-portal pages (App/WorkPortal folder configuration and filters, the folder and
    /// query result pages), the saved and favorite searches, the letters (OpenLetter, PrireNor/App/Cartas
    /// EditarCarta) and the end of a delegation. Seed folders: 1 "Big orders" (jdoe's, Amount > 1000),
    /// 2 "Orders to approve" (admin's, Task = Approve).
    /// </summary>
    public class PortalPagesTests
    {
        /// <summary>Creates a folder of the signed-in user through ConfigureCustomFolder; its id.</summary>
        private static int NewFolder(Host host, string name, string filter)
        {
            var html = Host.Text(host.PostBack("App/WorkPortal/ConfigureCustomFolder.aspx?idWfClass=1", new[] { ("name", name), ("filter", filter), ("h_Button", "save") }));
            var fields = PageHtml.Fields(html, "folder");
            Assert.Equal(name, fields["Name"]);
            return int.Parse(fields["Id"]);
        }

        // P104, P86: a saved custom folder is the user's, and its page lists the user's cases that meet its filter.
        [Fact]
        public void ConfigureCustomFolderSavesTheFolder()
        {
            using (var host = PageHtml.Admin())
            {
                var name = WebPage.Unique("Globex orders");
                var id = NewFolder(host, name, "Customer = Globex");
                Assert.Contains(WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/WPFolderDetail.aspx"), "folders"), r => r[0] == id.ToString() && r[1] == name);
                var detail = WebPage.Open(host, "App/ListaDetalle/WPFolderDetail.aspx?h_WPFolder=" + id);
                PageHtml.Lists(PageHtml.Column(detail, "folderCases"), "102", "101");
            }
        }

        // P104: a postback without h_Button = save saves nothing.
        [Fact]
        public void ConfigureCustomFolderSavesOnlyOnSave()
        {
            using (var host = PageHtml.Admin())
            {
                var name = WebPage.Unique("Unsaved");
                var html = Host.Text(host.PostBack("App/WorkPortal/ConfigureCustomFolder.aspx", new[] { ("name", name), ("filter", "Status = Open") }));
                Assert.DoesNotContain(name, html);
                Assert.DoesNotContain(WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/WPFolderDetail.aspx"), "folders"), r => r[1] == name);
            }
        }

        // P86: the seed folder's cases; an unknown folder is 404.
        [Fact]
        public void WPFolderDetailListsTheFoldersCases()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/ListaDetalle/WPFolderDetail.aspx?h_WPFolder=2");
                Assert.Contains("<h2>Orders to approve</h2>", html);
                PageHtml.Lists(PageHtml.Column(html, "folderCases"), "101", "102");
                WebPage.Open(host, "App/ListaDetalle/WPFolderDetail.aspx?h_WPFolder=99999", HttpStatusCode.NotFound);
            }
        }

        // P87: the query folder's cases, with its name and its configuration link.
        [Fact]
        public void WPQueryDetailListsTheFolderWithItsNameAndLink()
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/ListaDetalle/WPQueryDetail.aspx?h_WPFolder=2");
                Assert.Contains("<h1 id=\"folderName\">Orders to approve</h1>", html);
                Assert.Contains("href=\"../WorkPortal/ConfigureFilteredFolder.aspx?iQueryFormId=2\"", html);
                var configuration = WebPage.Open(host, "App/WorkPortal/ConfigureFilteredFolder.aspx?iQueryFormId=2");
                Assert.Equal("Task = Approve", PageHtml.Fields(configuration, "folder")["Filter"]);
                PageHtml.Lists(PageHtml.Column(html, "cases"), "101", "102");
            }
        }

        // P105: a filtered folder is saved with its filter, months and days when they are in range; its
        // cases are those created in that last period (a new case, not the seed's older 102).
        [Fact]
        public void ConfigureFilteredFolderSavesTheFolder()
        {
            using (var host = PageHtml.Admin())
            {
                var caseId = CasesTests.StartCase(host);
                var name = WebPage.Unique("Recent orders");
                var html = Host.Text(host.PostBack("App/WorkPortal/ConfigureFilteredFolder.aspx",
                    new[] { ("name", name), ("filter", "Status = Open"), ("txtMonths", "0"), ("txtDays", "1") }));
                var fields = PageHtml.Fields(html, "folder");
                Assert.Equal(new[] { name, "Status = Open", "0", "1" }, new[] { fields["Name"], fields["Filter"], fields["Months"], fields["Days"] });
                PageHtml.Lists(PageHtml.Column(WebPage.Open(host, "App/ListaDetalle/WPQueryDetail.aspx?h_WPFolder=" + fields["Id"]), "cases"), caseId.ToString(), "102");
            }
        }

        // P105: months (0-120) and days (0-365) out of range are refused and nothing is saved.
        [Theory]
        [InlineData("121", "1")]
        [InlineData("1", "366")]
        public void ConfigureFilteredFolderRefusesOutOfRangeValues(string months, string days)
        {
            using (var host = PageHtml.Admin())
            {
                var name = WebPage.Unique("Out of range");
                var html = Host.Text(host.PostBack("App/WorkPortal/ConfigureFilteredFolder.aspx",
                    new[] { ("name", name), ("filter", "Status = Open"), ("txtMonths", months), ("txtDays", days) }));
                Assert.Contains("The months or days are out of range.", html);
                Assert.DoesNotContain(WebPage.Rows(WebPage.Open(host, "App/ListaDetalle/WPFolderDetail.aspx"), "folders"), r => r[1] == name);
            }
        }

        // P106: the business filter lists the process entity's attributes and puts the values entered
        // in the folder's filter.
        [Fact]
        public void FolderBusinessFilterSavesTheAttributesValues()
        {
            using (var host = PageHtml.Admin())
            {
                var id = NewFolder(host, WebPage.Unique("Business"), "IDWFCLASS = 1");
                var path = "App/WorkPortal/ConfigureFolderBusinessFilter.aspx?iQueryFormId=" + id;
                Assert.Contains("<option value=\"Customer\">Customer</option>", WebPage.Open(host, path));
                var html = Host.Text(host.PostBack(path, new[] { ("Attributes", "Customer"), ("value0", "Acme"), ("save", "Save") }));
                Assert.Equal("IDWFCLASS = 1 AND Customer = Acme", PageHtml.Fields(html, "folder")["Filter"]);
                PageHtml.Lists(PageHtml.Column(WebPage.Open(host, "App/ListaDetalle/WPFolderDetail.aspx?h_WPFolder=" + id), "folderCases"), "101", "102");
            }
        }

        // P106: "Add another value" adds a value box on each postback.
        [Fact]
        public void FolderBusinessFilterAddsValueBoxes()
        {
            using (var host = PageHtml.Admin())
            {
                var html = Host.Text(host.PostBack("App/WorkPortal/ConfigureFolderBusinessFilter.aspx", new[] { ("Attributes", "Customer"), ("value0", "Acme"), ("__EVENTTARGET", "btnAddNewValue") }));
                Assert.Matches("<input (?=[^>]*name=\"value0\")(?=[^>]*value=\"Acme\")", html);
                Assert.Matches("<input [^>]*name=\"value1\"", html);
                Assert.DoesNotMatch("<input [^>]*name=\"value2\"", html);
            }
        }

        // P107: Process and Category are offered only for an application (?idApplication); without one,
        // only the creator and the task state.
        [Theory]
        [InlineData("", "CREATORLOGINNAME,TASKSTATE")]
        [InlineData("?idApplication=1", "IDWFCLASS,IDCATEGORY,CREATORLOGINNAME,TASKSTATE")]
        public void FolderProcessFilterOffersProcessAndCategoryOnlyForAnApplication(string query, string attributes)
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, "App/WorkPortal/ConfigureFolderProcessFilter.aspx" + query);
                var select = Regex.Match(html, "<select name=\"Attributes\".*?</select>", RegexOptions.Singleline).Value;
                Assert.Equal(attributes, string.Join(",", Regex.Matches(select, "value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value)));
            }
        }

        // P107: the creator filter is saved in the folder, replacing an earlier condition on the creator.
        [Fact]
        public void FolderProcessFilterSavesTheCreatorFilter()
        {
            using (var host = PageHtml.Admin())
            {
                var id = NewFolder(host, WebPage.Unique("Process"), "CREATORLOGINNAME = admin");
                var path = "App/WorkPortal/ConfigureFolderProcessFilter.aspx?iQueryFormId=" + id;
                var html = Host.Text(host.PostBack(path, new[] { ("Attributes", "CREATORLOGINNAME"), ("value0", "jdoe"), ("save", "Save") }));
                Assert.Equal("CREATORLOGINNAME = jdoe", PageHtml.Fields(html, "folder")["Filter"]);
                PageHtml.Lists(PageHtml.Column(WebPage.Open(host, "App/ListaDetalle/WPFolderDetail.aspx?h_WPFolder=" + id), "folderCases"), "101", "102");
            }
        }

        // P107: choosing another attribute clears the values entered.
        [Fact]
        public void FolderProcessFilterChangingTheAttributeClearsTheValues()
        {
            using (var host = PageHtml.Admin())
            {
                var html = Host.Text(host.PostBack("App/WorkPortal/ConfigureFolderProcessFilter.aspx",
                    new[] { ("Attributes", "TASKSTATE"), ("value0", "jdoe"), ("__EVENTTARGET", "Attributes") }));
                Assert.Contains("<option selected=\"selected\" value=\"TASKSTATE\">", html);
                Assert.Matches("<input [^>]*name=\"value0\"", html);
                Assert.DoesNotMatch("<input (?=[^>]*name=\"value0\")(?=[^>]*value=)", html);
            }
        }

        // P96, P90, P93: a saved query is listed among the user's favorites, and opening it lists its cases.
        [Theory]
        [InlineData("App/ListaDetalle/Forms/FavoritesSearch.aspx")]
        [InlineData("App/ListaDetalle/Forms/CCaching.aspx")]
        public void SavedQueryIsAFavoriteSearch(string favoritesPage)
        {
            using (var host = PageHtml.Admin())
            {
                var name = WebPage.Unique("Globex query");
                var saved = Host.Text(host.PostForm("App/ListaDetalle/Forms/SaveQuery.aspx", ("name", name), ("idWfClass", "1"), ("Customer", "Globex")));
                var id = Regex.Match(saved, Regex.Escape(name) + " \\((\\d+)\\)").Groups[1].Value;
                Assert.NotEmpty(id);
                Assert.Contains(WebPage.Rows(saved, "savedQueries"), r => r[0] == id && r[2].Contains("Customer = Globex"));

                Assert.Contains(WebPage.Rows(WebPage.Open(host, favoritesPage), "favorites"), r => r[0] == id && r[1] == name);
                PageHtml.Lists(PageHtml.Column(WebPage.Open(host, favoritesPage + "?idQuery=" + id), "favoriteResults"), "102", "101");
            }
        }

        // P82, P93, P96: a saved query is another user's favorite only once its owner shares it
        // (PersonalizeColumns); no one else may share it.
        [Fact]
        public void SavedQueryIsAnotherUsersFavoriteOnlyOnceShared()
        {
            using (var admin = PageHtml.Admin())
            using (var jdoe = PageHtml.Jdoe())
            {
                var name = WebPage.Unique("Shared");
                var saved = Host.Text(admin.PostForm("App/ListaDetalle/Forms/SaveQuery.aspx", ("name", name), ("Status", "Open")));
                var id = Regex.Match(saved, Regex.Escape(name) + " \\((\\d+)\\)").Groups[1].Value;
                Assert.DoesNotContain(name, WebPage.Open(jdoe, "App/ListaDetalle/Forms/FavoritesSearch.aspx"));
                WebPage.Open(jdoe, "App/ListaDetalle/Forms/FavoritesSearch.aspx?idQuery=" + id, HttpStatusCode.NotFound);

                Assert.Equal(HttpStatusCode.NotFound, jdoe.PostForm("App/ListaDetalle/PersonalizeColumns.aspx", ("idQuery", id), ("idUser", "2")).StatusCode);
                var shared = Host.Text(admin.PostForm("App/ListaDetalle/PersonalizeColumns.aspx", ("idQuery", id), ("idUser", "2")));
                Assert.Contains(name + " -&gt; John Doe", shared);

                Assert.Contains(WebPage.Rows(WebPage.Open(jdoe, "App/ListaDetalle/Forms/FavoritesSearch.aspx"), "favorites"), r => r[0] == id && r[1] == name);
            }
        }

        // P95, P113: the letter is the seed document template filled with the case's values.
        [Theory]
        [InlineData("App/ListaDetalle/Forms/OpenLetter.aspx")]
        [InlineData("PrireNor/App/Cartas/EditarCarta.aspx")]
        public void LetterIsFilledWithTheCasesValues(string page)
        {
            using (var host = PageHtml.Admin())
            {
                var html = WebPage.Open(host, page + "?idCase=102&idLetter=OrderSummary");
                var letter = WebUtility.HtmlDecode(Regex.Match(html, "<pre id=\"letter\">(.*?)</pre>", RegexOptions.Singleline).Groups[1].Value);
                Assert.Equal("Order case 102 of Purchase order\nCreated 2026-11-20 15:30 by Ada Admin\nStatus: Open\nOrder PO-2 for Globex: 80", letter.Replace("\r\n", "\n"));
                WebPage.Open(host, page + "?idCase=102&idLetter=NoSuchLetter", HttpStatusCode.NotFound);
                WebPage.Open(host, page + "?idCase=99999", HttpStatusCode.NotFound);
            }
        }

        // P92: the user's delegation ends (as rest/Authorization/UserPreferenceForm shows) and the page
        // goes back to ReturnURL only when it is on this host.
        [Theory]
        [InlineData("/App/ListaDetalle/ListaItems.aspx", "/App/ListaDetalle/ListaItems.aspx")]
        [InlineData("http://evil.example/steal", "/")]
        [InlineData("", "/")]
        public void DisableDelegateGoesBackOnlyToThisHost(string returnUrl, string expectedPath)
        {
            using (var host = PageHtml.Jdoe())
            {
                var delegated = new FormUrlEncodedContent(new Dictionary<string, string> { ["delegateUser"] = "1", ["delegateEnabled"] = "true" });
                Assert.Equal(HttpStatusCode.OK, host.Client.PutAsync("api/Users/UpdateSettings", delegated).Result.StatusCode);
                Assert.True((bool)host.GetJson("rest/Authorization/UserPreferenceForm")["delegateEnabled"]);

                var response = host.Get("App/ListaDetalle/Forms/DisableDelegate.aspx?idUser=2&ReturnURL=" + Uri.EscapeDataString(returnUrl));
                Assert.False((bool)host.GetJson("rest/Authorization/UserPreferenceForm")["delegateEnabled"]);
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                var location = new Uri(Host.BaseAddress, response.Headers.Location);
                Assert.Equal(Host.BaseAddress.Host, location.Host);
                Assert.Equal(expectedPath, location.AbsolutePath);
            }
        }

        // P92: a user may not end another user's delegation.
        [Fact]
        public void DisableDelegateRefusesAnotherUsersDelegation()
        {
            using (var host = PageHtml.Jdoe())
            {
                var response = host.Get("App/ListaDetalle/Forms/DisableDelegate.aspx?idUser=1&ReturnURL=/");
                Assert.False(response.IsSuccessStatusCode);
                Assert.NotEqual(HttpStatusCode.Found, response.StatusCode);
            }
        }
    }
}
