/*
 * Localization-resources page whose behavior comes entirely from CAdminEntityMetadata; its empty
 * private InitializeComponent wires nothing.
 */
namespace PrivaTo.App.Admin.LocalizationResources
{
	using PrireNor.UI.WFBase;
	using PrireNor.UI.WFBiz;
	using PrireNor.VisualDev;
	using PrireNor.Widgets.System.Xml;

	/// <summary>
	/// Summary description for AdminEntityMetadata.
	/// </summary>
	public class AdminEntityMetadata : CAdminEntityMetadata
	{		
		private void InitializeComponent()
		{    
		}
	}
}
