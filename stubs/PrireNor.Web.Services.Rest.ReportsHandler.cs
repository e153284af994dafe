// Stand-in for the missing product library PrireNor.Web.Services.Rest.ReportsHandler: the analytics
// (BAM) reports, computed from the process engine's processes and cases (Stubs.ProcessEngine):
// process load, team workload, dimensions (the analysis dimensions of IDimensionsHandlerFacade and the
// engine's own: process, task, status, creator), sensors (seed.json "sensors": counters of finished
// workitems of a task and stopwatches between two tasks), process definitions and Excel exports.
// Saved analysis queries come from seed.json "analysisQueries" (a user's own, or shared).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.Analysis.ClientFacade.Reports;
using PrireNor.Defs;
using PrireNor.Web.Services.Rest.DimensionsHandler.Facade;
using Prirenor.Injection.Attributes;
using Prirenor.Web.RestServices.Framework.ValueObjects;

namespace PrireNor.Web.Services.Rest.ReportsHandler
{
    public partial interface IReportsHandlerFacade
    {
        string GetBAMProcessLoadAnalysis(ICredential credential);
        string GetResourceMyTeam(ICredential credential);
        DimensionModel GetDimensionList(ICredential credential, string filters);
        DimensionModel GetSensorDimensionsList(ICredential credential, string filters);
        DimensionModel GetSystemDimensionList(ICredential credential);
        DimensionItemModel GetDimensionItems(ICredential credential, string dimension);
        string GetProcesses(ICredential credential);
        string GetProcessesVersion(ICredential credential);
        string GetProcessDefinition(int processId);
        string GetProcessGraphicInfo(int processId);
        string GetAllPathsFromTask(int processId, string taskFrom, string taskTo);
        string GetSensorList(ICredential credential);
        string DeleteCounter(int id);
        string DeleteStopWatch(int id);
        string DeleteAnalysisQuery(int id, ICredential credential);
        string LoadAnalysisQueries(ICredential credential);
        AbstractBinaryStream ReportToExcel(ICredential credential, string reportName, string filters, int idUser);
        AbstractBinaryStream DetailListToExcel(ICredential credential, string filters, int idUser);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ReportsHandlerFacade : IReportsHandlerFacade
    {
        private static readonly object Sync = new object();
        private static List<JObject> _sensors;
        private static List<JObject> _analysisQueries;

        private static readonly string[] SystemDimensions = { "Process", "Task", "Status", "Creator" };

        private readonly IDimensionsHandlerFacade _dimensions;

        public ReportsHandlerFacade(IDimensionsHandlerFacade dimensions)
        {
            _dimensions = dimensions;
        }

        private static string Json(JToken token) => token.ToString(Formatting.None);

        public string GetBAMProcessLoadAnalysis(ICredential credential)
        {
            return Json(new JObject { ["processes"] = new JArray(ProcessLoad().Select(r => JObject.FromObject(r))) });
        }

        public string GetResourceMyTeam(ICredential credential)
        {
            return Json(new JObject { ["users"] = new JArray(TeamLoad().Select(r => JObject.FromObject(r))) });
        }

        public DimensionModel GetDimensionList(ICredential credential, string filters)
        {
            var idWfClass = ReadInt(filters, "idWfClass", "processId", "process");
            var model = new DimensionModel();
            model.Dimensions.AddRange(_dimensions.GetDimensions(credential)
                .Where(d => !idWfClass.HasValue || d.WfClassId == idWfClass.Value)
                .Select(d => new DimensionInfo { Id = d.Id, Name = d.Name, DisplayName = d.DisplayName, EntityPath = d.SrcEntityPath, IdWfClass = d.WfClassId, IsAdministrable = d.IsAdministrable }));
            return model;
        }

        public DimensionModel GetSensorDimensionsList(ICredential credential, string filters)
        {
            var model = GetDimensionList(credential, filters);
            model.Dimensions.RemoveAll(d => !d.IsAdministrable);
            return model;
        }

        public DimensionModel GetSystemDimensionList(ICredential credential)
        {
            var model = new DimensionModel();
            model.Dimensions.AddRange(SystemDimensions.Select((name, i) => new DimensionInfo { Id = -(i + 1), Name = name, DisplayName = name }));
            return model;
        }

        public DimensionItemModel GetDimensionItems(ICredential credential, string dimension)
        {
            var cases = Stubs.ProcessEngine.Cases();
            var system = SystemDimensions.FirstOrDefault(d => string.Equals(d, dimension, StringComparison.OrdinalIgnoreCase)
                                                              || (int.TryParse(dimension, out var n) && n < 0 && -n <= SystemDimensions.Length && SystemDimensions[-n - 1] == d));
            IEnumerable<string> values;
            DimensionItemModel model;
            if (system != null)
            {
                model = new DimensionItemModel { IdDimension = -(Array.IndexOf(SystemDimensions, system) + 1), Dimension = system };
                switch (system)
                {
                    case "Process":
                        values = cases.Select(c => Stubs.ProcessEngine.FindProcess(c.ProcessId)?.DisplayName);
                        break;
                    case "Task":
                        values = cases.SelectMany(c => c.Pending.Select(w => Stubs.ProcessEngine.FindTask(w.TaskId)?.DisplayName));
                        break;
                    case "Status":
                        values = cases.Select(c => c.Status);
                        break;
                    default:
                        values = cases.Select(c => Stubs.Users.FindById(c.CreatorId)?.FullName);
                        break;
                }
            }
            else
            {
                var found = _dimensions.GetDimensions(credential).FirstOrDefault(d =>
                    string.Equals(d.Name, dimension, StringComparison.OrdinalIgnoreCase) || d.Id.ToString(CultureInfo.InvariantCulture) == dimension || d.Guid.ToString() == dimension)
                    ?? throw new KeyNotFoundException($"Dimension {dimension} does not exist.");
                model = new DimensionItemModel { IdDimension = found.Id, Dimension = found.Name };
                var attribute = (found.SrcEntityPath ?? string.Empty).Split('.').Last();
                values = cases.Where(c => found.WfClassId == 0 || c.ProcessId == found.WfClassId).Select(c =>
                {
                    var process = Stubs.ProcessEngine.FindProcess(c.ProcessId);
                    var row = process == null ? null : Stubs.EntityData.Row(process.EntityGuid.ToString(), c.SurrogateKey);
                    return row?[attribute]?.ToString();
                });
            }
            model.Items = values.Where(v => !string.IsNullOrEmpty(v)).GroupBy(v => v).OrderBy(g => g.Key)
                .Select(g => new DimensionItem { Value = g.Key, Cases = g.Count() }).ToList();
            return model;
        }

        public string GetProcesses(ICredential credential)
        {
            return Json(new JObject
            {
                ["processes"] = new JArray(Stubs.ProcessEngine.Processes().Select(p => new JObject { ["id"] = p.Id, ["guid"] = p.Guid, ["name"] = p.Name, ["displayName"] = p.DisplayName }))
            });
        }

        public string GetProcessesVersion(ICredential credential)
        {
            return Json(new JObject
            {
                ["processes"] = new JArray(Stubs.ProcessEngine.Processes().Select(p => new JObject
                {
                    ["id"] = p.Id,
                    ["name"] = p.Name,
                    ["displayName"] = p.DisplayName,
                    ["versions"] = new JArray(new JObject { ["id"] = p.Id, ["version"] = p.Version })
                }))
            });
        }

        public string GetProcessDefinition(int processId)
        {
            var process = Stubs.ProcessEngine.FindProcess(processId) ?? throw new KeyNotFoundException($"Process {processId} does not exist.");
            return Json(new JObject
            {
                ["id"] = process.Id,
                ["name"] = process.Name,
                ["displayName"] = process.DisplayName,
                ["version"] = process.Version,
                ["tasks"] = new JArray(process.Tasks.Select(t => new JObject
                {
                    ["id"] = t.Id,
                    ["name"] = t.Name,
                    ["displayName"] = t.DisplayName,
                    ["role"] = t.Role,
                    ["next"] = t.Next.HasValue ? (JToken)t.Next.Value : JValue.CreateNull()
                }))
            });
        }

        public string GetProcessGraphicInfo(int processId)
        {
            var process = Stubs.ProcessEngine.FindProcess(processId) ?? throw new KeyNotFoundException($"Process {processId} does not exist.");
            return Json(new JObject
            {
                ["id"] = process.Id,
                ["elements"] = new JArray(process.Tasks.Select((t, i) => new JObject { ["id"] = t.Id, ["name"] = t.Name, ["x"] = 40 + i * 180, ["y"] = 80, ["width"] = 140, ["height"] = 60 })),
                ["transitions"] = new JArray(process.Tasks.Where(t => t.Next.HasValue).Select(t => new JObject { ["from"] = t.Id, ["to"] = t.Next.Value }))
            });
        }

        public string GetAllPathsFromTask(int processId, string taskFrom, string taskTo)
        {
            var process = Stubs.ProcessEngine.FindProcess(processId) ?? throw new KeyNotFoundException($"Process {processId} does not exist.");
            Stubs.TaskRecord Find(string key) => process.Tasks.FirstOrDefault(t =>
                string.Equals(t.Name, key, StringComparison.OrdinalIgnoreCase) || t.Id.ToString(CultureInfo.InvariantCulture) == key || t.Guid.ToString() == key);
            var from = Find(taskFrom) ?? throw new KeyNotFoundException($"Process {processId} has no task {taskFrom}.");
            var to = Find(taskTo) ?? throw new KeyNotFoundException($"Process {processId} has no task {taskTo}.");
            var path = new List<Stubs.TaskRecord>();
            var current = from;
            var seen = new HashSet<int>();
            while (current != null && seen.Add(current.Id))
            {
                path.Add(current);
                if (current.Id == to.Id)
                {
                    break;
                }
                current = current.Next.HasValue ? process.Tasks.FirstOrDefault(t => t.Id == current.Next.Value) : null;
            }
            var paths = new JArray();
            if (path.Count > 0 && path.Last().Id == to.Id)
            {
                paths.Add(new JArray(path.Select(t => t.Name)));
            }
            return Json(new JObject { ["paths"] = paths });
        }

        public string GetSensorList(ICredential credential)
        {
            var cases = Stubs.ProcessEngine.Cases();
            lock (Sync)
            {
                return Json(new JObject
                {
                    ["sensors"] = new JArray(Sensors().Select(s =>
                    {
                        var result = (JObject)s.DeepClone();
                        var process = (int?)s["process"] ?? 0;
                        if (string.Equals((string)s["type"], "Counter", StringComparison.OrdinalIgnoreCase))
                        {
                            var task = (int?)s["task"] ?? 0;
                            result["value"] = cases.Where(c => c.ProcessId == process).SelectMany(c => c.WorkItems).Count(w => w.TaskId == task && !w.IsPending);
                        }
                        else
                        {
                            var fromTask = (int?)s["fromTask"] ?? 0;
                            var toTask = (int?)s["toTask"] ?? 0;
                            var durations = cases.Where(c => c.ProcessId == process).Select(c =>
                            {
                                var start = c.WorkItems.FirstOrDefault(w => w.TaskId == fromTask);
                                var end = c.WorkItems.FirstOrDefault(w => w.TaskId == toTask);
                                return start != null && end != null ? (end.EntryDate - start.EntryDate).TotalHours : (double?)null;
                            }).Where(h => h.HasValue).Select(h => h.Value).ToList();
                            result["measurements"] = durations.Count;
                            result["averageHours"] = durations.Count == 0 ? 0 : Math.Round(durations.Average(), 2);
                        }
                        return result;
                    }))
                });
            }
        }

        public string DeleteCounter(int id) => DeleteSensor(id, "Counter");

        public string DeleteStopWatch(int id) => DeleteSensor(id, "Stopwatch");

        public string DeleteAnalysisQuery(int id, ICredential credential)
        {
            lock (Sync)
            {
                var removed = AnalysisQueries().RemoveAll(q => (int?)q["id"] == id && ((int?)q["user"] ?? credential?.UserId) == credential?.UserId);
                return Json(new JObject { ["deleted"] = removed > 0 });
            }
        }

        public string LoadAnalysisQueries(ICredential credential)
        {
            lock (Sync)
            {
                return Json(new JObject
                {
                    ["queries"] = new JArray(AnalysisQueries().Where(q => q["user"] == null || (int?)q["user"] == credential?.UserId).Select(q => q.DeepClone()))
                });
            }
        }

        public AbstractBinaryStream ReportToExcel(ICredential credential, string reportName, string filters, int idUser)
        {
            List<string[]> rows;
            switch ((reportName ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "processload":
                case "loadanalysis":
                    rows = new List<string[]> { new[] { "Process", "Open cases", "Closed cases", "Pending workitems" } };
                    rows.AddRange(ProcessLoad().Select(p => new[] { p.DisplayName, Text(p.OpenCases), Text(p.ClosedCases), Text(p.PendingWorkItems) }));
                    break;
                case "myteam":
                case "resources":
                    rows = new List<string[]> { new[] { "User", "Pending workitems", "Completed workitems" } };
                    rows.AddRange(TeamLoad().Select(u => new[] { u.FullName, Text(u.Pending), Text(u.Completed) }));
                    break;
                case "cases":
                case "caselist":
                    return DetailListToExcel(credential, filters, idUser);
                default:
                    throw new ArgumentException($"Unknown report '{reportName}' (ProcessLoad, MyTeam or Cases).");
            }
            return new AbstractBinaryStream(Stubs.Xlsx.Write(reportName, rows));
        }

        public AbstractBinaryStream DetailListToExcel(ICredential credential, string filters, int idUser)
        {
            var idWfClass = ReadInt(filters, "idWfClass", "processId", "process");
            var status = ReadString(filters, "status");
            var cases = Stubs.ProcessEngine.Cases()
                .Where(c => !idWfClass.HasValue || c.ProcessId == idWfClass.Value)
                .Where(c => string.IsNullOrEmpty(status) || string.Equals(c.Status, status, StringComparison.OrdinalIgnoreCase))
                .Where(c => idUser <= 0 || c.CreatorId == idUser || c.WorkItems.Any(w => w.AssigneeId == idUser));
            var rows = new List<string[]> { new[] { "Case", "Process", "Status", "Created", "Creator", "Current tasks" } };
            rows.AddRange(cases.Select(c => new[]
            {
                c.RadNumber,
                Stubs.ProcessEngine.FindProcess(c.ProcessId)?.DisplayName,
                c.Status,
                c.Created.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                Stubs.Users.FindById(c.CreatorId)?.FullName,
                string.Join(", ", c.Pending.Select(w => Stubs.ProcessEngine.FindTask(w.TaskId)?.DisplayName))
            }));
            return new AbstractBinaryStream(Stubs.Xlsx.Write("Cases", rows));
        }

        private static string Text(int value) => value.ToString(CultureInfo.InvariantCulture);

        private partial class ProcessLoadRow
        {
            public int Id { get; set; }
            public string DisplayName { get; set; }
            public int OpenCases { get; set; }
            public int ClosedCases { get; set; }
            public int PendingWorkItems { get; set; }
            public Dictionary<string, int> PendingByTask { get; set; }
        }

        private partial class TeamRow
        {
            public int Id { get; set; }
            public string FullName { get; set; }
            public int Pending { get; set; }
            public int Completed { get; set; }
        }

        private static List<ProcessLoadRow> ProcessLoad()
        {
            var cases = Stubs.ProcessEngine.Cases();
            return Stubs.ProcessEngine.Processes().Select(p =>
            {
                var mine = cases.Where(c => c.ProcessId == p.Id).ToList();
                var pending = mine.Where(c => c.IsOpen).SelectMany(c => c.Pending).ToList();
                return new ProcessLoadRow
                {
                    Id = p.Id,
                    DisplayName = p.DisplayName,
                    OpenCases = mine.Count(c => c.IsOpen),
                    ClosedCases = mine.Count(c => !c.IsOpen),
                    PendingWorkItems = pending.Count,
                    PendingByTask = pending.GroupBy(w => Stubs.ProcessEngine.FindTask(w.TaskId)?.DisplayName ?? w.TaskId.ToString(CultureInfo.InvariantCulture))
                        .ToDictionary(g => g.Key, g => g.Count())
                };
            }).ToList();
        }

        private static List<TeamRow> TeamLoad()
        {
            var workItems = Stubs.ProcessEngine.Cases().SelectMany(c => c.WorkItems.Select(w => new { c, w })).ToList();
            return Stubs.Users.All().Where(u => u.Enabled).Select(u => new TeamRow
            {
                Id = u.Id,
                FullName = u.FullName,
                Pending = workItems.Count(x => x.w.AssigneeId == u.Id && x.w.IsPending && x.c.IsOpen),
                Completed = workItems.Count(x => x.w.AssigneeId == u.Id && !x.w.IsPending)
            }).ToList();
        }

        private static List<JObject> Sensors()
        {
            return _sensors ?? (_sensors = Stubs.SeedData.Array("sensors").OfType<JObject>().Select(s => (JObject)s.DeepClone()).ToList());
        }

        private static List<JObject> AnalysisQueries()
        {
            return _analysisQueries ?? (_analysisQueries = Stubs.SeedData.Array("analysisQueries").OfType<JObject>().Select(s => (JObject)s.DeepClone()).ToList());
        }

        private static string DeleteSensor(int id, string type)
        {
            lock (Sync)
            {
                var removed = Sensors().RemoveAll(s => (int?)s["id"] == id && string.Equals((string)s["type"], type, StringComparison.OrdinalIgnoreCase));
                return Json(new JObject { ["deleted"] = removed > 0, ["id"] = id });
            }
        }

        private static JObject ReadObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new JObject();
            }
            var token = JToken.Parse(json);
            return token as JObject ?? new JObject();
        }

        private static int? ReadInt(string json, params string[] names)
        {
            var value = ReadString(json, names);
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : (int?)null;
        }

        private static string ReadString(string json, params string[] names)
        {
            var obj = ReadObject(json);
            foreach (var name in names)
            {
                var property = obj.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (property != null && property.Value.Type != JTokenType.Null)
                {
                    return property.Value.ToString();
                }
            }
            return null;
        }
    }
}
