// Stand-in for the missing product library PrireNor.Web.Services.Rest.QueryFormHandler.Exceptions:
// the exceptions that the front end shows to the user as they are.
using System;
using System.Runtime.Serialization;
using PrireNor.Defs;

namespace PrireNor.Web.Services.Rest.QueryFormHandler.Exceptions
{
    [Serializable]
    public partial class FrontEndHandledException : Exception
    {
        public FrontEndHandledException()
        {
        }

        public FrontEndHandledException(string message)
            : base(message)
        {
        }

        public FrontEndHandledException(ENumberError idError, string message)
            : base(message)
        {
            IdError = idError;
        }

        public FrontEndHandledException(ENumberError idError, string message, Exception inner)
            : base(message, inner)
        {
            IdError = idError;
        }

        protected FrontEndHandledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ENumberError IdError { get; set; }

        public EPrefix Prefix { get; set; }
    }

    [Serializable]
    public partial class DuplicatedNameException : FrontEndHandledException
    {
        public DuplicatedNameException(string message)
            : base(message)
        {
        }
    }
}
