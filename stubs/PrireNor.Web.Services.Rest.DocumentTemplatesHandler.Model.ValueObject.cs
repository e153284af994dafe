// Stand-in for the missing product library PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Model.ValueObject:
// the results of the document-template handler.
using System;

namespace PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Model.ValueObject
{
    public partial class GenerateTemplateResult
    {
        /// <summary>"Success" or "Error".</summary>
        public string ResultType { get; set; }

        public string Message { get; set; }

        /// <summary>The generated document (in the stand-ins' file store) when generation succeeded.</summary>
        public Guid? DocumentId { get; set; }
    }

    public partial class PdfStream
    {
        public byte[] Content { get; set; }
    }
}
