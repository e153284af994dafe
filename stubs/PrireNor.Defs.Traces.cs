// Stand-in for the missing product library PrireNor.Defs.Traces: trace switches and trace writers. A trace
// class is enabled up to the level of the appSettings key "Trace.<name>" (else "TraceLevel", default Error);
// the on-premise writer appends the message to a file under the strategy's folder, the cloud writer keeps
// the last messages in memory (no network).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Prirenor.Settings;

namespace PrireNor.Defs.Traces
{
    public enum PrireNorTraces
    {
        ODATA,
        METADATA_ODATA_WEBAPI,
        Odata_Workportal,
        RestAPIEsssentials
    }

    public enum PrirenorTraceCategory
    {
        Default,
        Error
    }

    public partial class TraceSwitchInfo
    {
        public TraceSwitchInfo(string name, TraceLevel level)
        {
            Name = name;
            Level = level;
        }

        public string Name { get; }

        public TraceLevel Level { get; }

        public bool IsLevelEnabled(TraceLevel level) => level != TraceLevel.Off && level <= Level;
    }

    public static partial class TraceManager
    {
        public static TraceSwitchInfo GetTrace(PrireNorTraces trace)
        {
            var name = trace.ToString();
            var configured = CSettingsFactory.Settings["Trace." + name] ?? CSettingsFactory.Settings["TraceLevel"];
            if (!Enum.TryParse(configured ?? "Error", true, out TraceLevel level))
            {
                level = TraceLevel.Error;
            }

            return new TraceSwitchInfo(name, level);
        }
    }

    public abstract partial class TracePropertiesBase
    {
        public virtual string Category { get; set; } = PrirenorTraceCategory.Default.ToString("G");

        public TraceLevel Level { get; set; } = TraceLevel.Info;

        public string Extension { get; set; } = "txt";
    }

    public partial interface ITraceStrategy<in T> where T : TracePropertiesBase
    {
        void Trace(T properties, string message);
    }

    /// <summary>Writes each message to a file (GetFilePath/GetFileName).</summary>
    public abstract partial class OnPremiseTraceBase<T> : ITraceStrategy<T> where T : TracePropertiesBase
    {
        private static readonly object FileLock = new object();

        public abstract string GetFileName(T properties);

        public virtual string GetFilePath(T properties)
        {
            return Path.Combine(Path.GetTempPath(), "PrireNorTraces");
        }

        protected string GetNamePrefix() => DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");

        public virtual void Trace(T properties, string message)
        {
            var folder = GetFilePath(properties);
            lock (FileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, GetFileName(properties)), message + Environment.NewLine);
            }
        }
    }

    /// <summary>Keeps the last messages in memory, by file name.</summary>
    public abstract partial class CloudTraceBase<T> : ITraceStrategy<T> where T : TracePropertiesBase
    {
        public static readonly ConcurrentQueue<KeyValuePair<string, string>> Written = new ConcurrentQueue<KeyValuePair<string, string>>();

        public abstract string GetFileName(T properties);

        public virtual void Trace(T properties, string message)
        {
            Written.Enqueue(new KeyValuePair<string, string>(GetFileName(properties), message));
            while (Written.Count > 500 && Written.TryDequeue(out _))
            {
            }
        }
    }

    public static partial class TraceStrategyBuilder
    {
        /// <summary>The cloud writer when the appSettings key "IsCloud" is true, else the on-premise writer.</summary>
        public static ITraceStrategy<TProperties> GetStrategy<TCloud, TOnPremise, TProperties>()
            where TCloud : ITraceStrategy<TProperties>, new()
            where TOnPremise : ITraceStrategy<TProperties>, new()
            where TProperties : TracePropertiesBase
        {
            return string.Equals(CSettingsFactory.Settings["IsCloud"], "true", StringComparison.OrdinalIgnoreCase)
                ? (ITraceStrategy<TProperties>)new TCloud()
                : new TOnPremise();
        }
    }

    public static partial class FileNameUtil
    {
        public static string RemoveInvalidCharsFromFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        public static string Truncate(string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
