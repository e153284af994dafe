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
    /// <summary>Permissions (api/Authorization, rest/Authorization) and the SCIM 2.0 directory.</summary>
    public class AuthorizationTests
    {
        private const string PurchaseOrderProcess = "a1b2c3d4-0001-4e5f-8a9b-0c1d2e3f4a01";

        private static HttpResponseMessage Send(Host host, string method, string path, string bearer, JObject body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), path);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", bearer);
            if (body != null)
            {
                request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/scim+json");
            }
            return host.Client.SendAsync(request).Result;
        }

        // R11: the node tree lists the seeded process; an object's permissions of one kind are replaced
        // and read back, filtered by that kind.
        [Fact]
        public void PermissionsOfProcessAreReplacedAndReadBack()
        {
            using (var host = new Host())
            {
                host.SignIn();
                Assert.Contains(host.GetJson("api/Authorization/Processes"), n => (string)n["id"] == PurchaseOrderProcess);

                var grantee = "role-" + Guid.NewGuid().ToString("N");
                var permissions = new JObject { ["rules"] = new JArray(new JObject
                {
                    ["type"] = "Execute", ["grantees"] = new JArray(new JObject { ["kind"] = "Role", ["name"] = grantee })
                }) };
                var put = host.Client.PutAsync("api/Authorization/Processes/Execute/" + PurchaseOrderProcess,
                    new StringContent(JsonConvert.SerializeObject(permissions.ToString()), Encoding.UTF8, "application/json")).Result;
                Assert.True(put.IsSuccessStatusCode, put.ToString());

                var read = host.GetJson("api/Authorization/Processes/Execute/" + PurchaseOrderProcess);
                Assert.Equal("PurchaseOrder", (string)read["objectName"]);
                Assert.Equal(grantee, (string)read["rules"].Single()["grantees"].Single()["name"]);
                Assert.DoesNotContain(host.GetJson("api/Authorization/Processes/View/" + PurchaseOrderProcess)["rules"], r => (string)r["type"] == "Execute");
            }
        }

        // R12: the menu follows the user's roles (the administrator's Admin pages, not the seller's);
        // case creation is allowed by the process's first task role and refused for an unknown process.
        [Fact]
        public void MenuAndCaseCreationFollowUserRoles()
        {
            using (var admin = new Host())
            using (var seller = new Host())
            {
                admin.SignIn();
                seller.SignIn("jdoe", "secret");
                bool HasAdminMenu(Host h) => h.GetJson("rest/Authorization/MenuAuthorization")["permissions"].Any(p => p["Admin"] != null);
                Assert.True(HasAdminMenu(admin));
                Assert.False(HasAdminMenu(seller));

                Assert.True((bool)seller.GetJson("rest/Authorization/Processes/1/IsCaseCreationAuthorized")["isAuthorized"]);
                var unknown = seller.GetJson("rest/Authorization/Processes/99/IsCaseCreationAuthorized");
                Assert.False((bool)unknown["isAuthorized"]);
                Assert.Equal(99, (int)unknown["idWfClass"]);
            }
        }

        // R71: without a licence SCIM creates no user (the licence error through the controller's error
        // path) and the directory stays as it was; a PATCH deactivates the seed user scimuser (read
        // back), who then cannot sign in; the schemas list the User schema.
        [Fact]
        public void ScimCreatesNoUserAndPatchesUser()
        {
            using (var host = new Host())
            {
                var token = AuthenticationTests.Token(host, "ScopeManagement");
                var login = "scim" + Guid.NewGuid().ToString("N").Substring(0, 8);
                var created = Send(host, "POST", "scim/v2/Users", token, new JObject
                {
                    ["schemas"] = new JArray("urn:ietf:params:scim:schemas:core:2.0:User"), ["userName"] = login, ["password"] = "scim-pass", ["active"] = true
                });
                Assert.Equal(HttpStatusCode.InternalServerError, created.StatusCode);
                Assert.Equal("No valid licence is installed.", (string)Host.Json(created)["message"]);
                var filter = Uri.EscapeDataString("userName eq \"" + login + "\"");
                Assert.Equal(0, (int)Host.Json(Send(host, "GET", "scim/v2/Users?filter=" + filter, token))["totalResults"]);

                const string id = "scimuser";
                var patch = Send(host, "PATCH", "scim/v2/Users/" + id, token, new JObject
                {
                    ["schemas"] = new JArray("urn:ietf:params:scim:api:messages:2.0:PatchOp"),
                    ["Operations"] = new JArray(new JObject { ["op"] = "replace", ["path"] = "active", ["value"] = false })
                });
                Assert.Equal(HttpStatusCode.OK, patch.StatusCode);
                Assert.False((bool)Host.Json(Send(host, "GET", "scim/v2/Users/" + id, token))["active"]);
                using (var other = new Host())
                {
                    Assert.Throws<InvalidOperationException>(() => other.SignIn(id, "Scim12345"));
                }

                var schemas = Host.Json(Send(host, "GET", "scim/v2/Schemas", token));
                Assert.Contains(schemas["Resources"], s => (string)s["id"] == "urn:ietf:params:scim:schemas:core:2.0:User");
            }
        }

        // R71: a schema is read by its URN, whose ':' the request path allows.
        [Fact]
        public void ScimSchemaIsReadByItsUrn()
        {
            using (var host = new Host())
            {
                var token = AuthenticationTests.Token(host, "ScopeManagement");
                var schema = Host.Json(Send(host, "GET", "scim/v2/Schemas/urn:ietf:params:scim:schemas:core:2.0:User", token));
                Assert.Equal("User", (string)schema["name"]);
            }
        }
    }
}
