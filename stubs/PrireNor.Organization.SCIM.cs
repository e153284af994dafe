// Stand-in for the missing product library PrireNor.Organization.SCIM: the SCIM 2.0 service provider
// over the user directory (PrireNor.Organization.Users.UserDirectory): users (create, replace,
// patch, soft delete, list with filter/sort/paging, read) and roles, kept in memory; schemas,
// resource types and the service provider configuration. Creating a user asks the licence first and
// throws the licence error (CLicenseException) when it refuses, as it always does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.Defs.Authentication;
using PrireNor.Organization.SCIM.Attributes;
using PrireNor.Organization.SCIM.Model;
using PrireNor.Organization.SCIM.Schema;
using PrireNor.Organization.Users;
using Prirenor.Injection.Attributes;

namespace PrireNor.Organization.SCIM
{
    public partial interface ISCIMv2Service
    {
        Task<UserResourceResponse> CreateUser(UserResource userResource, HttpContext context);

        Task<UserResourceResponse> UpdateFullUserNotAllowDeletedUsers(string idUserOrUsername, UserResource userResource, HttpContext context, bool allowDeletedUsers);

        Task<UserResourceResponse> ModifyPatch(string idUserOrUsername, PatchRequest patchRequest, HttpContext context);

        Task<UserResourceResponse> RemoveUser(string idUserOrUsername, HttpContext context);

        ListUserResourceResponse GetUsers(string filter, string attributes, int startIndex, int? count, string sortBy, string sortOrder, HttpContext context);

        UserResourceResponse GetUserResourceByIdOrUsername(string idUserOrUsername, string attributes, HttpContext context);

        string GetResourceTypesRepresentation(string id, HttpContext context);

        string GetServiceProviderConfig(HttpContext context);

        ResourceSchemaRepresentationResponse GetResourceSchemaRepresentation(string id, HttpContext context);

        ListRoleResourceResponde GetRoles(string filter, int startIndex, int? count, string sortBy, string sortOrder, HttpContext context);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class SCIMv2Service : ISCIMv2Service
    {
        private class ScimExtra
        {
            public string ExternalId;
            public string GivenName;
            public string FamilyName;
            public bool Deleted;
            public DateTime Created = DateTime.UtcNow;
            public DateTime Modified = DateTime.UtcNow;
        }

        private const int MaxResults = 200;
        private static readonly Dictionary<int, ScimExtra> _extra = new Dictionary<int, ScimExtra>();

        private static ScimExtra Extra(int idUser)
        {
            lock (_extra)
            {
                if (!_extra.TryGetValue(idUser, out var extra))
                {
                    extra = new ScimExtra();
                    _extra[idUser] = extra;
                }
                return extra;
            }
        }

        private static string BaseUrl(HttpContext context) => AuthenticationTools.GetFullApplicationUrl(context) + "scim/v2/";

        private static UserResourceResponse Fail(HttpStatusCode status, string scimType, string detail)
        {
            return new UserResourceResponse { StatusCode = status, Error = new SCIMError(status, scimType, detail) };
        }

        /// <summary>The user of a SCIM id (the user's GUID), a numeric id or a user name; deleted users only when allowed.</summary>
        private static UserRecord FindUser(string idUserOrUsername, bool allowDeleted = false)
        {
            if (string.IsNullOrEmpty(idUserOrUsername))
            {
                return null;
            }
            UserRecord user;
            if (Guid.TryParse(idUserOrUsername, out var guid))
            {
                user = UserDirectory.Find(guid);
            }
            else if (int.TryParse(idUserOrUsername, out var id))
            {
                user = UserDirectory.Find(id);
            }
            else
            {
                user = UserDirectory.Find(null, idUserOrUsername);
            }
            if (user != null && !allowDeleted && Extra(user.Id).Deleted)
            {
                return null;
            }
            return user;
        }

        private static UserResource ToResource(UserRecord user, HttpContext context, string attributes = null)
        {
            var extra = Extra(user.Id);
            var given = extra.GivenName;
            var family = extra.FamilyName;
            if (given == null && family == null && !string.IsNullOrEmpty(user.FullName))
            {
                var space = user.FullName.IndexOf(' ');
                given = space > 0 ? user.FullName.Substring(0, space) : user.FullName;
                family = space > 0 ? user.FullName.Substring(space + 1) : null;
            }
            return new UserResource
            {
                Schemas = new List<string> { UserResource.UserSchema },
                Id = user.Guid.ToString(),
                ExternalId = extra.ExternalId,
                UserName = user.Domain + "\\" + user.Login,
                DisplayName = user.FullName,
                Name = new Name { Formatted = user.FullName, GivenName = given, FamilyName = family },
                Active = user.Enabled,
                Emails = string.IsNullOrEmpty(user.Email) ? null : new List<MultiValuedAttribute> { new MultiValuedAttribute { Value = user.Email, Type = "work", Primary = true } },
                Roles = user.Roles.Count == 0 ? null : user.Roles.Select(r => new MultiValuedAttribute { Value = r, Display = r }).ToList(),
                Metadata = new Schema.Metadata
                {
                    ResourceType = "User",
                    Created = extra.Created,
                    LastModified = extra.Modified,
                    Location = BaseUrl(context) + "Users/" + user.Guid
                },
                RequestedAttributes = (attributes ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).ToList()
            };
        }

        private static void SplitUserName(string userName, out string domain, out string login)
        {
            domain = "domain";
            login = (userName ?? "").Trim();
            var slash = login.IndexOf('\\');
            if (slash > 0)
            {
                domain = login.Substring(0, slash);
                login = login.Substring(slash + 1);
            }
        }

        private static string RandomPassword()
        {
            var bytes = new byte[12];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes);
        }

