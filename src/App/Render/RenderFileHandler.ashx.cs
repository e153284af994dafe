/*
 * Exposes RenderFileAspxHandler under this application's path, adding only a form field. Request
 * handling is inherited.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using PrireNor.Web.Services.AshxRedirection.RenderFile;

namespace PrivaTo.App.Render
{
	public class RenderFileHandler : RenderFileAspxHandler
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
	}
}
