// Stand-in for the missing product library PrireNor.Web.Interfaces.Operations.Model: the kinds of long
// operations and the status of one.
namespace PrireNor.Web.Interfaces.Operations.Model
{
    public enum OperationType
    {
        EntityExcelLoad,
        CasesExport
    }

    public partial class OperationStatusVO
    {
        public int Id { get; set; }
        public OperationType Type { get; set; }

        /// <summary>"P" in process, "F" finished, "E" failed.</summary>
        public string Status { get; set; }

        public bool InProcess => Status == "P";
    }
}
