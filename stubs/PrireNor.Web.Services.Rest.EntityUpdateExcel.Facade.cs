// Stand-in for the missing product library PrireNor.Web.Services.Rest.EntityUpdateExcel.Facade: loads
// the rows of an uploaded Excel workbook into an entity (first row: attribute names; a row with a
// known "surrogateKey" updates that instance, any other row adds one), keeps the state and the log of
// the last load of each entity, and downloads an entity's rows as a workbook.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.Web.RestServices.Framework.ValueObjects;

namespace PrireNor.Web.Services.Rest.EntityUpdateExcel.Facade
{
    public partial interface IEntityUpdateHandlerFacade
    {
        void UploadExcelData(HttpContext context, string guidEntity);
        JObject GetStateExcel(Guid guidEntity);
        AbstractBinaryStream GetLogExcel(Guid guidEntity, ref string results);
        JObject GetLogExistsExcel(Guid guidEntity);
        AbstractBinaryStream DownloadXLSEntities(Guid guidEntity, ref string fileName);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class EntityUpdateHandlerFacade : IEntityUpdateHandlerFacade
    {
        private class LoadState
        {
            public string State;
            public int Added;
            public int Updated;
            public int Rejected;
            public DateTime Finished;
            public readonly List<string> Log = new List<string>();
        }

        private static readonly ConcurrentDictionary<Guid, LoadState> Loads = new ConcurrentDictionary<Guid, LoadState>();

        private static JObject Require(Guid guidEntity)
        {
            return Stubs.EntityData.Definition(guidEntity.ToString()) ?? throw new KeyNotFoundException($"Entity {guidEntity} does not exist.");
        }

        public void UploadExcelData(HttpContext context, string guidEntity)
        {
            var entityGuid = Guid.Parse(guidEntity);
            var entity = Require(entityGuid);
            var file = context?.Request.Files.Count > 0 ? context.Request.Files[0] : null;
            if (file == null)
            {
                throw new ArgumentException("No Excel file was uploaded.");
            }
            byte[] bytes;
            using (var memory = new MemoryStream())
            {
                file.InputStream.CopyTo(memory);
                bytes = memory.ToArray();
            }
            var state = new LoadState { State = "Running" };
            Loads[entityGuid] = state;
            var rows = Stubs.XlsxReader.ReadRows(bytes);
            var attributes = (entity["attributes"] as JArray ?? new JArray()).Select(a => (string)a["name"]).ToList();
            var header = rows.FirstOrDefault() ?? new string[0];
            var existing = new HashSet<long>(Stubs.EntityData.Rows(guidEntity).Select(r => (long)r["surrogateKey"]));
            for (var i = 1; i < rows.Count; i++)
            {
                var values = new JObject();
                var unknown = new List<string>();
                for (var c = 0; c < header.Length && c < rows[i].Length; c++)
                {
                    var name = header[c]?.Trim();
                    if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(rows[i][c]))
                    {
                        continue;
                    }
                    if (string.Equals(name, "surrogateKey", StringComparison.OrdinalIgnoreCase))
                    {
                        if (long.TryParse(rows[i][c], NumberStyles.Integer, CultureInfo.InvariantCulture, out var key) && existing.Contains(key))
                        {
                            values["surrogateKey"] = key;
                        }
                        continue;
                    }
                    var attribute = attributes.FirstOrDefault(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
                    if (attribute == null)
                    {
                        unknown.Add(name);
                        continue;
                    }
                    values[attribute] = decimal.TryParse(rows[i][c], NumberStyles.Number, CultureInfo.InvariantCulture, out var number) ? (JToken)number : rows[i][c];
                }
                if (unknown.Count > 0 || !values.Properties().Any(p => p.Name != "surrogateKey"))
                {
                    state.Rejected++;
                    state.Log.Add($"Row {i + 1}: rejected" + (unknown.Count > 0 ? " (unknown attributes " + string.Join(", ", unknown) + ")" : " (no values)"));
                    continue;
                }
                var updating = values["surrogateKey"] != null;
                var saved = Stubs.EntityData.Save(guidEntity, values);
                if (updating)
                {
                    state.Updated++;
                }
                else
                {
                    state.Added++;
                    existing.Add(saved);
                }
                state.Log.Add($"Row {i + 1}: {(updating ? "updated" : "added")} instance {saved}");
            }
            state.State = "Finished";
            state.Finished = DateTime.Now;
        }

        public JObject GetStateExcel(Guid guidEntity)
        {
            Require(guidEntity);
            if (!Loads.TryGetValue(guidEntity, out var state))
            {
                return new JObject { ["state"] = "None" };
            }
            return new JObject
            {
                ["state"] = state.State,
                ["added"] = state.Added,
                ["updated"] = state.Updated,
                ["rejected"] = state.Rejected,
                ["finished"] = state.Finished == default(DateTime) ? null : state.Finished.ToString("s", CultureInfo.InvariantCulture)
            };
        }

        public AbstractBinaryStream GetLogExcel(Guid guidEntity, ref string results)
        {
            var entity = Require(guidEntity);
            if (!Loads.TryGetValue(guidEntity, out var state))
            {
                throw new KeyNotFoundException($"Entity {guidEntity} has no Excel load.");
            }
            results = (string)entity["name"] + "_load";
            return new AbstractBinaryStream(Encoding.UTF8.GetBytes(string.Join(Environment.NewLine, state.Log)));
        }

        public JObject GetLogExistsExcel(Guid guidEntity)
        {
            Require(guidEntity);
            return new JObject { ["exists"] = Loads.TryGetValue(guidEntity, out var state) && state.Log.Count > 0 };
        }

        public AbstractBinaryStream DownloadXLSEntities(Guid guidEntity, ref string fileName)
        {
            var entity = Require(guidEntity);
            var attributes = (entity["attributes"] as JArray ?? new JArray()).Select(a => (string)a["name"]).ToList();
            var rows = new List<string[]> { new[] { "surrogateKey" }.Concat(attributes).ToArray() };
            rows.AddRange(Stubs.EntityData.Rows(guidEntity.ToString()).Select(r =>
                new[] { Convert.ToString((long)r["surrogateKey"], CultureInfo.InvariantCulture) }
                    .Concat(attributes.Select(a => r[a] == null ? string.Empty : Convert.ToString(((JValue)r[a]).Value, CultureInfo.InvariantCulture))).ToArray()));
            fileName = (string)entity["name"] + ".xlsx";
            return new AbstractBinaryStream(Stubs.Xlsx.Write((string)entity["name"], rows));
        }
    }
}
