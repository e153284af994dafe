// Stand-in for the missing product library PrireNor.Web.Interfaces.CaseResources.Model: the case
// collaboration resources (discussions, comments, files, tags, attachments, timeline), in their
// id form (users by integer id) and their guid form (users by guid), and the conversions between
// the two.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PrireNor.Web.Interfaces.CaseResources.Model
{
    /// <summary>A case resource: its guid, the case it belongs to (globalParent: the case number) and its
    /// parent resource; Content holds the JSON it was received as.</summary>
    public partial interface ICaseResource
    {
        string Guid { get; set; }
        string GlobalParent { get; set; }
        string Parent { get; set; }
        DateTime? Date { get; set; }
        string Content { get; set; }
    }

    public partial class AttachmentInfo
    {
        [JsonProperty("guid")] public string Guid { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
    }

    public abstract partial class CaseResourceBase : ICaseResource
    {
        [JsonProperty("guid")] public string Guid { get; set; }
        [JsonProperty("globalParent")] public string GlobalParent { get; set; }
        [JsonProperty("parent")] public string Parent { get; set; }
        [JsonProperty("date")] public DateTime? Date { get; set; }
        [JsonProperty("attachments")] public List<AttachmentInfo> Attachments { get; set; } = new List<AttachmentInfo>();
        [JsonIgnore] public string Content { get; set; }
        [JsonIgnore] public bool Deleted { get; set; }

        protected void CopyFrom(CaseResourceBase other)
        {
            Guid = other.Guid;
            GlobalParent = other.GlobalParent;
            Parent = other.Parent;
            Date = other.Date;
            Attachments = (other.Attachments ?? new List<AttachmentInfo>()).ToList();
            Content = other.Content;
            Deleted = other.Deleted;
        }
    }

    public partial class Discussion : CaseResourceBase
    {
        [JsonProperty("user")] public int? User { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("text")] public string Text { get; set; }

        public static Discussion Parse(DiscussionGuid d, Func<Guid, int> userId)
        {
            var result = new Discussion { User = d.User.HasValue ? userId(d.User.Value) : (int?)null, Title = d.Title, Text = d.Text };
            result.CopyFrom(d);
            return result;
        }
    }

    public partial class DiscussionGuid : CaseResourceBase
    {
        [JsonProperty("user")] public Guid? User { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("text")] public string Text { get; set; }

        public static DiscussionGuid Parse(Discussion d, Func<int, Guid> userGuid)
        {
            var result = new DiscussionGuid { User = d.User.HasValue ? userGuid(d.User.Value) : (Guid?)null, Title = d.Title, Text = d.Text };
            result.CopyFrom(d);
            return result;
        }
    }

    public partial class Comment : CaseResourceBase
    {
        [JsonProperty("user")] public int? User { get; set; }
        [JsonProperty("text")] public string Text { get; set; }

        public static Comment Parse(CommentGuid c, Func<Guid, int> userId)
        {
            var result = new Comment { User = c.User.HasValue ? userId(c.User.Value) : (int?)null, Text = c.Text };
            result.CopyFrom(c);
            return result;
        }
    }

    public partial class CommentGuid : CaseResourceBase
    {
        [JsonProperty("user")] public Guid? User { get; set; }
        [JsonProperty("text")] public string Text { get; set; }

        public static CommentGuid Parse(Comment c, Func<int, Guid> userGuid)
        {
            var result = new CommentGuid { User = c.User.HasValue ? userGuid(c.User.Value) : (Guid?)null, Text = c.Text };
            result.CopyFrom(c);
            return result;
        }
    }

    public partial class File : CaseResourceBase
    {
        [JsonProperty("user")] public int User { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }

        public static File Parse(FileGuid f, Func<Guid, int> userId)
        {
            var result = new File { User = f.User.HasValue && f.User.Value != System.Guid.Empty ? userId(f.User.Value) : 0, Name = f.Name, Description = f.Description };
            result.CopyFrom(f);
            return result;
        }
    }

    public partial class FileGuid : CaseResourceBase
    {
        [JsonProperty("user")] public Guid? User { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }

        public static FileGuid Parse(File f, Func<int, Guid> userGuid)
        {
            var result = new FileGuid { User = f.User > 0 ? userGuid(f.User) : (Guid?)null, Name = f.Name, Description = f.Description };
            result.CopyFrom(f);
            return result;
        }
    }

    public partial class TagLabel : CaseResourceBase
    {
        [JsonProperty("text")] public string Text { get; set; }
        [JsonProperty("color")] public string Color { get; set; }
    }

    /// <summary>A file's bytes (uploaded before the resource that refers to it is saved).</summary>
    public partial class Attachment
    {
        public Attachment() { }

        public Attachment(Guid guid, byte[] data, string name)
        {
            Guid = guid;
            Data = data;
            Name = name;
        }

        public Guid Guid { get; set; }
        public byte[] Data { get; set; }
        public string Name { get; set; }
        [JsonIgnore] public bool Deleted { get; set; }
        [JsonIgnore] public Guid? Owner { get; set; }
        public string DataAsBase64 => Data == null ? "" : Convert.ToBase64String(Data);
    }

    /// <summary>A case resource, with the attachments to link to it and to drop from it.</summary>
    public partial class CaseResource
    {
        public ICaseResource Content { get; set; }
        public List<Guid> AttachmentsToCreate { get; set; } = new List<Guid>();
        public List<Guid> AttachmentsToDelete { get; set; } = new List<Guid>();
    }

    /// <summary>A saved resource as the repository keeps it: its kind and the JSON it was saved as.</summary>
    public partial class CaseResourceEntry
    {
        public Guid Guid { get; set; }
        public string Type { get; set; }
        public string GlobalParent { get; set; }
        public string Content { get; set; }
    }

    public partial class TimeLineEvent
    {
        public int User { get; set; }
        public DateTime Date { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public int IdCase { get; set; }
        public long IdWorkitem { get; set; }
        public string Task { get; set; }
    }

    public partial class TimeLineEventGuid
    {
        public Guid User { get; set; }
        public DateTime Date { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public int IdCase { get; set; }
        public long IdWorkitem { get; set; }
        public string Task { get; set; }

        public static TimeLineEventGuid Parse(TimeLineEvent e, Func<int, Guid> userGuid)
        {
            return new TimeLineEventGuid { User = e.User > 0 ? userGuid(e.User) : System.Guid.Empty, Date = e.Date, Type = e.Type, Description = e.Description, IdCase = e.IdCase, IdWorkitem = e.IdWorkitem, Task = e.Task };
        }
    }

    public partial class TimeLineInfo
    {
        public List<TimeLineEvent> Events { get; set; } = new List<TimeLineEvent>();
        public string Message { get; set; }
    }

    public partial class TimeLineInfoGuid
    {
        public List<TimeLineEventGuid> Events { get; set; } = new List<TimeLineEventGuid>();
        public string Message { get; set; }
    }
}
