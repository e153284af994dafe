// Stand-in for the missing product library Prirenor.Metadata.Entities.Shortcuts: a shortcut to start a
// process (with the category it is listed under).
using System;

namespace Prirenor.Metadata.Entities.Shortcuts
{
    public partial class ProcessShortcut
    {
        public Guid? Id { get; set; }
        public string CatalogName { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The process the shortcut starts.</summary>
        public Guid Process { get; set; }
        public ProcessClassification Classification { get; set; }
        public bool ShowConfirmation { get; set; }
    }

    /// <summary>The category a shortcut is listed under.</summary>
    public partial class ProcessClassification
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }
}
