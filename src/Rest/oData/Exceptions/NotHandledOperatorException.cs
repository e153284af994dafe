/*
 * Exception type with a message-only constructor and one that also keeps an inner exception.
 */
using System;

namespace PrivaTo.Rest.oData.Exceptions
{
    public class NotHandledOperatorException : ApplicationException
    {
        public NotHandledOperatorException(string message)
            : base(message)
        { }

        public NotHandledOperatorException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
