// Stand-in for the missing product library Prirenor.CaseResources.BPU: the BPU (business process
// usage) report: a PDF with the processes of the seed data and the cases each has, by status.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Prirenor.Injection.Attributes;

namespace Prirenor.CaseResources.BPU
{
    public partial class BPUReport
    {
        public byte[] BPUFile { get; set; }
        public string FileName { get; set; }
    }

    public partial interface IBPUProvider
    {
        Task<BPUReport> GetReport();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class BPUProvider : IBPUProvider
    {
        public Task<BPUReport> GetReport()
        {
            var cases = Stubs.ProcessEngine.Cases();
            var lines = new List<string> { "Business process usage", "Generated " + DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), string.Empty };
            foreach (var process in Stubs.ProcessEngine.Processes())
            {
                var mine = cases.Where(c => c.ProcessId == process.Id).ToList();
                lines.Add(process.DisplayName + " (v" + process.Version + "): " + mine.Count + " cases");
                lines.AddRange(mine.GroupBy(c => c.Status).OrderBy(g => g.Key).Select(g => "  " + g.Key + ": " + g.Count()));
            }
            return Task.FromResult(new BPUReport { BPUFile = Stubs.SimplePdf.Write(new[] { lines }), FileName = "BPU.pdf" });
        }
    }
}