        /// <summary>Copies a resource's values onto a user (only the values the resource has unless replacing).</summary>
        private static void Apply(UserRecord user, UserResource resource, bool replace)
        {
            var extra = Extra(user.Id);
            if (resource.ExternalId != null || replace)
            {
                extra.ExternalId = resource.ExternalId;
            }
            if (resource.Name != null || replace)
            {
                extra.GivenName = resource.Name?.GivenName;
                extra.FamilyName = resource.Name?.FamilyName;
            }
            var fullName = resource.DisplayName ?? resource.Name?.Formatted
                ?? (resource.Name != null ? string.Join(" ", new[] { resource.Name.GivenName, resource.Name.FamilyName }.Where(n => !string.IsNullOrEmpty(n))) : null);
            if (!string.IsNullOrEmpty(fullName))
            {
                user.FullName = fullName;
            }
            if (resource.Active.HasValue)
            {
                user.Enabled = resource.Active.Value;
            }
            else if (replace)
            {
                user.Enabled = true;
            }
            if (resource.Emails != null || replace)
            {
                user.Email = resource.Emails?.OrderByDescending(e => e.Primary == true).Select(e => e.Value).FirstOrDefault();
            }
            if (!string.IsNullOrEmpty(resource.Password))
            {
                user.Password = resource.Password;
            }
            extra.Modified = DateTime.UtcNow;
        }

        public Task<UserResourceResponse> CreateUser(UserResource userResource, HttpContext context)
        {
            if (userResource == null)
            {
                return Task.FromResult(Fail(HttpStatusCode.BadRequest, "invalidSyntax", "The request body is not a SCIM user."));
            }
            if (string.IsNullOrWhiteSpace(userResource.UserName))
            {
                return Task.FromResult(Fail(HttpStatusCode.BadRequest, "invalidValue", "userName is required."));
            }
            SplitUserName(userResource.UserName, out var domain, out var login);
            var existing = UserDirectory.Find(domain, login);
            if (existing != null && !Extra(existing.Id).Deleted)
            {
                return Task.FromResult(Fail(HttpStatusCode.Conflict, "uniqueness", "The user " + domain + "\\" + login + " exists already."));
            }
            Stubs.Users.EnsureLicenceForNewUser();
            UserRecord user;
            if (existing != null)
            {
                // A deleted user of that name comes back.
                user = existing;
                Extra(user.Id).Deleted = false;
            }
            else
            {
                user = UserDirectory.Add(new UserRecord
                {
                    Login = login,
                    Domain = domain,
                    FullName = login,
                    Password = string.IsNullOrEmpty(userResource.Password) ? RandomPassword() : userResource.Password,
                    Enabled = true,
                    Culture = "en-US"
                });
                Extra(user.Id).Created = DateTime.UtcNow;
            }
            UserDirectory.Update(user.Id, u => Apply(u, userResource, false));
            return Task.FromResult(new UserResourceResponse { StatusCode = HttpStatusCode.Created, UserResource = ToResource(user, context) });
        }

