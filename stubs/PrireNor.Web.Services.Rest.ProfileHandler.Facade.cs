// Stand-in for the missing product library PrireNor.Web.Services.Rest.ProfileHandler.Facade: the
// profiles of the organization (roles, groups, positions, locations, skills of the user directory):
// types, search, adding and removing users, organizations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using PrireNor.Organization.Users;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Authorization;

namespace PrireNor.Web.Services.Rest.ProfileHandler.Facade
{
    /// <summary>A kind of profile.</summary>
    public partial class ProfileTypeVO
    {
        public string Id { get; set; }
        public int Type { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>An organization a user may belong to.</summary>
    public partial class OrganizationVO
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    public partial interface IProfileHandlerFacade
    {
        bool AddUserToProfile(string type, int idAdmin, int idUser, Guid guidProfile);
        bool RemoveUserFromProfile(string type, int idAdmin, int idUser, string idProfile);
        List<KeyValueGuid> GetProfiles(string type, string name, string orgId);
        List<ProfileTypeVO> GetProfileTypes();
        List<OrganizationVO> GetOrganizations();
        List<OrganizationVO> GetOrganizationsByUser(HttpContext context);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ProfileHandlerFacade : IProfileHandlerFacade
    {
        private static readonly AuthorizationObjectType[] ProfileKinds =
        {
            AuthorizationObjectType.Role, AuthorizationObjectType.Group, AuthorizationObjectType.Position,
            AuthorizationObjectType.Location, AuthorizationObjectType.Skill
        };

        private readonly PrireNor.Authentication.Service.IAuthenticationService _authenticationService;

        public ProfileHandlerFacade(PrireNor.Authentication.Service.IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
        }

        /// <summary>The directory kind of a profile type, given by name (Role) or number (the AuthorizationObjectType value).</summary>
        public static string Kind(string type)
        {
            AuthorizationObjectType parsed;
            if (string.IsNullOrWhiteSpace(type) || !Enum.TryParse(type.Trim(), true, out parsed) || !ProfileKinds.Contains(parsed))
            {
                throw new ArgumentException("Unknown profile type '" + type + "'.");
            }
            return parsed.ToString();
        }

        private static OrgItem Profile(string type, string id)
        {
            var kind = Kind(type);
            Guid guid;
            int number;
            var items = UserDirectory.Org(kind);
            var item = Guid.TryParse(id, out guid) ? items.FirstOrDefault(o => o.Guid == guid)
                : int.TryParse(id, out number) ? items.FirstOrDefault(o => o.Id == number)
                : items.FirstOrDefault(o => string.Equals(o.Name, id, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                throw new KeyNotFoundException("The " + kind + " '" + id + "' does not exist.");
            }
            return item;
        }

        public bool AddUserToProfile(string type, int idAdmin, int idUser, Guid guidProfile)
        {
            var profile = Profile(type, guidProfile.ToString());
            var changed = UserDirectory.SetOrg(idUser, profile, true);
            if (changed)
            {
                UserDirectory.Log(idUser, idAdmin, "AddToProfile", profile.Kind + " " + profile.Name);
            }
            return changed;
        }

        public bool RemoveUserFromProfile(string type, int idAdmin, int idUser, string idProfile)
        {
            var profile = Profile(type, idProfile);
            var changed = UserDirectory.SetOrg(idUser, profile, false);
            if (changed)
            {
                UserDirectory.Log(idUser, idAdmin, "RemoveFromProfile", profile.Kind + " " + profile.Name);
            }
            return changed;
        }

        public List<KeyValueGuid> GetProfiles(string type, string name, string orgId)
        {
            return UserDirectory.Org(Kind(type))
                .Where(o => string.IsNullOrEmpty(name) || o.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
                    || (o.DisplayName ?? string.Empty).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(o => o.DisplayName)
                .Select(o => new KeyValueGuid { Id = o.Guid.ToString(), Name = o.Name, DisplayName = o.DisplayName })
                .ToList();
        }

        public List<ProfileTypeVO> GetProfileTypes()
        {
            return ProfileKinds.Select(k => new ProfileTypeVO { Id = k.ToString(), Type = (int)k, Name = k.ToString(), DisplayName = k + "s" }).ToList();
        }

        public List<OrganizationVO> GetOrganizations()
        {
            return UserDirectory.Org("Organization").Select(o => new OrganizationVO { Id = o.Guid.ToString(), Name = o.Name, DisplayName = o.DisplayName }).ToList();
        }

        /// <summary>The organizations of the signed-in user (every user belongs to the organizations of the directory).</summary>
        public List<OrganizationVO> GetOrganizationsByUser(HttpContext context)
        {
            var credential = _authenticationService.GetCurrentCredential(context);
            var user = credential == null ? null : UserDirectory.Find(credential.UserId);
            return user == null ? new List<OrganizationVO>() : GetOrganizations();
        }
    }
}
