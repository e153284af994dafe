// Stand-in for the missing product library PrireNor.Web.Services.Rest.UserAuthorizationReportHandler.Facade:
// the Excel reports of the active users' authorizations (roles, groups) and of the inactive users.
using System.Collections.Generic;
using System.Linq;
using PrireNor.Defs;
using PrireNor.Organization.Users;
using Prirenor.Injection.Attributes;
using Prirenor.Web.RestServices.Framework.ValueObjects;

namespace PrireNor.Web.Services.Rest.UserAuthorizationReportHandler.Facade
{
    public partial interface IUserAuthorizationReportHandlerFacade
    {
        AbstractBinaryStream DownloadXLSXUserAuthorizationReport(ICredential credential);
        AbstractBinaryStream DownloadXLSXDisabledUserAuthorizationReport(ICredential credential);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class UserAuthorizationReportHandlerFacade : IUserAuthorizationReportHandlerFacade
    {
        private static AbstractBinaryStream Report(string sheet, bool enabled)
        {
            var rows = new List<string[]> { new[] { "Domain", "UserName", "FullName", "Email", "Roles", "Groups" } };
            rows.AddRange(UserDirectory.Users.Where(u => u.Enabled == enabled).OrderBy(u => u.Domain).ThenBy(u => u.Login)
                .Select(u => new[] { u.Domain, u.Login, u.FullName, u.Email, string.Join(", ", u.Roles), string.Join(", ", u.Groups) }));
            return new AbstractBinaryStream(Stubs.Xlsx.Write(sheet, rows));
        }

        public AbstractBinaryStream DownloadXLSXUserAuthorizationReport(ICredential credential)
        {
            return Report("ActiveUsers", true);
        }

        public AbstractBinaryStream DownloadXLSXDisabledUserAuthorizationReport(ICredential credential)
        {
            return Report("InactiveUsers", false);
        }
    }
}
