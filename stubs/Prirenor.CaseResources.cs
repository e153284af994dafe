// Stand-in for the missing product library Prirenor.CaseResources: the error a case resource lookup
// raises (a case that does not exist) and the quick actions' helpers.
using System;
using System.Runtime.Serialization;

namespace Prirenor.CaseResources
{
    [Serializable]
    public partial class AdhocException : Exception
    {
        public AdhocException() { }

        public AdhocException(string message) : base(message) { }

        public AdhocException(string message, Exception inner) : base(message, inner) { }

        protected AdhocException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

namespace Prirenor.CaseResources.QuickActions
{
    /// <summary>Helpers of the quick actions (the actions offered on a task from the case lists).</summary>
    public partial class Util
    {
    }
}
