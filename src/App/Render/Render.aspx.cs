using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;
using PrireNor.Render.Util;

namespace PrivaTo.App.Render
{
	/// <summary>
	/// Render Processing Page.
	/// </summary>
	public class Render : CSite
	{
		
		/// <summary>
		/// Empty handler; no rendering work is done on load here.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Create render form.
		/// </summary>
		protected void DoRender()
		{
		}
	}
}
