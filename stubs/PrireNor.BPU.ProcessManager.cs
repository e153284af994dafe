// Stand-in for the missing product library PrireNor.BPU.ProcessManager: the process manager's view of a
// process version (over the in-memory process engine).
namespace PrireNor.BPU.ProcessManager
{
    public partial class ProcessVersionInfo
    {
        public int IdWfClass { get; set; }
        public string Version { get; set; }

        public static ProcessVersionInfo Of(int idWfClass)
        {
            var process = Stubs.ProcessEngine.GetProcess(idWfClass);
            return new ProcessVersionInfo { IdWfClass = process.Id, Version = process.Version + ".0" };
        }
    }
}
