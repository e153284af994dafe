namespace PrivaTo.App.WorkPortal
{
    public partial class ConfigureCustomFolder
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden h_Button;
    }
}
