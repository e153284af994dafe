using System;

namespace PrivaTo.App.Log
{
    using System.Web.UI.HtmlControls;

    /// <summary>
    /// Code-behind for the log page; all page logic is inherited from the base class.
    /// </summary>
    public class PrireNorLog : PrireNor.UI.WFBiz.CPrireNorLog
    {
        protected HtmlForm Form1;

        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            // InitializeComponent is called first, then the base OnInit, keeping the designer
            // wiring ahead of base initialisation.
            base.OnInit(e);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        protected override void InitializeComponent()
        {
        }
    }
}
