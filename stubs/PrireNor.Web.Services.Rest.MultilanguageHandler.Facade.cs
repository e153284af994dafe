// Stand-in for the missing product library PrireNor.Web.Services.Rest.MultilanguageHandler.Facade: the
// languages, the interface texts by culture (Prirenor.Metadata.Multilanguage.LanguageCatalog) and the
// translations of parameter entities' values, with their Excel download and upload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.Interfaces.Multilanguage.Model;
using Prirenor.Metadata.Multilanguage;
using Prirenor.Web.RestServices.Framework.ValueObjects;
using PrireNor.Defs;

namespace PrireNor.Web.Services.Rest.MultilanguageHandler.Facade
{
    public partial interface IMultilanguageHandlerFacade
    {
        List<Language> GetLanguages();

        List<Language> GetEnabledLanguages();

        /// <summary>Sets the enabled languages from JSON: [{"code":"es","enabled":true},...] or ["en","es"].</summary>
        bool SaveLanguages(string languages);

        JObject GetClientResources(string cultureName, string category);

        bool ResetPersonalization();

        /// <summary>The text categories (names).</summary>
        List<string> GetPrirenorObjects(HttpContext context);

        AbstractBinaryStream DownloadXlsLanguage(string cultureName, List<string> categories);

        Dictionary<string, object> UploadExcelLanguage(HttpContext context, string cultureName);

        List<ParameterEntityLocalization> GetEntities(ICredential credential);

        AbstractBinaryStream DownloadXlsEntities(string cultureName, List<int> entities);

