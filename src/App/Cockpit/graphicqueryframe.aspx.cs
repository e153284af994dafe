using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;

namespace PrivaTo.App.Cockpit 
{
	/// <summary>
	///		Summary description for graphicqueryframe.
	/// </summary>
	public class graphicqueryframe : PrireNor.UI.WFBiz.CSite
	{
		/// <summary>
		/// Input buttons declared so the page can address the same-named controls in the markup; no
		/// server-side handlers are attached to them here.
		/// </summary>
		protected PrireNor.UI.WFBase.CWPHtmlInputButton zoomin;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton zoomout;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton trail;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton currentstate;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton bimeasures;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton close;

		/// <summary>
		/// Left empty; it stays subscribed to Load through InitializeComponent, so removing it
		/// means removing that subscription too.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Página atualizada automaticamente
		override protected void OnInit(System.EventArgs e)
		{
			// Subscribes Page_Load before the base OnInit runs, so the handler is in place when
			// Load fires.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Método necesario para admitir el Diseñador. No se puede modificar
		///		el contenido del método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
