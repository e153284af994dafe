// Stand-in for the missing product library PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Facade:
// the document templates (seed.json "documentTemplates", kept in memory): list, override by upload,
// restore the original, and fill a template with a case's data ({caseId}, {process}, {created},
// {creator}, {status} and the attributes of the case's entity row, from the process engine) into a PDF document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Interop.DocumentTemplates;

namespace PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Facade
{
    public partial class DocumentTemplate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DocumentTemplateFormat Format { get; set; }
        public DateTime UploadDate { get; set; }
        public string OriginalContent { get; set; }
        public string OverrideContent { get; set; }
        public DateTime? OverrideDate { get; set; }
        public string Content => OverrideContent ?? OriginalContent;
    }

    public partial interface IDocumentTemplatesFacade
    {
        List<DocumentTemplate> GetTemplates();

        DocumentTemplate GetTemplate(Guid id);

        DocumentTemplate GetTemplate(string name);

        DocumentTemplate Upload(Guid? id, string name, string content);

        bool Restore(Guid id);

        /// <summary>The template filled with the case's values, one string per line.</summary>
        List<string> Fill(DocumentTemplate template, int caseId);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class DocumentTemplatesFacade : IDocumentTemplatesFacade
    {
        private readonly List<DocumentTemplate> _templates;

        public DocumentTemplatesFacade()
        {
            _templates = Stubs.SeedData.Array("documentTemplates").Select(t => new DocumentTemplate
            {
                Id = Guid.Parse((string)t["id"]),
                Name = (string)t["name"],
                Format = (DocumentTemplateFormat)Enum.Parse(typeof(DocumentTemplateFormat), (string)t["format"] ?? "Pdf", true),
                UploadDate = t["uploadDate"] != null ? (DateTime)t["uploadDate"] : DateTime.Now,
                OriginalContent = (string)t["content"] ?? string.Empty
            }).ToList();
        }

        public List<DocumentTemplate> GetTemplates()
        {
            lock (_templates) { return _templates.ToList(); }
        }

        public DocumentTemplate GetTemplate(Guid id)
        {
            lock (_templates) { return _templates.FirstOrDefault(t => t.Id == id); }
        }

        public DocumentTemplate GetTemplate(string name)
        {
            lock (_templates) { return _templates.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public DocumentTemplate Upload(Guid? id, string name, string content)
        {
            lock (_templates)
            {
                var template = id.HasValue ? _templates.FirstOrDefault(t => t.Id == id.Value) : null;
                template = template ?? (name == null ? null : _templates.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)));
                if (template == null)
                {
                    template = new DocumentTemplate
                    {
                        Id = id ?? Guid.NewGuid(),
                        Name = name ?? "Template",
                        Format = DocumentTemplateFormat.Pdf,
                        UploadDate = DateTime.Now,
                        OriginalContent = content ?? string.Empty
                    };
                    _templates.Add(template);
                }
                else
                {
                    template.OverrideContent = content ?? string.Empty;
                    template.OverrideDate = DateTime.Now;
                }
                return template;
            }
        }

        public bool Restore(Guid id)
        {
            lock (_templates)
            {
                var template = _templates.FirstOrDefault(t => t.Id == id);
                if (template == null || template.OverrideContent == null)
                {
                    return false;
                }
                template.OverrideContent = null;
                template.OverrideDate = null;
                return true;
            }
        }

        public List<string> Fill(DocumentTemplate template, int caseId)
        {
            var values = CaseValues(caseId);
            if (values == null)
            {
                throw new ArgumentException("The case " + caseId + " does not exist.");
            }
            var text = Regex.Replace(template.Content ?? string.Empty, @"\{(\w+)\}", m =>
            {
                string value;
                return values.TryGetValue(m.Groups[1].Value, out value) ? value : m.Value;
            });
            return text.Replace("\r\n", "\n").Split('\n').ToList();
        }

        /// <summary>The values of a case of the process engine: its own, its process's, its creator's and its entity row's.</summary>
        private static Dictionary<string, string> CaseValues(int caseId)
        {
            var @case = Stubs.ProcessEngine.FindCase(caseId);
            if (@case == null)
            {
                return null;
            }
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["caseId"] = caseId.ToString(CultureInfo.InvariantCulture),
                ["status"] = @case.Status,
                ["created"] = @case.Created.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
            };
            var process = Stubs.ProcessEngine.FindProcess(@case.ProcessId);
            values["process"] = process?.DisplayName ?? process?.Name;
            var creator = Stubs.SeedData.Array("users").FirstOrDefault(u => (int?)u["id"] == @case.CreatorId);
            values["creator"] = (string)creator?["fullName"];
            var rows = process == null ? null : Stubs.EntityData.Rows(process.EntityGuid.ToString());
            var row = rows?.FirstOrDefault(r => (int?)r["surrogateKey"] == @case.SurrogateKey);
            if (row != null)
            {
                foreach (var property in row.Properties())
                {
                    values[property.Name] = Convert.ToString((property.Value as JValue)?.Value, CultureInfo.InvariantCulture);
                }
            }
            foreach (var pair in @case.Mapping)
            {
                if (!values.ContainsKey(pair.Key)) values[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
            return values;
        }
    }
}
