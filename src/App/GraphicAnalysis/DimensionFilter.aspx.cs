/*
 * Serves a page that requires Analysis_Design authorization on load and exposes the h_Dimension
 * query-string value, passed through SecurityUtils.sanitizeData, for the page markup to read.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.Analysis.DataAnalyzer;
using PrireNor.UI.WFBiz;
using PrireNor.Util;
using AnalysisDimension = PrireNor.UI.Analysis.DataAnalyzer.AnalysisDimension;
using Chart = PrireNor.UI.Analysis.DataAnalyzer.Chart;
using Query = PrireNor.UI.Analysis.DataAnalyzer.Query;
using Prirenor.Metadata;

namespace PrivaTo.App.GraphicAnalysis
{
    /// <summary>
    /// Returns current dimension value.
    /// </summary>
    public partial class DimensionFilter : CSite
    {

        #region Controller

        protected void Page_Load(object sender, System.EventArgs e)
        {
            CheckUserAuthorization(new[] { AuthorizationPages.Analysis_Design });
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit so that Page_Load is attached to the Load
        /// event before the rest of the page's init pipeline continues.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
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

        #endregion


        /// <summary>
        /// Reads the query string again on each call; when h_Dimension is absent the query string
        /// yields null, which is passed to sanitizeData unchanged.
        /// </summary>
        public string GetDimension()
        {
            return SecurityUtils.sanitizeData(Request.QueryString["h_Dimension"]);
        }
    }
}
