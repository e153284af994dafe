// Stand-in for the missing product library Prirenor.Metadata.ProcessEngine.CaseNumbering: the
// customized case number (prefix and suffix) of a process. Plain value object.
using System;

namespace Prirenor.Metadata.ProcessEngine.CaseNumbering
{
    public partial class CaseNumber
    {
        public Guid? ProcessId { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
    }
}
