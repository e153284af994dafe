using System;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;
using PrireNor.UI.Admin;

using PrireNor.VisualDev;
using PrireNor.Widgets.System.Xml;
using PrireNor.Common.System.Xml;
using System.Web.UI.HtmlControls;
using PrireNor;


namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Descripción breve de _default.
    /// </summary>
    public class _Default : PrireNor.UI.WFBiz.CSite
    {
        protected PrireNor.UI.WFBase.CLabel lblUserPendingRequests;
        protected System.Web.UI.HtmlControls.HtmlForm Default;
        protected System.Web.UI.HtmlControls.HtmlGenericControl SpanHeader;
        protected PrireNor.UI.WFBase.CLabel CLabel1;
        protected PrireNor.UI.WFBase.CLabel CLabel2;
        protected PrireNor.UI.WFBase.CLabel CLabel7;
        protected PrireNor.UI.WFBase.CLabel CLabel3;
        protected PrireNor.UI.WFBase.CLabel CLabel4;
        protected PrireNor.UI.WFBase.CLabel CLabel5;
        protected PrireNor.UI.WFBase.CLabel CLabel6;
        protected CLabel lblAsynchWIRetries;
        protected CLabel Clabel8;
        protected CLabel lblAuthLogQuery;
    

        #region Web Form Designer generated code

        /// <summary>
        /// Marks this as an admin page before any page event runs; the flag is used by the base
        /// class.
        /// </summary>
        public _Default()
        {
            m_bIsAdminPage = true;
        }
        /// <summary>
        /// Writes the header markup returned by GetHeader into SpanHeader on every request,
        /// postbacks included.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            //Set my async request header
            this.SpanHeader.InnerHtml = GetHeader();
        }

        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
