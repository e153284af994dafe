/*
 * Global filter that, before each action, gets the current caller's credential, asks the
 * authentication service for the culture that goes with it, and makes that culture the thread's UI
 * culture.
 */
using PrireNor.Authentication.Service;
using System.Threading;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace PrivaTo.Rest.Configuration.Security
{
    internal class PrirenorLoadUserCultureFilter : AuthorizationFilterAttribute
    {
        private readonly IAuthenticationService _authenticationService;

        public PrirenorLoadUserCultureFilter(IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
        }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            var culture = this._authenticationService.GetCurrencyCulture(credential, HttpContext.Current);
            // It never sets a response, so it cannot block the request. It only affects
            // culture-dependent work done later on the same thread.
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
