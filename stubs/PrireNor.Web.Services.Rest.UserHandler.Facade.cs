// Stand-in for the missing product library PrireNor.Web.Services.Rest.UserHandler.Facade: the user
// handler (current user, settings, pictures, searches and pickers, authentication data, default
// assignees, mass deletion, user synchronization) over the user directory of the seed data
// (PrireNor.Organization.Users). The synchronization asks the licence before it adds a user that is
// not there yet and throws the licence error (CLicenseException) when it refuses, as it always does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using LanguageExt;
using Newtonsoft.Json.Linq;
using PrireNor.Authentication;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.Defs.Authentication;
using PrireNor.Organization;
using PrireNor.Organization.SCIM.Util;
using PrireNor.Organization.UserSync;
using PrireNor.Organization.Users;
using PrireNor.Web.Services.Rest.Base.ValueObject;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using PrireNor.Web.Interfaces.User.Model;
using PrireNor.Defs.DTO;
using Prirenor.Injection.Attributes;
using Prirenor.Interfaces.AuthLog;
using Prirenor.Metadata.Authorization;
using Prirenor.UtilCommon.JSON;
using Prirenor.Web.RestServices.Framework.ValueObjects;

namespace PrireNor.Web.Services.Rest.UserHandler.Facade
{
    public partial interface IUserHandlerFacade
    {
        UserVO GetCurrentUser(HttpContext context);
        UserVO GetCurrentUser(CCredential credential, HttpContext context);
        void SaveUserPicture(PictureVO picture);
        void UpdateSettings(UserVO user);
        Task<UserSyncResponse> UserSynchronizationAsync(UserSynchronization users, ISCIMUtil scimUtil);
        UserVO AuthenticateUser(string domain, string userName, string password, string loginOption, HttpContext context);
        List<KeyValueVO> GetOrganizationData(string objectType);
        List<UserVO> GetUsers(UserParameters parameters);
        List<UserVO> GetUsersByIds(List<int> ids);
        List<KeyValueVO> GetUsersForOAuth(string userName);
        PaginationUsersVO SearchUsers(string domain, string userName, string fullName, string organization, PaginationInfo pagination, string orderType, string orderField, int editingUser, bool applyEnabledUsersFilter);
        JSONObject UsersForAssignation(string domain, string userName, string fullName, string organization, PaginationInfo pagination, string orderType, string orderField);
        LogOutResponse LogOut(HttpContext context, string logoutSource, string userIdentity);
        ArrayList GetDomains();
        List<KeyValueVO> GetEnumTypes(Type enumType, string resourcePrefix);
        PaginationAuthLog SearchInAuthLog(AuthLogParameters parameters, PaginationInfo pagination);
        UserAuthenticationInfoVO GetUserAuthenticationInfo_(int idUser);
        bool UpAuthenticationInfo(int idUser, AuthenticationInfoParameters parameters);
        EmailAuthenticationData GenerateDataToSendPassword(int idUser);
        List<DefaultWFClassUser> GetDefaultAssignationUserToAllProcess();
        ArrayList GetPositions();
        UserVO AssignationUser(int process);
        bool AssignationUser(int process, int idUser);
        bool AssignationUser(int process, Guid guidUser);
        List<UserVO> GetUsersByProfile(string profileType, Guid guidProfile);
        List<KeyValueGuid> GetProfiles(AuthorizationObjectType objectType, string name, string orgId);
        AbstractBinaryStream DownloadXlsUsers(List<UserProfileReportVO> users);
        RequestInformation GetUserPendingRequests(PaginationInfo pagination);
        PaginationUsersLog GetUserAdminLog(int idUser, string orderType, string orderField, PaginationInfo pagination);
        bool UserManagementOperationsAccess(ICredential credential);
        string GetUserAdminRoleName();
        OperationResultVO MassDeleteUsers(Option<string> prefix, Option<string> domain);
        bool SendUserEmail(EmailAuthenticationData data, string userSecret);
        List<PictureVO> GetUserPictures(string userIds, int width, int height, bool square, bool containsEmptyGuid);
        List<PictureVO> GetUserPicturesByWorkItem(long idWorkitem, int width, int height, bool square);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class UserHandlerFacade : IUserHandlerFacade
    {
        /// <summary>The role whose members administer users.</summary>
        public const string UserAdminRole = "Admin";

        private static readonly Dictionary<int, int> _defaultAssignees = new Dictionary<int, int>();
        private static readonly List<EmailAuthenticationData> _sentMails = new List<EmailAuthenticationData>();

        private readonly IAuthenticationService _authenticationService;

        public UserHandlerFacade(IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
        }

        /// <summary>The mails the handler "sent" (kept in memory; nothing leaves the process).</summary>
        public static List<EmailAuthenticationData> SentMails
        {
            get { lock (_sentMails) { return _sentMails.ToList(); } }
        }

        #region mapping

        public static UserVO ToVO(UserRecord user)
        {
            if (user == null)
            {
                return null;
            }
            return new UserVO
            {
                IdUser = user.Id,
                UserGuid = user.Guid,
                UserName = user.Login,
                Domain = user.Domain,
                UserFullName = user.FullName,
                User = user.FullName,
                Email = user.Email,
                IdDelegateUser = user.IdDelegateUser,
                Language = user.Culture,
                UserStartPage = user.StartPage,
                NotifyByEmail = user.NotifyByEmail,
                DelegateEnabled = user.DelegateEnabled,
                Enabled = user.Enabled,
                EnabledForAssignation = user.EnabledForAssignation,
                Locked = user.Locked,
                IdBoss = user.IdBoss,
                TimeZone = user.TimeZone,
                Roles = user.Roles.ToList(),
                Groups = user.Groups.ToList(),
                Organization = UserDirectory.Org().Where(o => o.Kind != "Organization" && UserDirectory.HasOrg(user, o))
                    .Select(o => new KeyValueVO { Id = o.Id, Guid = o.Guid, DisplayName = o.Kind + ": " + o.DisplayName }).ToList(),
                Authenticated = true
            };
        }

        private static bool Like(string value, string pattern)
        {
            return string.IsNullOrEmpty(pattern) || (value ?? string.Empty).IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static IEnumerable<UserRecord> Match(string domain, string userName, string fullName, string organization)
        {
            var org = string.IsNullOrEmpty(organization) ? null
                : UserDirectory.Org().Where(o => Like(o.Name, organization) || Like(o.DisplayName, organization) || o.Guid.ToString() == organization).ToList();
            return UserDirectory.Users.Where(u =>
                (string.IsNullOrEmpty(domain) || string.Equals(u.Domain, domain, StringComparison.OrdinalIgnoreCase))
                && Like(u.Login, userName) && Like(u.FullName, fullName)
                && (org == null || org.Any(o => UserDirectory.HasOrg(u, o))));
        }

        private static IEnumerable<UserRecord> Order(IEnumerable<UserRecord> users, string orderType, string orderField)
        {
            Func<UserRecord, object> key;
            switch ((orderField ?? string.Empty).ToLowerInvariant())
            {
                case "fullname": case "user": case "userfullname": key = u => u.FullName; break;
                case "domain": key = u => u.Domain; break;
                case "email": key = u => u.Email; break;
                case "iduser": case "id": key = u => u.Id; break;
                case "": key = u => u.Id; break;
                default: key = u => u.Login; break;
            }
            return string.Equals(orderType, "DESC", StringComparison.OrdinalIgnoreCase) ? users.OrderByDescending(key) : users.OrderBy(key);
        }

        private static List<T> Page<T>(IEnumerable<T> items, PaginationInfo pagination)
        {
            var all = items.ToList();
            pagination.TotalRecords = all.Count;
            return all.Skip(pagination.Skip).Take(pagination.PageSize).ToList();
        }

        #endregion

        #region current user and settings

        public UserVO GetCurrentUser(HttpContext context)
        {
            var credential = _authenticationService.GetCurrentCredential(context);
            return credential == null || credential.UserId <= 0 ? null : ToVO(UserDirectory.Find(credential.UserId));
        }

        public UserVO GetCurrentUser(CCredential credential, HttpContext context)
        {
            if (credential == null)
            {
                return null;
            }
            var user = credential.UserId > 0 ? UserDirectory.Find(credential.UserId) : UserDirectory.Find(credential.Domain, credential.UserName);
            return ToVO(user);
        }

        public void SaveUserPicture(PictureVO picture)
        {
            if (!UserDirectory.Update(picture.Id, u => u.Picture = picture.Picture))
            {
                throw new ArgumentException("The user " + picture.Id + " does not exist.");
            }
        }

        public void UpdateSettings(UserVO user)
        {
            if (user.IdDelegateUser != 0 && UserDirectory.Find(user.IdDelegateUser) == null)
            {
                throw new ArgumentException("The delegate user " + user.IdDelegateUser + " does not exist.");
            }
            var found = UserDirectory.Update(user.IdUser, u =>
            {
                u.FullName = user.UserFullName ?? u.FullName;
                u.Email = user.Email ?? u.Email;
                u.IdDelegateUser = user.IdDelegateUser;
                u.Culture = user.Language ?? u.Culture;
                u.StartPage = user.UserStartPage ?? u.StartPage;
                u.NotifyByEmail = user.NotifyByEmail;
                u.DelegateEnabled = user.DelegateEnabled;
            });
            if (!found)
            {
                throw new ArgumentException("The user " + user.IdUser + " does not exist.");
            }
            UserDirectory.Log(user.IdUser, user.IdUser, "UpdateSettings", "The user changed its settings.");
        }

        public UserVO AuthenticateUser(string domain, string userName, string password, string loginOption, HttpContext context)
        {
            var user = UserDirectory.Find(domain, userName);
            var result = user == null ? new UserVO { UserName = userName, Domain = domain } : ToVO(user);
            if (user == null)
            {
                result.Authenticated = false;
                result.Message = "Unknown user.";
            }
            else if (!user.Enabled || user.Locked)
            {
                result.Authenticated = false;
                result.Message = user.Locked ? "The user is locked." : "The user is disabled.";
            }
            else if (!string.Equals(user.Password, password ?? string.Empty, StringComparison.Ordinal))
            {
                result.Authenticated = false;
                result.Message = "Wrong user name or password.";
            }
            else
            {
                result.Authenticated = true;
            }
            AuthLogService.Write(user?.Id ?? 0, domain, userName,
                result.Authenticated ? AuthenticationLogEventType.Login : AuthenticationLogEventType.LoginFailed,
                result.Authenticated ? AuthenticationLogEventSubType.Success
                    : user == null ? AuthenticationLogEventSubType.UnknownUser
                    : user.Locked ? AuthenticationLogEventSubType.LockedUser
                    : !user.Enabled ? AuthenticationLogEventSubType.DisabledUser : AuthenticationLogEventSubType.WrongPassword,
                "UserAuthentication");
            return result;
        }

        public LogOutResponse LogOut(HttpContext context, string logoutSource, string userIdentity)
        {
            var credential = _authenticationService.GetCurrentCredential(context);
            if (credential != null && credential.UserId > 0)
            {
                AuthLogService.Write(credential.UserId, credential.Domain, credential.UserName, AuthenticationLogEventType.Logout, AuthenticationLogEventSubType.Success, logoutSource);
            }
            return _authenticationService.LogOut(context, logoutSource, userIdentity);
        }

        public ArrayList GetDomains()
        {
            return new ArrayList(UserDirectory.Domains);
        }

        #endregion

        #region searches

        public List<KeyValueVO> GetOrganizationData(string objectType)
        {
            var kind = (objectType ?? string.Empty).Trim().TrimEnd('s');
            return UserDirectory.Org(kind).Select(o => new KeyValueVO { Id = o.Id, Guid = o.Guid, DisplayName = o.DisplayName }).ToList();
        }

        public List<UserVO> GetUsers(UserParameters parameters)
        {
            var f = parameters.Filters;
            var roles = UserDirectory.Org("Role").Where(r => f.Roles.Cast<object>().Any(id => Convert.ToInt32(id) == r.Id)).ToList();
            return Match(parameters.Domain, parameters.UserName, parameters.FullName, null)
                .Where(u => roles.All(r => UserDirectory.HasOrg(u, r)))
                .Where(u => f.Skills.Cast<object>().All(id => u.Skills.Contains(Convert.ToInt32(id))))
                .Where(u => f.Locations.Cast<object>().All(id => u.Locations.Contains(Convert.ToInt32(id))))
                .Where(u => f.Positions.Cast<object>().All(id => u.Positions.Contains(Convert.ToInt32(id))))
                .OrderBy(u => u.Login)
                .Select(ToVO).ToList();
        }

        public List<UserVO> GetUsersByIds(List<int> ids)
        {
            return (ids ?? new List<int>()).Select(UserDirectory.Find).Where(u => u != null).Select(ToVO).ToList();
        }

        public List<KeyValueVO> GetUsersForOAuth(string userName)
        {
            return Match(null, userName, null, null).Where(u => u.Enabled).OrderBy(u => u.Login)
                .Select(u => new KeyValueVO { Id = u.Id, Guid = u.Guid, DisplayName = u.FullName + " (" + u.DomainAndLogin + ")" }).ToList();
        }

        public PaginationUsersVO SearchUsers(string domain, string userName, string fullName, string organization, PaginationInfo pagination, string orderType, string orderField, int editingUser, bool applyEnabledUsersFilter)
        {
            var users = Match(domain, userName, fullName, organization)
                .Where(u => !applyEnabledUsersFilter || u.Enabled)
                .Where(u => editingUser <= 0 || u.Id != editingUser);
            return new PaginationUsersVO
            {
                Users = Page(Order(users, orderType, orderField), pagination).Select(ToVO).ToList(),
                PagInfo = pagination
            };
        }

        public JSONObject UsersForAssignation(string domain, string userName, string fullName, string organization, PaginationInfo pagination, string orderType, string orderField)
        {
            var users = Match(domain, userName, fullName, organization).Where(u => u.Enabled && u.EnabledForAssignation);
            var page = Page(Order(users, orderType, orderField), pagination);
            var rows = new JSONArray();
            foreach (var u in page)
            {
                rows.put(new JSONObject().put("idUser", u.Id).put("guidUser", u.Guid.ToString()).put("user", u.Login)
                    .put("userName", u.FullName).put("domain", u.Domain).put("email", u.Email));
            }
            return new JSONObject().put("users", rows).put("page", pagination.ActualPage)
                .put("totalPages", pagination.TotalPages).put("records", pagination.TotalRecords);
        }

        public List<KeyValueVO> GetEnumTypes(Type enumType, string resourcePrefix)
        {
            return Enum.GetValues(enumType).Cast<object>()
                .Select(v => new KeyValueVO { Id = Convert.ToInt32(v), DisplayName = Enum.GetName(enumType, v) })
                .ToList();
        }

        public PaginationAuthLog SearchInAuthLog(AuthLogParameters parameters, PaginationInfo pagination)
        {
            return new PaginationAuthLog { Logs = Page(new AuthLogService().Search(parameters), pagination), PagInfo = pagination };
        }

        #endregion

        #region authentication data

        public UserAuthenticationInfoVO GetUserAuthenticationInfo_(int idUser)
        {
            var user = UserDirectory.Find(idUser);
            if (user == null)
            {
                throw new ArgumentException("The user " + idUser + " does not exist.");
            }
            return new UserAuthenticationInfoVO
            {
                IdUser = user.Id,
                UserName = user.Login,
                Domain = user.Domain,
                Enabled = user.Enabled,
                Expired = user.Expired,
                Locked = user.Locked,
                LastLogin = AuthLogService.LatestLogin(user.Id)?.Date
            };
        }

        public bool UpAuthenticationInfo(int idUser, AuthenticationInfoParameters parameters)
        {
            var updated = UserDirectory.Update(idUser, u =>
            {
                if (!string.IsNullOrEmpty(parameters.Password))
                {
                    u.Password = parameters.Password;
                }
                u.Enabled = parameters.Enabled;
                u.Expired = parameters.Expired;
                u.Locked = parameters.Locked;
            });
            if (updated)
            {
                UserDirectory.Log(idUser, 0, "UpdateAuthenticationInfo",
                    "enabled=" + parameters.Enabled + ", expired=" + parameters.Expired + ", locked=" + parameters.Locked
                    + (string.IsNullOrEmpty(parameters.Password) ? string.Empty : ", password changed"));
            }
            return updated;
        }

        public EmailAuthenticationData GenerateDataToSendPassword(int idUser)
        {
            var user = UserDirectory.Find(idUser);
            if (user == null)
            {
                throw new ArgumentException("The user " + idUser + " does not exist.");
            }
            return new EmailAuthenticationData(
                "Your account",
                "User: " + user.DomainAndLogin + Environment.NewLine + "Name: " + user.FullName,
                user.Email);
        }

        public bool SendUserEmail(EmailAuthenticationData data, string userSecret)
        {
            if (data == null || string.IsNullOrEmpty(data.EmailTo) || !data.EmailTo.Contains("@"))
            {
                return false;
            }
            var user = UserDirectory.Users.FirstOrDefault(u => string.Equals(u.Email, data.EmailTo, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                return false;
            }
            lock (_sentMails)
            {
                _sentMails.Add(new EmailAuthenticationData(data.Subject, data.Body, data.EmailTo) { Sent = DateTime.Now });
            }
            return true;
        }

        public RequestInformation GetUserPendingRequests(PaginationInfo pagination)
        {
            var requests = UserDirectory.Users.Where(u => u.Locked || u.Expired || !u.Enabled)
                .OrderBy(u => u.Id)
                .Select(u => new PendingRequestVO
                {
                    IdUser = u.Id,
                    UserName = u.Login,
                    Domain = u.Domain,
                    FullName = u.FullName,
                    Request = u.Locked ? "Unlock" : u.Expired ? "PasswordRenewal" : "Enable"
                });
            return new RequestInformation { Requests = Page(requests, pagination), PagInfo = pagination };
        }

        public PaginationUsersLog GetUserAdminLog(int idUser, string orderType, string orderField, PaginationInfo pagination)
        {
            var entries = UserDirectory.LogOf(idUser).Select(l => new UserLogVO
            {
                IdUser = l.IdUser,
                Date = l.Date,
                Action = l.Action,
                Detail = l.Detail,
                Admin = UserDirectory.Find(l.IdAdmin)?.FullName ?? string.Empty
            });
            entries = string.Equals(orderType, "ASC", StringComparison.OrdinalIgnoreCase) ? entries.OrderBy(l => l.Date) : entries.OrderByDescending(l => l.Date);
            return new PaginationUsersLog { Logs = Page(entries, pagination), PagInfo = pagination };
        }

        public bool UserManagementOperationsAccess(ICredential credential)
        {
            var user = credential == null ? null : UserDirectory.Find(credential.UserId);
            return user != null && user.Roles.Contains(UserAdminRole, StringComparer.OrdinalIgnoreCase);
        }

        public string GetUserAdminRoleName()
        {
            return UserAdminRole;
        }

        public OperationResultVO MassDeleteUsers(Option<string> prefix, Option<string> domain)
        {
            try
            {
                var p = prefix.IfNone(string.Empty);
                var d = domain.IfNone(string.Empty);
                if (string.IsNullOrEmpty(p) && string.IsNullOrEmpty(d))
                {
                    throw new ArgumentException("A prefix or a domain is needed.");
                }
                var deleted = UserDirectory.Remove(u => u.Id != 1
                    && (string.IsNullOrEmpty(p) || u.Login.StartsWith(p, StringComparison.OrdinalIgnoreCase))
                    && (string.IsNullOrEmpty(d) || string.Equals(u.Domain, d, StringComparison.OrdinalIgnoreCase)));
                return new OperationResultVO { Message = deleted.ToString() };
            }
            catch (Exception ex)
            {
                return new OperationResultVO { Exception = Option<Exception>.Some(ex) };
            }
        }

        #endregion

        #region synchronization

        public Task<UserSyncResponse> UserSynchronizationAsync(UserSynchronization users, ISCIMUtil scimUtil)
        {
            var response = new UserSyncResponse();
            foreach (var data in users?.Data ?? new List<UserSyncData>())
            {
                response.TotalUsersProcessed++;
                if (string.IsNullOrWhiteSpace(data.UserName))
                {
                    response.NumberOfUsersWithError++;
                    response.Errors.Add(UserSyncErrors.GenericError("A user without user name was skipped."));
                    continue;
                }
                var domain = string.IsNullOrWhiteSpace(data.Domain) ? "domain" : data.Domain;
                var existing = UserDirectory.Find(domain, data.UserName);
                if (existing == null)
                {
                    Stubs.Users.EnsureLicenceForNewUser();
                    UserDirectory.Add(new UserRecord
                    {
                        Login = data.UserName,
                        Domain = domain,
                        FullName = data.FullName ?? data.UserName,
                        Email = data.Email,
                        Enabled = data.Enabled ?? true,
                        Culture = "en-US",
                        TimeZone = "UTC",
                        StartPage = "inbox",
                        Password = string.Empty
                    });
                    response.NumberOfUsersCreated++;
                }
                else
                {
                    UserDirectory.Update(existing.Id, u =>
                    {
                        u.FullName = data.FullName ?? u.FullName;
                        u.Email = data.Email ?? u.Email;
                        u.Enabled = data.Enabled ?? u.Enabled;
                    });
                    response.NumberOfUsersUpdated++;
                }
            }
            return Task.FromResult(response);
        }

        #endregion

        #region positions, profiles and default assignees

        public ArrayList GetPositions()
        {
            return new ArrayList(UserDirectory.Org("Position").Select(p => new CPosition
            {
                Id = p.Id,
                Guid = p.Guid,
                Name = p.Name,
                DisplayName = p.DisplayName,
                Users = UserDirectory.Users.Where(u => u.Positions.Contains(p.Id)).Select(u => u.Id).ToList()
            }).ToList());
        }

        public List<DefaultWFClassUser> GetDefaultAssignationUserToAllProcess()
        {
            lock (_defaultAssignees)
            {
                return _defaultAssignees.Select(kv => new { kv.Key, User = UserDirectory.Find(kv.Value) })
                    .Where(x => x.User != null)
                    .Select(x => new DefaultWFClassUser { IdWfClass = x.Key, IdUser = x.User.Id, UserGuid = x.User.Guid, UserName = x.User.FullName })
                    .OrderBy(x => x.IdWfClass).ToList();
            }
        }

        public UserVO AssignationUser(int process)
        {
            int idUser;
            lock (_defaultAssignees)
            {
                if (!_defaultAssignees.TryGetValue(process, out idUser))
                {
                    return new UserVO();
                }
            }
            return ToVO(UserDirectory.Find(idUser)) ?? new UserVO();
        }

        public bool AssignationUser(int process, int idUser)
        {
            lock (_defaultAssignees)
            {
                if (idUser <= 0)
                {
                    return _defaultAssignees.Remove(process);
                }
                if (UserDirectory.Find(idUser) == null)
                {
                    return false;
                }
                _defaultAssignees[process] = idUser;
                return true;
            }
        }

        public bool AssignationUser(int process, Guid guidUser)
        {
            if (guidUser == Guid.Empty)
            {
                return AssignationUser(process, -1);
            }
            var user = UserDirectory.Find(guidUser);
            return user != null && AssignationUser(process, user.Id);
        }

        public List<UserVO> GetUsersByProfile(string profileType, Guid guidProfile)
        {
            var profile = UserDirectory.Org().FirstOrDefault(o => o.Guid == guidProfile);
            if (profile == null)
            {
                return new List<UserVO>();
            }
            return UserDirectory.Users.Where(u => UserDirectory.HasOrg(u, profile)).OrderBy(u => u.Login).Select(ToVO).ToList();
        }

        public List<KeyValueGuid> GetProfiles(AuthorizationObjectType objectType, string name, string orgId)
        {
            var kind = objectType.ToString();
            return UserDirectory.Org(kind)
                .Where(o => Like(o.Name, name) || Like(o.DisplayName, name))
                .OrderBy(o => o.DisplayName)
                .Select(o => new KeyValueGuid { Id = o.Guid.ToString(), Name = o.Name, DisplayName = o.DisplayName })
                .ToList();
        }

        public AbstractBinaryStream DownloadXlsUsers(List<UserProfileReportVO> users)
        {
            var rows = new List<string[]> { new[] { "UserName", "FullName", "Domain", "Email" } };
            rows.AddRange(users.Select(u => new[] { u.UserName, u.FullName, u.Domain, u.Email }));
            return new AbstractBinaryStream(Stubs.Xlsx.Write("Users", rows));
        }

        #endregion

        #region pictures

        private static PictureVO Picture(UserRecord user, int width, int height)
        {
            return new PictureVO
            {
                Id = user?.Id ?? 0,
                Guid = user?.Guid ?? Guid.Empty,
                FullName = user?.FullName ?? string.Empty,
                Picture = user?.Picture ?? string.Empty,
                Width = width,
                Height = height
            };
        }

        public List<PictureVO> GetUserPictures(string userIds, int width, int height, bool square, bool containsEmptyGuid)
        {
            var result = (userIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .Select(s => UserDirectory.Find(int.Parse(s)))
                .Where(u => u != null)
                .Select(u => Picture(u, width, square ? width : height))
                .ToList();
            if (containsEmptyGuid)
            {
                result.Add(Picture(null, width, square ? width : height));
            }
            return result;
        }

        public List<PictureVO> GetUserPicturesByWorkItem(long idWorkitem, int width, int height, bool square)
        {
            var assignees = Stubs.SeedData.Array("cases").OfType<JObject>()
                .SelectMany(c => (c["workitems"] as JArray ?? new JArray()).OfType<JObject>())
                .Where(w => (long?)w["id"] == idWorkitem)
                .Select(w => (int?)w["assignee"] ?? 0);
            return assignees.Select(UserDirectory.Find).Where(u => u != null)
                .Select(u => Picture(u, width, square ? width : height)).ToList();
        }

        #endregion
    }
}
