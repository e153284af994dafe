// Stand-in for the missing product library Prirenor.Metadata.Interop.DocumentTemplates: the document
// template as the REST layer lists it.
using System;

namespace Prirenor.Metadata.Interop.DocumentTemplates
{
    public enum DocumentTemplateFormat
    {
        Pdf,
        Docx,
        Html,
        Txt
    }

    public partial class DocumentTemplateJson
    {
        public Guid Id { get; set; }

        public string TemplateName { get; set; }

        public DocumentTemplateFormat Format { get; set; }

        public DateTime? UploadDate { get; set; }

        /// <summary>True when an uploaded version replaces the original template.</summary>
        public bool HasOverride { get; set; }
    }
}
