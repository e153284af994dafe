// Stand-in for the missing product library PrireNor.Authentication: the signed-in user's credential
// (CCredential), built from a user of the seed data's directory (Stubs.Users).
using System;
using PrireNor.Defs;

namespace PrireNor.Authentication
{
    public partial class CCredential : ICredential
    {
        public CCredential()
        {
        }

        public CCredential(PrireNor.Organization.Users.UserRecord user)
        {
            UserId = user.Id;
            UserName = user.Login;
            Domain = user.Domain;
            FullName = user.FullName;
            GuidUser = user.Guid;
            Email = user.Email;
            Culture = user.Culture;
            TimeZone = user.TimeZone;
        }

        /// <summary>A credential of nobody: no session.</summary>
        public static CCredential Anonymous()
        {
            return new CCredential { UserName = "", Domain = "", FullName = "", IsAnonymous = true };
        }

        public int UserId { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string FullName { get; set; }

        public Guid GuidUser { get; set; }

        public string Email { get; set; }

        public string TimeZone { get; set; }

        public string Culture { get; set; }

        public bool canViewReportsAdhoc { get; set; }

        /// <summary>True when no user is signed in.</summary>
        public bool IsAnonymous { get; set; }

        /// <summary>How the request's session was validated (see ValidationMethod).</summary>
        public string ValidationMethod { get; set; }

        /// <summary>The session (cookie value) or access token that carried the credential.</summary>
        public string SessionId { get; set; }

        public string DomainAndUsername => (Domain ?? "") + "\\" + (UserName ?? "");
    }
}
