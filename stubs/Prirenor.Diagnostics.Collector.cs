// Stand-in for the missing product library Prirenor.Diagnostics.Collector: collects diagnostic
// events (exceptions reported by the REST layer) in memory under JSON settings that can be read and
// replaced.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Prirenor.Diagnostics.Collector
{
    public static partial class PrirenorDiagnostics
    {
        private static readonly object _lock = new object();
        private static readonly List<string> _exceptions = new List<string>();
        private static JObject _settings = new JObject { ["enabled"] = true, ["maxEvents"] = 100 };

        /// <summary>True once the start phase is over (Finish was called).</summary>
        public static bool Started { get; private set; }

        public static IReadOnlyList<string> ReportedExceptions
        {
            get { lock (_lock) { return _exceptions.ToArray(); } }
        }

        public static void Finish()
        {
            Started = true;
        }

        public static string GetSettings()
        {
            lock (_lock)
            {
                return _settings.ToString(Newtonsoft.Json.Formatting.None);
            }
        }

        public static void UpdateSettings(string settings)
        {
            var parsed = JObject.Parse(settings);
            lock (_lock)
            {
                _settings = parsed;
            }
        }

        public static void ReportException(Exception exception)
        {
            lock (_lock)
            {
                if (_settings.Value<bool?>("enabled") == false || exception == null)
                {
                    return;
                }
                _exceptions.Add(exception.GetType().Name + ": " + exception.Message);
                ErrorLogEvent.Register(ErrorLogEvent.FromException(exception));
                var max = _settings.Value<int?>("maxEvents") ?? 100;
                while (_exceptions.Count > max)
                {
                    _exceptions.RemoveAt(0);
                }
            }
        }
    }

    public static partial class DiagnosticEvent
    {
        /// <summary>
        /// Counts the exception under its type name, the diagnostics' view of a failing operation.
        /// </summary>
        public static void DiagnoseException(Exception exception)
        {
            if (exception == null)
            {
                return;
            }
            lock (Counts)
            {
                var name = exception.GetType().FullName;
                int count;
                Counts.TryGetValue(name, out count);
                Counts[name] = count + 1;
            }
        }

        public static Dictionary<string, int> Counts { get; } = new Dictionary<string, int>();
    }
}

namespace Prirenor.Diagnostics.Collector
{
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Per-thread stopwatches ("chronos") by name: Start/Stop accumulate elapsed milliseconds until
    /// Unregister clears the thread's set.
    /// </summary>
    public static partial class CChrono
    {
        [ThreadStatic]
        private static Dictionary<string, Stopwatch> _watches;

        private static Dictionary<string, Stopwatch> Watches => _watches ?? (_watches = new Dictionary<string, Stopwatch>());

        public static void Start(string name)
        {
            Stopwatch watch;
            if (!Watches.TryGetValue(name, out watch))
            {
                Watches[name] = watch = new Stopwatch();
            }
            watch.Start();
        }

        public static void Stop(string name)
        {
            Stopwatch watch;
            if (Watches.TryGetValue(name, out watch))
            {
                watch.Stop();
            }
        }

        /// <summary>Elapsed milliseconds of each chrono of this thread.</summary>
        public static Dictionary<string, long> Counters => Watches.ToDictionary(w => w.Key, w => w.Value.ElapsedMilliseconds);

        public static void Unregister()
        {
            _watches = null;
        }
    }

    /// <summary>
    /// Times a block (using); "BA" is the chrono of the whole request. Disposing records the elapsed
    /// time with the defined values in <see cref="Recent"/>.
    /// </summary>
    public partial class BATime : IDisposable
    {
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public BATime(string name)
        {
            Name = name;
            CChrono.Start("BA");
        }

        public string Name { get; }

        public BATime Define(string key, string value)
        {
            _values[key] = value;
            return this;
        }

        public static List<string> Recent { get; } = new List<string>();

        public void Dispose()
        {
            _watch.Stop();
            var line = Name + " " + string.Join(" ", _values.Select(v => v.Key + "=" + v.Value)) + " " + _watch.ElapsedMilliseconds + "ms";
            lock (Recent)
            {
                Recent.Add(line);
                if (Recent.Count > 100) Recent.RemoveAt(0);
            }
        }
    }
}

namespace Prirenor.Diagnostics.Collector
{
    using System.Linq;
    using System.Text;

    public static partial class DiagnosticEvent
    {
        /// <summary>Counts a diagnosed error given as text (an imported error log) under "text".</summary>
        public static void DiagnoseException(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            lock (Counts)
            {
                int count;
                Counts.TryGetValue("text", out count);
                Counts["text"] = count + 1;
            }
        }
    }

