// Stand-in for the missing product library PrireNor.Authentication: the signed-in user's credential
// (CCredential, built from a user of the user directory) and the HTTP module that validates each
// request's session (SessionValidationModule).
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

namespace PrireNor.Authentication
{
    using System.Linq;
    using PrireNor.Organization.Users;

    public partial class CCredential
    {
        public bool IsInRole(int idRole)
        {
            var user = UserDirectory.Find(UserId);
            var role = UserDirectory.Org("Role").FirstOrDefault(r => r.Id == idRole);
            return user != null && role != null && UserDirectory.HasOrg(user, role);
        }

        /// <summary>The name of the user's time zone (the same value as TimeZone).</summary>
        public string TimeZoneName => TimeZone;
    }
}

namespace PrireNor.Authentication
{
    using System.Web;
    using System.Web.SessionState;
    using PrireNor.Authentication.Service;

    /// <summary>
    /// Validates each request's session before the handler runs (AuthenticationService.ValidateRequest:
    /// bearer token, HTTP Basic or the PrireNorSession cookie), so that HttpContext.User is the
    /// signed-in user when the REST authorization filter reads it; asks ASP.NET for the session
    /// state on every request (Web API handlers have none otherwise) so that sign-ins are also kept
    /// in the ASP.NET session. Register it in Web.config (system.web/httpModules and
    /// system.webServer/modules): type="PrireNor.Authentication.SessionValidationModule, PrireNor.Stubs".
    /// </summary>
    public partial class SessionValidationModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) => AuthenticationService.ValidateRequest(((HttpApplication)sender).Context);
            application.PostAuthorizeRequest += (sender, e) =>
            {
                try
                {
                    ((HttpApplication)sender).Context.SetSessionStateBehavior(SessionStateBehavior.Required);
                }
                catch (System.Exception)
                {
                    // A host without session state keeps the cookie sessions only.
                }
            };
            application.PostAcquireRequestState += (sender, e) =>
            {
                var context = ((HttpApplication)sender).Context;
                var credential = AuthenticationService.ValidateRequest(context);
                if (credential != null && context.Session != null && credential.ValidationMethod == SessionValidationMethod.ValidationMethod.Session)
                {
                    context.Session[AuthenticationService.SessionKey] = credential.SessionId;
                }
            };
        }

        public void Dispose()
        {
        }
    }
}

namespace PrireNor.Authentication
{
    public partial class CCredential
    {
        /// <summary>The organization a case started with this credential is created in (-1 or 0: the default).</summary>
        public int idOrganizationForNewCase { get; set; } = -1;
    }
}
