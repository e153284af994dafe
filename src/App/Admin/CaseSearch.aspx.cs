/*
 * Builds the case search page. On load it fills a category chooser with every application the
 * business layer returns, along with each application's categories, and keeps those application
 * ids as a comma-separated string. GetOrganizationFilter separately renders an organization
 * drop-down row, but only when multiple organizations are enabled.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI.HtmlControls;
using PrireNor.Commons.Utilities;
using PrireNor.UI;
using PrireNor.UI.AJAX;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrivaTo.App.WorkPortal;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Case search main form
    /// </summary>
    public class CaseSearch : PrireNor.UI.WFBiz.CSite
    {
        /// <summary>
        /// Comma-separated application ids, such as "3,7", set at the end of Page_Load; empty when
        /// no applications are returned.
        /// </summary>
        public string strIdAppAuth;
        private StringBuilder strIdAppB = new StringBuilder();
        protected HtmlGenericControl SpanHeader;
        protected SelectCategoryItem selectCategoryControl;
		
		protected void Page_Load(object sender, EventArgs e)
        {
            SpanHeader.InnerHtml = GetHeader();
            //Sets up the application category chooser control
            var selectCategoryControl = (CSelectCategoryItem)this.FindControl("selectCategoryControl");
            // Application info is passed to the chooser first, then each application's categories
            // are added to it in row order.
            DataSet dsApplication = oBLApplication.GetApplication(0);

            selectCategoryControl.setApplicationInfo(dsApplication, oUser);

            for (int i = 0; i < dsApplication.Tables[0].Rows.Count; i++)
            {
                var idApplication = Convert.ToInt32(dsApplication.Tables[0].Rows[i]["idApplication"]);
                // Each id gets a leading comma, so ids 3 and 7 build ",3,7".
                strIdAppB.AppendFormat(",{0}", idApplication);
                selectCategoryControl.addCategoryInfo(oBLApplication.GetCategory(idApplication, true, false), oUser);
            }

            // Drops only the first comma, turning ",3,7" into "3,7"; with no rows the builder is
            // empty, IndexOf returns -1 and nothing is removed.
            if (strIdAppB.ToString().IndexOf(",") == 0)
            {
                strIdAppB.Remove(0, 1);
            }

            strIdAppAuth = strIdAppB.ToString();
        }

        /// <summary>
        /// Permite controlar el consultar el campó organizacion y que no este bloqueado.
        /// </summary>
        /// <returns>string HMTL</returns>
        public string GetOrganizationFilter()
        {
            var builder = new StringBuilder();
            // Returns an empty string when the site is not multi-organization, so no row is
            // rendered.
            if (oOrganizationManager.isMultiOrganization())
            {
                //Visualizamos campó organización                
                builder.Append("<tr><td colspan=3>");
                builder.Append("<table border=0 width=\"75%\">");
                builder.AppendFormat("<tr><td width=40%><b>{0} :</b></td><td width='60%'>", CResourceManager.RM.GetString("Organization"));
                // Posts the chosen organization's Id under the field name I_ORGANIZATION.
                builder.Append("<SELECT name=\"I_ORGANIZATION\" >");

                foreach (var item in oOrganizationManager.getOrganizations())
                {
                    builder.AppendFormat("<option value=\"{0}\">{1}</option>", item.Id, item.Name);
                }
                builder.Append("</SELECT>");
                builder.Append("</td></tr></table>");
                builder.Append("</td></tr>");
            }

            return builder.ToString();
        }

        protected override void OnInit(EventArgs e)
        {
            // Hooks Page_Load to Load before base initialization runs.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///	Required method for Designer support - do not modify
        ///	the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Load += new EventHandler(Page_Load);
        }
    }
}
