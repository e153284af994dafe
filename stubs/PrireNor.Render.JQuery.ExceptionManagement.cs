// Stand-in for the missing product library PrireNor.Render.JQuery.ExceptionManagement: the render layer's
// base exception, wrapping the error it was raised for.
using System;

namespace PrireNor.Render.JQuery.ExceptionManagement
{
    [Serializable]
    public partial class BaseException : Exception
    {
        public BaseException()
        {
        }

        public BaseException(string message)
            : base(message)
        {
        }

        public BaseException(Exception inner)
            : base(inner?.Message, inner)
        {
        }

        public BaseException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
