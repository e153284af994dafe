// Stand-in for the missing product library PrireNor.Scheduler.AsynchExecution: the states of an
// asynchronous execution run by the scheduler.
namespace PrireNor.Scheduler.AsynchExecution
{
    public enum AsynchExecutionState
    {
        Pending,
        Running,
        Succeeded,
        Failed
    }
}
