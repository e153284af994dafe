// Stand-in for the missing product library Prirenor.Metadata.Workportal: metadata of the work portal
// (the icon of a process, collection or shortcut: a font glyph or an image).
using System;

namespace Prirenor.Metadata.Workportal
{
    public partial class Icon
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public string Font { get; set; }
        public string Image { get; set; }
    }
}
