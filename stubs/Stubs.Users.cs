// Stand-in helper (namespace Stubs): a short way to the seed data's users for the stand-ins; it hands
// on to the one user directory (PrireNor.Organization.Users.UserDirectory), so every stand-in sees
// the same users and the changes requests make to them. The stand-ins that add a user ask the licence
// first (EnsureLicenceForNewUser).
using System;
using System.Collections.Generic;
using PrireNor.Defs.Licensing.ExceptionManagement;
using PrireNor.Organization.Users;
using PrireNor.Web.Services.Rest.LicenseHandler.Facade;
using Prirenor.Injection;

namespace Stubs
{
    public static partial class Users
    {
        /// <summary>Every user of the directory (a snapshot).</summary>
        public static List<UserRecord> All() => UserDirectory.Users;

        /// <summary>The user of the id, or null.</summary>
        public static UserRecord FindById(int id) => UserDirectory.Find(id);

        /// <summary>The user of the GUID, or null.</summary>
        public static UserRecord FindByGuid(Guid guid) => UserDirectory.Find(guid);

        /// <summary>The user of the domain and login, or null.</summary>
        public static UserRecord FindByLogin(string domain, string login) => UserDirectory.Find(domain, login);

        /// <summary>
        /// Asks the licence (ILicenseHandlerFacade.CanAddNewUser) whether a user can be added; when it
        /// says no, throws the product's licence error with the licence's message.
        /// </summary>
        public static void EnsureLicenceForNewUser()
        {
            var answer = ServiceLocator.GlobalLazyComponentForLegacyCode<ILicenseHandlerFacade>.Service.CanAddNewUser();
            if (!(answer.TryGetValue("canAddNewUser", out var canAdd) && canAdd is bool yes && yes))
            {
                throw new CLicenseException("CanNotAddNewUser", Convert.ToString(answer["message"]));
            }
        }
    }
}
