/*
 * Localization operations page; all behavior comes from CAdminLocOperations, and it only declares
 * its form.
 */
using PrireNor.UI.WFBiz;
using System.Web.UI.HtmlControls;

namespace PrivaTo.App.Admin.LocalizationResources
{
	public class OperationsLoc : CAdminLocOperations
	{
		protected HtmlForm Form1;
    
		private void InitializeComponent()
		{    
        
		}

    }
}
