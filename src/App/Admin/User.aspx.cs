/*
 * User page on CAdminUser that binds the user data only on a first, non-postback request and then
 * runs the base Page_Load. Unlike CurrentUser, postbacks never rebind.
 */
using System;
using PrireNor.UI.WFBiz;
using PrireNor.UI.WFBase;
using System.Web.UI.HtmlControls;


namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Descripción breve de User.
    /// </summary>
    public class User : PrireNor.UI.WFBiz.CAdminUser
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected PrireNor.UI.WFBase.CLabel Clabel1;
        protected PrireNor.UI.WFBase.CLabel Clabel2;

        protected override void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                this.BindUserData();
            }
            base.Page_Load(sender, e);
        }
    }
}
