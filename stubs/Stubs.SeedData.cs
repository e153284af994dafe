// Stand-in helper: the seed data that stands for the product's database (seed.json beside the
// stand-in assembly). The stand-ins read it once and keep their state in memory.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class SeedData
    {
        private static readonly Lazy<JObject> _root = new Lazy<JObject>(Load);

        public static JObject Root => _root.Value;

        public static JArray Array(string name) => (JArray)Root[name] ?? new JArray();

        private static JObject Load()
        {
            var candidates = new[]
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", "seed.json"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"),
                Path.Combine(Path.GetDirectoryName(new Uri(typeof(SeedData).Assembly.CodeBase).LocalPath), "seed.json")
            };
            foreach (var path in candidates)
            {
                if (File.Exists(path))
                {
                    return JObject.Parse(File.ReadAllText(path));
                }
            }
            throw new FileNotFoundException("seed.json was not found beside the stand-ins", candidates[0]);
        }
    }
}
