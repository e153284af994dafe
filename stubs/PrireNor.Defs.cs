// Stand-in for the missing product library PrireNor.Defs: shared definitions (the signed-in user's
// credential, server utilities).
namespace PrireNor.Defs
{
    using System;

    public partial interface ICredential
    {
        /// <summary>The signed-in user's id (0 for an anonymous credential).</summary>
        int UserId { get; }

        string UserName { get; }

        string Domain { get; }

        string FullName { get; }

        Guid GuidUser { get; }

        /// <summary>The user's time zone id (TimeZoneInfo id), or null for the server's.</summary>
        string TimeZone { get; }

        /// <summary>The user's culture name, e.g. en-US.</summary>
        string Culture { get; }

        bool canViewReportsAdhoc { get; set; }
    }
}

namespace PrireNor.Defs
{
    public static partial class UtilServer
    {
        /// <summary>A data provider on the database of the DSNDB setting.</summary>
        public static Prirenor.DA.IDataProvider CreateDataProvider()
        {
            return Prirenor.DA.CDataServiceFactory.getDatabaseFactory().createDataProvider();
        }
    }
}

namespace PrireNor.Defs
{
    using System;
    using System.Text;

    public enum ENumberError
    {
        None = 0,
        Unauthorized = 401,
        NotFound = 404,
        Unknown = 500
    }

    public enum EPrefix
    {
        Server,
        Mobile
    }

    public static partial class UtilServer
    {
        /// <summary>The message and stack of an exception and of each inner exception.</summary>
        public static string ExtractException(Exception exception)
        {
            var text = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                text.AppendLine(current.GetType().FullName + ": " + current.Message);
                text.AppendLine(current.StackTrace);
            }
            return text.ToString();
        }

        public static string ReplaceLessAndGreaterToUnicode(string text)
        {
            return text?.Replace("<", "\\u003c").Replace(">", "\\u003e");
        }

        public static bool ContainsXSSCharacters(string text)
        {
            return !string.IsNullOrEmpty(text) && text.IndexOfAny(new[] { '<', '>', '"', '\'', '%', ';', '(', ')', '&', '+' }) >= 0;
        }

        public static string GetAppName()
        {
            return Prirenor.Settings.CSettingsFactory.Settings["Project"] ?? System.Web.Hosting.HostingEnvironment.SiteName ?? AppDomain.CurrentDomain.FriendlyName;
        }

        public static string GetServerName()
        {
            return Environment.MachineName;
        }
    }
}

namespace PrireNor.Defs
{
    using System;

    /// <summary>
    /// The HTTP status of a failed request, kept in the global cache (region "WKPL", key
    /// "LastException" + session number) for the error handler to report.
    /// </summary>
    public partial class BaseHandlerException : Exception
    {
        public BaseHandlerException(int statusCode, string statusDescription) : this(statusCode, statusDescription, null) { }

        public BaseHandlerException(int statusCode, string statusDescription, Exception innerException)
            : base(statusDescription, innerException)
        {
            StatusCode = statusCode;
            StatusDescription = statusDescription;
        }

        public int StatusCode { get; set; }

        public string StatusDescription { get; set; }

        /// <summary>
        /// Keeps a failure of this request as the last one of its session (global cache, region
        /// "WKPL", key "LastException" + session id), for the error handler to report.
        /// </summary>
        public static BaseHandlerException KeepAsLast(System.Web.HttpContext context, int statusCode, string statusDescription, Exception innerException = null)
        {
            var error = new BaseHandlerException(statusCode, statusDescription, innerException);
            if (context?.Session != null)
            {
                PrireNor.Cache.CCacheManager.GlobalCache.Add("WKPL", "LastException" + context.Session.SessionID, error);
            }
            return error;
        }
    }
}

