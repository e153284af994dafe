using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PrireNor.UI.WFBase;

namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	///		Summary description for IfThenContainer.
	/// </summary>
	public class IfThenContainer : System.Web.UI.UserControl
	{
		/// <summary>
		/// Indica si se debe mostrar el bloque de la sentencia else.
		/// </summary>
		private bool bShowThenElse = false;
		/// <summary>
		/// These labels are bound by name to the if, and/or, then and else markup elements.
		/// </summary>
		protected PrireNor.UI.WFBase.CLabel lblIf;
		protected PrireNor.UI.WFBase.CLabel lblAndOption;
		protected PrireNor.UI.WFBase.CLabel lblOrOption;
		protected PrireNor.UI.WFBase.CLabel lblAnd;
		protected PrireNor.UI.WFBase.CLabel lblOr;
		protected PrireNor.UI.WFBase.CLabel lblThen;
		protected PrireNor.UI.WFBase.CLabel lblElse;

		/// <summary>
		/// Defaults to false. The else block is shown only when a page sets this to true.
		/// </summary>
		public bool ShowThenElse
		{
			get
			{
				return bShowThenElse;
			}
			set
			{
				bShowThenElse = value;
			}
		}

		/// <summary>
		/// Nothing runs on load. Behaviour comes from the markup and the ShowThenElse flag.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
	}
}
