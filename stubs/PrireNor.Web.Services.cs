// Stand-in for the missing product library PrireNor.Web.Services: the bases of the site's SOAP web
// services (ASMX; the ones with an ISecure*SOA contract also serve WCF). Each exposes a few plain
// web methods over the stand-ins' state: the global cache, the entities' rows, the localized texts,
// the process engine's cases.
using System;
using System.Linq;
using System.Web.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.Cache;
using PrireNor.Web.Services.WCF;

namespace PrireNor.Web.Services
{
    internal static class SoaUtil
    {
        public static int UserId(string login)
        {
            var name = login ?? string.Empty;
            var slash = name.IndexOf('\\');
            var user = PrireNor.Organization.Users.UserDirectory.Find(slash > 0 ? name.Substring(0, slash) : null, slash > 0 ? name.Substring(slash + 1) : name);
            if (user == null)
            {
                throw new ArgumentException("The user " + login + " does not exist.");
            }
            return user.Id;
        }

        public static string UserLogin(int id)
        {
            return PrireNor.Organization.Users.UserDirectory.Find(id)?.Login;
        }

        public static JObject Case(Stubs.CaseRecord rec)
        {
            var process = Stubs.ProcessEngine.FindProcess(rec.ProcessId);
            return new JObject
            {
                ["caseId"] = rec.Id,
                ["process"] = process?.Name,
                ["status"] = rec.Status,
                ["created"] = rec.Created.ToString("yyyy-MM-ddTHH:mm:ss"),
                ["creator"] = UserLogin(rec.CreatorId),
                ["pendingActivities"] = new JArray(rec.Pending.Select(w => new JObject
                {
                    ["workItemId"] = w.Id,
                    ["task"] = Stubs.ProcessEngine.FindTask(w.TaskId)?.Name,
                    ["assignee"] = UserLogin(w.AssigneeId)
                }))
            };
        }
    }

    /// <summary>The cache web service (see ISecureCacheSOA).</summary>
    public partial class CWSCache : WebService, ISecureCacheSOA
    {
        [WebMethod]
        public int CleanUpCache(string region, string key)
        {
            return CCacheManager.GlobalCache.Remove(region, key);
        }

        [WebMethod]
        public string[] GetCacheEntries(string region)
        {
            return CCacheManager.GlobalCache.GetAllData()
                .Where(e => region == "*" || string.Equals(e.Name, region, StringComparison.OrdinalIgnoreCase))
                .Select(e => region == "*" ? e.Name + "/" + e.Key : e.Key)
                .ToArray();
        }
    }

    /// <summary>The entity-manager web service (see ISecureEntityManagerSOA).</summary>
    public partial class CEntitySOAWrapper : WebService, ISecureEntityManagerSOA
    {
        [WebMethod]
        public string GetEntityInstances(string entityName)
        {
            var rows = Stubs.EntityData.Rows(entityName);
            if (rows == null)
            {
                throw new ArgumentException("The entity " + entityName + " does not exist.");
            }
            return new JArray(rows).ToString(Formatting.None);
        }

        [WebMethod]
        public int SaveEntityInstance(string entityName, string instanceJson)
        {
            return Stubs.EntityData.Save(entityName, JObject.Parse(instanceJson));
        }
    }

    /// <summary>The localization web service: a localized interface text.</summary>
    public partial class CWSLocalization : WebService
    {
        /// <summary>The text of key in the category for the culture (the key itself when it has none).</summary>
        [WebMethod]
        public string GetLocalizedText(string category, string key, string culture)
        {
            string text;
            var texts = Prirenor.Metadata.Multilanguage.LanguageCatalog.Texts(category, culture);
            return texts != null && texts.TryGetValue(key, out text) ? text : key;
        }
    }

    /// <summary>The query web service (see ISecureQuerySOA).</summary>
    public partial class CQuerySOAWrapper : WebService, ISecureQuerySOA
    {
        [WebMethod]
        public string QueryCases(string processName, string status)
        {
            var cases = Stubs.ProcessEngine.Cases()
                .Where(c => string.IsNullOrEmpty(processName)
                            || string.Equals(Stubs.ProcessEngine.FindProcess(c.ProcessId)?.Name, processName, StringComparison.OrdinalIgnoreCase))
                .Where(c => string.IsNullOrEmpty(status) || string.Equals(c.Status, status, StringComparison.OrdinalIgnoreCase))
                .Select(SoaUtil.Case);
            return new JArray(cases).ToString(Formatting.None);
        }
    }

    /// <summary>The test web service: answers the message it is given, with the server that answers.</summary>
    public partial class CWSVirtualTest : WebService
    {
        [WebMethod]
        public string TestConnection(string message)
        {
            return message + " (" + Environment.MachineName + ", " + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + ")";
        }
    }

    /// <summary>The asynchronous-workflow web service: runs an activity left to the engine.</summary>
    public partial class CWSAsynch : WebService
    {
        /// <summary>Completes the pending workitem for its assignee and answers the case's new state.</summary>
        [WebMethod]
        public string ExecuteAsynchActivity(long workItemId)
        {
            var workItem = Stubs.ProcessEngine.FindWorkItem(workItemId);
            if (workItem == null)
            {
                throw new ArgumentException("The workitem " + workItemId + " does not exist.");
            }
            var rec = Stubs.ProcessEngine.Advance(workItemId, workItem.AssigneeId);
            return SoaUtil.Case(rec).ToString(Formatting.None);
        }
    }

    /// <summary>The workflow-engine web service (see ISecureWorkflowEngineSOA).</summary>
    public partial class CWorkflowSOAWrapper : WebService, ISecureWorkflowEngineSOA
    {
        [WebMethod]
        public string CreateCase(string processName, string userLogin)
        {
            var process = Stubs.ProcessEngine.Processes().FirstOrDefault(p => string.Equals(p.Name, processName, StringComparison.OrdinalIgnoreCase));
            if (process == null)
            {
                throw new ArgumentException("The process " + processName + " does not exist.");
            }
            var rec = Stubs.ProcessEngine.StartCase(process.Id, SoaUtil.UserId(userLogin));
            return SoaUtil.Case(rec).ToString(Formatting.None);
        }

        [WebMethod]
        public string GetCaseInfo(int caseId)
        {
            var rec = Stubs.ProcessEngine.FindCase(caseId);
            if (rec == null)
            {
                throw new ArgumentException("The case " + caseId + " does not exist.");
            }
            return SoaUtil.Case(rec).ToString(Formatting.None);
        }
    }
}

namespace PrireNor.Web.Services
{
    using System.Web.Services;

    /// <summary>The base of the site's own web services: a web service that says which user calls it.</summary>
    public partial class CWebService : WebService
    {
        /// <summary>The signed-in user's domain\login (null without a session).</summary>
        [WebMethod]
        public string WhoAmI()
        {
            var credential = Prirenor.Injection.ServiceLocator.GlobalLazyComponentForLegacyCode<PrireNor.Authentication.Service.IAuthenticationService>.Service
                .GetCurrentCredential(Context);
            return credential == null ? null : credential.Domain + "\\" + credential.UserName;
        }
    }
}
