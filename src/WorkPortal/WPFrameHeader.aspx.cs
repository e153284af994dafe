using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;


namespace PrivaTo.WorkPortal
{
	/// <summary>
	/// <para>
	/// WorkPortal Configuration Page.</para>
	///	<para>Description:  This class corresponds to a Work Portal header page.</para>
	/// </summary>
	public class WPFrameHeader : CSite
	{
		#region Attributes

		protected string sFrame;
		protected string sFrameName;

		#endregion

		#region Event Handling
		/// <summary>
		/// The Frame query value selects the header title; when Frame is absent it is read as an
		/// empty string.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			sFrame = this.ReadQFString("Frame", string.Empty, string.Empty);
			SetFrameName(sFrame);
		}
		#endregion

		/// <summary>
		/// Set the name of the frame menu
		/// </summary>
		/// <param name="sFrame">Kind of frame</param>
		protected void SetFrameName(string sFrame)
		{
			// Only the three known frame kinds set a title. Any other value, including empty,
			// leaves sFrameName null.
			switch (sFrame)
			{
				case "BATree":
					sFrameName = PrireNor.UI.WFBase.CResourceManager.RM.GetString("PrirenorCases");
					break;
				case "BASearch":
					sFrameName = PrireNor.UI.WFBase.CResourceManager.RM.GetString("PrirenorSearchCases");
					break;
				case "BACaseSummary":
					sFrameName = PrireNor.UI.WFBase.CResourceManager.RM.GetString("CaseSummary");
					break;		
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
