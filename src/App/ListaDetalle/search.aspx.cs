using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;
using PrivaTo.App.WorkPortal;

namespace PrivaTo.App.ListaDetalle
{
	/// <summary>
	///		Descripción breve de search.
	/// </summary>
	public class search : PrireNor.UI.WFBiz.CSearch
	{
		/// <summary>
		/// Label fields matching the markup; the names must stay in step with the control IDs in
		/// the page.
		/// </summary>
		protected CLabel CLabel1;
		protected CLabel CLabel2;
		protected CLabel CLabel30;
		protected SelectCategoryItem selectCategoryControl;
		protected CLabel CLabel4;
		protected CLabel CLabel5;
		protected CLabel CLabel6;
		protected CLabel CLabel7;
		protected CLabel CLabel8;
		protected CLabel CLabel9;
		protected CLabel CLabel3;

		/// <summary>
		/// Calls the base class InitializeComponent, because this class declares none of its own.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: esta llamada es exigida por el Diseñador de Web Forms ASP.NET.
			base.InitializeComponent();
			base.OnInit(e);
		}
	}
}
