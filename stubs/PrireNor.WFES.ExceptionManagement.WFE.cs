// Stand-in for the missing product library PrireNor.WFES.ExceptionManagement.WFE: the process
// engine's exceptions.
using System;

namespace PrireNor.WFES.ExceptionManagement.WFE
{
    [Serializable]
    public partial class CaseNumberTooLongException : Exception
    {
        public CaseNumberTooLongException(string message)
            : base(message)
        {
        }
    }
}

namespace PrireNor.WFES.ExceptionManagement.WFE
{
    /// <summary>An error of the workflow engine.</summary>
    public partial class WorkflowException : System.Exception
    {
        public WorkflowException(string message) : base(message)
        {
        }
    }
}