        public Task<UserResourceResponse> UpdateFullUserNotAllowDeletedUsers(string idUserOrUsername, UserResource userResource, HttpContext context, bool allowDeletedUsers)
        {
            var user = FindUser(idUserOrUsername, allowDeletedUsers);
            if (user == null)
            {
                return Task.FromResult(Fail(HttpStatusCode.NotFound, null, "The user " + idUserOrUsername + " was not found."));
            }
            if (userResource == null)
            {
                return Task.FromResult(Fail(HttpStatusCode.BadRequest, "invalidSyntax", "The request body is not a SCIM user."));
            }
            if (!string.IsNullOrWhiteSpace(userResource.UserName))
            {
                SplitUserName(userResource.UserName, out var domain, out var login);
                var other = UserDirectory.Find(domain, login);
                if (other != null && other.Id != user.Id)
                {
                    return Task.FromResult(Fail(HttpStatusCode.Conflict, "uniqueness", "The user name " + domain + "\\" + login + " is taken."));
                }
                UserDirectory.Update(user.Id, u => { u.Domain = domain; u.Login = login; });
            }
            UserDirectory.Update(user.Id, u => Apply(u, userResource, true));
            return Task.FromResult(new UserResourceResponse { StatusCode = HttpStatusCode.OK, UserResource = ToResource(user, context) });
        }

        public Task<UserResourceResponse> ModifyPatch(string idUserOrUsername, PatchRequest patchRequest, HttpContext context)
        {
            var user = FindUser(idUserOrUsername);
            if (user == null)
            {
                return Task.FromResult(Fail(HttpStatusCode.NotFound, null, "The user " + idUserOrUsername + " was not found."));
            }
            if (patchRequest?.Operations == null || patchRequest.Operations.Count == 0)
            {
                return Task.FromResult(Fail(HttpStatusCode.BadRequest, "invalidSyntax", "The PATCH request has no Operations."));
            }
            foreach (var operation in patchRequest.Operations)
            {
                var op = (operation.Op ?? "").ToLowerInvariant();
                if (op != "add" && op != "replace" && op != "remove")
                {
                    return Task.FromResult(Fail(HttpStatusCode.BadRequest, "invalidSyntax", "Unknown operation '" + operation.Op + "'."));
                }
                var changes = new JObject();
                if (string.IsNullOrEmpty(operation.Path))
                {
                    if (!(operation.Value is JObject valueObject))
                    {
                        return Task.FromResult(Fail(HttpStatusCode.BadRequest, "invalidValue", "An operation without path needs an object value."));
                    }
                    changes = valueObject;
                }
                else
                {
                    changes[operation.Path] = op == "remove" ? JValue.CreateNull() : operation.Value;
                }
                foreach (var change in changes.Properties())
                {
                    var error = ApplyPath(user, change.Name, change.Value, op == "remove");
                    if (error != null)
                    {
                        return Task.FromResult(error);
                    }
                }
            }
            Extra(user.Id).Modified = DateTime.UtcNow;
            return Task.FromResult(new UserResourceResponse { StatusCode = HttpStatusCode.OK, UserResource = ToResource(user, context) });
        }

        private static UserResourceResponse ApplyPath(UserRecord user, string path, JToken value, bool remove)
        {
            var extra = Extra(user.Id);
            var text = value == null || value.Type == JTokenType.Null ? null : value.Type == JTokenType.Array ? null : value.ToString();
            switch (path.ToLowerInvariant())
            {
                case "active":
                    bool active;
                    if (remove || !bool.TryParse(text, out active))
                    {
                        return Fail(HttpStatusCode.BadRequest, "invalidValue", "active must be true or false.");
                    }
                    UserDirectory.Update(user.Id, u => u.Enabled = active);
                    return null;
                case "displayname":
                case "name.formatted":
                    UserDirectory.Update(user.Id, u => u.FullName = remove ? u.Login : text);
                    return null;
                case "name.givenname":
                    extra.GivenName = remove ? null : text;
                    return null;
                case "name.familyname":
                    extra.FamilyName = remove ? null : text;
                    return null;
                case "externalid":
                    extra.ExternalId = remove ? null : text;
                    return null;
                case "password":
                    if (remove || string.IsNullOrEmpty(text))
                    {
                        return Fail(HttpStatusCode.BadRequest, "invalidValue", "password cannot be removed.");
                    }
                    UserDirectory.Update(user.Id, u => u.Password = text);
                    return null;
                case "emails":
                case "emails[type eq \"work\"].value":
                    var email = remove ? null : value is JArray array ? (string)array.FirstOrDefault()?["value"] : text;
                    UserDirectory.Update(user.Id, u => u.Email = email);
                    return null;
                case "username":
                    if (remove || string.IsNullOrWhiteSpace(text))
                    {
                        return Fail(HttpStatusCode.BadRequest, "mutability", "userName is required.");
                    }
                    SplitUserName(text, out var domain, out var login);
                    var other = UserDirectory.Find(domain, login);
                    if (other != null && other.Id != user.Id)
                    {
                        return Fail(HttpStatusCode.Conflict, "uniqueness", "The user name " + domain + "\\" + login + " is taken.");
                    }
                    UserDirectory.Update(user.Id, u => { u.Domain = domain; u.Login = login; });
                    return null;
                default:
                    return Fail(HttpStatusCode.BadRequest, "invalidPath", "The path '" + path + "' is not supported.");
            }
        }

