/*
 * Before the base CListaDetalle load runs, reads I_ORGANIZATION into idOrganization and sets three
 * base flags to true.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PrireNor.UI.Admin;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.Admin
{
    public class ListaItemsAdmin : PrireNor.UI.WFBiz.CListaDetalle
    {
        /// <summary>
        /// Stays -1 when I_ORGANIZATION is absent; a non-numeric value throws FormatException
        /// instead.
        /// </summary>
        public int idOrganization = -1;

        public ListaItemsAdmin() { }
        protected override void Page_Load(object sender, EventArgs e)
        {            
            //Get data
            idOrganization = Request["I_ORGANIZATION"] != null ? Convert.ToInt32(Request["I_ORGANIZATION"]) : -1;

            //Custom   
            m_bCheckBoxItem = true;
            m_bCheckBoxWorkItem = true;
            m_bGetEventsAsTasks = true;         

            base.Page_Load(sender, e);
        }
    }
}
