// Stand-in for the missing product library Prirenor.Interfaces.Jobs.BL.Status: the outcome of a job's run.
namespace Prirenor.Interfaces.Jobs.BL.Status
{
    public enum JobExecutionStatus
    {
        Succeeded,
        Failed
    }
}
