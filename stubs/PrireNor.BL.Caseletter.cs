// Stand-in for the missing product library PrireNor.BL.Caseletter: case letters (a document template
// of the seed data, "documentTemplates", filled with a case's values).
namespace PrireNor.BL.Caseletter
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Newtonsoft.Json.Linq;

    public partial class CCaseLetter
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Template { get; set; }

        /// <summary>The letters (document templates) of the seed data.</summary>
        public static List<CCaseLetter> All()
        {
            return Stubs.SeedData.Array("documentTemplates").OfType<JObject>().Select(t => new CCaseLetter
            {
                Id = Guid.TryParse((string)t["id"], out var id) ? id : Guid.Empty,
                Name = (string)t["name"],
                Template = (string)t["content"] ?? ""
            }).ToList();
        }

        /// <summary>A letter by its id or name; null when there is none.</summary>
        public static CCaseLetter Find(string idOrName)
        {
            return All().FirstOrDefault(l => string.Equals(l.Id.ToString(), idOrName, StringComparison.OrdinalIgnoreCase)
                                             || string.Equals(l.Name, idOrName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The letter's text for the case: {caseId}, {process}, {created}, {creator}, {status} and the
        /// case's mapping values, else the values of the process entity's row of the case's surrogate key.
        /// </summary>
        public string Fill(int idCase)
        {
            var record = Stubs.ProcessEngine.FindCase(idCase) ?? throw new KeyNotFoundException("The case " + idCase + " does not exist.");
            var process = Stubs.ProcessEngine.FindProcess(record.ProcessId);
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var row = process == null ? null : Stubs.EntityData.Rows(process.EntityGuid.ToString())?
                .FirstOrDefault(r => (int?)r["surrogateKey"] == record.SurrogateKey);
            foreach (var property in row?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                values[property.Name] = property.Value is JValue value ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : property.Value.ToString();
            }
            foreach (var pair in record.Mapping)
            {
                values[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
            // The case's own fields last: an entity attribute of the same name (Status) does not replace them.
            values["caseId"] = record.Id.ToString(CultureInfo.InvariantCulture);
            values["process"] = process?.DisplayName;
            values["created"] = record.Created.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            values["creator"] = Stubs.Users.FindById(record.CreatorId)?.FullName;
            values["status"] = record.Status;
            var text = Template ?? "";
            foreach (var pair in values)
            {
                text = text.Replace("{" + pair.Key + "}", pair.Value ?? "");
            }
            return text;
        }
    }
}
