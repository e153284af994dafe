// Stand-in for the missing product library PrireNor.Web.Services.Rest.AuthorizationHandler.Facade: the
// authorization facade. A user's pages come from the roles of the user (seed.json
// "pageAuthorizations": role -> AuthorizationPages names, "*" for all); case creation is open to the
// role of a process's first task (seed.json "processes") and to roles granted every page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Defs;
using PrireNor.Organization.Users;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Model;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Model.Response;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata;

namespace PrireNor.Web.Services.Rest.AuthorizationHandler.Facade
{
    public partial interface IAuthorizationHandlerFacade
    {
        List<MenuList> GetAllMenuAuthorization(ICredential credential);

        PermissionResponseInfo IsCaseCreationAuthorized(ICredential credential, int idWfClass);

        Dictionary<string, object> UserPreferencesByForm();

        /// <summary>Throws an HttpResponseException (401 without a user, 403 without the page) unless the user holds one of the method's [AuthorizedPages].</summary>
        void ValidatePageAuthorization(ICredential credential, MethodBase method);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AuthorizationHandlerFacade : IAuthorizationHandlerFacade
    {
        /// <summary>The menu: each top option and the options under it.</summary>
        private static readonly Dictionary<AuthorizationPages, AuthorizationPages[]> Menu = new Dictionary<AuthorizationPages, AuthorizationPages[]>
        {
            [AuthorizationPages.Admin] = new[]
            {
                AuthorizationPages.AdminConsole, AuthorizationPages.Administration, AuthorizationPages.Administration_users,
                AuthorizationPages.AuthenticationLog, AuthorizationPages.ManageOAuth2, AuthorizationPages.Diagnostics,
                AuthorizationPages.Dimensions, AuthorizationPages.AsyncronousExecution, AuthorizationPages.AdministratorWorkingTimeCalendars,
                AuthorizationPages.ResourcesUsers, AuthorizationPages.OrgModelPage, AuthorizationPages.InterfaceTranslation,
                AuthorizationPages.ParameterTranslation, AuthorizationPages.Entities, AuthorizationPages.UserAdministration
            },
            [AuthorizationPages.CaseList] = new[]
            {
                AuthorizationPages.MyCases, AuthorizationPages.MyCasesLately, AuthorizationPages.MyPendingsGrid,
                AuthorizationPages.SearchCases, AuthorizationPages.Cases_Initiate_Cases, AuthorizationPages.MySearches
            },
            [AuthorizationPages.LiveProcesses] = new[] { AuthorizationPages.LiveProcessUsers },
            [AuthorizationPages.Oem_BpmAnalytics] = new[]
            {
                AuthorizationPages.Oem_BpmMonitoring, AuthorizationPages.Oem_BpmMyReports, AuthorizationPages.Oem_BpmAnalysisQueries
            },
            [AuthorizationPages.smartInboxProfileView] = new[] { AuthorizationPages.smartInboxProfileManage }
        };

        /// <summary>The page names granted to each role (seed.json "pageAuthorizations").</summary>
        private static Dictionary<string, List<string>> RolePages()
        {
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            var seed = Stubs.SeedData.Root["pageAuthorizations"] as JObject;
            if (seed != null)
            {
                foreach (var property in seed.Properties())
                {
                    result[property.Name] = property.Value.Select(v => (string)v).ToList();
                }
            }
            return result;
        }

        private static List<string> PagesOf(ICredential credential)
        {
            var user = credential == null ? null : UserDirectory.Find(credential.UserId);
            if (user == null)
            {
                return new List<string>();
            }
            var rolePages = RolePages();
            return user.Roles.Where(rolePages.ContainsKey).SelectMany(r => rolePages[r]).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>Whether the user holds the page (or every page).</summary>
        public static bool IsPageAuthorized(ICredential credential, AuthorizationPages page)
        {
            var pages = PagesOf(credential);
            return pages.Contains("*") || pages.Contains(page.ToString(), StringComparer.OrdinalIgnoreCase);
        }

        public List<MenuList> GetAllMenuAuthorization(ICredential credential)
        {
            var result = new List<MenuList>();
            foreach (var option in Menu)
            {
                var subPages = option.Value.Where(p => IsPageAuthorized(credential, p)).Select(p => new MenuList { Page = p.ToString() }).ToList();
                if (IsPageAuthorized(credential, option.Key) || subPages.Count > 0)
                {
                    result.Add(new MenuList { Page = option.Key.ToString(), SubPages = subPages });
                }
            }
            return result;
        }

        public PermissionResponseInfo IsCaseCreationAuthorized(ICredential credential, int idWfClass)
        {
            var process = Stubs.SeedData.Array("processes").OfType<JObject>().FirstOrDefault(p => (int?)p["id"] == idWfClass);
            if (process == null)
            {
                return new PermissionResponseInfo { IsAuthorized = false, IdWfClass = idWfClass, Message = "The process " + idWfClass + " does not exist." };
            }
            var user = credential == null ? null : UserDirectory.Find(credential.UserId);
            if (user == null)
            {
                return new PermissionResponseInfo { IsAuthorized = false, IdWfClass = idWfClass, Message = "There is no signed-in user." };
            }
            var firstRole = (string)process["tasks"]?.FirstOrDefault()?["role"];
            var allowed = PagesOf(credential).Contains("*")
                || (firstRole != null && user.Roles.Contains(firstRole, StringComparer.OrdinalIgnoreCase));
            return new PermissionResponseInfo
            {
                IsAuthorized = allowed,
                IdWfClass = idWfClass,
                Message = allowed ? "" : "The user " + user.DomainAndLogin + " may not create cases of " + ((string)process["displayName"] ?? (string)process["name"]) + "."
            };
        }

        public Dictionary<string, object> UserPreferencesByForm()
        {
            var credential = PrireNor.Authentication.Service.AuthenticationService.ValidateRequest(HttpContext.Current);
            var user = credential == null ? null : UserDirectory.Find(credential.UserId);
            if (user == null)
            {
                return new Dictionary<string, object>();
            }
            return new Dictionary<string, object>
            {
                ["idUser"] = user.Id,
                ["domain"] = user.Domain,
                ["userName"] = user.Login,
                ["fullName"] = user.FullName,
                ["email"] = user.Email,
                ["culture"] = user.Culture,
                ["timeZone"] = user.TimeZone,
                ["notifyByEmail"] = user.NotifyByEmail ?? false,
                ["delegateEnabled"] = user.DelegateEnabled ?? false
            };
        }

        public void ValidatePageAuthorization(ICredential credential, MethodBase method)
        {
            var pages = method == null ? new AuthorizationPages[0]
                : method.GetCustomAttributes(typeof(AuthorizedPagesAttribute), true).Cast<AuthorizedPagesAttribute>().SelectMany(a => a.Pages).ToArray();
            if (pages.Length == 0)
            {
                return;
            }
            if (credential == null || credential.UserId <= 0)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Unauthorized)
                {
                    Content = new StringContent("{\"status\":\"error\",\"message\":\"The user is not authenticated.\"}", System.Text.Encoding.UTF8, "application/json")
                });
            }
            if (!pages.Any(p => IsPageAuthorized(credential, p)))
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    Content = new StringContent(new JObject
                    {
                        ["status"] = "error",
                        ["code"] = "FORBIDDEN",
                        ["message"] = "The user " + credential.Domain + "\\" + credential.UserName + " lacks the page permission " + string.Join(" or ", pages) + "."
                    }.ToString(), System.Text.Encoding.UTF8, "application/json")
                });
            }
        }
    }
}

