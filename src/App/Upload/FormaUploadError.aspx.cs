/*
 * Code-behind page that takes all its behaviour from CUpload; its own Page_Load handler is empty
 * and adds no logic.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.Upload
{
    public partial class FormaUploadError : CUpload
    {
        protected void Page_Load(object sender, EventArgs e)
        { 
        }
    }
}
