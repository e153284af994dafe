// Stand-in for the missing product library PrireNor.Web.Services.Rest.UserFilters.Facade: a user's
// filter preferences (domain, boss), own organizational filters (roles, groups, positions...), all
// filter options, process filters (processes with a task of one of the user's roles) and the user
// search, over the user directory and the process engine's processes.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Organization.Users;
using PrireNor.Web.Services.Rest.UserFilters.Model.ValueObject;
using Prirenor.Injection.Attributes;
using Prirenor.Interfaces.UserDelegate;

namespace PrireNor.Web.Services.Rest.UserFilters.Facade
{
    public partial interface IUserFiltersHandlerFacade
    {
        List<UserFiltersInfo> GetPreferencesUserFilters(int idUser);
        List<UserFiltersInfo> GetAllUserFilters(int idUser);
        List<UserFiltersInfo> GetUserFilters(int idUser);
        UserFiltersInfo GetUserProcessFilters(int idUser);
        List<UserInfo> GetSearchUsers(UserParamters parameters, PaginationInfo pagination);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class UserFiltersHandlerFacade : IUserFiltersHandlerFacade
    {
        private static readonly string[] Kinds = { "Role", "Group", "Position", "Location", "Skill" };

        private readonly PrireNor.Authentication.Service.IAuthenticationService _authenticationService;

        public UserFiltersHandlerFacade(PrireNor.Authentication.Service.IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
        }

        /// <summary>The user of the id; the signed-in user for 0 or less.</summary>
        private UserRecord User(int idUser)
        {
            if (idUser <= 0 && System.Web.HttpContext.Current != null)
            {
                idUser = _authenticationService.GetCurrentCredential(System.Web.HttpContext.Current)?.UserId ?? 0;
            }
            var user = UserDirectory.Find(idUser);
            if (user == null)
            {
                throw new KeyNotFoundException("The user " + idUser + " does not exist.");
            }
            return user;
        }

        /// <summary>The user's preferences: its domain and its boss.</summary>
        public List<UserFiltersInfo> GetPreferencesUserFilters(int idUser)
        {
            var user = User(idUser);
            var boss = UserDirectory.Find(user.IdBoss);
            return new List<UserFiltersInfo>
            {
                new UserFiltersInfo("Domain", new List<ElementFilter> { new ElementFilter(user.Domain, user.Domain) }),
                new UserFiltersInfo("Boss", boss == null ? new List<ElementFilter>() : new List<ElementFilter> { new ElementFilter(boss.Id, boss.FullName) })
            };
        }

        /// <summary>Every filter property with every option of the organization.</summary>
        public List<UserFiltersInfo> GetAllUserFilters(int idUser)
        {
            var filters = Kinds.Select(k => new UserFiltersInfo(k + "s", UserDirectory.Org(k).Select(o => new ElementFilter(o.Id, o.DisplayName)).ToList())).ToList();
            filters.Add(new UserFiltersInfo("Domains", UserDirectory.Domains.Select(d => new ElementFilter(d, d)).ToList()));
            return filters;
        }

        /// <summary>The user's own organizational values, per filter property.</summary>
        public List<UserFiltersInfo> GetUserFilters(int idUser)
        {
            var user = User(idUser);
            return Kinds.Select(k => new UserFiltersInfo(k + "s",
                UserDirectory.Org(k).Where(o => UserDirectory.HasOrg(user, o)).Select(o => new ElementFilter(o.Id, o.DisplayName)).ToList())).ToList();
        }

        /// <summary>The processes that have a task for one of the user's roles.</summary>
        public UserFiltersInfo GetUserProcessFilters(int idUser)
        {
            var user = User(idUser);
            var processes = Stubs.ProcessEngine.Processes()
                .Where(p => p.Tasks.Any(t => user.Roles.Contains(t.Role, StringComparer.OrdinalIgnoreCase)))
                .OrderBy(p => p.DisplayName)
                .Select(p => new ElementFilter(p.Id, p.DisplayName)).ToList();
            return new UserFiltersInfo("process", processes);
        }

        private static bool Like(string value, string pattern)
        {
            return string.IsNullOrEmpty(pattern) || (value ?? string.Empty).IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool HasAll(UserRecord user, string kind, System.Collections.ArrayList ids)
        {
            return ids.Cast<object>().Select(Convert.ToInt32)
                .All(id => UserDirectory.Org(kind).Any(o => o.Id == id && UserDirectory.HasOrg(user, o)));
        }

        public List<UserInfo> GetSearchUsers(UserParamters parameters, PaginationInfo pagination)
        {
            var users = UserDirectory.Users.Where(u => u.Id != parameters.IdUser
                    && (string.IsNullOrEmpty(parameters.Domain) || string.Equals(u.Domain, parameters.Domain, StringComparison.OrdinalIgnoreCase))
                    && Like(u.Login, parameters.UserName) && Like(u.FullName, parameters.FullName)
                    && HasAll(u, "Role", parameters.Roles) && HasAll(u, "Skill", parameters.Skills)
                    && HasAll(u, "Location", parameters.Locations) && HasAll(u, "Position", parameters.Positions))
                .OrderBy(u => u.Login).ToList();
            pagination = pagination ?? new PaginationInfo();
            pagination.SetTotal(users.Count);
            return users.Skip(pagination.Skip).Take(pagination.PageSize).Select(u => new UserInfo
            {
                IdUser = u.Id,
                UserName = u.Login,
                UserFullName = u.FullName,
                Domain = u.Domain,
                SEmail = u.Email,
                BEnabled = u.Enabled,
                BEnabledForAssignation = u.EnabledForAssignation
            }).ToList();
        }
    }
}
