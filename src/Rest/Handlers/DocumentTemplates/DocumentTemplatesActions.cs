/*
 * Names of the actions the document templates handler can be asked to perform.
 */
namespace PrivaTo.Rest.Handlers.DocumentTemplates
{
    internal enum DocumentTemplatesActions
    {
        CaseTemplates,
        TemplatesConcatFilesToPDF,
        StoreDocumentTemplates,
        RestoreDocumentTemplate,
        UploadDocumentTemplate
    }
}
