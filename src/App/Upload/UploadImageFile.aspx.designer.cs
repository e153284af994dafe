namespace PrivaTo.App.Upload
{
    public partial class UploadImageFile
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form2;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
