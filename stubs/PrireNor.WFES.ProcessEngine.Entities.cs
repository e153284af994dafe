// Stand-in for the missing product library PrireNor.WFES.ProcessEngine.Entities: the process
// engine's entities (a created case, the kind of start form a process has).
using System;

namespace PrireNor.WFES.ProcessEngine.Entities
{
    /// <summary>A case of the process engine (Stubs.ProcessEngine's case).</summary>
    public partial class Case
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string RadNumber { get; set; }
        public int IdWfClass { get; set; }
        public int IdParentCase { get; set; }
        public DateTime CreationDate { get; set; }
        public bool IsOpen { get; set; }

        public static Case From(Stubs.CaseRecord rec)
        {
            return new Case
            {
                Id = rec.Id,
                Guid = rec.Guid,
                RadNumber = rec.RadNumber,
                IdWfClass = rec.ProcessId,
                IdParentCase = rec.ParentCaseId,
                CreationDate = rec.Created,
                IsOpen = rec.IsOpen
            };
        }
    }

    public enum TypeForm
    {
        None = 0,
        StartForm = 1,
        GlobalForm = 2,
        /// <summary>The process's own (default) start form: the same as StartForm.</summary>
        Default = StartForm
    }
}
