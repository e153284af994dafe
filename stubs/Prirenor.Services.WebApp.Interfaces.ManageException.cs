// Stand-in for the missing product library Prirenor.Services.WebApp.Interfaces.ManageException: the
// exception the web application's services raise for a refused request.
using System;

namespace Prirenor.Services.WebApp.Interfaces.ManageException
{
    public partial class WebAppServiceException : Exception
    {
        public WebAppServiceException(string message) : base(message)
        {
        }

        public WebAppServiceException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
