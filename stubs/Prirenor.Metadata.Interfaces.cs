// Stand-in for the missing product library Prirenor.Metadata.Interfaces: the metadata manager, which
// reads and writes metadata objects in the in-memory repository (Stubs.MetadataStore).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;

namespace Prirenor.Metadata.Interfaces
{
    public partial interface IMetadataManager
    {
        T GetById<T>(Guid id);

        T GetById<T>(Guid id, LoadType loadType);

        List<T> GetByParentId<T>(Guid parentId);

        List<T> GetByParentId<T>(Guid parentId, LoadType loadType);

        List<T> GetAll<T>();

        List<T> GetAll<T>(LoadType loadType);

        /// <summary>The objects of type T matching a tag filter such as "published = 'true'".</summary>
        List<T> GetByTag<T>(string tag, LoadType loadType);

        /// <summary>Runs the given steps in order as one change set.</summary>
        void ExecuteChangeSet(params Action[] steps);

        void SaveWithOperationalChangeSet<T>(T item);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class MetadataManager : IMetadataManager
    {
        public T GetById<T>(Guid id) => Stubs.MetadataStore.Get<T>(id);

        public T GetById<T>(Guid id, LoadType loadType) => Stubs.MetadataStore.Get<T>(id);

        public List<T> GetByParentId<T>(Guid parentId) => Stubs.MetadataStore.Children<T>(parentId);

        public List<T> GetByParentId<T>(Guid parentId, LoadType loadType) => Stubs.MetadataStore.Children<T>(parentId);

        public List<T> GetAll<T>() => Stubs.MetadataStore.All<T>();

        public List<T> GetAll<T>(LoadType loadType)
        {
            Stubs.OpsSeed.Ensure();
            return Stubs.MetadataStore.All<T>();
        }

        public List<T> GetByTag<T>(string tag, LoadType loadType)
        {
            var conditions = ParseTag(tag);
            return Stubs.MetadataStore.All<T>().Where(item => Matches(item, conditions)).ToList();
        }

        public void ExecuteChangeSet(params Action[] steps)
        {
            foreach (var step in steps ?? new Action[0])
            {
                step?.Invoke();
            }
        }

        public void SaveWithOperationalChangeSet<T>(T item)
        {
            Stubs.MetadataStore.Put(item);
        }

        /// <summary>Reads "name = 'value'" conditions joined by "and".</summary>
        private static List<KeyValuePair<string, string>> ParseTag(string tag)
        {
            var result = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrWhiteSpace(tag)) return result;
            foreach (Match match in Regex.Matches(tag, @"(\w+)\s*=\s*'([^']*)'"))
            {
                result.Add(new KeyValuePair<string, string>(match.Groups[1].Value, match.Groups[2].Value));
            }
            return result;
        }

        private static bool Matches(object item, List<KeyValuePair<string, string>> conditions)
        {
            if (conditions.Count == 0) return true;
            var json = JObject.FromObject(item);
            foreach (var condition in conditions)
            {
                var property = json.Properties().FirstOrDefault(p => string.Equals(p.Name, condition.Key, StringComparison.OrdinalIgnoreCase));
                if (property == null) return false;
                var value = property.Value.Type == JTokenType.Boolean
                    ? property.Value.Value<bool>().ToString()
                    : property.Value.ToString();
                if (!string.Equals(value, condition.Value, StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }
    }
}

namespace Prirenor.Metadata.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Prirenor.Metadata.Cache;
    using Prirenor.Metadata.ProcessEngine.CaseNumbering;

    public partial interface IMetadataManager
    {
        /// <summary>The children of a parent that may be missing (none for a null parent).</summary>
        List<T> GetByParentId<T>(Guid? parentId, LoadType loadType);

        /// <summary>The customized case number of a live process, or null when it has none.</summary>
        CaseNumber GetAdhocCaseNumber(ICacheManager cacheManager, Guid processId);
    }

    public partial class MetadataManager
    {
        public List<T> GetByParentId<T>(Guid? parentId, LoadType loadType)
        {
            return parentId.HasValue ? Stubs.MetadataStore.Children<T>(parentId.Value) : new List<T>();
        }

        public CaseNumber GetAdhocCaseNumber(ICacheManager cacheManager, Guid processId)
        {
            return Stubs.MetadataStore.Children<CaseNumber>(processId).FirstOrDefault();
        }
    }
}

namespace Prirenor.Metadata.Interfaces
{
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;

    public partial interface IMetadataManager
    {
        /// <summary>The objects of the types that a JSON query selects: {"select":[{"type":"Name","data":"*"}]}.</summary>
        List<T> GetByQuery<T>(string query);
    }

    public partial class MetadataManager
    {
        public List<T> GetByQuery<T>(string query)
        {
            var selects = JObject.Parse(query)["select"] as JArray ?? new JArray();
            return selects.Any(s => (string)s["type"] == typeof(T).Name) ? Stubs.MetadataStore.All<T>() : new List<T>();
        }
    }
}

namespace Prirenor.Metadata.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Prirenor.Metadata.BusinessRules;
    using Prirenor.Metadata.Cache;

