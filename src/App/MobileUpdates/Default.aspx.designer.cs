namespace PrivaTo.App.MobileUpdates
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm frmUploadUpdates;

        protected global::System.Web.UI.WebControls.Label lblMobileUpdates;

        protected global::System.Web.UI.WebControls.Label lblSystem;

        protected global::System.Web.UI.WebControls.DropDownList ddlDevice;

        protected global::System.Web.UI.WebControls.Label lblVersion;

        protected global::System.Web.UI.WebControls.TextBox txtVersion;

        protected global::System.Web.UI.WebControls.RegularExpressionValidator valValidVersion;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator valFieldRequired;

        protected global::System.Web.UI.WebControls.Label lblFile;

        protected global::System.Web.UI.WebControls.FileUpload fileUpdates;

        protected global::System.Web.UI.WebControls.RegularExpressionValidator valUploadFile;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator valFileRequired;

        protected global::System.Web.UI.WebControls.Button btnUpload;

        protected global::System.Web.UI.WebControls.Label lblStatus;

        protected global::System.Web.UI.WebControls.ValidationSummary sumUpload;
    }
}
