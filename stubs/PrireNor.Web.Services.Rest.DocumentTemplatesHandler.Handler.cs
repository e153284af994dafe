// Stand-in for the missing product library PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Handler:
// the document-template helper behind the DocumentTemplates handler. It reads the request's values
// (idCase, idTemplate or templateName, files, content or an uploaded file) and works on the
// templates facade and the stand-ins' file store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using PrireNor.Cache;
using PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Facade;
using PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.ExceptionManagement;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Interop.DocumentTemplates;

namespace PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Handler
{
    public partial interface IDocumentTemplateHelper
    {
        /// <summary>Fills the template (idTemplate or templateName) with the case (idCase) into a PDF document.</summary>
        GenerateTemplateResult GenerateCaseDocumentTemplate(HttpContext context);

        /// <summary>Joins the stored files (files = comma-separated ids or names, e.g. a generated document's name) into one PDF.</summary>
        PdfStream ConcatFilesToPDF(HttpContext context, out string contentDisposition);

        /// <summary>Puts every template in the global cache and lists them.</summary>
        List<DocumentTemplateJson> StoreDocumentTemplates();

        /// <summary>Drops the uploaded version of a template (idTemplate), back to its original.</summary>
        Tuple<string, bool> RestoreDocumentTemplate(HttpContext context);

        /// <summary>Uploads a template's new version (idTemplate or templateName; a file or "content").</summary>
        Tuple<string, bool> UploadDocumentTemplate(HttpContext context);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class DocumentTemplateHelper : IDocumentTemplateHelper
    {
        public const string CacheRegion = "DOCTEMPLATES";

        private readonly IDocumentTemplatesFacade _facade;

        public DocumentTemplateHelper(IDocumentTemplatesFacade facade)
        {
            _facade = facade;
        }

        public GenerateTemplateResult GenerateCaseDocumentTemplate(HttpContext context)
        {
            var idCaseText = context.Request["idCase"];
            int idCase;
            if (!int.TryParse(idCaseText, out idCase))
            {
                throw new ServiceArgumentException("The parameter value idCase is required. Invalid Arguments.");
            }
            var template = FindTemplate(context);
            if (template == null)
            {
                return new GenerateTemplateResult { ResultType = "Error", Message = "The document template does not exist." };
            }
            List<string> lines;
            try
            {
                lines = _facade.Fill(template, idCase);
            }
            catch (ArgumentException ex)
            {
                return new GenerateTemplateResult { ResultType = "Error", Message = ex.Message };
            }
            var name = template.Name + "_" + idCase + ".pdf";
            var file = Stubs.FileStore.Add(name, "application/pdf", Stubs.SimplePdf.Write(new[] { lines }), idCase);
            return new GenerateTemplateResult { ResultType = "Success", Message = name, DocumentId = file.Id };
        }

        public PdfStream ConcatFilesToPDF(HttpContext context, out string contentDisposition)
        {
            contentDisposition = string.Equals(context.Request["disposition"], "inline", StringComparison.OrdinalIgnoreCase) ? "inline" : "attachment";
            var ids = (context.Request["files"] ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (ids.Length == 0)
            {
                throw new ServiceArgumentException("The parameter value files is required. Invalid Arguments.");
            }
            var pages = new List<IEnumerable<string>>();
            foreach (var text in ids)
            {
                var file = Stubs.FileStore.Find(text.Trim());
                if (file == null)
                {
                    throw new ServiceArgumentException("The file " + text.Trim() + " does not exist.");
                }
                pages.Add(PageText(file));
            }
            return new PdfStream { Content = Stubs.SimplePdf.Write(pages) };
        }

        public List<DocumentTemplateJson> StoreDocumentTemplates()
        {
            var list = new List<DocumentTemplateJson>();
            foreach (var template in _facade.GetTemplates())
            {
                CCacheManager.GlobalCache.Add(CacheRegion, template.Id.ToString(), template.Content);
                list.Add(ToJson(template));
            }
            return list;
        }

        public Tuple<string, bool> RestoreDocumentTemplate(HttpContext context)
        {
            var template = FindTemplate(context);
            var restored = template != null && _facade.Restore(template.Id);
            if (restored)
            {
                CCacheManager.GlobalCache.Remove(CacheRegion, template.Id.ToString());
            }
            return Tuple.Create("success", restored);
        }

        public Tuple<string, bool> UploadDocumentTemplate(HttpContext context)
        {
            string content = context.Request.Form["content"];
            string name = context.Request["templateName"];
            if (context.Request.Files.Count > 0)
            {
                var posted = context.Request.Files[0];
                using (var reader = new StreamReader(posted.InputStream, Encoding.UTF8))
                {
                    content = reader.ReadToEnd();
                }
                name = name ?? Path.GetFileNameWithoutExtension(posted.FileName);
            }
            if (content == null)
            {
                return Tuple.Create("success", false);
            }
            Guid id;
            var template = _facade.Upload(Guid.TryParse(context.Request["idTemplate"], out id) ? id : (Guid?)null, name, content);
            CCacheManager.GlobalCache.Remove(CacheRegion, template.Id.ToString());
            return Tuple.Create("success", true);
        }

        private DocumentTemplate FindTemplate(HttpContext context)
        {
            Guid id;
            if (Guid.TryParse(context.Request["idTemplate"], out id))
            {
                return _facade.GetTemplate(id);
            }
            var name = context.Request["templateName"];
            return string.IsNullOrEmpty(name) ? null : _facade.GetTemplate(name);
        }

        private static DocumentTemplateJson ToJson(DocumentTemplate template)
        {
            return new DocumentTemplateJson
            {
                Id = template.Id,
                TemplateName = template.Name,
                Format = template.Format,
                UploadDate = template.OverrideDate ?? template.UploadDate,
                HasOverride = template.OverrideContent != null
            };
        }

        /// <summary>The text lines of a stored file (its PDF text operators, or its text).</summary>
        private static IEnumerable<string> PageText(Stubs.StoredFile file)
        {
            var text = Encoding.ASCII.GetString(file.Content ?? new byte[0]);
            if (text.StartsWith("%PDF"))
            {
                return System.Text.RegularExpressions.Regex.Matches(text, @"\(((?:\\.|[^\\)])*)\) Tj")
                    .Cast<System.Text.RegularExpressions.Match>()
                    .Select(m => m.Groups[1].Value.Replace("\\(", "(").Replace("\\)", ")").Replace("\\\\", "\\"))
                    .ToList();
            }
            return new[] { file.Name }.Concat(Encoding.UTF8.GetString(file.Content ?? new byte[0]).Split('\n'));
        }
    }
}
