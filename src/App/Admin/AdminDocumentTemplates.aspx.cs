/*
 * Declares the control fields of the document templates admin page. All page behavior is inherited
 * from CAdminDocumentTemplates, because this class adds no methods.
 */
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.Admin
{
	public class AdminDocumentTemplates : CAdminDocumentTemplates
	{
		/// <summary>
		/// ASP.NET fills these protected fields from the markup controls that have matching IDs.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected CLabel CLabel3;	
		protected CLabel CLabel2;
		protected CButton CButton1;
		protected CLabel CLabel1;
		protected CLabel CLabel4;
		protected System.Web.UI.WebControls.Table tblLicense;
		protected CLabel CLabel6;
		protected CLabel lblLicense;
		protected System.Web.UI.WebControls.Label LblMessage;
		protected CButton btnBuy;
		protected CButton btnLicense;
	}
}
