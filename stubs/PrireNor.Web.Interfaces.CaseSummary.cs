// Stand-in for the missing product library PrireNor.Web.Interfaces.CaseSummary: the case summary (a PDF
// with the case's data, its entity instance and its workitems, from the process engine's state).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PrireNor.Defs;
using PrireNor.Web.Interfaces.CaseSummary.Model;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.CaseSummary
{
    public partial interface ICaseSummaryFacade
    {
        CaseSummaryResponse CreateCaseReport(ICredential credential, string radNumber);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CaseSummaryFacade : ICaseSummaryFacade
    {
        private readonly PrireNor.WFES.ICaseAccessServices _access = new PrireNor.WFES.CaseAccessServices();

        public CaseSummaryResponse CreateCaseReport(ICredential credential, string radNumber)
        {
            var record = Stubs.ProcessEngine.FindCaseByRadNumber(radNumber) ?? throw new KeyNotFoundException($"Case {radNumber} does not exist.");
            if (!_access.IsAccessGranted(record.Id, credential))
            {
                throw new UnauthorizedAccessException($"The user may not see case {radNumber}.");
            }
            var process = Stubs.ProcessEngine.FindProcess(record.ProcessId);
            var lines = new List<string>
            {
                "Case summary " + record.RadNumber,
                "Process: " + process?.DisplayName,
                "Status: " + record.Status,
                "Created: " + record.Created.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " by " + Stubs.Users.FindById(record.CreatorId)?.FullName,
                string.Empty
            };
            var row = process != null ? Stubs.EntityData.Row(process.EntityGuid.ToString(), record.SurrogateKey) : null;
            if (row != null)
            {
                lines.Add("Data:");
                lines.AddRange(row.Properties().Where(p => p.Name != "surrogateKey").Select(p => "  " + p.Name + ": " + p.Value));
                lines.Add(string.Empty);
            }
            lines.Add("Activities:");
            lines.AddRange(record.WorkItems.Select(w => "  " + Stubs.ProcessEngine.FindTask(w.TaskId)?.DisplayName + " - " + w.Status +
                                                         " - " + (Stubs.Users.FindById(w.AssigneeId)?.FullName ?? "unassigned")));
            return new CaseSummaryResponse
            {
                CaseSummaryFile = Stubs.SimplePdf.Write(new[] { lines }),
                FileName = "CaseSummary_" + record.RadNumber + ".pdf"
            };
        }
    }
}
