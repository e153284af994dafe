/*
 * Code-behind for a monitor page whose behavior is inherited from CCasesMonitor. Its fields mirror
 * markup controls in five parallel groups (area, skill, role, position and location), each with a
 * selector, a CButton, a DataGrid and an HtmlInputHidden. A checkbox and a redirect hidden field
 * complete the set. ASP.NET assigns these fields from controls with matching IDs, so renaming
 * either a field or its markup ID breaks that link.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;

namespace PrivaTo.App.Admin 
{
    /// <summary>
    /// Descripción breve de CasesMonitor.
    /// </summary>
    public class CasesMonitor : PrireNor.UI.WFBiz.CCasesMonitor
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected CLabel CLabel1;
        protected CLabel Clabel2;
        protected System.Web.UI.WebControls.DropDownList ddlArea;
        protected CButton btnArea;
        protected CLabel Clabel5;
        protected System.Web.UI.WebControls.DropDownList ddlSkill;
        protected CButton btnSkill;
        protected System.Web.UI.WebControls.DataGrid dgArea;
        protected System.Web.UI.HtmlControls.HtmlInputHidden h_Area;
        protected System.Web.UI.WebControls.DataGrid dgSkill;
        protected System.Web.UI.HtmlControls.HtmlInputHidden h_Skill;
        protected CLabel Clabel3;
        protected System.Web.UI.WebControls.DropDownList ddlRole;
        protected CButton btnRole;
        protected CLabel Clabel7;
        /// <summary>
        /// Position and location use a CTreeDropDown instead of the DropDownList used by area,
        /// skill and role.
        /// </summary>
        protected PrireNor.UI.Controls.CTreeDropDown tddPosition;
        protected CButton btnPosition;
        protected System.Web.UI.WebControls.DataGrid dgRole;
        protected System.Web.UI.HtmlControls.HtmlInputHidden h_Role;
        protected System.Web.UI.WebControls.DataGrid dgPosition;
        protected System.Web.UI.HtmlControls.HtmlInputHidden h_Position;
        protected CLabel Clabel4;
        protected PrireNor.UI.Controls.CTreeDropDown tddLocation;
        protected CButton btnLocation;
        protected CLabel CLABEL8;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox chkOnlyUserInformation;
        protected System.Web.UI.WebControls.DataGrid dgLocation;
        protected System.Web.UI.HtmlControls.HtmlInputHidden h_Location;
        protected System.Web.UI.HtmlControls.HtmlInputHidden h_redirect;
        protected CLabel Clabel6;

        /// <summary>
        /// Adds nothing beyond the base constructor.
        /// </summary>
        public CasesMonitor() {}


        /// <summary>
        /// Private and empty, so no handler is wired here.
        /// </summary>
        private void InitializeComponent()
        {    
        }
    }
}
