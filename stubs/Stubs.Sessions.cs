// Stand-in helper: the sign-in sessions that the authentication stand-ins create (keyed by the
// session cookie's value), kept in memory for the life of the process. The users themselves are
// PrireNor.Organization.Users.UserDirectory (seed.json "users").
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Stubs
{
    /// <summary>One sign-in session.</summary>
    public partial class SessionRecord
    {
        public string Id { get; set; }
        public int UserId { get; set; }
        public string ValidationMethod { get; set; }
        public DateTime Created { get; set; } = DateTime.UtcNow;
        public DateTime LastSeen { get; set; } = DateTime.UtcNow;
        public string XsrfToken { get; set; }
        /// <summary>A user that passed the password but still owes a second-factor code.</summary>
        public bool PendingMfa { get; set; }
        public string MfaCode { get; set; }
        /// <summary>A session opened by a federated assertion (SAML2, WS-Federation): its requests carry a claims identity.</summary>
        public bool Federated { get; set; }
    }

    /// <summary>Sign-in sessions, keyed by the value of the session cookie.</summary>
    public static partial class Sessions
    {
        public const string CookieName = "PrireNorSession";

        private static readonly ConcurrentDictionary<string, SessionRecord> _sessions = new ConcurrentDictionary<string, SessionRecord>();

        public static SessionRecord Create(int userId, string validationMethod)
        {
            var session = new SessionRecord
            {
                Id = Guid.NewGuid().ToString("N"),
                UserId = userId,
                ValidationMethod = validationMethod,
                XsrfToken = Guid.NewGuid().ToString("N")
            };
            _sessions[session.Id] = session;
            return session;
        }

        public static SessionRecord Get(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            if (_sessions.TryGetValue(id, out var session))
            {
                session.LastSeen = DateTime.UtcNow;
                return session;
            }
            return null;
        }

        public static bool End(string id)
        {
            return !string.IsNullOrEmpty(id) && _sessions.TryRemove(id, out _);
        }

        /// <summary>Ends every session of a user; returns how many.</summary>
        public static int EndAllOf(int userId)
        {
            var ids = _sessions.Values.Where(s => s.UserId == userId).Select(s => s.Id).ToList();
            foreach (var id in ids) _sessions.TryRemove(id, out _);
            return ids.Count;
        }

        public static List<SessionRecord> All() => _sessions.Values.ToList();
    }
}
