using System;
using System.Web;
using PrireNor.Cache;
using PrireNor.UI.WFBiz;
using PrireNor.Analysis.ClientFacade.PublicServices;
using Prirenor.Injection;

namespace PrivaTo.App.Cockpit
{
    /// <summary>
    /// Analytics graph page: caches culture settings per client address and exposes the workflow,
    /// case id and query service address.
    /// </summary>
    public class GraphicQuery : CSite
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        #region Web Form Designer generated code

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            // Both entries are keyed by the client IP and replace any value stored earlier for
            // that address.
            CCacheManager.GlobalCache.Add("GQUC", Request.UserHostAddress.ToString(), CurrencyCulture);
            CCacheManager.GlobalCache.Add("GQUG", Request.UserHostAddress.ToString(), oBLGlobalization);
        }

        public long WorkflowId
        {
            get
            {
                int idCase = this.CaseId;
                return ServiceLocator.GlobalLazyComponentForLegacyCode<IAnalysisMetadataManager>.Service.GetCaseWorkflow(idCase);
            }
        }

        public int CaseId
        {
            get
            {
                // A missing CaseId gives 0; a value that is not numeric throws FormatException.
                return Convert.ToInt32(HttpContext.Current.Request.QueryString["CaseId"]);
            }
        }

        public string WebServiceUri
        {
            get
            {
                // Always builds an http URL from the request's host and port plus the application
                // path.
                return string.Format("http://{0}:{1}{2}/webservices/WFEQuery.asmx", Page.Request.Url.Host, Page.Request.Url.Port, Request.ApplicationPath);
            }
        }
    }
}
