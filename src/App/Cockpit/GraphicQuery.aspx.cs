/*
 * Page on CSite whose properties feed its markup. Page_Load adds CurrencyCulture and
 * oBLGlobalization to CCacheManager.GlobalCache, labelled GQUC and GQUG along with the client's
 * host address. CaseId comes from the query string, and WorkflowId asks the analysis metadata
 * service for that case's workflow. WebServiceUri builds the query web service address from the
 * request.
 */
using PrireNor.Analysis.ClientFacade.PublicServices;
using PrireNor.Cache;
using PrireNor.UI.WFBiz;
using Prirenor.Injection;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Web.UI.HtmlControls;

namespace PrivaTo.App.Cockpit
{
    public class GraphicQuery : CSite
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            CCacheManager.GlobalCache.Add("GQUC", Request.UserHostAddress.ToString(), CurrencyCulture);
            CCacheManager.GlobalCache.Add("GQUG", Request.UserHostAddress.ToString(), oBLGlobalization);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "Required by ASP")]
        public long WorkflowId
        {
            get
            {
                // A missing CaseId gives 0, which is passed to GetCaseWorkflow unchanged.
                int idCase = this.CaseId;
                return ServiceLocator.GlobalLazyComponentForLegacyCode<IAnalysisMetadataManager>.Service.GetCaseWorkflow(idCase);
            }
        }

        public int CaseId
        {
            get
            {
                // Convert.ToInt32(null) returns 0, so a missing CaseId yields 0 and not an
                // exception; a value that is not numeric throws FormatException.
                return Convert.ToInt32(HttpContext.Current.Request.QueryString["CaseId"]);
            }
        }

        public string WebServiceUri
        {
            get
            {
                // TrimEnd turns an ApplicationPath of "/" into an empty string, so the path starts
                // directly at /webservices; the scheme is always http and the port is always
                // written out.
                return string.Format("http://{0}:{1}{2}/webservices/WFEQuery.asmx", Page.Request.Url.Host, Page.Request.Url.Port, Request.ApplicationPath.TrimEnd('/'));
            }
        }
    }
}
