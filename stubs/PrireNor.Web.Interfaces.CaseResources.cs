// Stand-in for the missing product library PrireNor.Web.Interfaces.CaseResources: the case resource
// manager and repository (discussions, comments, files, tags, attachments and the timeline of a
// case) over the in-memory store of Stubs.CaseResourceStore and the process engine's cases.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.Web.Interfaces.CaseResources.Model;
using PrireNor.Web.Interfaces.Process.Models;
using Prirenor.CaseResources;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.CaseResources
{
    public partial interface ICaseResourceManager
    {
        void SaveCaseResource(ICaseResource content, List<Guid> attachmentsToCreate, List<Guid> attachmentsToDelete);
        void UpdateCaseResource(ICaseResource content, List<Guid> attachmentsToCreate, List<Guid> attachmentsToDelete);
        void DeleteCaseResource(Guid guid, List<Guid> attachmentsToDelete);
        void MarkCaseResourceAsDeleted(bool markAsDeleted, Guid guid);
        IEnumerable<Discussion> GetDiscussions(string globalParent);
        IEnumerable<Comment> GetComments(Guid idParent, long dateTime, int count);
        int GetCountComments(Guid idParent);
        IEnumerable<File> GetFiles(string globalParent, long dateTime, int count);
        int GetCountFiles(string globalParent);
        IEnumerable<TagLabel> GetTags(string globalParent);
        void SaveAttachment(Attachment attachment);
        Attachment GetAttachment(Guid guid);
        void MarkAttachmentsAsDeleted(bool markAsDeleted, string guids);
        List<Attachment> GetFileThumbnails(string guids, int width, int height);
        bool ValidateAccess(ICredential credential, string globalParent);
        TimeLineInfo GetTimeLineByCaseId(ICredential credential, int idCase);
        TimeLineInfo GetTimeLineByRadNumber(ICredential credential, string radNumber);
        List<int> GetWorkItemAssignees(long idWorkitem);
        List<ItemAssigneeWorkItem> GetWorkItemIdGuidAssignees(long idWorkitem);
    }

    public partial interface ICaseResourceRepository
    {
        /// <summary>The saved file of that guid (its JSON content).</summary>
        CaseResourceEntry GetFile(Guid guid);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CaseResourceRepository : ICaseResourceRepository
    {
        public CaseResourceEntry GetFile(Guid guid)
        {
            var file = Stubs.CaseResourceStore.Find(guid) as File ?? throw new KeyNotFoundException("The file " + guid + " does not exist.");
            return new CaseResourceEntry { Guid = guid, Type = "File", GlobalParent = file.GlobalParent, Content = JsonConvert.SerializeObject(file) };
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CaseResourceManager : ICaseResourceManager
    {
        private static DateTime FromMilliseconds(long dateTime)
        {
            return dateTime <= 0 ? DateTime.MaxValue : new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(dateTime).ToLocalTime();
        }

        private static List<Guid> ParseGuids(string guids)
        {
            if (string.IsNullOrWhiteSpace(guids)) return new List<Guid>();
            var text = guids.Trim();
            IEnumerable<string> parts = text.StartsWith("[") ? JArray.Parse(text).Select(t => (string)t) : text.Split(',', ';');
            return parts.Select(p => Guid.TryParse((p ?? "").Trim(), out var g) ? g : Guid.Empty).Where(g => g != Guid.Empty).ToList();
        }

        private static void LinkAttachments(CaseResourceBase resource, List<Guid> create, List<Guid> delete)
        {
            var owner = Guid.Parse(resource.Guid);
            foreach (var guid in delete ?? new List<Guid>())
            {
                resource.Attachments.RemoveAll(a => a.Guid == guid.ToString());
                Stubs.CaseResourceStore.RemoveAttachment(guid);
            }
            foreach (var guid in create ?? new List<Guid>())
            {
                var attachment = Stubs.CaseResourceStore.FindAttachment(guid) ?? throw new KeyNotFoundException("The attachment " + guid + " was not uploaded.");
                attachment.Owner = owner;
                if (resource.Attachments.All(a => a.Guid != guid.ToString()))
                {
                    resource.Attachments.Add(new AttachmentInfo { Guid = guid.ToString(), Name = attachment.Name });
                }
            }
        }

        private static CaseResourceBase Require(ICaseResource content)
        {
            var resource = content as CaseResourceBase ?? throw new ArgumentException("Unknown case resource.");
            if (resource is TagLabel) return resource;
            if (string.IsNullOrWhiteSpace(resource.GlobalParent) && !string.IsNullOrWhiteSpace(resource.Parent))
            {
                Guid parent;
                if (Guid.TryParse(resource.Parent, out parent)) resource.GlobalParent = Stubs.CaseResourceStore.Find(parent)?.GlobalParent;
            }
            if (Stubs.CaseResourceStore.CaseOf(resource.GlobalParent) == null)
            {
                throw new ArgumentException("The case '" + resource.GlobalParent + "' does not exist.");
            }
            return resource;
        }

        public void SaveCaseResource(ICaseResource content, List<Guid> attachmentsToCreate, List<Guid> attachmentsToDelete)
        {
            var resource = Require(content);
            resource.Date = resource.Date ?? DateTime.Now;
            Stubs.CaseResourceStore.Save(resource);
            LinkAttachments(resource, attachmentsToCreate, attachmentsToDelete);
        }

        public void UpdateCaseResource(ICaseResource content, List<Guid> attachmentsToCreate, List<Guid> attachmentsToDelete)
        {
            var resource = Require(content);
            Guid guid;
            if (!Guid.TryParse(resource.Guid, out guid) || Stubs.CaseResourceStore.Find(guid) == null)
            {
                throw new KeyNotFoundException("The resource " + resource.Guid + " does not exist.");
            }
            var old = Stubs.CaseResourceStore.Find(guid);
            if (resource.Attachments.Count == 0) resource.Attachments = old.Attachments;
            resource.Date = resource.Date ?? old.Date;
            Stubs.CaseResourceStore.Save(resource);
            LinkAttachments(resource, attachmentsToCreate, attachmentsToDelete);
        }

        public void DeleteCaseResource(Guid guid, List<Guid> attachmentsToDelete)
        {
            var resource = Stubs.CaseResourceStore.Find(guid);
            if (resource != null)
            {
                foreach (var a in resource.Attachments) Stubs.CaseResourceStore.RemoveAttachment(Guid.Parse(a.Guid));
            }
            foreach (var a in attachmentsToDelete ?? new List<Guid>()) Stubs.CaseResourceStore.RemoveAttachment(a);
            if (!Stubs.CaseResourceStore.Remove(guid) && Stubs.CaseResourceStore.FindAttachment(guid) == null && resource == null)
            {
                throw new KeyNotFoundException("The resource " + guid + " does not exist.");
            }
            Stubs.CaseResourceStore.RemoveAttachment(guid);
        }

        public void MarkCaseResourceAsDeleted(bool markAsDeleted, Guid guid)
        {
            var resource = Stubs.CaseResourceStore.Find(guid) ?? throw new KeyNotFoundException("The resource " + guid + " does not exist.");
            resource.Deleted = markAsDeleted;
        }

        private static IEnumerable<T> OfCase<T>(string globalParent) where T : CaseResourceBase
        {
            var rec = Stubs.CaseResourceStore.CaseOf(globalParent);
            return Stubs.CaseResourceStore.All().OfType<T>().Where(r => !r.Deleted && rec != null && Stubs.CaseResourceStore.CaseOf(r.GlobalParent)?.Id == rec.Id);
        }

        public IEnumerable<Discussion> GetDiscussions(string globalParent)
        {
            return OfCase<Discussion>(globalParent).OrderByDescending(d => d.Date).ToList();
        }

        public IEnumerable<Comment> GetComments(Guid idParent, long dateTime, int count)
        {
            var before = FromMilliseconds(dateTime);
            return Stubs.CaseResourceStore.All().OfType<Comment>()
                .Where(c => !c.Deleted && Guid.TryParse(c.Parent, out var p) && p == idParent && (c.Date ?? DateTime.MinValue) <= before)
                .OrderByDescending(c => c.Date).Take(count > 0 ? count : int.MaxValue).ToList();
        }

        public int GetCountComments(Guid idParent)
        {
            return Stubs.CaseResourceStore.All().OfType<Comment>().Count(c => !c.Deleted && Guid.TryParse(c.Parent, out var p) && p == idParent);
        }

        public IEnumerable<File> GetFiles(string globalParent, long dateTime, int count)
        {
            var before = FromMilliseconds(dateTime);
            return OfCase<File>(globalParent).Where(f => (f.Date ?? DateTime.MinValue) <= before)
                .OrderByDescending(f => f.Date).Take(count > 0 ? count : int.MaxValue).ToList();
        }

        public int GetCountFiles(string globalParent)
        {
            return OfCase<File>(globalParent).Count();
        }

        public IEnumerable<TagLabel> GetTags(string globalParent)
        {
            return Stubs.CaseResourceStore.All().OfType<TagLabel>().Where(t => !t.Deleted && (string.IsNullOrEmpty(globalParent) || t.GlobalParent == globalParent)).ToList();
        }

        public void SaveAttachment(Attachment attachment)
        {
            if (attachment.Guid == Guid.Empty) throw new ArgumentException("The attachment needs a guid.");
            Stubs.CaseResourceStore.SaveAttachment(attachment);
        }

        public Attachment GetAttachment(Guid guid)
        {
            var attachment = Stubs.CaseResourceStore.FindAttachment(guid);
            if (attachment == null || attachment.Deleted) throw new KeyNotFoundException("The attachment " + guid + " does not exist.");
            return attachment;
        }

        public void MarkAttachmentsAsDeleted(bool markAsDeleted, string guids)
        {
            foreach (var guid in ParseGuids(guids))
            {
                var attachment = Stubs.CaseResourceStore.FindAttachment(guid);
                if (attachment != null) attachment.Deleted = markAsDeleted;
            }
        }

        /// <summary>The attachments asked for (their bytes as they are: no image scaling here).</summary>
        public List<Attachment> GetFileThumbnails(string guids, int width, int height)
        {
            return ParseGuids(guids).Select(Stubs.CaseResourceStore.FindAttachment).Where(a => a != null && !a.Deleted).ToList();
        }

        /// <summary>The creator, an assignee of the case or an administrator may see its resources.</summary>
        public bool ValidateAccess(ICredential credential, string globalParent)
        {
            var rec = Stubs.CaseResourceStore.CaseOf(globalParent);
            return rec != null && credential != null && (Stubs.ProcessEngine.IsParticipant(rec, credential.UserId) || Stubs.ProcessEngine.UserHasRole(credential.UserId, "Admin"));
        }

        private static TimeLineInfo TimeLine(ICredential credential, Stubs.CaseRecord rec)
        {
            var events = new List<TimeLineEvent>();
            foreach (var log in rec.Log)
            {
                var task = Stubs.ProcessEngine.FindTask(log.TaskToId > 0 ? log.TaskToId : log.TaskFromId);
                events.Add(new TimeLineEvent { User = log.UserId, Date = log.Date, Type = log.Operation, Description = log.Detail ?? task?.DisplayName, IdCase = rec.Id, IdWorkitem = log.WorkItemId, Task = task?.DisplayName });
            }
            foreach (var r in Stubs.CaseResourceStore.All().Where(r => !r.Deleted && !(r is TagLabel) && Stubs.CaseResourceStore.CaseOf(r.GlobalParent)?.Id == rec.Id))
            {
                var user = r is Comment c ? c.User ?? 0 : r is Discussion d ? d.User ?? 0 : r is File f ? f.User : 0;
                var text = r is Comment c2 ? c2.Text : r is Discussion d2 ? d2.Title : r is File f2 ? f2.Name : null;
                events.Add(new TimeLineEvent { User = user, Date = r.Date ?? DateTime.Now, Type = r.GetType().Name, Description = text, IdCase = rec.Id });
            }
            return new TimeLineInfo { Events = events.OrderBy(e => e.Date).ToList() };
        }

        public TimeLineInfo GetTimeLineByCaseId(ICredential credential, int idCase)
        {
            var rec = Stubs.ProcessEngine.FindCase(idCase) ?? throw new AdhocException("The case " + idCase + " does not exist.");
            return TimeLine(credential, rec);
        }

        public TimeLineInfo GetTimeLineByRadNumber(ICredential credential, string radNumber)
        {
            var rec = Stubs.ProcessEngine.FindCaseByRadNumber(radNumber) ?? throw new AdhocException("The case " + radNumber + " does not exist.");
            return TimeLine(credential, rec);
        }

        public List<int> GetWorkItemAssignees(long idWorkitem)
        {
            var wi = Stubs.ProcessEngine.FindWorkItem(idWorkitem) ?? throw new KeyNotFoundException("The workitem " + idWorkitem + " does not exist.");
            return wi.AssigneeId > 0 ? new List<int> { wi.AssigneeId } : new List<int>();
        }

        public List<ItemAssigneeWorkItem> GetWorkItemIdGuidAssignees(long idWorkitem)
        {
            return GetWorkItemAssignees(idWorkitem).Select(id => Stubs.Users.FindById(id)).Where(u => u != null)
                .Select(u => new ItemAssigneeWorkItem { Id = u.Id, Guid = u.Guid, FullName = u.FullName }).ToList();
        }
    }
}

namespace PrireNor.Web.Interfaces.CaseResources
{
    using System;
    using System.Linq;
    using PrireNor.Web.Interfaces.CaseResources.Model;

    public partial interface ICaseResourceRepository
    {
        /// <summary>Whether the case (or other parent, e.g. a plan) has discussions, comments or files.</summary>
        bool HasDiscussionsOrComment(string globalParent);
    }

    public partial class CaseResourceRepository
    {
        public bool HasDiscussionsOrComment(string globalParent)
        {
            if (string.IsNullOrWhiteSpace(globalParent))
            {
                return false;
            }
            var parentCase = Stubs.CaseResourceStore.CaseOf(globalParent);
            return Stubs.CaseResourceStore.All().Any(r => !r.Deleted && !(r is TagLabel) &&
                (string.Equals(r.GlobalParent, globalParent, StringComparison.OrdinalIgnoreCase) ||
                 (parentCase != null && Stubs.CaseResourceStore.CaseOf(r.GlobalParent)?.Id == parentCase.Id)));
        }
    }
}
