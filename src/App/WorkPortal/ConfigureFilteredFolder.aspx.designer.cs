namespace PrivaTo.App.WorkPortal
{
    public partial class ConfigureFilteredFolder
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;

        protected global::System.Web.UI.WebControls.RangeValidator valMonths;

        protected global::System.Web.UI.WebControls.RangeValidator valDays;
    }
}
