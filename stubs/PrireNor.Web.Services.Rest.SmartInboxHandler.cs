// Stand-in for the missing product library PrireNor.Web.Services.Rest.SmartInboxHandler: smart inboxes
// (a user's saved inbox views: processes, filters, columns; or default ones an administrator creates
// for everybody), sharing, and the filter helpers (processes, profiles, columns, entity values, tasks),
// kept in memory over the process engine, the user directory and the seed data's entities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using PrireNor.Organization.Users;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.SmartInboxHandler
{
    /// <summary>An error answer: the error.</summary>
    public partial class ErrorModeler<T>
    {
        public ErrorModeler(T error)
        {
            Error = error;
        }

        public T Error { get; }
    }

    public partial interface ISmartInboxHandlerFacade
    {
        List<JObject> GetAllSmartInbox();
        bool TryGetSmartInbox(Guid smartInboxId, Guid? owner, out JObject smartInbox);
        List<JObject> GetProcesses();
        List<JObject> GetProfiles(string wildCard);
        List<JObject> GetCustomizedColumns(List<Guid> processes);
        bool ShareSmartInbox(Guid smartInboxId, List<string> recipients, out Dictionary<string, string> errorDetail);
        List<JObject> GetEntityInstances(Guid entityGuid, string wildcard, int rows);
        bool CreateUserSmartInbox(JObject data, out string error);
        bool CreateDefaultSmartInbox(JObject data, out string error);
        List<JObject> GetDefaultSmartInbox();
        bool UpdateSmartInbox(Guid smartInboxId, JObject data, bool partial);
        bool DeleteSmartInbox(Guid smartInboxId);
        List<JObject> GetUserTasksForSmartInboxFilter(Guid smartInboxId, List<Guid> wfClassList);
        List<JObject> GetUserTasksForProcessInboxFilter(int wfClassId);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class SmartInboxHandlerFacade : ISmartInboxHandlerFacade
    {
        private static readonly List<JObject> _inboxes = new List<JObject>();

        private readonly PrireNor.Authentication.Service.IAuthenticationService _authenticationService;

        public SmartInboxHandlerFacade(PrireNor.Authentication.Service.IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
        }

        /// <summary>The signed-in user (null outside a request or when nobody is signed in).</summary>
        private UserRecord CurrentUser()
        {
            var context = HttpContext.Current;
            var credential = context == null ? null : _authenticationService.GetCurrentCredential(context);
            return credential == null ? null : UserDirectory.Find(credential.UserId);
        }

        private static Guid IdOf(JObject inbox) => Guid.Parse((string)inbox["id"]);

        private static Guid? OwnerOf(JObject inbox) => inbox["owner"] == null || inbox["owner"].Type == JTokenType.Null ? (Guid?)null : Guid.Parse((string)inbox["owner"]);

        private static List<Guid> SharedWith(JObject inbox) => (inbox["sharedWith"] as JArray ?? new JArray()).Select(t => Guid.Parse((string)t)).ToList();

        private static bool IsDefault(JObject inbox) => (bool?)inbox["isDefault"] ?? false;

        private static JObject Find(Guid id)
        {
            return _inboxes.FirstOrDefault(i => IdOf(i) == id);
        }

        public List<JObject> GetAllSmartInbox()
        {
            var user = CurrentUser();
            lock (_inboxes)
            {
                return _inboxes.Where(i => IsDefault(i) || (user != null && (OwnerOf(i) == user.Guid || SharedWith(i).Contains(user.Guid))))
                    .OrderBy(i => IsDefault(i) ? 0 : 1).ThenBy(i => (string)i["name"])
                    .Select(i => (JObject)i.DeepClone()).ToList();
            }
        }

        public bool TryGetSmartInbox(Guid smartInboxId, Guid? owner, out JObject smartInbox)
        {
            lock (_inboxes)
            {
                var inbox = Find(smartInboxId);
                smartInbox = inbox == null || (owner.HasValue && OwnerOf(inbox) != owner) ? null : (JObject)inbox.DeepClone();
                return smartInbox != null;
            }
        }

        public List<JObject> GetProcesses()
        {
            return Stubs.ProcessEngine.Processes().OrderBy(p => p.DisplayName).Select(p => new JObject
            {
                ["id"] = p.Guid.ToString(),
                ["idWfClass"] = p.Id,
                ["name"] = p.Name,
                ["displayName"] = p.DisplayName
            }).ToList();
        }

        public List<JObject> GetProfiles(string wildCard)
        {
            return UserDirectory.Org().Where(o => o.Kind != "Organization"
                    && (string.IsNullOrEmpty(wildCard) || (o.DisplayName ?? o.Name).IndexOf(wildCard.Trim('*', '%'), StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(o => o.Kind).ThenBy(o => o.DisplayName)
                .Select(o => new JObject { ["id"] = o.Guid.ToString(), ["type"] = o.Kind, ["name"] = o.Name, ["displayName"] = o.DisplayName })
                .ToList();
        }

        private static JObject Entity(Guid guid)
        {
            return Stubs.SeedData.Array("entities").OfType<JObject>().FirstOrDefault(e => Guid.Parse((string)e["guid"]) == guid);
        }

        /// <summary>The attributes of the processes' entities, as columns (one per entity and attribute).</summary>
        public List<JObject> GetCustomizedColumns(List<Guid> processes)
        {
            var columns = new List<JObject>();
            foreach (var process in (processes ?? new List<Guid>()).Select(g => Stubs.ProcessEngine.FindProcess(g)).Where(p => p != null))
            {
                var entity = Entity(process.EntityGuid);
                foreach (JObject attribute in (entity?["attributes"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    columns.Add(new JObject
                    {
                        ["process"] = process.Guid.ToString(),
                        ["entity"] = (string)entity["guid"],
                        ["xpath"] = (string)entity["name"] + "." + (string)attribute["name"],
                        ["name"] = (string)attribute["name"],
                        ["type"] = (string)attribute["type"]
                    });
                }
            }
            return columns;
        }

        public bool ShareSmartInbox(Guid smartInboxId, List<string> recipients, out Dictionary<string, string> errorDetail)
        {
            errorDetail = new Dictionary<string, string>();
            lock (_inboxes)
            {
                var inbox = Find(smartInboxId);
                if (inbox == null)
                {
                    return false;
                }
                var shared = SharedWith(inbox);
                foreach (var recipient in recipients ?? new List<string>())
                {
                    Guid guid;
                    var user = Guid.TryParse(recipient, out guid) ? UserDirectory.Find(guid) : UserDirectory.Find(null, recipient);
                    if (user == null)
                    {
                        errorDetail[recipient ?? string.Empty] = "The user does not exist.";
                    }
                    else if (OwnerOf(inbox) == user.Guid)
                    {
                        errorDetail[recipient] = "The user owns the smart inbox.";
                    }
                    else if (!shared.Contains(user.Guid))
                    {
                        shared.Add(user.Guid);
                    }
                }
                inbox["sharedWith"] = new JArray(shared.Select(g => g.ToString()));
                return true;
            }
        }

        /// <summary>Rows of the entity whose business key (or any value) contains the wildcard; at most rows rows (all for 0).</summary>
        public List<JObject> GetEntityInstances(Guid entityGuid, string wildcard, int rows)
        {
            var entity = Entity(entityGuid);
            if (entity == null)
            {
                return new List<JObject>();
            }
            var key = (entity["attributes"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(a => (bool?)a["businessKey"] ?? false)?["name"]?.ToString();
            var text = (wildcard ?? string.Empty).Trim('*', '%');
            var found = (entity["rows"] as JArray ?? new JArray()).OfType<JObject>()
                .Where(r => text.Length == 0 || r.Properties().Any(p => p.Name != "surrogateKey" && ((string)p.Value ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(r => new JObject { ["id"] = r["surrogateKey"], ["displayName"] = key != null ? r[key] : r["surrogateKey"] });
            return (rows > 0 ? found.Take(rows) : found).ToList();
        }

        private bool Create(JObject data, bool isDefault, out string error)
        {
            error = string.Empty;
            var name = (string)data?["name"];
            if (string.IsNullOrWhiteSpace(name))
            {
                error = "The smart inbox needs a name.";
                return true;
            }
            var user = CurrentUser();
            if (!isDefault && user == null)
            {
                error = "Nobody is signed in.";
                return true;
            }
            lock (_inboxes)
            {
                Guid id;
                if (!Guid.TryParse((string)data["id"], out id) || id == Guid.Empty)
                {
                    id = Guid.NewGuid();
                }
                var owner = isDefault ? (Guid?)null : user.Guid;
                if (Find(id) != null || _inboxes.Any(i => IsDefault(i) == isDefault && OwnerOf(i) == owner && string.Equals((string)i["name"], name, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
                var inbox = (JObject)data.DeepClone();
                inbox["id"] = id.ToString();
                inbox["owner"] = owner?.ToString();
                inbox["isDefault"] = isDefault;
                inbox["sharedWith"] = inbox["sharedWith"] as JArray ?? new JArray();
                inbox["created"] = DateTime.Now;
                _inboxes.Add(inbox);
                return true;
            }
        }

        public bool CreateUserSmartInbox(JObject data, out string error)
        {
            return Create(data, false, out error);
        }

        public bool CreateDefaultSmartInbox(JObject data, out string error)
        {
            return Create(data, true, out error);
        }

        public List<JObject> GetDefaultSmartInbox()
        {
            lock (_inboxes)
            {
                return _inboxes.Where(IsDefault).OrderBy(i => (string)i["name"]).Select(i => (JObject)i.DeepClone()).ToList();
            }
        }

        /// <summary>Replaces the inbox's definition, or (partial) merges the given properties into it; its id, owner and kind stay.</summary>
        public bool UpdateSmartInbox(Guid smartInboxId, JObject data, bool partial)
        {
            lock (_inboxes)
            {
                var inbox = Find(smartInboxId);
                if (inbox == null || data == null)
                {
                    return false;
                }
                var kept = new JObject { ["id"] = inbox["id"], ["owner"] = inbox["owner"], ["isDefault"] = inbox["isDefault"], ["sharedWith"] = inbox["sharedWith"], ["created"] = inbox["created"] };
                if (!partial)
                {
                    inbox.RemoveAll();
                }
                inbox.Merge(data, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                inbox.Merge(kept);
                inbox["modified"] = DateTime.Now;
                return true;
            }
        }

        public bool DeleteSmartInbox(Guid smartInboxId)
        {
            lock (_inboxes)
            {
                return _inboxes.RemoveAll(i => IdOf(i) == smartInboxId) > 0;
            }
        }

        private static JObject Task(Stubs.ProcessRecord process, Stubs.TaskRecord task)
        {
            return new JObject
            {
                ["id"] = task.Guid.ToString(),
                ["idTask"] = task.Id,
                ["name"] = task.Name,
                ["displayName"] = task.DisplayName,
                ["process"] = process.Guid.ToString(),
                ["processName"] = process.DisplayName
            };
        }

        /// <summary>The tasks of the listed processes, or (for an empty list) of the processes of the smart inbox.</summary>
        public List<JObject> GetUserTasksForSmartInboxFilter(Guid smartInboxId, List<Guid> wfClassList)
        {
            var processes = wfClassList;
            if (processes == null || processes.Count == 0)
            {
                JObject inbox;
                lock (_inboxes)
                {
                    inbox = Find(smartInboxId);
                }
                processes = (inbox?["processes"] as JArray ?? new JArray()).Select(t =>
                {
                    Guid guid;
                    int id;
                    var text = t.Type == JTokenType.Object ? (string)t["id"] : (string)t;
                    return Guid.TryParse(text, out guid) ? guid : int.TryParse(text, out id) ? Stubs.ProcessEngine.FindProcess(id)?.Guid ?? Guid.Empty : Guid.Empty;
                }).ToList();
            }
            return processes.Select(g => Stubs.ProcessEngine.FindProcess(g)).Where(p => p != null)
                .SelectMany(p => p.Tasks.Select(t => Task(p, t))).ToList();
        }

        public List<JObject> GetUserTasksForProcessInboxFilter(int wfClassId)
        {
            var process = Stubs.ProcessEngine.FindProcess(wfClassId);
            return process == null ? new List<JObject>() : process.Tasks.Select(t => Task(process, t)).ToList();
        }
    }
}
