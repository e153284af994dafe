// Stand-in for the missing product library PrireNor.Organization.Users: the organization's user
// directory (users, roles, groups, positions of the seed data, kept and changed in memory) and the
// user-properties service (its import template).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;

namespace PrireNor.Organization.Users
{
    /// <summary>One user of the directory (mutable: settings, pictures and authentication data change in memory).</summary>
    public partial class UserRecord
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Login { get; set; }
        public string Domain { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Culture { get; set; }
        public bool Enabled { get; set; }
        /// <summary>Whether the user is active (the seed data's "active"; same as Enabled).</summary>
        public bool Active { get { return Enabled; } set { Enabled = value; } }
        public bool Locked { get; set; }
        public bool Expired { get; set; }
        public bool EnabledForAssignation { get; set; } = true;
        public List<string> Roles { get; set; } = new List<string>();
        public List<string> Groups { get; set; } = new List<string>();
        public List<int> Positions { get; set; } = new List<int>();
        public List<int> Locations { get; set; } = new List<int>();
        public List<int> Skills { get; set; } = new List<int>();
        public string StartPage { get; set; }
        public bool? NotifyByEmail { get; set; }
        public bool? DelegateEnabled { get; set; }
        public int IdDelegateUser { get; set; }
        public int IdBoss { get; set; }
        public string Picture { get; set; }
        public string TimeZone { get; set; }
        public DateTime CreatedOn { get; set; } = new DateTime(2026, 1, 1);

        public string DomainAndLogin => Domain + "\\" + Login;

        /// <summary>Same as DomainAndLogin.</summary>
        public string DomainAndUsername => DomainAndLogin;
    }