        public Task<UserResourceResponse> RemoveUser(string idUserOrUsername, HttpContext context)
        {
            var user = FindUser(idUserOrUsername);
            if (user == null)
            {
                return Task.FromResult(Fail(HttpStatusCode.NotFound, null, "The user " + idUserOrUsername + " was not found."));
            }
            // Soft delete: the user is disabled and hidden from SCIM; its history stays.
            var extra = Extra(user.Id);
            extra.Deleted = true;
            extra.Modified = DateTime.UtcNow;
            UserDirectory.Update(user.Id, u => u.Enabled = false);
            Stubs.Sessions.EndAllOf(user.Id);
            return Task.FromResult(new UserResourceResponse { StatusCode = HttpStatusCode.NoContent });
        }

        private static readonly Regex FilterExpression = new Regex("^\\s*([A-Za-z.]+)\\s+(eq|ne|co|sw|ew|pr|gt|ge|lt|le)\\s*(\"((?:[^\"\\\\]|\\\\.)*)\"|true|false|[-0-9.]+)?\\s*$", RegexOptions.IgnoreCase);

        /// <summary>A predicate for a SCIM filter of "attr op value" terms joined by "and"; null when the filter is not understood.</summary>
        private static Func<JObject, bool> ParseFilter(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return _ => true;
            }
            var terms = Regex.Split(filter, "\\s+and\\s+", RegexOptions.IgnoreCase);
            var predicates = new List<Func<JObject, bool>>();
            foreach (var term in terms)
            {
                var match = FilterExpression.Match(term);
                if (!match.Success)
                {
                    return null;
                }
                var path = match.Groups[1].Value;
                var op = match.Groups[2].Value.ToLowerInvariant();
                var expected = match.Groups[4].Success ? match.Groups[4].Value.Replace("\\\"", "\"") : match.Groups[3].Value;
                predicates.Add(json =>
                {
                    var token = path.Equals("emails.value", StringComparison.OrdinalIgnoreCase) || path.Equals("emails", StringComparison.OrdinalIgnoreCase)
                        ? json["emails"]?.FirstOrDefault()?["value"]
                        : FindCaseInsensitive(json, path);
                    var actual = token == null || token.Type == JTokenType.Null ? null : token.ToString();
                    if (op == "pr")
                    {
                        return !string.IsNullOrEmpty(actual);
                    }
                    if (actual == null)
                    {
                        return op == "ne";
                    }
                    var comparison = string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase);
                    switch (op)
                    {
                        case "eq": return comparison == 0 || (path.Equals("userName", StringComparison.OrdinalIgnoreCase) && actual.EndsWith("\\" + expected, StringComparison.OrdinalIgnoreCase));
                        case "ne": return comparison != 0;
                        case "co": return actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                        case "sw": return actual.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
                        case "ew": return actual.EndsWith(expected, StringComparison.OrdinalIgnoreCase);
                        case "gt": return comparison > 0;
                        case "ge": return comparison >= 0;
                        case "lt": return comparison < 0;
                        default: return comparison <= 0;
                    }
                });
            }
            return json => predicates.All(p => p(json));
        }

        private static JToken FindCaseInsensitive(JObject json, string path)
        {
            JToken current = json;
            foreach (var part in path.Split('.'))
            {
                var obj = current as JObject;
                var property = obj?.Properties().FirstOrDefault(p => string.Equals(p.Name, part, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    return null;
                }
                current = property.Value;
            }
            return current;
        }

        private static List<T> Page<T>(List<T> items, int startIndex, int? count)
        {
            var skip = Math.Max(0, startIndex - 1);
            var take = count.HasValue && count.Value >= 0 ? Math.Min(count.Value, MaxResults) : MaxResults;
            return items.Skip(skip).Take(take).ToList();
        }

        public ListUserResourceResponse GetUsers(string filter, string attributes, int startIndex, int? count, string sortBy, string sortOrder, HttpContext context)
        {
            var predicate = ParseFilter(filter);
            if (predicate == null)
            {
                return new ListUserResourceResponse { StatusCode = HttpStatusCode.BadRequest, Error = new SCIMError(HttpStatusCode.BadRequest, "invalidFilter", "The filter '" + filter + "' is not understood.") };
            }
            var resources = UserDirectory.Users.Where(u => !Extra(u.Id).Deleted).Select(u => ToResource(u, context, attributes))
                .Where(r => predicate(r.ToJson(true))).ToList();
            Func<UserResource, string> key;
            switch ((sortBy ?? "").ToLowerInvariant())
            {
                case "displayname": key = r => r.DisplayName ?? ""; break;
                case "id": key = r => r.Id; break;
                case "meta.created": key = r => r.Metadata.Created?.ToString("o") ?? ""; break;
                default: key = r => r.UserName ?? ""; break;
            }
            resources = string.Equals(sortOrder, "descending", StringComparison.OrdinalIgnoreCase)
                ? resources.OrderByDescending(key, StringComparer.OrdinalIgnoreCase).ToList()
                : resources.OrderBy(key, StringComparer.OrdinalIgnoreCase).ToList();
            return new ListUserResourceResponse
            {
                TotalResults = resources.Count,
                StartIndex = Math.Max(1, startIndex),
                Resources = Page(resources, startIndex, count)
            };
        }

        public UserResourceResponse GetUserResourceByIdOrUsername(string idUserOrUsername, string attributes, HttpContext context)
        {
            var user = FindUser(idUserOrUsername);
            if (user == null)
            {
                return Fail(HttpStatusCode.NotFound, null, "The user " + idUserOrUsername + " was not found.");
            }
            return new UserResourceResponse { StatusCode = HttpStatusCode.OK, UserResource = ToResource(user, context, attributes) };
        }

        private static JObject ResourceType(string name, string schema, HttpContext context)
        {
            return new JObject
            {
                ["schemas"] = new JArray("urn:ietf:params:scim:schemas:core:2.0:ResourceType"),
                ["id"] = name,
                ["name"] = name,
                ["endpoint"] = "/" + name + "s",
                ["schema"] = schema,
                ["meta"] = new JObject { ["resourceType"] = "ResourceType", ["location"] = BaseUrl(context) + "ResourceTypes/" + name }
            };
        }

        public string GetResourceTypesRepresentation(string id, HttpContext context)
        {
            var types = new[] { ResourceType("User", UserResource.UserSchema, context), ResourceType("Role", RoleResource.RoleSchema, context) };
            if (string.IsNullOrEmpty(id))
            {
                return new JObject
                {
                    ["schemas"] = new JArray("urn:ietf:params:scim:api:messages:2.0:ListResponse"),
                    ["totalResults"] = types.Length,
                    ["Resources"] = new JArray(types)
                }.ToString(Formatting.None);
            }
            var type = types.FirstOrDefault(t => string.Equals((string)t["id"], id, StringComparison.OrdinalIgnoreCase));
            return (type ?? new SCIMError(HttpStatusCode.NotFound, null, "The resource type " + id + " does not exist.").ToJson()).ToString(Formatting.None);
        }

        public string GetServiceProviderConfig(HttpContext context)
        {
            return new JObject
            {
                ["schemas"] = new JArray("urn:ietf:params:scim:schemas:core:2.0:ServiceProviderConfig"),
                ["patch"] = new JObject { ["supported"] = true },
                ["bulk"] = new JObject { ["supported"] = false, ["maxOperations"] = 0, ["maxPayloadSize"] = 0 },
                ["filter"] = new JObject { ["supported"] = true, ["maxResults"] = MaxResults },
                ["changePassword"] = new JObject { ["supported"] = true },
                ["sort"] = new JObject { ["supported"] = true },
                ["etag"] = new JObject { ["supported"] = false },
                ["authenticationSchemes"] = new JArray(new JObject
                {
                    ["type"] = "oauthbearertoken",
                    ["name"] = "OAuth Bearer Token",
                    ["description"] = "An access token of oauth2/server/token with the ScopeManagement scope.",
                    ["primary"] = true
                }),
                ["meta"] = new JObject { ["resourceType"] = "ServiceProviderConfig", ["location"] = BaseUrl(context) + "ServiceProviderConfig" }
            }.ToString(Formatting.None);
        }

        private static JObject SchemaOf(string id, string name, List<SCIMAttributeDefinition> attributes, HttpContext context)
        {
            return new JObject
            {
                ["schemas"] = new JArray("urn:ietf:params:scim:schemas:core:2.0:Schema"),
                ["id"] = id,
                ["name"] = name,
                ["attributes"] = new JArray(attributes.Select(a => a.ToJson())),
                ["meta"] = new JObject { ["resourceType"] = "Schema", ["location"] = BaseUrl(context) + "Schemas/" + id }
            };
        }

        public ResourceSchemaRepresentationResponse GetResourceSchemaRepresentation(string id, HttpContext context)
        {
            var schemas = new[]
            {
                SchemaOf(UserResource.UserSchema, "User", SCIMAttributeDefinition.User, context),
                SchemaOf(RoleResource.RoleSchema, "Role", SCIMAttributeDefinition.Role, context)
            };
            if (string.IsNullOrEmpty(id))
            {
                return new ResourceSchemaRepresentationResponse
                {
                    Schema = new JObject
                    {
                        ["schemas"] = new JArray("urn:ietf:params:scim:api:messages:2.0:ListResponse"),
                        ["totalResults"] = schemas.Length,
                        ["Resources"] = new JArray(schemas)
                    }.ToString(Formatting.None)
                };
            }
            var schema = schemas.FirstOrDefault(s => string.Equals((string)s["id"], id, StringComparison.OrdinalIgnoreCase)
                || string.Equals((string)s["name"], id, StringComparison.OrdinalIgnoreCase));
            if (schema == null)
            {
                return new ResourceSchemaRepresentationResponse { StatusCode = HttpStatusCode.NotFound, Error = new SCIMError(HttpStatusCode.NotFound, null, "The schema " + id + " does not exist.") };
            }
            return new ResourceSchemaRepresentationResponse { Schema = schema.ToString(Formatting.None) };
        }

        public ListRoleResourceResponde GetRoles(string filter, int startIndex, int? count, string sortBy, string sortOrder, HttpContext context)
        {
            var predicate = ParseFilter(filter);
            if (predicate == null)
            {
                return new ListRoleResourceResponde { StatusCode = HttpStatusCode.BadRequest, Error = new SCIMError(HttpStatusCode.BadRequest, "invalidFilter", "The filter '" + filter + "' is not understood.") };
            }
            var roles = UserDirectory.Org("Role").Select(r => new RoleResource
            {
                Schemas = new List<string> { RoleResource.RoleSchema },
                Id = r.Guid.ToString(),
                Display = r.DisplayName ?? r.Name,
                Value = r.Name,
                Metadata = new Schema.Metadata { ResourceType = "Role", Location = BaseUrl(context) + "Roles/" + r.Guid }
            }).Where(r => predicate(r.ToJson(true))).ToList();
            Func<RoleResource, string> key = string.Equals(sortBy, "value", StringComparison.OrdinalIgnoreCase) ? (Func<RoleResource, string>)(r => r.Value ?? "") : r => r.Display ?? "";
            roles = string.Equals(sortOrder, "descending", StringComparison.OrdinalIgnoreCase)
                ? roles.OrderByDescending(key, StringComparer.OrdinalIgnoreCase).ToList()
                : roles.OrderBy(key, StringComparer.OrdinalIgnoreCase).ToList();
            // The controller passes an absent count as -42569: a negative count means "no count".
            return new ListRoleResourceResponde
            {
                TotalResults = roles.Count,
                StartIndex = Math.Max(1, startIndex),
                Resources = Page(roles, startIndex, count.HasValue && count.Value < 0 ? (int?)null : count)
            };
        }
    }
}
