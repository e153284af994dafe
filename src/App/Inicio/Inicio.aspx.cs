using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;
using PrireNor.Render.Util;
using PrireNor.Defs;

namespace PrivaTo.App.Inicio
{
		/// <summary>
		/// Summary description for Inicio.
		/// </summary>
		public class Inicio : PrireNor.UI.WFBiz.CInicio
		{
				/// <summary>
				/// Label fields matching the markup's control IDs; no server-side code uses them
				/// here.
				/// </summary>
				protected PrireNor.UI.WFBase.CLabel CLabel1;
				protected PrireNor.UI.WFBase.CLabel CLabel2;
				protected PrireNor.UI.WFBase.CLabel CLabel3;
				protected PrireNor.UI.WFBase.CLabel CLabel4;
				protected PrireNor.UI.WFBase.CLabel CLabel5;
				protected PrireNor.UI.WFBase.CLabel CLabel6;
				protected PrireNor.UI.WFBase.CLabel CLabel7;

				/// <summary>
				/// Left empty but subscribed to Load in InitializeComponent; both must be removed
				/// together.
				/// </summary>
				protected void Page_Load(object sender, System.EventArgs e)
				{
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
		}
}
