// Stand-in for the missing product library PrireNor.Authorization.Services: the authorization pages
// (each page has a stable GUID) and the web application's permission check (a user is granted a page
// when one of its roles holds it, as the authorization facade reads it from the seed data).
using System;
using System.Linq;
using PrireNor.Defs;
using PrireNor.Defs.Authorization;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata;
using Prirenor.Metadata.Authorization;

namespace PrireNor.Authorization.Services
{
    public partial interface IAuthorizationPagesService
    {
        Guid GetGuidPageBy(AuthorizationPages page);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AuthorizationPagesService : IAuthorizationPagesService
    {
        /// <summary>The page's GUID: its enum value in the first field.</summary>
        public Guid GetGuidPageBy(AuthorizationPages page)
        {
            return new Guid((int)page, 0x0A0A, 0x4B4B, 0x8C, 0x8C, 0x50, 0x41, 0x47, 0x45, 0x00, 0x00);
        }

        /// <summary>The page of a GUID made by GetGuidPageBy, or null.</summary>
        public static AuthorizationPages? PageOf(Guid guid)
        {
            var bytes = guid.ToByteArray();
            var value = BitConverter.ToInt32(bytes, 0);
            var page = (AuthorizationPages)value;
            return Enum.IsDefined(typeof(AuthorizationPages), page) && new AuthorizationPagesService().GetGuidPageBy(page) == guid ? page : (AuthorizationPages?)null;
        }
    }

    public partial interface IWebAppAuthorizationManager
    {
        AuthorizationJsonPermissionStatus IsPermissionGranted(AuthorizationObjectType objectType, Guid objectId, AuthorizationPermissionType permission, ICredential credential);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class WebAppAuthorizationManager : IWebAppAuthorizationManager
    {
        /// <summary>ACCEPTED when the object is a page the user holds; Denied otherwise (no user, unknown object, page not held).</summary>
        public AuthorizationJsonPermissionStatus IsPermissionGranted(AuthorizationObjectType objectType, Guid objectId, AuthorizationPermissionType permission, ICredential credential)
        {
            var page = AuthorizationPagesService.PageOf(objectId);
            if (credential == null || credential.UserId <= 0 || page == null)
            {
                return AuthorizationJsonPermissionStatus.Denied;
            }
            return PrireNor.Web.Services.Rest.AuthorizationHandler.Facade.AuthorizationHandlerFacade.IsPageAuthorized(credential, page.Value)
                ? AuthorizationJsonPermissionStatus.ACCEPTED
                : AuthorizationJsonPermissionStatus.Denied;
        }
    }
}
