// Stand-in for the missing product library Prirenor.Interfaces.AuthLog: the authentication log
// (sign-in, sign-out and refusal events per user), kept in memory; searched by domain, user name,
// dates and event (sub)type; a user's sign-in before the current one.
using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;

namespace Prirenor.Interfaces.AuthLog
{
    public enum AuthenticationLogEventType
    {
        All = 0,
        Login = 1,
        Logout = 2,
        LoginFailed = 3,
        PasswordChange = 4,
        AccountLocked = 5
    }

    public enum AuthenticationLogEventSubType
    {
        All = 0,
        Success = 1,
        WrongPassword = 2,
        UnknownUser = 3,
        DisabledUser = 4,
        LockedUser = 5,
        SessionExpired = 6
    }

    /// <summary>One event of the authentication log.</summary>
    public partial class AuthLogInfo
    {
        public int Id { get; set; }
        public int IdUser { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public DateTime Date { get; set; }
        public AuthenticationLogEventType EventType { get; set; }
        public AuthenticationLogEventSubType EventSubType { get; set; }
        public string Detail { get; set; }
        public string ClientAddress { get; set; }
    }

    /// <summary>The filters of an authentication-log search (empty or zero filters match everything).</summary>
    public partial class AuthLogParameters
    {
        public string Domain { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public DateTime? DtFrom { get; set; }
        public DateTime? DtTo { get; set; }
        public AuthenticationLogEventType EventType { get; set; }
        public AuthenticationLogEventSubType EventSubType { get; set; }
    }

    /// <summary>The authentication log, in memory for the life of the process.</summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AuthLogService
    {
        private static readonly List<AuthLogInfo> _entries = new List<AuthLogInfo>();

        /// <summary>Adds an event; returns it with its id and date.</summary>
        public static AuthLogInfo Write(int idUser, string domain, string userName, AuthenticationLogEventType type, AuthenticationLogEventSubType subType, string detail = null)
        {
            lock (_entries)
            {
                var entry = new AuthLogInfo
                {
                    Id = _entries.Count + 1,
                    IdUser = idUser,
                    Domain = domain,
                    UserName = userName,
                    Date = DateTime.Now,
                    EventType = type,
                    EventSubType = subType,
                    Detail = detail
                };
                _entries.Add(entry);
                return entry;
            }
        }

        /// <summary>The events that match the filters, newest first.</summary>
        public List<AuthLogInfo> Search(AuthLogParameters parameters)
        {
            lock (_entries)
            {
                return _entries.Where(e =>
                        (string.IsNullOrEmpty(parameters.Domain) || string.Equals(e.Domain, parameters.Domain, StringComparison.OrdinalIgnoreCase))
                        && (string.IsNullOrEmpty(parameters.UserName) || (e.UserName ?? string.Empty).IndexOf(parameters.UserName, StringComparison.OrdinalIgnoreCase) >= 0)
                        && (!parameters.DtFrom.HasValue || e.Date >= parameters.DtFrom.Value)
                        && (!parameters.DtTo.HasValue || e.Date <= parameters.DtTo.Value)
                        && (parameters.EventType == AuthenticationLogEventType.All || e.EventType == parameters.EventType)
                        && (parameters.EventSubType == AuthenticationLogEventSubType.All || e.EventSubType == parameters.EventSubType))
                    .OrderByDescending(e => e.Id)
                    .ToList();
            }
        }

        /// <summary>The user's latest successful sign-in, or null when there is none.</summary>
        public static AuthLogInfo LatestLogin(int idUser)
        {
            return Logins(idUser).FirstOrDefault();
        }

        /// <summary>
        /// The user's sign-in before the current one (the latest); NoPreviousLoginFoundException when the
        /// user has signed in at most once.
        /// </summary>
        public AuthLogInfo GetLastLoginDate(int idUser)
        {
            var previous = Logins(idUser).Skip(1).FirstOrDefault();
            if (previous == null)
            {
                throw new PrireNor.Log.ExceptionManagement.NoPreviousLoginFoundException("The user " + idUser + " has no sign-in before the current one.");
            }
            return previous;
        }

        private static List<AuthLogInfo> Logins(int idUser)
        {
            lock (_entries)
            {
                return _entries.Where(e => e.IdUser == idUser && e.EventType == AuthenticationLogEventType.Login)
                    .OrderByDescending(e => e.Id).ToList();
            }
        }
    }
}
