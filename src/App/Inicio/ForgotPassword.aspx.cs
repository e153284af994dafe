/*
 * Code-behind whose logic comes from CForgotPassword; it declares only the form, a CLabel and a
 * plain Label.
 */
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace PrivaTo.App.Inicio
{
    /// <summary>
    /// Summary description for ForgotPassword.
    /// </summary>
    public class ForgotPassword : PrireNor.UI.WFBiz.CForgotPassword
    {
        protected HtmlForm frmForgotPassword;

        protected PrireNor.UI.WFBase.CLabel CLabel1;

        protected Label Label1;
    }
}
