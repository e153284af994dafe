// Stand-in helper: the case collaboration resources (discussions, comments, files, tags) and the
// uploaded attachments, kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Web.Interfaces.CaseResources.Model;

namespace Stubs
{
    public static partial class CaseResourceStore
    {
        private static readonly object _lock = new object();
        private static readonly List<CaseResourceBase> _resources = new List<CaseResourceBase>();
        private static readonly Dictionary<Guid, Attachment> _attachments = new Dictionary<Guid, Attachment>();

        public static object Lock => _lock;

        /// <summary>The case a globalParent names (case number or id), or null.</summary>
        public static CaseRecord CaseOf(string globalParent)
        {
            if (string.IsNullOrWhiteSpace(globalParent)) return null;
            int id;
            return ProcessEngine.FindCaseByRadNumber(globalParent) ?? (int.TryParse(globalParent, out id) ? ProcessEngine.FindCase(id) : null);
        }

        /// <summary>True when the case has discussions, comments or files.</summary>
        public static bool HasAny(int caseId)
        {
            lock (_lock)
            {
                return _resources.Any(r => !r.Deleted && !(r is TagLabel) && CaseOf(r.GlobalParent)?.Id == caseId);
            }
        }

        public static List<CaseResourceBase> All()
        {
            lock (_lock) { return _resources.ToList(); }
        }

        public static CaseResourceBase Find(Guid guid)
        {
            lock (_lock) { return _resources.FirstOrDefault(r => Guid.TryParse(r.Guid, out var g) && g == guid); }
        }

        /// <summary>Adds the resource (giving it a guid and a date when it has none) or replaces the one of its guid.</summary>
        public static CaseResourceBase Save(CaseResourceBase resource)
        {
            lock (_lock)
            {
                Guid guid;
                if (!Guid.TryParse(resource.Guid, out guid) || guid == Guid.Empty)
                {
                    guid = Guid.NewGuid();
                    resource.Guid = guid.ToString();
                }
                if (!resource.Date.HasValue) resource.Date = DateTime.Now;
                _resources.RemoveAll(r => Guid.TryParse(r.Guid, out var g) && g == guid);
                _resources.Add(resource);
                return resource;
            }
        }

        public static bool Remove(Guid guid)
        {
            lock (_lock) { return _resources.RemoveAll(r => Guid.TryParse(r.Guid, out var g) && g == guid) > 0; }
        }

        public static void SaveAttachment(Attachment attachment)
        {
            lock (_lock) { _attachments[attachment.Guid] = attachment; }
        }

        public static Attachment FindAttachment(Guid guid)
        {
            lock (_lock) { Attachment a; return _attachments.TryGetValue(guid, out a) ? a : null; }
        }

        public static bool RemoveAttachment(Guid guid)
        {
            lock (_lock) { return _attachments.Remove(guid); }
        }
    }
}
