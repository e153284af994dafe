using PrivaTo.TP.UI;
using PrireNor.WorkPortal.ValueObject;

namespace PrivaTo.App.ListaDetalle
{
	public class WPQueryDetail : CListaDetalle
	{
        /// <summary>
        /// This is the current folder name: Query or Report name
        /// </summary>
        public string FolderName
        {
            get
            {
                string name = string.Empty;
                // h_WPFolder absent or -1 gives an empty name without querying the portal.
                int folder = this.ReadQFInt("h_WPFolder", -1);
                if (folder != -1)
                {
                    // Assumes GetWPQuery returns a WPQueryTO; another type would fail the cast.
                    name = ((WPQueryTO)this.oBLWorkPortal.GetWPQuery(folder)).getName();
                }
                return name;
            }
        }

        /// <summary>
        /// This is the current folder location: Query/Report configuration link
        /// </summary>
        public string FolderLink
        {
            get
            {
                string link = string.Empty;
                int folder = this.ReadQFInt("h_WPFolder", -1);
                if (folder != -1)
                {                   
                    // Example: folder 7 gives
                    // "../WorkPortal/ConfigureFilteredFolder.aspx?iQueryFormId=7".
                    link = "../WorkPortal/ConfigureFilteredFolder.aspx?iQueryFormId="
                        + folder.ToString();
                }
                return link;
            }
        }
	}
}
