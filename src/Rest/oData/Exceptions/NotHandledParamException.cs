/*
 * Exception type with a message-only constructor and one that also keeps an inner exception.
 */
using System;

namespace PrivaTo.Rest.oData.Exceptions
{
    public class NotHandledParamException : ApplicationException
    {
        public NotHandledParamException(string message)
            : base(message)
        { }

        public NotHandledParamException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