    /// <summary>One error log: who met which error, when and on which node.</summary>
    public partial class ErrorLogEvent
    {
        private static readonly List<ErrorLogEvent> _events = new List<ErrorLogEvent>();
        private static bool _seeded;

        public Guid Id { get; set; }

        public DateTime DateTime { get; set; }

        public string UserName { get; set; }

        public string Node { get; set; }

        public string Content { get; set; }

        public string Description { get; set; }

        /// <summary>Keeps the event; an event with the Id of a kept one replaces it.</summary>
        public static void Register(ErrorLogEvent errorEvent)
        {
            if (errorEvent == null)
            {
                return;
            }
            lock (_events)
            {
                _events.RemoveAll(e => e.Id == errorEvent.Id);
                _events.Add(errorEvent);
            }
        }

        /// <summary>An event for an exception met on this node.</summary>
        public static ErrorLogEvent FromException(Exception exception)
        {
            var user = System.Web.HttpContext.Current?.User?.Identity?.Name;
            return new ErrorLogEvent
            {
                Id = Guid.NewGuid(),
                DateTime = DateTime.Now,
                UserName = string.IsNullOrEmpty(user) ? null : user,
                Node = System.Environment.MachineName,
                Content = exception.ToString(),
                Description = exception.GetType().Name + ": " + exception.Message
            };
        }

        /// <summary>The kept events, those of the seed data's "errorLogs" first.</summary>
        public static List<ErrorLogEvent> All()
        {
            lock (_events)
            {
                if (!_seeded)
                {
                    _seeded = true;
                    foreach (JObject seed in Stubs.SeedData.Array("errorLogs"))
                    {
                        var id = seed.Value<string>("id");
                        if (_events.All(e => e.Id.ToString() != id))
                        {
                            _events.Add(new ErrorLogEvent
                            {
                                Id = Guid.Parse(id),
                                DateTime = seed.Value<DateTime>("dateTime"),
                                UserName = seed.Value<string>("userName"),
                                Node = seed.Value<string>("node"),
                                Description = seed.Value<string>("description"),
                                Content = seed.Value<string>("content")
                            });
                        }
                    }
                }
                return _events.ToList();
            }
        }
    }

    /// <summary>The summary of an error log, as listed.</summary>
    public partial class ErrorLogItem
    {
        public Guid Id { get; set; }

        public DateTime DateTime { get; set; }

        public string UserName { get; set; }

        public string Node { get; set; }

        public string Description { get; set; }
    }

    /// <summary>An error log's content (UTF-8 text as bytes).</summary>
    public partial class ErrorLogItemContent
    {
        public Guid Id { get; set; }

        public DateTime DateTime { get; set; }

        public byte[] Content { get; set; }
    }

    public partial interface IErrorLog
    {
        /// <summary>The error logs between the dates whose text holds the filter (any, when empty), newest first.</summary>
        IEnumerable<ErrorLogItem> GetErrorLogs(string filter, DateTime startDate, DateTime endDate);

        /// <summary>The contents of the error logs of the ids, in their order; unknown ids are skipped.</summary>
        List<ErrorLogItemContent> GetErrorsContent(Guid[] ids);
    }

    public static partial class ErrorLogFactory
    {
        public static IErrorLog Create()
        {
            return new MemoryErrorLog();
        }
    }

    /// <summary>The error log kept in memory by <see cref="ErrorLogEvent"/>.</summary>
    public partial class MemoryErrorLog : IErrorLog
    {
        public IEnumerable<ErrorLogItem> GetErrorLogs(string filter, DateTime startDate, DateTime endDate)
        {
            return ErrorLogEvent.All()
                .Where(e => e.DateTime >= startDate && e.DateTime <= endDate)
                .Where(e => string.IsNullOrEmpty(filter)
                    || new[] { e.Description, e.UserName, e.Node, e.Content }.Any(t => t != null && t.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderByDescending(e => e.DateTime)
                .Select(e => new ErrorLogItem { Id = e.Id, DateTime = e.DateTime, UserName = e.UserName, Node = e.Node, Description = e.Description })
                .ToList();
        }

        public List<ErrorLogItemContent> GetErrorsContent(Guid[] ids)
        {
            var all = ErrorLogEvent.All();
            return (ids ?? new Guid[0])
                .Select(id => all.FirstOrDefault(e => e.Id == id))
                .Where(e => e != null)
                .Select(e => new ErrorLogItemContent { Id = e.Id, DateTime = e.DateTime, Content = Encoding.UTF8.GetBytes(e.Content ?? string.Empty) })
                .ToList();
        }
    }
}