    public partial interface IMetadataManager
    {
        /// <summary>The rules of a kind (the library rules of the seed data).</summary>
        List<Rule> GetRuleByType(RuleType ruleType);

        /// <summary>A rule by id; throws KeyNotFoundException when there is none.</summary>
        Rule GetRuleById(Guid ruleId, ICacheManager cacheManager);
    }

    public partial class MetadataManager
    {
        public List<Rule> GetRuleByType(RuleType ruleType)
        {
            return Stubs.MetadataStore.All<Rule>().Where(r => r.RuleType == ruleType).OrderBy(r => r.CatalogName).ToList();
        }

        public Rule GetRuleById(Guid ruleId, ICacheManager cacheManager)
        {
            return Stubs.MetadataStore.Get<Rule>(ruleId) ?? throw new KeyNotFoundException("The rule " + ruleId + " does not exist");
        }
    }
}

namespace Prirenor.Metadata.Interfaces
{
    using System;
    using System.Linq;
    using Prirenor.Metadata.Cache;
    using Prirenor.Metadata.Workportal;

    public partial interface IMetadataManager
    {
        /// <summary>The icon of the object (process, collection...); null when it has none.</summary>
        Icon GetIconByParentId(Guid parentId, ICacheManager cacheManager);
    }

    public partial class MetadataManager
    {
        /// <summary>The icon stored under the object; a process of the engine without one gets the
        /// default process glyph.</summary>
        public Icon GetIconByParentId(Guid parentId, ICacheManager cacheManager)
        {
            var icon = Stubs.MetadataStore.Children<Icon>(parentId).FirstOrDefault();
            if (icon == null && Stubs.ProcessEngine.FindProcess(parentId) != null)
            {
                icon = new Icon { ParentId = parentId, Font = "bz-process" };
            }
            return icon;
        }
    }
}

namespace Prirenor.Metadata.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Prirenor.Metadata.Cache;
    using Prirenor.Metadata.Entities.Contexts;
    using Prirenor.Metadata.Entities.Searches;
    using Prirenor.Metadata.Entities.Shortcuts;

    public partial interface IMetadataManager
    {
        /// <summary>The contexts of a stakeholder.</summary>
        IEnumerable<Context> GetContexByStakeholder(Guid stakeholderId, ICacheManager cacheManager);

        /// <summary>The searches of a stakeholder's users (the query forms they see); KeyNotFoundException when
        /// there is no such stakeholder.</summary>
        List<MySearch> GetSearchesByEntityId(Guid stakeholderId, ICacheManager cacheManager);

        /// <summary>The shortcuts (relevants) of a stakeholder: the processes its users may start.</summary>
        IEnumerable<ProcessShortcut> GetShortcutsByEntityId(Guid stakeholderId, ICacheManager cacheManager);

        /// <summary>A shortcut by id; KeyNotFoundException when there is none.</summary>
        ProcessShortcut GetShortcutsById(Guid shortcutId, ICacheManager cacheManager);
    }

    public partial class MetadataManager
    {
        public IEnumerable<Context> GetContexByStakeholder(Guid stakeholderId, ICacheManager cacheManager) => Context.Of(stakeholderId);

        public List<MySearch> GetSearchesByEntityId(Guid stakeholderId, ICacheManager cacheManager)
        {
            if (Stubs.Stakeholders.Find(stakeholderId) == null) throw new KeyNotFoundException("The stakeholder " + stakeholderId + " does not exist");
            var users = Stubs.Stakeholders.Users(stakeholderId);
            var all = Stubs.SeedData.Array("queryForms").OfType<Newtonsoft.Json.Linq.JObject>().ToList();
            var visible = new HashSet<Guid>(all.Where(q => users.Count > 0 && (q["users"] == null || q["users"].Any(u => users.Contains((int)u)))).Select(q => Guid.Parse((string)q["guid"])));
            return new Searches().GetMySearches(null).Where(s => s.Id.HasValue && visible.Contains(s.Id.Value)).ToList();
        }

        public IEnumerable<ProcessShortcut> GetShortcutsByEntityId(Guid stakeholderId, ICacheManager cacheManager)
        {
            var processes = Stubs.Stakeholders.Users(stakeholderId).SelectMany(Stubs.PersonalItems.StartableProcesses).GroupBy(p => p.Id).Select(g => g.First());
            return processes.Select(Shortcut).ToList();
        }

        public ProcessShortcut GetShortcutsById(Guid shortcutId, ICacheManager cacheManager)
        {
            return Stubs.ProcessEngine.Processes().Select(Shortcut).FirstOrDefault(s => s.Id == shortcutId)
                   ?? throw new KeyNotFoundException("The shortcut " + shortcutId + " does not exist");
        }

        private static ProcessShortcut Shortcut(Stubs.ProcessRecord p)
        {
            var category = Stubs.PersonalItems.CategoryOf(p);
            return new ProcessShortcut
            {
                Id = Stubs.ProcessEngine.StableGuid("shortcut", p.Id),
                CatalogName = p.Name,
                DisplayName = p.DisplayName,
                Process = p.Guid,
                Classification = new ProcessClassification { Name = category.Item1, DisplayName = category.Item2 }
            };
        }
    }
}
