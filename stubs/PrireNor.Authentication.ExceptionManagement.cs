// Stand-in for the missing product library PrireNor.Authentication.ExceptionManagement: the sign-in
// failures that the UI layer renders (a federated sign-in failure is flagged).
using System;

namespace PrireNor.Authentication.ExceptionManagement
{
    public partial class UIAuthenticationException : Exception
    {
        public UIAuthenticationException(string message) : base(message) { }

        public UIAuthenticationException(string message, Exception innerException) : base(message, innerException) { }

        public UIAuthenticationException(string message, bool isFederationAuthentication) : base(message)
        {
            IsFederationAuthentication = isFederationAuthentication;
        }

        public bool IsFederationAuthentication { get; set; }
    }
}
