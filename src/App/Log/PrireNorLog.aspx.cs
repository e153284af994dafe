using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace PrivaTo.App.Log
{
	/// <summary>
	/// Code-behind for the log page; the page's behaviour comes from the base class and this class
	/// only wires designer initialisation.
	/// </summary>
	public class PrireNorLog : PrireNor.UI.WFBiz.CPrireNorLog
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			// The base OnInit runs after InitializeComponent so anything the override sets up
			// exists before base initialisation.
			base.OnInit(e);
		}

		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected override void InitializeComponent(){}
	}
}