        Dictionary<string, object> UploadExcelEntities(HttpContext context, string cultureName);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class MultilanguageHandlerFacade : IMultilanguageHandlerFacade
    {
        private readonly object _lock = new object();

        /// <summary>Translations of entity values: "entityId|culture|surrogateKey|attribute" -> text.</summary>
        private readonly Dictionary<string, string> _entityTexts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public List<Language> GetLanguages() => LanguageCatalog.Languages();

        public List<Language> GetEnabledLanguages() => LanguageCatalog.Languages().Where(l => l.Enabled).ToList();

        public bool SaveLanguages(string languages)
        {
            if (string.IsNullOrWhiteSpace(languages)) return false;
            JToken token;
            try
            {
                token = JToken.Parse(languages);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return false;
            }
            if (token is JObject wrapper && wrapper["languages"] != null) token = wrapper["languages"];
            var array = token as JArray;
            if (array == null) return false;
            var enabled = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            if (array.All(t => t.Type == JTokenType.String))
            {
                foreach (var language in LanguageCatalog.Languages()) enabled[language.Code] = false;
                foreach (var code in array) enabled[(string)code] = true;
            }
            else
            {
                foreach (var item in array.OfType<JObject>())
                {
                    enabled[(string)item["code"] ?? (string)item["Code"]] = (bool?)(item["enabled"] ?? item["Enabled"]) ?? true;
                }
            }
            return LanguageCatalog.SetEnabled(enabled);
        }

        public JObject GetClientResources(string cultureName, string category)
        {
            var result = new JObject();
            foreach (var text in LanguageCatalog.Texts(category, cultureName))
            {
                result[text.Key] = text.Value;
            }
            return result;
        }

        public bool ResetPersonalization() => LanguageCatalog.ResetPersonalization();

        public List<string> GetPrirenorObjects(HttpContext context) => LanguageCatalog.Categories();

        public AbstractBinaryStream DownloadXlsLanguage(string cultureName, List<string> categories)
        {
            var defaultCode = LanguageCatalog.DefaultCode;
            var rows = new List<string[]> { new[] { "Category", "Key", defaultCode, cultureName } };
            foreach (var category in categories ?? new List<string>())
            {
                var source = LanguageCatalog.Texts(category, defaultCode);
                var translated = LanguageCatalog.Texts(category, cultureName);
                foreach (var key in source.Keys.Union(translated.Keys).OrderBy(k => k, StringComparer.Ordinal))
                {
                    rows.Add(new[] { category, key, source.TryGetValue(key, out var s) ? s : string.Empty, translated.TryGetValue(key, out var t) ? t : string.Empty });
                }
            }
            return new AbstractBinaryStream(Stubs.Xlsx.Write("Resources", rows));
        }

        private static byte[] UploadedFile(HttpContext context)
        {
            if (context == null || context.Request.Files.Count == 0)
            {
                throw new ArgumentException("No Excel file was uploaded.");
            }
            using (var memory = new MemoryStream())
            {
                context.Request.Files[0].InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public Dictionary<string, object> UploadExcelLanguage(HttpContext context, string cultureName)
        {
            if (string.IsNullOrEmpty(cultureName)) throw new ArgumentException("cultureName is required.");
            var rows = Stubs.XlsxReader.ReadRows(UploadedFile(context));
            int updated = 0;
            // Header: Category, Key, <default language>, <culture>; the last column holds the texts.
            foreach (var row in rows.Skip(1).Where(r => r.Length >= 4 && !string.IsNullOrEmpty(r[0]) && !string.IsNullOrEmpty(r[1])))
            {
                if (string.IsNullOrEmpty(row[3])) continue;
                LanguageCatalog.Personalize(row[0], cultureName, row[1], row[3]);
                updated++;
            }
            return new Dictionary<string, object> { { "success", true }, { "culture", cultureName }, { "updated", updated } };
        }

        private static IEnumerable<JObject> ParameterEntities()
        {
            return Stubs.SeedData.Array("entities").OfType<JObject>()
                .Where(e => string.Equals((string)e["kind"], "Parameter", StringComparison.OrdinalIgnoreCase));
        }

        public List<ParameterEntityLocalization> GetEntities(ICredential credential)
        {
            return ParameterEntities().Select(e => new ParameterEntityLocalization
            {
                IdEntity = (int)e["id"],
                Name = (string)e["displayName"] ?? (string)e["name"]
            }).ToList();
        }

        public AbstractBinaryStream DownloadXlsEntities(string cultureName, List<int> entities)
        {
            var rows = new List<string[]> { new[] { "Entity", "SurrogateKey", "Attribute", "Value", cultureName } };
            foreach (var entity in ParameterEntities().Where(e => entities == null || entities.Count == 0 || entities.Contains((int)e["id"])))
            {
                var stringAttributes = (entity["attributes"] as JArray ?? new JArray())
                    .Where(a => string.Equals((string)a["type"], "String", StringComparison.OrdinalIgnoreCase) && !((bool?)a["businessKey"] ?? false))
                    .Select(a => (string)a["name"]).ToList();
                foreach (JObject row in (entity["rows"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    foreach (var attribute in stringAttributes)
                    {
                        var key = string.Join("|", entity["id"], cultureName, row["surrogateKey"], attribute);
                        string text;
                        lock (_lock)
                        {
                            _entityTexts.TryGetValue(key, out text);
                        }
                        rows.Add(new[] { (string)entity["name"], (string)row["surrogateKey"], attribute, (string)row[attribute], text ?? string.Empty });
                    }
                }
            }
            return new AbstractBinaryStream(Stubs.Xlsx.Write("Entities", rows));
        }

        public Dictionary<string, object> UploadExcelEntities(HttpContext context, string cultureName)
        {
            if (string.IsNullOrEmpty(cultureName)) throw new ArgumentException("cultureName is required.");
            var rows = Stubs.XlsxReader.ReadRows(UploadedFile(context));
            int updated = 0;
            foreach (var row in rows.Skip(1).Where(r => r.Length >= 5 && !string.IsNullOrEmpty(r[4])))
            {
                var entity = ParameterEntities().FirstOrDefault(e => string.Equals((string)e["name"], row[0], StringComparison.OrdinalIgnoreCase));
                if (entity == null) continue;
                lock (_lock)
                {
                    _entityTexts[string.Join("|", entity["id"], cultureName, row[1], row[2])] = row[4];
                }
                updated++;
            }
            return new Dictionary<string, object> { { "success", true }, { "culture", cultureName }, { "updated", updated } };
        }
    }
}
