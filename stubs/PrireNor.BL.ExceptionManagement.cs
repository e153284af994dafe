// Stand-in for the missing product library PrireNor.BL.ExceptionManagement: the business layer's error.
using System;
using System.Runtime.Serialization;

namespace PrireNor.BL.ExceptionManagement
{
    [Serializable]
    public partial class BLException : Exception
    {
        public BLException() { }

        public BLException(string message) : base(message) { }

        public BLException(string message, Exception inner) : base(message, inner) { }

        protected BLException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
