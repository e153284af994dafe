using System.Web.Security;

namespace PrivaTo.TP.Web.Services 
{
	/// <summary>
	/// Summary description for CWebService.
	/// </summary>
	public class CWebService : PrireNor.Web.Services.CWebService
	{
		/// <summary>
		/// Adds nothing; it lets site pages refer to the base service through this namespace.
		/// </summary>
		public CWebService()
		{
		}

	}
}
