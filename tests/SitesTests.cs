using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivaTo.Tests
{
    /// <summary>
    /// The sites data (R56, SitesController): stakeholders, collections, processes and searches,
    /// and the XPath-projected data of collections, cases and search results.
    /// </summary>
    public class SitesTests
    {
        private const string OrdersByCustomer = "9f000001-0001-4a1b-8c2d-3e4f5a6b7c01";
        private const string Countries = "c0110003-0001-4a1b-8c2d-3e4f5a6b7c01";

        private static string XPaths(params string[] xpaths) =>
            Uri.EscapeDataString(new JArray(xpaths.Cast<object>().ToArray()).ToString(Newtonsoft.Json.Formatting.None));

        // R56
        [Fact]
        public void StakeholdersAndSearchResultsComeFromTheSeed()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                var stakeholder = host.GetJson("api/sites/stakeholders")["data"].Single(s => (string)s["id"] == CasesTests.EntityGuid);
                Assert.Equal("bz-order", (string)stakeholder["icon"]);

                var rows = host.GetJson("api/sites/searchresults/" + OrdersByCustomer + "/" + XPaths("OrderNumber", "Customer"))["data"];
                Assert.Contains(rows, r => (string)r["OrderNumber"] == "PO-1" && (string)r["Customer"] == "Acme");
                var filtered = host.GetJson("api/sites/searchresults/" + OrdersByCustomer + "/" + XPaths("Customer") + "?filter=glob")["data"];
                Assert.Contains(filtered, r => (string)r["Customer"] == "Globex");
                Assert.DoesNotContain(filtered, r => (string)r["Customer"] == "Acme");

                // The searches of a stakeholder give each search's fields; an unknown stakeholder is refused.
                var search = host.GetJson("api/sites/searches/" + CasesTests.EntityGuid)["data"].Single();
                Assert.Equal(OrdersByCustomer, (string)search["id"]);
                Assert.Equal("number", (string)search["fields"].Single(f => (string)f["name"] == "Amount")["type"]);
                var unknown = host.Get("api/sites/searches/" + Guid.NewGuid());
                Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
                Assert.Contains("does not exist", Host.Text(unknown));
            }
        }

        /// <summary>GetEntityInstance: a row stays when any of its values contains the filter (ignoring case);
        /// no filter keeps every row.</summary>
        [Theory]
        [InlineData("", "CO,ES")]
        [InlineData("?filter=SPA", "ES")]
        [InlineData("?filter=co", "CO")]
        [InlineData("?filter=xyz", "")]
        public void CollectionDataKeepsTheRowsAValueOfWhichHoldsTheFilter(string query, string codes)
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                var rows = host.GetJson("api/sites/collections/" + Countries + "/" + XPaths("Code", "Name") + query)["data"];
                var found = rows.Select(r => (string)r["Code"]).ToList();
                if (query == "")
                {
                    // Other tests add Country rows (odata/data/entities(...)/create): no filter keeps the seed's rows among them.
                    Assert.Equal(new[] { "CO", "ES" }, found.Take(2));
                    return;
                }
                Assert.Equal(codes, string.Join(",", found));
            }
        }

        /// <summary>GetProcesses gives the fields of the entity the application entity relates the process to;
        /// GetCasesData projects the running cases of the process only.</summary>
        [Fact]
        public void ProcessesOfferTheirEntityFieldsAndCasesProjectThem()
        {
            using (var host = new Host())
            {
                host.SignIn("jdoe", "secret");
                var process = host.GetJson("api/sites/processes")["data"].Single(p => (int)p["id"] == 1);
                Assert.Equal("number", (string)process["fields"].Single(f => (string)f["name"] == "Amount")["type"]);

                Assert.Contains(host.GetJson("api/sites/cases/1/" + XPaths("OrderNumber"))["data"], c => (string)c["OrderNumber"] == "PO-1");
                Assert.Empty(host.GetJson("api/sites/cases/99/" + XPaths("OrderNumber"))["data"]);
            }
        }
    }
}
