using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PrireNor.UI.WFBase;


namespace PrivaTo.WorkPortal
{
    public class WPLeftPanelHeaderBar : BaseUserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Public fields are set from markup before rendering.
        /// </summary>
        public string HRef = string.Empty;
        public string BAName = String.Empty;
        public bool IsFirstImage = false;
        public string BAImageName = string.Empty;
        public string BADisplayNameResource = string.Empty;

        /// <summary>
        /// Empty while no resource key is set; otherwise the value the resource manager returns for
        /// the key.
        /// </summary>
        public string BADisplayName
        {
            get
            {
                if (BADisplayNameResource != String.Empty)
                {
                    return CResourceManager.RM.GetString(BADisplayNameResource);
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
}
