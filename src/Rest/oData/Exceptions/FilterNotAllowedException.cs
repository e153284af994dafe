/*
 * Exception type with a message-only constructor and one that also keeps an inner exception.
 */
using System;

namespace PrivaTo.Rest.oData.Exceptions
{
    public class FilterNotAllowedException : ApplicationException
    {
        public FilterNotAllowedException(string message)
            : base(message)
        { }

        public FilterNotAllowedException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