namespace PrireNor.Web.Services.Rest.AuthorizationHandler.Facade
{
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using System.Web.Http;
    using PrireNor.Defs;

    public partial interface IAuthorizationHandlerFacade
    {
        /// <summary>Throws 403 when user enumeration is switched off (appSettings DisableUserEnumeration = true).</summary>
        void ValidateUserEnumeration();

        /// <summary>Throws 401 without a user; otherwise checks the method's [AuthorizedPages] as ValidatePageAuthorization does.</summary>
        void ValidateObjectAuthorization(ICredential credential, MethodBase method, System.Guid objectId);
    }

    public partial class AuthorizationHandlerFacade
    {
        public void ValidateUserEnumeration()
        {
            bool disabled;
            if (bool.TryParse(Prirenor.Settings.CSettingsFactory.Settings["DisableUserEnumeration"] ?? "false", out disabled) && disabled)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    Content = new StringContent("{\"status\":\"error\",\"message\":\"User enumeration is disabled.\"}", System.Text.Encoding.UTF8, "application/json")
                });
            }
        }

        public void ValidateObjectAuthorization(ICredential credential, MethodBase method, System.Guid objectId)
        {
            if (credential == null || credential.UserId <= 0)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Unauthorized)
                {
                    Content = new StringContent("{\"status\":\"error\",\"message\":\"The user is not authenticated.\"}", System.Text.Encoding.UTF8, "application/json")
                });
            }
            ValidatePageAuthorization(credential, method);
        }
    }
}

namespace PrireNor.Web.Services.Rest.AuthorizationHandler.Facade
{
    using System.Reflection;
    using PrireNor.Defs;

    public partial interface IAuthorizationHandlerFacade
    {
        /// <summary>Passes when the user holds any one of the method's [AuthorizedPages] (401 / 403 otherwise, as ValidatePageAuthorization).</summary>
        void ValidatePageAuthorizationAny(ICredential credential, MethodBase method);
    }

    public partial class AuthorizationHandlerFacade
    {
        public void ValidatePageAuthorizationAny(ICredential credential, MethodBase method)
        {
            ValidatePageAuthorization(credential, method);
        }
    }
}