namespace PrireNor.Defs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using PrireNor.Defs.ValueObjects;
    using PrireNor.Organization.Users;
    using Prirenor.Injection.Attributes;
    using Prirenor.Metadata;
    using Prirenor.Metadata.Authorization;

    /// <summary>Business-layer authorization: what a user may see (pages, applications, processes, categories).</summary>
    public partial interface IBLAuthorization
    {
        bool HasAccessToPage(ICredential credential, AuthorizationPages page);

        bool HasAccessToApplication(ICredential credential, Guid applicationGuid);

        List<int> GetWfClassAuthorizedItems(ICredential credential, AuthorizationPermissionType permission, AuthorizationObjectType objectType, bool includeDisabled, bool onlyLatestVersion);

        IEnumerable<CategoryInfoVO> GetTreeUserCategories(ICredential credential);

        IEnumerable<CategoryInfoVO> GetTreeUserCategoriesWithLiveProcesses(ICredential credential);
    }

    /// <summary>
    /// Users with the Admin role may do everything; other enabled users see the applications and
    /// processes of the seed data but no administration page.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class BLAuthorization : IBLAuthorization
    {
        /// <summary>The stable Guid of a seed application (seed applications carry an int id only).</summary>
        public static Guid ApplicationGuid(int idApplication) => Stubs.ProcessEngine.StableGuid("application", idApplication);

        public static Guid CategoryGuid(int idCategory) => Stubs.ProcessEngine.StableGuid("category", idCategory);

        private static UserRecord User(ICredential credential) =>
            credential == null ? null : UserDirectory.Find(credential.UserId);

        private static bool IsAdmin(UserRecord user) =>
            user != null && user.Roles.Any(r => string.Equals(r, "Admin", StringComparison.OrdinalIgnoreCase));

        /// <summary>Admins may open every page; other enabled users the pages their roles hold (seed.json "pageAuthorizations").</summary>
        public bool HasAccessToPage(ICredential credential, AuthorizationPages page)
        {
            var user = User(credential);
            return user != null && user.Enabled
                && (IsAdmin(user) || PrireNor.Web.Services.Rest.AuthorizationHandler.Facade.AuthorizationHandlerFacade.IsPageAuthorized(credential, page));
        }

        public bool HasAccessToApplication(ICredential credential, Guid applicationGuid)
        {
            var user = User(credential);
            return user != null && user.Enabled &&
                   Stubs.SeedData.Array("applications").OfType<JObject>().Any(a => ApplicationGuid((int)a["id"]) == applicationGuid);
        }

        public List<int> GetWfClassAuthorizedItems(ICredential credential, AuthorizationPermissionType permission, AuthorizationObjectType objectType, bool includeDisabled, bool onlyLatestVersion)
        {
            var user = User(credential);
            if (user == null || !user.Enabled)
            {
                return new List<int>();
            }
            return Stubs.ProcessEngine.Processes().Select(p => p.Id).ToList();
        }

        public IEnumerable<CategoryInfoVO> GetTreeUserCategories(ICredential credential)
        {
            var user = User(credential);
            if (user == null || !user.Enabled)
            {
                return new List<CategoryInfoVO>();
            }
            var processes = Stubs.ProcessEngine.Processes();
            var result = new List<CategoryInfoVO>();
            foreach (JObject application in Stubs.SeedData.Array("applications").OfType<JObject>())
            {
                foreach (JObject category in (application["categories"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var ids = (category["processes"] as JArray ?? new JArray()).Select(t => (int)t).ToList();
                    result.Add(new CategoryInfoVO
                    {
                        Id = (int)category["id"],
                        Guid = CategoryGuid((int)category["id"]),
                        Name = (string)category["name"],
                        DisplayName = (string)category["displayName"] ?? (string)category["name"],
                        IdApplication = (int)application["id"],
                        ApplicationDisplayName = (string)application["displayName"] ?? (string)application["name"],
                        Processes = processes.Where(p => ids.Contains(p.Id))
                            .Select(p => new CategoryProcessInfoVO { Id = p.Id, Guid = p.Guid, DisplayName = p.DisplayName })
                            .ToList()
                    });
                }
            }
            return result;
        }

        public IEnumerable<CategoryInfoVO> GetTreeUserCategoriesWithLiveProcesses(ICredential credential)
        {
            var result = GetTreeUserCategories(credential).ToList();
            var live = PrireNor.Web.Interfaces.AdhocProcesses.LiveProcessState.PublishedProcesses();
            foreach (var category in result)
            {
                category.Processes.AddRange(live.Where(p => p.Category == category.Guid)
                    .Select(p => new CategoryProcessInfoVO { Guid = p.Id.Value, DisplayName = p.DisplayName, IsLiveProcess = true }));
            }
            var uncategorized = live.Where(p => !p.Category.HasValue || result.All(c => c.Guid != p.Category)).ToList();
            if (result.Count > 0 || uncategorized.Count > 0)
            {
                if (uncategorized.Count > 0)
                {
                    result.Add(new CategoryInfoVO
                    {
                        Name = "LiveProcesses",
                        DisplayName = "Live processes",
                        Processes = uncategorized.Select(p => new CategoryProcessInfoVO { Guid = p.Id.Value, DisplayName = p.DisplayName, IsLiveProcess = true }).ToList()
                    });
                }
            }
            return result;
        }
    }
}

namespace PrireNor.Defs
{
    public partial interface ICredential
    {
        /// <summary>Whether the user holds the role of that id (the ids of the seed data's "roles").</summary>
        bool IsInRole(int idRole);
    }
}

namespace PrireNor.Defs
{
    using System.Reflection;
    using System.Web;

    /// <summary>
    /// Host shims: HttpResponse.HeadersWritten and HttpContext.IsWebSocketRequest read through
    /// reflection, because Mono's System.Web has neither member (a direct call fails to compile
    /// at run time there). Mono keeps "headers sent" in a private field and has no WebSockets.
    /// </summary>
    public static partial class HttpHostExtensions
    {
        public static bool HeadersWritten(this HttpResponse response)
        {
            var property = typeof(HttpResponse).GetProperty("HeadersWritten", BindingFlags.Instance | BindingFlags.Public);
            if (property != null)
            {
                return (bool)property.GetValue(response);
            }
            var field = typeof(HttpResponse).GetField("headers_sent", BindingFlags.Instance | BindingFlags.NonPublic);
            return field != null && (bool)field.GetValue(response);
        }

        public static bool IsWebSocketRequest(this HttpContext context)
        {
            var property = typeof(HttpContext).GetProperty("IsWebSocketRequest", BindingFlags.Instance | BindingFlags.Public);
            return property != null && (bool)property.GetValue(context);
        }
    }
}

namespace PrireNor.Defs
{
    /// <summary>The date formats that the REST layer writes and reads.</summary>
    public static partial class DateTimeDefinitions
    {
        /// <summary>The format of dates inside JSON (ISO 8601 without zone).</summary>
        public const string jsonDateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
    }
}

namespace PrireNor.Defs
{
    using System;
    using Prirenor.Metadata.Configuration;
    using Prirenor.Settings;

    /// <summary>
    /// The database versions the program runs on: the version the database states (BIZAGIINFO
    /// VersionClass) must have the major version of the appSetting SupportedDbVersion (default 11).
    /// </summary>
    public static partial class CDatabaseVersions
    {
        /// <summary>True when the database's version is supported; version is the version read (or the error met).</summary>
        public static bool IsDbVersionSupported(out string version)
        {
            try
            {
                version = new PrirenorInfoManager().GetValue(PrirenorInfoKeys.VersionClass);
            }
            catch (Exception ex)
            {
                version = ex.Message;
                return false;
            }
            var supported = CSettingsFactory.Settings["SupportedDbVersion"];
            if (string.IsNullOrEmpty(supported))
            {
                supported = "11";
            }
            return !string.IsNullOrEmpty(version) && (version == supported || version.StartsWith(supported.TrimEnd('.') + ".", StringComparison.Ordinal));
        }
    }
}

namespace PrireNor.Defs
{
    /// <summary>How an entity's rows are keyed for its administration: by an integer surrogate key, or by a text key (a business key).</summary>
    public enum EntityKeyType
    {
        Integer,
        SurrogateKey
    }
}

namespace PrireNor.Defs
{
    using System.Collections.Generic;
    using System.Linq;

    public partial interface IBLAuthorization
    {
        /// <summary>The pages the user may open.</summary>
        IEnumerable<Prirenor.Metadata.AuthorizationPages> GetPageAccess(ICredential credential);
    }

    public partial class BLAuthorization
    {
        public IEnumerable<Prirenor.Metadata.AuthorizationPages> GetPageAccess(ICredential credential)
        {
            return System.Enum.GetValues(typeof(Prirenor.Metadata.AuthorizationPages)).Cast<Prirenor.Metadata.AuthorizationPages>()
                .Where(p => HasAccessToPage(credential, p)).ToList();
        }
    }
}
