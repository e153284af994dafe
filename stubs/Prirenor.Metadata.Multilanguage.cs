// Stand-in for the missing product library Prirenor.Metadata.Multilanguage: the languages of the
// product and the translated texts, kept in memory and seeded from stubs/seed.json ("languages",
// "resources": category -> culture -> key -> text).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Prirenor.Metadata.Multilanguage
{
    public enum LanguagePersistenceType
    {
        Source,
        Cache
    }

    public partial class Language
    {
        public string Code { get; set; }
        public string DisplayName { get; set; }
        public bool Enabled { get; set; }
        public bool IsDefault { get; set; }
    }

    /// <summary>The stand-in's language and text store.</summary>
    public static partial class LanguageCatalog
    {
        private static readonly object _lock = new object();
        private static List<Language> _languages;
        private static JObject _resources;
        private static JObject _personalized = new JObject();

        private static void Load()
        {
            if (_languages != null) return;
            _languages = Stubs.SeedData.Array("languages").OfType<JObject>().Select(l => new Language
            {
                Code = (string)l["code"],
                DisplayName = (string)l["displayName"] ?? (string)l["code"],
                Enabled = (bool?)l["enabled"] ?? true,
                IsDefault = (bool?)l["default"] ?? false
            }).ToList();
            if (_languages.Count == 0)
            {
                _languages.Add(new Language { Code = "en", DisplayName = "English", Enabled = true, IsDefault = true });
            }
            _resources = (Stubs.SeedData.Root["resources"] as JObject)?.DeepClone() as JObject ?? new JObject();
        }

        public static List<Language> Languages()
        {
            lock (_lock)
            {
                Load();
                return _languages.Select(l => new Language { Code = l.Code, DisplayName = l.DisplayName, Enabled = l.Enabled, IsDefault = l.IsDefault }).ToList();
            }
        }

        public static string DefaultCode => Languages().FirstOrDefault(l => l.IsDefault)?.Code ?? "en";

        /// <summary>Sets which languages are enabled; unknown codes are refused. Answers whether all were known.</summary>
        public static bool SetEnabled(IDictionary<string, bool> enabledByCode)
        {
            lock (_lock)
            {
                Load();
                if (enabledByCode.Keys.Any(code => !_languages.Any(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase))))
                {
                    return false;
                }
                foreach (var pair in enabledByCode)
                {
                    _languages.First(l => string.Equals(l.Code, pair.Key, StringComparison.OrdinalIgnoreCase)).Enabled = pair.Value;
                }
                return true;
            }
        }

        public static List<string> Categories()
        {
            lock (_lock)
            {
                Load();
                return _resources.Properties().Select(p => p.Name).ToList();
            }
        }

        /// <summary>The keys of a category, with their texts in a culture ("es-CO" falls back to "es", then to the default language).</summary>
        public static Dictionary<string, string> Texts(string category, string culture)
        {
            lock (_lock)
            {
                Load();
                var result = new Dictionary<string, string>();
                var chain = new List<string> { DefaultCode };
                if (!string.IsNullOrEmpty(culture))
                {
                    var neutral = culture.Split('-')[0];
                    if (!chain.Contains(neutral, StringComparer.OrdinalIgnoreCase)) chain.Add(neutral);
                    if (!chain.Contains(culture, StringComparer.OrdinalIgnoreCase)) chain.Add(culture);
                }
                foreach (var source in new[] { _resources, _personalized })
                {
                    var cultures = source[category] as JObject;
                    if (cultures == null) continue;
                    foreach (var code in chain)
                    {
                        var texts = cultures.Properties().FirstOrDefault(p => string.Equals(p.Name, code, StringComparison.OrdinalIgnoreCase))?.Value as JObject;
                        if (texts == null) continue;
                        foreach (var text in texts.Properties())
                        {
                            result[text.Name] = (string)text.Value;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>Stores a personalized text (kept apart from the product's, until reset).</summary>
        public static void Personalize(string category, string culture, string key, string text)
        {
            lock (_lock)
            {
                Load();
                var cultures = _personalized[category] as JObject ?? (JObject)(_personalized[category] = new JObject());
                var texts = cultures[culture] as JObject ?? (JObject)(cultures[culture] = new JObject());
                texts[key] = text;
            }
        }

        public static bool ResetPersonalization()
        {
            lock (_lock)
            {
                var had = _personalized.HasValues;
                _personalized = new JObject();
                return had;
            }
        }
    }
}
