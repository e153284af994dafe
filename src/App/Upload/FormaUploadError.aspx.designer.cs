namespace PrivaTo.App.Upload
{
    public partial class FormaUploadError
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
