// Stand-in for the missing product library PrireNor.Log.ExceptionManagement: exceptions of the sign-in
// log.
using System;

namespace PrireNor.Log.ExceptionManagement
{
    [Serializable]
    public partial class NoPreviousLoginFoundException : Exception
    {
        public NoPreviousLoginFoundException(string message)
            : base(message)
        {
        }
    }
}
