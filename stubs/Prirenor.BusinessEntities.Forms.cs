// Stand-in for the missing product library Prirenor.BusinessEntities.Forms: form business entities
// (the kinds of offline change set).
namespace Prirenor.BusinessEntities.Forms
{
    public enum ChangeSetType
    {
        Forms = 1,
        Rules = 2,
        Queries = 3
    }
}

namespace Prirenor.BusinessEntities.Forms
{
    using System;
    using System.Collections.Generic;

    /// <summary>A query form that a user saved (its definition is the form's JSON).</summary>
    public partial class StoredQueryForm
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Definition { get; set; }
        public int IdUser { get; set; }
        public List<StoredQueryFormUser> UsersToShareWith { get; set; } = new List<StoredQueryFormUser>();
        public List<StoredQueryFormGroup> GroupsToShareWith { get; set; } = new List<StoredQueryFormGroup>();

        /// <summary>True when the reader owns the form (and may edit it).</summary>
        public bool Editable { get; set; }

        /// <summary>The URL of a form saved by an older version (null for current forms).</summary>
        public string DataForNoMigrated { get; set; }
    }

    public partial class StoredQueryFormUser
    {
        public int IdUser { get; set; }
    }

    public partial class StoredQueryFormGroup
    {
        public Guid IdGroup { get; set; }
    }
}

namespace Prirenor.BusinessEntities.Forms
{
    /// <summary>How a control or an attribute is rendered.</summary>
    public enum RenderType
    {
        NotSupported,
        Form,
        Grid,
        NestedForm,
        HistoryLog,
        SearchUser,
        Text,
        Letters,
        Image,
        FileUpload,
        FILE_UPLOAD,
        Combo,
        Link
    }
}
