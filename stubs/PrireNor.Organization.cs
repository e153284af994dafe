// Stand-in for the missing product library PrireNor.Organization: the organization's users (the
// signed-in user as the pages see it).
using PrireNor.Defs;

namespace PrireNor.Organization
{
    public partial class CUser
    {
        public CUser() { }

        public CUser(ICredential credential)
        {
            Credential = credential;
        }

        /// <summary>The credential of the user's session.</summary>
        public ICredential Credential { get; set; }
    }
}

namespace PrireNor.Organization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.Organization.Users;
    using PrireNor.Organization.WorkingTime;
    using Prirenor.Injection.Attributes;

    /// <summary>A position of the organization and its users.</summary>
    public partial class CPosition
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public List<int> Users { get; set; } = new List<int>();
    }

    /// <summary>The organization manager: users' working-time schemas and their own working-time data.</summary>
    public partial interface IOrganizationManager
    {
        CWorkingTimeSchema getWorkingTimeSchemaByUserId(int idUser);
        CWorkingTimeUserDataCollection getWorkingTimeUserDataCollection(int idUser);
        bool SaveUserWorkingTimeData(int idUser, Guid idSchema, WorkingTimeSchemaData data);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class OrganizationManager : IOrganizationManager
    {
        private static readonly Dictionary<int, Guid> _userSchemas = new Dictionary<int, Guid>();
        private static readonly Dictionary<int, List<CWorkingTimeUserData>> _userData = new Dictionary<int, List<CWorkingTimeUserData>>();

        /// <summary>The user's schema (the default schema when none was given to it); null for an unknown user.</summary>
        public CWorkingTimeSchema getWorkingTimeSchemaByUserId(int idUser)
        {
            if (UserDirectory.Find(idUser) == null)
            {
                return null;
            }
            Guid id;
            lock (_userSchemas)
            {
                if (!_userSchemas.TryGetValue(idUser, out id))
                {
                    id = CWorkingTimeSchema.DefaultId;
                }
            }
            return CWorkingTimeSchema.All.FirstOrDefault(s => s.Id == id) ?? CWorkingTimeSchema.All.First();
        }

        public CWorkingTimeUserDataCollection getWorkingTimeUserDataCollection(int idUser)
        {
            var collection = new CWorkingTimeUserDataCollection();
            lock (_userData)
            {
                List<CWorkingTimeUserData> data;
                if (_userData.TryGetValue(idUser, out data))
                {
                    collection.AddRange(data.OrderBy(d => d.From));
                }
            }
            return collection;
        }

        /// <summary>Gives the user the schema and replaces its own data; false for an unknown user or schema.</summary>
        public bool SaveUserWorkingTimeData(int idUser, Guid idSchema, WorkingTimeSchemaData data)
        {
            if (UserDirectory.Find(idUser) == null || CWorkingTimeSchema.All.All(s => s.Id != idSchema))
            {
                return false;
            }
            lock (_userSchemas)
            {
                _userSchemas[idUser] = idSchema;
            }
            lock (_userData)
            {
                _userData[idUser] = (data?.UserData ?? new List<CWorkingTimeUserData>())
                    .Select(d => new CWorkingTimeUserData
                    {
                        Id = d.Id == Guid.Empty ? Guid.NewGuid() : d.Id,
                        IdUser = idUser,
                        From = d.From,
                        To = d.To,
                        Working = d.Working,
                        Description = d.Description
                    }).ToList();
            }
            return true;
        }
    }
}

namespace PrireNor.Organization
{
    using System;
    using System.Collections.Generic;
    using PrireNor.Organization.Users;
    using Prirenor.Injection.Attributes;

    public partial class CUser
    {
        /// <summary>The user's id in the directory.</summary>
        public int Id { get; set; }

        public Guid UserGuid { get; set; }

        public string UserName { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }

        public bool Enabled { get; set; }

        internal static CUser From(UserRecord record)
        {
            return new CUser
            {
                Id = record.Id,
                UserGuid = record.Guid,
                UserName = record.Login,
                FullName = record.FullName,
                Email = record.Email,
                Enabled = record.Enabled
            };
        }
    }

    /// <summary>Reads the organization's users (the user directory of the seed data).</summary>
    public partial interface IUserManager
    {
        CUser getUser(int idUser);

        CUser getUser(Guid guidUser);

        /// <summary>Turns on the user's notification by messenger (push).</summary>
        void ActivateNotifByMessenger(int idUser);

        void DeactivateNotifByMessenger(int idUser);

        bool IsNotifByMessengerActive(int idUser);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class UserManager : IUserManager
    {
        private readonly HashSet<int> _notifByMessenger = new HashSet<int>();

        public void ActivateNotifByMessenger(int idUser)
        {
            lock (_notifByMessenger) { _notifByMessenger.Add(idUser); }
        }

        public void DeactivateNotifByMessenger(int idUser)
        {
            lock (_notifByMessenger) { _notifByMessenger.Remove(idUser); }
        }

        public bool IsNotifByMessengerActive(int idUser)
        {
            lock (_notifByMessenger) { return _notifByMessenger.Contains(idUser); }
        }

        /// <summary>The user of that id; KeyNotFoundException when there is none.</summary>
        public CUser getUser(int idUser)
        {
            var record = UserDirectory.Find(idUser) ?? throw new KeyNotFoundException($"User {idUser} does not exist.");
            return CUser.From(record);
        }

        /// <summary>The user of that Guid; KeyNotFoundException when there is none.</summary>
        public CUser getUser(Guid guidUser)
        {
            var record = UserDirectory.Find(guidUser) ?? throw new KeyNotFoundException($"User {guidUser} does not exist.");
            return CUser.From(record);
        }
    }
}

namespace PrireNor.Organization
{
    using System;
    using System.Collections.Generic;
    using PrireNor.Organization.Users;

    /// <summary>A user's preferences that working-time calculations read (its id and time zone).</summary>
    public partial class CUserPreferences
    {
        public int IdUser { get; set; }
        public string TimeZone { get; set; }
    }

    public partial class CUser
    {
        public CUserPreferences UserPreferences => new CUserPreferences
        {
            IdUser = Id,
            TimeZone = UserDirectory.Find(Id)?.TimeZone
        };
    }

    /// <summary>The organization's users, for legacy callers that create the manager themselves.</summary>
    public partial class CUserManager
    {
        /// <summary>The user of that id; KeyNotFoundException when there is none.</summary>
        public CUser getUser(int idUser)
        {
            var record = UserDirectory.Find(idUser) ?? throw new KeyNotFoundException($"User {idUser} does not exist.");
            return CUser.From(record);
        }

        /// <summary>The user of that Guid; KeyNotFoundException when there is none.</summary>
        public CUser getUser(Guid guidUser)
        {
            var record = UserDirectory.Find(guidUser) ?? throw new KeyNotFoundException($"User {guidUser} does not exist.");
            return CUser.From(record);
        }
    }
}

namespace PrireNor.Organization
{
    using System.Collections.Generic;
    using PrireNor.Organization.Users;

    public partial class CUser
    {
        /// <summary>The user's id: the directory id, else the id of the session's credential.</summary>
        public int idUser => Id != 0 ? Id : (Credential?.UserId ?? 0);
    }

    /// <summary>The organizations of the installation (the directory's "Organization" objects).</summary>
    public partial class COrganizationManager
    {
        /// <summary>True when there is more than one organization.</summary>
        public bool isMultiOrganization()
        {
            return UserDirectory.Org("Organization").Count > 1;
        }

        public List<OrgItem> getOrganizations()
        {
            return UserDirectory.Org("Organization");
        }
    }
}
