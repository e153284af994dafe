using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The administration pages (App/Admin, its LocalizationResources and BusinessPolicies),
    /// through the started program, signed in as the seed administrator.
    /// </summary>
    public class AdminPagesTests
    {
        private static Host Admin()
        {
            var host = new Host();
            host.SignIn();
            return host;
        }

        // P09-P61: the administration pages are for users who may open the Admin page (the administration
        // base's check; ListaItemsAdmin's through its item check boxes), the policy editor's for business-rule
        // designers (the policy pages' base; BusinessPolicyPrecondition in its own Page_Load): jdoe gets 403,
        // no session the login page.
        [Theory]
        [InlineData("App/Admin/_default.aspx")]
        [InlineData("App/Admin/ListaItemsAdmin.aspx")]
        [InlineData("App/Admin/BusinessPolicies/BusinessPoliciesSelector.aspx")]
        [InlineData("App/Admin/BusinessPolicies/BusinessPolicyPrecondition.aspx?idPolicy=1&idItem=1")]
        public void AdministrationPagesTurnAwayOtherUsers(string page)
        {
            using (var anonymous = new Host())
            using (var jdoe = new Host())
            {
                Assert.StartsWith("/App/Inicio/Login.aspx?ReturnUrl=", WebPage.Location(anonymous.Get(page)));
                jdoe.SignIn("jdoe", "secret");
                var html = WebPage.Open(jdoe, page, HttpStatusCode.Forbidden);
                Assert.StartsWith("The user is not authorized to open this page", html);
            }
        }

        // P09: the administration home's header names the page and the administrator.
        [Fact]
        public void AdminHomeHeaderNamesTheAdministrator()
        {
            using (var host = Admin())
            {
                var html = WebPage.Open(host, "App/Admin/_default.aspx");
                Assert.Contains("<span id=\"SpanHeader\"><div class=\"header\"><span class=\"title\">Administration</span> <span class=\"user\">Ada Admin (domain\\admin)</span></div></span>", html);
            }
        }

        // P10: the document templates are listed; the licence they need is refused.
        [Fact]
        public void DocumentTemplatesAreListedWithTheLicenceState()
        {
            using (var host = Admin())
            {
                var html = WebPage.Open(host, "App/Admin/AdminDocumentTemplates.aspx");
                Assert.Contains(new[] { "OrderSummary", "Pdf", "2026-10-01" }, WebPage.Rows(html, "tblLicense").Select(r => r.ToArray()));
                Assert.Equal("No valid licence is installed.", WebPage.Label(html, "lblLicense"));
                Assert.Matches("name=\"btnBuy\"[^>]*disabled=\"disabled\"", html);
            }
        }

        // P27: the licence page shows the licensing stand-in's refusal, and buying is refused.
        [Fact]
        public void LicencePageShowsTheRefusal()
        {
            using (var host = Admin())
            {
                var html = WebPage.Open(host, "App/Admin/Licenses.aspx");
                Assert.Equal("No valid licence is installed.", WebPage.Label(html, "CLabel2"));
                Assert.Equal(new[] { "False", "0" }, WebPage.Rows(html, "license").Single().Take(2));
                var bought = Host.Text(host.PostBack("App/Admin/Licenses.aspx", new[] { ("btnBuy", "Buy a licence") }));
                Assert.Contains("No licence can be bought or installed here.", bought);
            }
        }

        // P11: the entity definitions, or the one of ?idEntity, with their attributes.
        [Fact]
        public void RecExtendedListsTheEntityDefinitions()
        {
            using (var host = Admin())
            {
                Assert.Equal(3, WebPage.Rows(WebPage.Open(host, "App/Admin/AdminRecExtended.aspx"), "entities").Count);
                var country = WebPage.Rows(WebPage.Open(host, "App/Admin/AdminRecExtended.aspx?idEntity=2"), "entities").Single();
                Assert.Equal(new[] { "2", "Country", "Parameter", "Code:String, Name:String" }, country);
            }
        }

        // P12: the task's alarms are shown; the switch turns their sending off and on.
        [Fact]
        public void AlarmsTaskEditorSwitchesTheTasksAlarms()
        {
            using (var host = Admin())
            {
                const string page = "App/Admin/AlarmsTaskEditor.aspx?idTask=2";
                var before = WebPage.Rows(WebPage.Open(host, page), "alarms").Single(r => r[1] == "1");
                Assert.Equal("Approve order", before[0]);
                var after = WebPage.Rows(Host.Text(host.PostBack(page, new[] { ("action", "toggle") })), "alarms").Single(r => r[1] == "1");
                Assert.NotEqual(before[4], after[4]);
                var back = WebPage.Rows(Host.Text(host.PostBack(page, new[] { ("action", "toggle") })), "alarms").Single(r => r[1] == "1");
                Assert.Equal(before[4], back[4]);
            }
        }

        // P13, P14: the asynchronous work items in error link to their log, which shows the case, the
        // process, the task and the retries; enabling the work items of a task without any says so.
        [Fact]
        public void AsynchronousWorkItemsInErrorAndTheirLog()
        {
            using (var host = Admin())
            {
                var row = WebPage.Rows(WebPage.Open(host, "App/Admin/AsynchDisabledWorkitems.aspx"), "asynch").Single(r => r[1] == "1002");
                Assert.Equal(new[] { "101", "1002", "Purchase order", "Approve order" }, row.Take(4));
                var log = WebPage.Open(host, "App/Admin/AsynchWorkitemLog.aspx?idCase=101&idWorkitem=1002");
                Assert.Equal("Case: 101", WebPage.Label(log, "lblRadNumberName"));
                Assert.Equal("Process: Purchase order", WebPage.Label(log, "lblProcessName"));
                Assert.Equal("Task: Approve order", WebPage.Label(log, "lblTaskName"));
                Assert.Contains(WebPage.Rows(log, "asynchLog"), r => r[2] == "Timeout calling the ERP service");
                var none = Host.Text(host.PostBack("App/Admin/AsynchDisabledWorkitems.aspx?idWfClass=1&idTask=3", new[] { ("action", "enable") }));
                Assert.Contains("No work item was enabled.", none);
            }
        }

        // P15: the authentication log, filtered by user and event type (the seed user member's new
        // entries).
        [Theory]
        [InlineData("Login", 1)]
        [InlineData("LoginFailed", 2)]
        [InlineData("", 3)]
        public void AuthLogQueryFiltersTheLog(string eventType, int count)
        {
            using (var user = new Host())
            using (var host = Admin())
            {
                var page = "App/Admin/AuthLogQuery.aspx?username=member&eventType=" + eventType;
                var before = WebPage.Rows(WebPage.Open(host, page), "authLog").Count;
                WebPage.SignIn(user, "App/Inicio/Login.aspx", "member", "bad1");
                WebPage.SignIn(user, "App/Inicio/Login.aspx", "member", "bad2");
                WebPage.SignIn(user, "App/Inicio/Login.aspx", "member", "Member123");
                var rows = WebPage.Rows(WebPage.Open(host, page), "authLog");
                Assert.Equal(before + count, rows.Count);
                Assert.All(rows, r => Assert.Equal("member", r[2]));
                Assert.All(rows, r => Assert.True(eventType == "" || r[3] == eventType));
            }
        }

        // P16: the case search offers every application with its categories; a single-organization
        // installation gets no organization filter.
        [Fact]
        public void CaseSearchOffersTheApplicationsCategories()
        {
            using (var host = Admin())
            {
                var html = WebPage.Open(host, "App/Admin/CaseSearch.aspx");
                Assert.Contains("<input type=\"hidden\" name=\"idApplications\" value=\"1\">", html);
                Assert.Contains("<option value=\"1\">Sales</option>", html);
                Assert.Contains("<option value=\"1\" data-application=\"1\">Orders</option>", html);
                Assert.DoesNotContain("I_ORGANIZATION", html);
            }
        }

        // P17: showing a role lists its users with their pending work, or only the users.
        [Theory]
        [InlineData(false, 4)]
        [InlineData(true, 2)]
        public void CasesMonitorShowsTheUsersOfTheChosenRole(bool onlyUsers, int columns)
        {
            using (var host = Admin())
            {
                var fields = new[] { ("ddlRole", "2"), ("btnRole", "Show") }.ToList();
                if (onlyUsers)
                {
                    fields.Add(("chkOnlyUserInformation", "on"));
                }
                var html = Host.Text(host.PostBack("App/Admin/CasesMonitor.aspx", fields.ToArray()));
                var grid = WebPage.Rows(html, "dgRole");
                Assert.Equal(new[] { "User", "FullName", "PendingWorkItems", "OpenCases" }.Take(columns), grid[0]);
                var jdoe = grid.Skip(1).Single();
                Assert.Equal(columns, jdoe.Length);
                Assert.Equal(new[] { "domain\\jdoe", "John Doe" }, jdoe.Take(2));
                Assert.Matches("name=\"h_Role\" id=\"h_Role\" type=\"hidden\" value=\"2\"", html);
            }
        }

        // P18: the monitor's detail lists the pending work items of ?idUser.
        [Fact]
        public void CasesMonitorDetailListsTheUsersPendingWork()
        {
            using (var host = Admin())
            {
                var html = WebPage.Open(host, "App/Admin/CasesMonitorDetail.aspx?idUser=1");
                Assert.Contains("<h2>Ada Admin</h2>", html);
                Assert.Contains(WebPage.Rows(html, "workitems"), r => r[0] == "101" && r[2] == "Approve order");
            }
        }

        // P19, P20: the user (the seed user profile) saves their own data, which the read-only form shows.
        [Fact]
        public void CurrentUserSavesTheUsersOwnData()
        {
            var name = WebPage.Unique("Pat ");
            using (var host = new Host())
            {
                host.SignIn("profile", "Profile123");
                Assert.Contains("name=\"fullName\" value=\"Pat ", WebPage.Open(host, "App/Admin/CurrentUser.aspx"));
                var saved = Host.Text(host.PostBack("App/Admin/CurrentUser.aspx", new[]
                {
                    ("isPostBack", "true"), ("fullName", name), ("email", "profile@new.test"), ("culture", "es-CO")
                }));
                Assert.Contains("The user was saved.", saved);
                var form = WebPage.Open(host, "App/Admin/CurrentUserByForm.aspx");
                Assert.Contains("<dt>Login</dt><dd>domain\\profile</dd><dt>Full name</dt><dd>" + name + "</dd><dt>E-mail</dt><dd>profile@new.test</dd><dt>Language</dt><dd>es-CO</dd>", form);
            }
        }

        // P21: the user's picture (the seed user member's): none at first (404), then the one posted.
        [Fact]
        public void CurrentUserImageKeepsThePostedPicture()
        {
            using (var host = new Host())
            {
                host.SignIn("member", "Member123");
                Assert.Equal(HttpStatusCode.NotFound, host.Get("App/Admin/CurrentUserImage.aspx").StatusCode);
                var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
                Assert.Contains("The picture was saved.", Host.Text(host.PostBack("App/Admin/CurrentUserImage.aspx", new (string, string)[0], ("image", "me.png", png))));
                var picture = host.Get("App/Admin/CurrentUserImage.aspx");
                Assert.Equal("image/png", picture.Content.Headers.ContentType.MediaType);
                Assert.Equal(png, picture.Content.ReadAsByteArrayAsync().Result);
            }
        }

        // P22: the default assignation user set on the page (jdoe) is the process's (as the REST side
        // reads it).
        [Fact]
        public void DefaultAssignationUserIsSetForTheProcess()
        {
            using (var host = Admin())
            {
                var html = Host.Text(host.PostForm("App/Admin/DefaultAssignationUser.aspx", ("idUser", "2"), ("idProcess", "1")));
                Assert.Contains("Saved.", html);
                Assert.Equal(new[] { "Purchase order", "domain\\jdoe" }, WebPage.Rows(html, "defaults").Single().Take(2));
                Assert.Equal(2, (int)host.GetJson("rest/Users/Process/1/AssignationUser")["idUser"]);
                Assert.Equal("Default organization", WebPage.Label(html, "ClabelOrganization"));
            }
        }

        // P23: the text posted is shown encrypted (the product's encryption, a new IV each time).
        [Fact]
        public void EncryptShowsThePostedTextEncrypted()
        {
            using (var host = Admin())
            {
                var first = Regex.Match(Host.Text(host.PostForm("App/Admin/Encrypt.aspx", ("text", "pässword 1"))), "<code id=\"encrypted\">([^<]+)</code>").Groups[1].Value;
                var second = Regex.Match(Host.Text(host.PostForm("App/Admin/Encrypt.aspx", ("text", "pässword 1"))), "<code id=\"encrypted\">([^<]+)</code>").Groups[1].Value;
                Assert.NotEqual(first, second);
                Assert.Equal("pässword 1", PrireNor.Commons.Encryption.DecryptString(WebUtility.HtmlDecode(first)));
                Assert.DoesNotContain("id=\"encrypted\"", WebPage.Open(host, "App/Admin/Encrypt.aspx"));
            }
        }

        // P24: the entity page reads idEntity (h_idEntity first) and an integer key: the entity list, an
        // entity's rows, a row's editor; a key that is not a number shows the rows.
        [Theory]
        [InlineData("", "entities", "PurchaseOrder")]
        [InlineData("?idEntity=2", "entityRows", "Colombia")]
        [InlineData("?h_idEntity=2&idEntity=1", "entityRows", "Colombia")]
        [InlineData("?idEntity=2&idSurrogateKey=CO", "entityRows", "Colombia")]
        [InlineData("?idEntity=2&h_idSurrogateKey=1", "editor", "<h3>Country #1</h3>")]
        [InlineData("?idEntity=9", "error", "The entity does not exist.")]
        public void EntityPageShowsWhatItsKeysAskFor(string query, string shows, string text)
        {
            using (var host = Admin())
            {
                var html = WebPage.Open(host, "App/Admin/Entity.aspx" + query);
                var entity = Regex.Match(html, "<span id=\"SpanEntity\">(.*)</span>", RegexOptions.Singleline).Groups[1].Value;
                Assert.Contains(text, entity);
                switch (shows)
                {
                    case "entities":
                    case "entityRows":
                        Assert.NotEmpty(WebPage.Rows(entity, shows));
                        break;
                    case "editor":
                        Assert.Contains("name=\"attr_Name\" value=\"Colombia\"", entity);
                        break;
                }
            }
        }

        // P24: the row editor saves the posted values.
        [Fact]
        public void EntityEditorSavesTheRow()
        {
            var name = WebPage.Unique("Spain ");
            using (var host = Admin())
            {
                const string page = "App/Admin/Entity.aspx?idEntity=2&idSurrogateKey=2";
                try
                {
                    var saved = Host.Text(host.PostBack(page, new[] { ("action", "save"), ("attr_Code", "ES"), ("attr_Name", name) }));
                    Assert.Contains("Saved.", saved);
                    Assert.Contains(WebPage.Rows(WebPage.Open(host, "App/Admin/Entity.aspx?idEntity=2"), "entityRows"), r => r[0] == "2" && r[1] == "ES" && r[2] == name);
                }
                finally
                {
                    host.PostBack(page, new[] { ("action", "save"), ("attr_Code", "ES"), ("attr_Name", "Spain") });
                }
            }
        }

        // P25, P28, P37: the user pages list the users whose login, name or e-mail hold the search.
        [Theory]
        [InlineData("App/Admin/ListUsers.aspx?search=", new[] { "admin", "jdoe", "locked" })]
        [InlineData("App/Admin/GetUser.aspx?search=DOE", new[] { "jdoe" })]
        [InlineData("App/Admin/SearchInTree.aspx?search=ada%20admin", new[] { "admin" })]
        [InlineData("App/Admin/SearchInTree.aspx?text=example.test", new[] { "admin", "jdoe", "locked" })]
        public void UserPagesFindTheUsers(string page, string[] logins)
        {
            using (var host = Admin())
            {
                var found = WebPage.Rows(WebPage.Open(host, page), "users").Select(r => r[2]).ToList();
                Assert.All(logins, l => Assert.Contains(l, found));
                if (logins.Length == 1)
                {
                    Assert.Single(found);
                }
            }
        }

        // P26: the administrator aborts a case with a reason; it is no longer offered for aborting.
        [Fact]
        public void ItemsAdminActionAbortsTheCase()
        {
            using (var host = Admin())
            {
                var caseId = CasesTests.StartCase(host);
                var page = "App/Admin/ItemsAdminAction.aspx?idCase=" + caseId;
                Assert.Contains("<h2>Case " + caseId + " (Open)</h2>", WebPage.Open(host, page));
                var aborted = Host.Text(host.PostBack(page, new[] { ("action", "abort"), ("reason", "duplicate") }));
                Assert.Contains("The case was aborted.", aborted);
                Assert.DoesNotContain("value=\"abort\"", aborted);
                Assert.DoesNotContain("(Open)", aborted);
            }
        }

        // P29: the administrator's case list holds every case (those of jdoe too), of the organization
        // I_ORGANIZATION when one is given.
        [Theory]
        [InlineData("", true)]
        [InlineData("?I_ORGANIZATION=999", false)]
        public void ListaItemsAdminListsEveryCase(string query, bool listed)
        {
            using (var host = Admin())
            {
                var cases = WebPage.Rows(WebPage.Open(host, "App/Admin/ListaItemsAdmin.aspx" + query), "cases").Select(r => r[0]).ToList();
                Assert.Equal(listed, cases.Contains("101"));
                Assert.Equal(listed, cases.Contains("102"));
                Assert.Equal(listed, cases.Count > 0);
            }
        }

        // P30, P32: the entities' and the processes' names to localize.
        [Fact]
        public void MetadataPagesListWhatIsLocalized()
        {
            using (var host = Admin())
            {
                Assert.Contains(new[] { "Country", "Country", "Code" }, WebPage.Rows(WebPage.Open(host, "App/Admin/LocalizationResources/AdminEntityMetadata.aspx"), "entityMetadata"));
                Assert.Contains(new[] { "PurchaseOrder", "Purchase order", "Approve", "Approve order" }, WebPage.Rows(WebPage.Open(host, "App/Admin/LocalizationResources/AdminMetadata.aspx"), "metadata"));
            }
        }

        // P31, P33: a text personalized in a category and language is listed there (only); the languages
        // are listed with their state; the reset drops the personalized texts.
        [Fact]
        public void LocalizationPagesPersonalizeATextAndListTheLanguages()
        {
            var key = WebPage.Unique("pagesKey");
            using (var host = Admin())
            {
                const string page = "App/Admin/LocalizationResources/AdminLocResources.aspx?category=client.workportal&culture=es";
                Assert.Contains(new[] { "welcome", "Bienvenido" }, WebPage.Rows(WebPage.Open(host, page), "texts"));
                var saved = Host.Text(host.PostBack(page, new[] { ("key", key), ("text", "Hola " + key) }));
                Assert.Contains(new[] { key, "Hola " + key }, WebPage.Rows(saved, "texts"));
                Assert.DoesNotContain(WebPage.Rows(WebPage.Open(host, page.Replace("culture=es", "culture=en")), "texts"), r => r[0] == key);
                var languages = WebPage.Rows(WebPage.Open(host, "App/Admin/LocalizationResources/OperationsLoc.aspx"), "languages");
                Assert.Equal(new[] { "en|True|True", "es|True|False", "fr|False|False" }, languages.Select(l => l[0] + "|" + l[2] + "|" + l[3]));
                var reset = Host.Text(host.PostBack("App/Admin/LocalizationResources/OperationsLoc.aspx", new[] { ("action", "reset") }));
                Assert.Contains("The personalized texts were dropped.", reset);
                Assert.DoesNotContain(WebPage.Rows(WebPage.Open(host, page), "texts"), r => r[0] == key);
            }
        }

        // P34, P40: a locked user's request (the seed user requester's) is listed; processing it unlocks
        // the user with a new password, and the request is gone.
        [Fact]
        public void PendingUserRequestIsProcessed()
        {
            const string login = "requester";
            const int id = 7;
            using (var user = new Host())
            using (var host = Admin())
            {
                for (var i = 0; i < 5; i++)
                {
                    WebPage.SignIn(user, "App/Inicio/Login.aspx", login, "wrong");
                }
                Assert.Contains(new[] { "domain\\" + login, "Rita Requester", "Unlock" }, WebPage.Rows(WebPage.Open(host, "App/Admin/UserPendingRequests.aspx"), "requests"));
                var page = "App/Admin/ProcessUserPendingRequest.aspx?idUser=" + id;
                var request = WebPage.Open(host, page);
                Assert.Equal("User name: " + login, WebPage.Label(request, "lblUsername"));
                Assert.Equal("E-mail: " + login + "@mail.test", WebPage.Label(request, "lblEmail"));
                Assert.Equal("Locked: True", WebPage.Label(request, "lblLocked"));
                var processed = Host.Text(host.PostBack(page, new[] { ("password", "Fresh123"), ("enabled", "on"), ("action", "save") }));
                Assert.Contains("The request was processed.", processed);
                Assert.Equal("Locked: False", WebPage.Label(processed, "lblLocked"));
                Assert.DoesNotContain(WebPage.Rows(WebPage.Open(host, "App/Admin/UserPendingRequests.aspx"), "requests"), r => r[0] == "domain\\" + login);
                Assert.Equal("/_default.aspx", WebPage.Location(WebPage.SignIn(user, "App/Inicio/Login.aspx", login, "Fresh123")));
            }
        }

        // P34: a user that does not exist is told so.
        [Fact]
        public void UnknownUserRequestIsReported()
        {
            using (var host = Admin())
            {
                Assert.Contains("Unknown user", WebPage.Open(host, "App/Admin/ProcessUserPendingRequest.aspx?idUser=999999"));
            }
        }

        // P35, P36: the profile search finds profiles by name and links to their users.
        [Fact]
        public void ProfilePagesFindTheProfilesAndTheirUsers()
        {
            using (var host = Admin())
            {
                var found = WebPage.Open(host, "App/Admin/ProfilesAdminSearch.aspx?name=SELL");
                Assert.Equal(new[] { "Role", "Seller", "Seller" }, WebPage.Rows(found, "profiles").Single());
                var link = WebUtility.HtmlDecode(Regex.Match(found, "href=\"(ProfilesAdminListUser.aspx[^\"]+)\"").Groups[1].Value);
                var users = WebPage.Open(host, "App/Admin/" + link);
                Assert.Equal("Role: Seller", WebPage.Label(users, "CTitle"));
                Assert.Equal(new[] { "domain\\jdoe" }, WebPage.Rows(users, "profileUsers").Select(r => r[0]));
            }
        }

        // P38, P41: the password mail shows its recipient (the seed user member) and hides the password;
        // sending it (from SendPasswordToUser or from the user's page) names the recipient.
        [Theory]
        [InlineData("App/Admin/SendPasswordToUser.aspx", "send")]
        [InlineData("App/Admin/UserSendPwd.aspx", "sendPassword")]
        public void PasswordMailIsSentToTheUser(string page, string action)
        {
            const string login = "member";
            const int id = 4;
            using (var host = Admin())
            {
                var shown = WebPage.Open(host, page + "?idUser=" + id);
                Assert.DoesNotContain("Member123", shown);
                if (page.Contains("SendPasswordToUser"))
                {
                    Assert.Equal("To: " + login + "@mail.test", WebPage.Label(shown, "lblTo"));
                    Assert.Equal("Body: The password of domain\\" + login + " is ********", WebPage.Label(shown, "lblBody"));
                }
                var sent = Host.Text(host.PostBack(page + "?idUser=" + id, new[] { ("idUser", id.ToString()), ("action", action) }));
                Assert.Contains("The mail was sent to " + login + "@mail.test.", sent);
            }
        }

        // P39: the user page shows ?idUser (the seed user edited) and saves its name, e-mail and state.
        [Fact]
        public void UserPageSavesTheUser()
        {
            var name = WebPage.Unique("Ed ");
            using (var host = Admin())
            {
                const string page = "App/Admin/User.aspx?idUser=6";
                Assert.Contains("domain\\edited (id 6)", WebPage.Open(host, page));
                var saved = Host.Text(host.PostBack(page, new[] { ("idUser", "6"), ("fullName", name), ("email", "e@x.test"), ("action", "save") }));
                Assert.Contains("The user was saved.", saved);
                Assert.Contains("name=\"fullName\" value=\"" + name + "\"", WebPage.Open(host, page));
                Assert.Contains(WebPage.Rows(WebPage.Open(host, "App/Admin/ListUsers.aspx?search=edited"), "users"), r => r[3] == name && r[5] == "False");
            }
            using (var user = new Host())
            {
                Assert.Equal("The user is disabled.", WebPage.Label(Host.Text(WebPage.SignIn(user, "App/Inicio/Login.aspx", "edited", "Edited123")), "Label1"));
            }
        }

        // P39, P44: the pages' Page_Load binds the user of ?idUser on the first load only: a postback
        // (without an action) shows no user.
        [Theory]
        [InlineData("App/Admin/User.aspx?idUser=2")]
        [InlineData("App/Admin/WUser.aspx?idUser=2")]
        public void UserPagesBindTheUserOnTheFirstLoadOnly(string page)
        {
            using (var host = Admin())
            {
                Assert.Contains("<p>domain\\jdoe (id 2)</p>", WebPage.Open(host, page));
                var postBack = Host.Text(host.PostBack(page, new (string, string)[0]));
                Assert.Contains("__VIEWSTATE", postBack);
                Assert.DoesNotContain("<p>domain\\jdoe (id 2)</p>", postBack);
            }
        }

        // P42, P43: the users' activity (page and file) counts each user's sign-ins and failures (one
        // more of each for the seed user member).
        [Fact]
        public void UsersActivityCountsSignInsAndFailures()
        {
            using (var user = new Host())
            using (var host = Admin())
            {
                string[] Counts() => WebPage.Rows(WebPage.Open(host, "App/Admin/UsersActivity.aspx"), "activity").Single(r => r[0] == "domain\\member").Skip(4).ToArray();
                var counts = Counts().Select(c => (int.Parse(c) + 1).ToString()).ToArray();
                WebPage.SignIn(user, "App/Inicio/Login.aspx", "member", "nope");
                WebPage.SignIn(user, "App/Inicio/Login.aspx", "member", "Member123");
                Assert.Equal(counts, Counts());
                var file = host.Get("App/Admin/UsersActivityFile.aspx");
                Assert.Equal("text/csv", file.Content.Headers.ContentType.MediaType);
                Assert.Contains("\"domain\\member\";\"Mia Member\";\"True\";\"" + DateTime.Now.ToString("yyyy-MM-dd"), Host.Text(file));
                Assert.Contains("\";\"" + counts[0] + "\";\"" + counts[1] + "\"", Host.Text(file).Split('\n').Single(l => l.Contains("domain\\member")));
            }
        }

        // P44: without a licence the wizard adds no user: the licence error goes to the page's error
        // path and the user directory stays as it was; a login that is taken is refused.
        [Fact]
        public void UserWizardAddsNoUserWithoutALicence()
        {
            var login = WebPage.Unique("wiz");
            using (var host = Admin())
            {
                var refused = host.PostBack("App/Admin/WUser.aspx", new[] { ("login", login), ("domain", "domain"), ("fullName", "Full " + login), ("password", "Wiz12345") });
                Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
                Assert.Contains("No valid licence is installed.", Host.Text(refused));
                Assert.Empty(WebPage.Rows(WebPage.Open(host, "App/Admin/ListUsers.aspx?search=" + login), "users"));
                var taken = Host.Text(host.PostBack("App/Admin/WUser.aspx", new[] { ("login", "JDOE"), ("domain", "domain"), ("password", "x") }));
                Assert.Contains("The login is empty or taken.", taken);
            }
        }

        // P45: the selector lists the policies; for one it shows its items, saves its definition and
        // adds items.
        [Fact]
        public void PolicySelectorUpdatesAndAddsItems()
        {
            var name = WebPage.Unique("Rule");
            using (var host = Admin())
            {
                Assert.Contains(WebPage.Rows(WebPage.Open(host, "App/Admin/BusinessPolicies/BusinessPoliciesSelector.aspx"), "policies"), r => r[0] == "Order approval");
                const string page = "App/Admin/BusinessPolicies/BusinessPoliciesSelector.aspx?idPolicy=1";
                var html = Host.Text(host.PostBack(page, new[] { ("action", "add"), ("type", "DecisionTable"), ("name", name) }));
                Assert.Contains(WebPage.Rows(html, "policyItems"), r => r[0] == "DecisionTable" && r[1] == name);
                Assert.Contains("href=\"BusinessPolicyDecisionTable.aspx?idPolicy=1&amp;idItem=", html);
                Assert.Equal("Definition: Order approval", WebPage.Label(html, "lblEditDefinition"));
                var description = WebPage.Unique("Who approves ");
                var updated = Host.Text(host.PostBack(page, new[] { ("action", "update"), ("displayName", "Order approval"), ("description", description) }));
                Assert.Equal(description, WebPage.Label(updated, "lblEditDefinitionDescription"));
            }
        }

        // P46, P48-P50, P55-P61: each item editor shows the item with its user controls (the if/then
        // container's else block hidden while the item has no else, shown once it has) and saves the
        // posted condition and statements.
        [Theory]
        [InlineData("BusinessPolicyPrecondition.aspx", "Precondition", "ifThenContainer_lblIf")]
        [InlineData("BusinessPolicyRule.aspx", "Rule", "ifThenElements_lblAddCondition")]
        [InlineData("BusinessPolicyRuleTable.aspx", "RuleTable", "ruleTableElements_lblAddRuleCode")]
        [InlineData("BusinessPolicyDecisionTable.aspx", "DecisionTable", "decisionTableElements_lblAddRow")]
        public void PolicyItemEditorsSaveTheItem(string editor, string type, string control)
        {
            var name = WebPage.Unique(type);
            using (var host = Admin())
            {
                var added = Host.Text(host.PostBack("App/Admin/BusinessPolicies/BusinessPoliciesSelector.aspx?idPolicy=1", new[] { ("action", "add"), ("type", type), ("name", name) }));
                var idItem = Regex.Match(added, "idPolicy=1&amp;idItem=(\\d+)\">" + name + "<").Groups[1].Value;
                var page = "App/Admin/BusinessPolicies/" + editor + "?idPolicy=1&idItem=" + idItem;
                var html = WebPage.Open(host, page);
                Assert.Contains("<h3>" + type + ": " + name + "</h3>", html);
                Assert.Contains("id=\"" + control + "\"", html);
                Assert.Contains("id=\"morphEditorControls_lblConstantTrue\"", html);
                Assert.DoesNotContain("<div class=\"else\">", html);
                var saved = Host.Text(host.PostBack(page, new[] { ("condition", "Amount > 5"), ("then", "Approver = admin"), ("else", "Approver = jdoe"), ("action", "save") }));
                Assert.Contains("Saved.", saved);
                Assert.Equal(type != "DecisionTable", saved.Contains("<div class=\"else\">"));
                Assert.Contains(new[] { type, name, "", "Amount > 5", "Approver = admin", "Approver = jdoe" },
                    WebPage.Rows(WebPage.Open(host, "App/Admin/BusinessPolicies/BusinessPolicyDocumentation.aspx?idPolicy=1"), "documentation"));
            }
        }

        // P47: the documentation of a policy, as a page and as a text file; an unknown policy is 404.
        [Fact]
        public void PolicyDocumentationIsShownAndDownloaded()
        {
            using (var host = Admin())
            {
                var rows = WebPage.Rows(WebPage.Open(host, "App/Admin/BusinessPolicies/BusinessPolicyDocumentation.aspx?idPolicy=1"), "documentation");
                Assert.Contains(new[] { "Rule", "Big order", "Big orders go to the administrator", "Amount > 1000", "Approver = admin", "Approver = jdoe" }, rows);
                var file = host.Get("App/Admin/BusinessPolicies/BusinessPolicyDocumentation.aspx?idPolicy=1&download=1");
                Assert.Equal("attachment; filename=OrderApproval.txt", file.Content.Headers.ContentDisposition.ToString());
                Assert.Contains("Rule Big order: if Amount > 1000 then Approver = admin", Host.Text(file));
                WebPage.Open(host, "App/Admin/BusinessPolicies/BusinessPolicyDocumentation.aspx?idPolicy=99", HttpStatusCode.NotFound);
            }
        }

        // P51-P53: the item panels show the item's components and properties and the toolbox (P54, the
        // vocabulary of the policy's process: AdministrationTests' R85).
        [Theory]
        [InlineData("PolicyItemComponents.aspx?idPolicy=1&idItem=1", "components", "condition|Amount > 0")]
        [InlineData("PolicyItemToolbox.aspx", "toolbox", "Assignment|Sets an attribute")]
        public void PolicyItemPanelsShowTheirTables(string page, string table, string row)
        {
            using (var host = Admin())
            {
                Assert.Contains(row, WebPage.Rows(WebPage.Open(host, "App/Admin/BusinessPolicies/" + page), table).Select(r => string.Join("|", r)));
            }
        }

        // P52: the properties panel shows the item's properties.
        [Fact]
        public void PolicyItemPropertiesShowTheItem()
        {
            using (var host = Admin())
            {
                var html = WebPage.Open(host, "App/Admin/BusinessPolicies/PolicyItemProperties.aspx?idPolicy=1&idItem=1");
                Assert.Equal("Name: HasAmount", WebPage.Label(html, "lblName"));
                Assert.Equal("Priority: 1", WebPage.Label(html, "lblPriority"));
                Assert.Equal("Enabled: True", WebPage.Label(html, "lblEnabled"));
                Assert.Contains("There is no such item.", WebPage.Open(host, "App/Admin/BusinessPolicies/PolicyItemProperties.aspx?idPolicy=1&idItem=99"));
            }
        }
    }
}
