// Stand-in for the missing product library PrireNor.Defs.Licensing.ExceptionManagement: the licence
// error (there is never a valid licence in this stand-in) with its error code.
using System;

namespace PrireNor.Defs.Licensing.ExceptionManagement
{
    public partial class CLicenseException : Exception
    {
        public CLicenseException(string codError, string message) : this(codError, message, null) { }

        public CLicenseException(string codError, string message, Exception innerException) : base(message, innerException)
        {
            this.codError = codError;
        }

        public string codError { get; }
    }
}
