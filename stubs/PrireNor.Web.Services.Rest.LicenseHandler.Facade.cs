// Stand-in for the missing product library PrireNor.Web.Services.Rest.LicenseHandler.Facade: the licence
// facade. This stand-in always refuses: there is no valid licence and nothing creates one, so no user can
// be added under a licence.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Prirenor.Injection.Attributes;
using Prirenor.Web.RestServices.Framework.ValueObjects;

namespace PrireNor.Web.Services.Rest.LicenseHandler.Facade
{
    public partial interface ILicenseHandlerFacade
    {
        Dictionary<string, object> GetLicense();

        /// <summary>The licence status as a text file (an AbstractBinaryStream).</summary>
        object DownloadLicenseStatus();

        Dictionary<string, object> CanAddNewUser();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LicenseHandlerFacade : ILicenseHandlerFacade
    {
        private const string NoLicence = "No valid licence is installed.";

        private static int ActiveUsers()
        {
            return Stubs.SeedData.Array("users").Count(u => u.Value<bool?>("active") ?? false);
        }

        public Dictionary<string, object> GetLicense()
        {
            return new Dictionary<string, object>
            {
                { "valid", false },
                { "message", NoLicence },
                { "licensedUsers", 0 },
                { "activeUsers", ActiveUsers() },
                { "expirationDate", null }
            };
        }

        public object DownloadLicenseStatus()
        {
            var text = "License status at " + DateTime.UtcNow.ToString("u") + Environment.NewLine
                       + "valid: false" + Environment.NewLine
                       + "message: " + NoLicence + Environment.NewLine
                       + "licensedUsers: 0" + Environment.NewLine
                       + "activeUsers: " + ActiveUsers() + Environment.NewLine;
            return new AbstractBinaryStream(Encoding.UTF8.GetBytes(text));
        }

        public Dictionary<string, object> CanAddNewUser()
        {
            return new Dictionary<string, object>
            {
                { "canAddNewUser", false },
                { "message", NoLicence }
            };
        }
    }
}
