// Stand-in for the missing product library PrireNor.UI.WFBiz: the business pages of the site, on
// the WFBase page base.
namespace PrireNor.UI.WFBiz
{
    public partial class CSite : PrireNor.UI.WFBase.CSite
    {
    }
}

namespace PrireNor.UI.WFBiz
{
    using System;
    using System.Threading.Tasks;
    using System.Web;
    using PrireNor.Web.Injection;

    /// <summary>
    /// The HttpApplication base: builds the application through BuildInjector at start, keeps it for
    /// the whole AppDomain (every pooled HttpApplication instance sees it) and disposes it at the end.
    /// </summary>
    public abstract partial class CGlobalAsax : HttpApplication
    {
        protected static IRestApplication _prirenorWebApplication;

        protected abstract IRestApplication BuildInjector();

        protected virtual void Application_Start(object sender, EventArgs e)
        {
            ApplicationStartAsync().Wait();
        }

        /// <summary>Builds the application; what is left of the start runs in the returned task.</summary>
        protected Task ApplicationStartAsync()
        {
            _prirenorWebApplication = BuildInjector();
            return Task.FromResult(_prirenorWebApplication);
        }

        protected virtual void Application_End(object sender, EventArgs e)
        {
            _prirenorWebApplication?.Dispose();
            _prirenorWebApplication = null;
        }
    }
}