    /// <summary>A named organizational object (role, group, position, location, skill, area, organization).</summary>
    public partial class OrgItem
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Kind { get; set; }
    }

    /// <summary>One administration-log entry of a user.</summary>
    public partial class UserLogEntry
    {
        public int IdUser { get; set; }
        public DateTime Date { get; set; }
        public string Action { get; set; }
        public string Detail { get; set; }
        public int IdAdmin { get; set; }
    }

    /// <summary>
    /// The user directory: the seed data's users, roles and groups (positions, locations and skills
    /// come from the optional seed keys of the same names) and what requests change in them.
    /// </summary>
    public static partial class UserDirectory
    {
        private static readonly object _lock = new object();
        private static List<UserRecord> _users;
        private static List<OrgItem> _org;
        private static readonly List<UserLogEntry> _log = new List<UserLogEntry>();

        /// <summary>The deterministic GUID of an organizational object of a kind.</summary>
        public static Guid OrgGuid(string kind, int id)
        {
            var bytes = new byte[8];
            var k = (kind ?? string.Empty).ToUpperInvariant();
            for (var i = 0; i < k.Length && i < 8; i++)
            {
                bytes[i] = (byte)k[i];
            }
            return new Guid(id, 0x0F0F, 0x4A4A, bytes);
        }

        private static void EnsureLoaded()
        {
            if (_users != null)
            {
                return;
            }
            lock (_lock)
            {
                if (_users != null)
                {
                    return;
                }
                var org = new List<OrgItem>();
                foreach (var kind in new[] { "roles", "groups", "positions", "locations", "skills", "areas", "organizations" })
                {
                    var singular = kind.TrimEnd('s');
                    singular = char.ToUpperInvariant(singular[0]) + singular.Substring(1);
                    foreach (JObject item in Stubs.SeedData.Array(kind).OfType<JObject>())
                    {
                        var id = (int?)item["id"] ?? 0;
                        var name = (string)item["name"];
                        org.Add(new OrgItem
                        {
                            Id = id,
                            Guid = item["guid"] != null ? Guid.Parse((string)item["guid"]) : OrgGuid(singular, id),
                            Name = name,
                            DisplayName = (string)item["displayName"] ?? name,
                            Kind = singular
                        });
                    }
                }
                if (!org.Any(o => o.Kind == "Organization"))
                {
                    org.Add(new OrgItem { Id = 1, Guid = OrgGuid("Organization", 1), Name = "Default", DisplayName = "Default organization", Kind = "Organization" });
                }
                var users = new List<UserRecord>();
                foreach (JObject u in Stubs.SeedData.Array("users").OfType<JObject>())
                {
                    var active = (bool?)u["active"] ?? true;
                    users.Add(new UserRecord
                    {
                        Id = (int)u["id"],
                        Guid = Guid.Parse((string)u["guid"]),
                        Login = (string)u["login"],
                        Domain = (string)u["domain"] ?? "domain",
                        Password = (string)u["password"],
                        FullName = (string)u["fullName"],
                        Email = (string)u["email"],
                        Culture = (string)u["culture"] ?? "en-US",
                        Enabled = active,
                        Locked = (bool?)u["locked"] ?? false,
                        Roles = (u["roles"] as JArray)?.Select(r => (string)r).ToList() ?? new List<string>(),
                        Groups = (u["groups"] as JArray)?.Select(r => (string)r).ToList() ?? new List<string>(),
                        Positions = (u["positions"] as JArray)?.Select(r => (int)r).ToList() ?? new List<int>(),
                        Locations = (u["locations"] as JArray)?.Select(r => (int)r).ToList() ?? new List<int>(),
                        Skills = (u["skills"] as JArray)?.Select(r => (int)r).ToList() ?? new List<int>(),
                        IdBoss = (int?)u["boss"] ?? 0,
                        TimeZone = (string)u["timeZone"] ?? "UTC",
                        StartPage = "inbox",
                        NotifyByEmail = true,
                        DelegateEnabled = false
                    });
                }
                _org = org;
                _users = users;
            }
        }

        /// <summary>A snapshot of every user.</summary>
        public static List<UserRecord> Users
        {
            get { EnsureLoaded(); lock (_lock) { return _users.ToList(); } }
        }

        /// <summary>A snapshot of the organizational objects, optionally of one kind (Role, Group, Position, Location, Skill, Area, Organization).</summary>
        public static List<OrgItem> Org(string kind = null)
        {
            EnsureLoaded();
            lock (_lock)
            {
                return _org.Where(o => kind == null || string.Equals(o.Kind, kind, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        public static UserRecord Find(int id) => Users.FirstOrDefault(u => u.Id == id);

        public static UserRecord Find(Guid guid) => Users.FirstOrDefault(u => u.Guid == guid);

        public static UserRecord Find(string domain, string login)
        {
            if (login == null)
            {
                return null;
            }
            if (domain == null && login.Contains("\\"))
            {
                var parts = login.Split('\\');
                domain = parts[0];
                login = parts[1];
            }
            return Users.FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(domain) || string.Equals(u.Domain, domain, StringComparison.OrdinalIgnoreCase)));
        }

        public static List<string> Domains => Users.Select(u => u.Domain).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(d => d).ToList();

        /// <summary>Adds a user with the next free id; returns it.</summary>
        public static UserRecord Add(UserRecord user)
        {
            EnsureLoaded();
            lock (_lock)
            {
                user.Id = _users.Count == 0 ? 1 : _users.Max(u => u.Id) + 1;
                if (user.Guid == Guid.Empty)
                {
                    user.Guid = Guid.NewGuid();
                }
                _users.Add(user);
                return user;
            }
        }

        /// <summary>Removes the users that match; returns how many.</summary>
        public static int Remove(Func<UserRecord, bool> predicate)
        {
            EnsureLoaded();
            lock (_lock)
            {
                return _users.RemoveAll(u => predicate(u));
            }
        }

        /// <summary>Changes one user under the directory's lock; false when there is no such user.</summary>
        public static bool Update(int id, Action<UserRecord> change)
        {
            EnsureLoaded();
            lock (_lock)
            {
                var user = _users.FirstOrDefault(u => u.Id == id);
                if (user == null)
                {
                    return false;
                }
                change(user);
                return true;
            }
        }

        /// <summary>Whether the user holds the organizational object (by kind and id).</summary>
        public static bool HasOrg(UserRecord user, OrgItem item)
        {
            switch (item.Kind)
            {
                case "Role": return user.Roles.Contains(item.Name, StringComparer.OrdinalIgnoreCase);
                case "Group": return user.Groups.Contains(item.Name, StringComparer.OrdinalIgnoreCase);
                case "Position": return user.Positions.Contains(item.Id);
                case "Location": return user.Locations.Contains(item.Id);
                case "Skill": return user.Skills.Contains(item.Id);
                case "Organization": return true;
                default: return false;
            }
        }

        /// <summary>Gives the user the organizational object, or takes it away; true when something changed.</summary>
        public static bool SetOrg(int idUser, OrgItem item, bool member)
        {
            var changed = false;
            var found = Update(idUser, user =>
            {
                if (HasOrg(user, item) == member)
                {
                    return;
                }
                changed = true;
                switch (item.Kind)
                {
                    case "Role": if (member) user.Roles.Add(item.Name); else user.Roles.RemoveAll(r => string.Equals(r, item.Name, StringComparison.OrdinalIgnoreCase)); break;
                    case "Group": if (member) user.Groups.Add(item.Name); else user.Groups.RemoveAll(r => string.Equals(r, item.Name, StringComparison.OrdinalIgnoreCase)); break;
                    case "Position": if (member) user.Positions.Add(item.Id); else user.Positions.Remove(item.Id); break;
                    case "Location": if (member) user.Locations.Add(item.Id); else user.Locations.Remove(item.Id); break;
                    case "Skill": if (member) user.Skills.Add(item.Id); else user.Skills.Remove(item.Id); break;
                    default: changed = false; break;
                }
            });
            return found && changed;
        }

        public static void Log(int idUser, int idAdmin, string action, string detail)
        {
            lock (_log)
            {
                _log.Add(new UserLogEntry { IdUser = idUser, IdAdmin = idAdmin, Action = action, Detail = detail, Date = DateTime.Now });
            }
        }

        public static List<UserLogEntry> LogOf(int idUser)
        {
            lock (_log)
            {
                return _log.Where(l => l.IdUser == idUser).ToList();
            }
        }
    }

    /// <summary>The user-properties service: the import template of user properties.</summary>
    public partial interface IUserPropertiesService
    {
        Prirenor.Web.RestServices.Framework.ValueObjects.AbstractBinaryStream GetTemplate();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class UserPropertiesService : IUserPropertiesService
    {
        /// <summary>A workbook with the header row of the user properties and one row per user of the directory.</summary>
        public Prirenor.Web.RestServices.Framework.ValueObjects.AbstractBinaryStream GetTemplate()
        {
            var rows = new List<string[]> { new[] { "Domain", "UserName", "FullName", "Email", "Enabled" } };
            rows.AddRange(UserDirectory.Users.Select(u => new[] { u.Domain, u.Login, u.FullName, u.Email, u.Enabled ? "true" : "false" }));
            return new Prirenor.Web.RestServices.Framework.ValueObjects.AbstractBinaryStream(Stubs.Xlsx.Write("UserProperties", rows));
        }
    }
}
