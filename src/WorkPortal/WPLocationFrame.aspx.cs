using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;
using PrireNor.Cache;

namespace PrivaTo.WorkPortal
{
	/// <summary>
	/// <para>
	/// WorkPortal Configuration Page.</para>
	///	<para>Description:  This class corresponds to a Location frame page, to update last used location.</para>
	/// </summary>
	public class WPLocationFrame : CSite
	{
		
		#region Event Handling
		/// <summary>
		/// Event handling for load.
		/// </summary>
		/// <param name="sender">Sender page.</param>
		/// <param name="e">Event handling param.</param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Removes the current user's entry from the NABA region of the global cache, keyed by
			// the user id as text, so it is rebuilt on its next read.
			CCacheManager.GlobalCache.Remove("NABA", this.oUser.idUser.ToString());			
		}

		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so the Load handler is attached before
			// the base initialisation.
			base.OnInit(e);
		}
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
