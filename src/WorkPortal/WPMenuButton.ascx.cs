using System;
using System.Web;
using System.Web.UI;

namespace PrivaTo.WorkPortal
{
    /// <summary>
    /// The start page's menu button (the BAM control of _default.aspx): a link whose click shows or
    /// hides the page element MenuId (the main menu) and whose text is the resource TextResource.
    /// </summary>
    public class WPMenuButton : System.Web.UI.UserControl
    {
        /// <summary>The id of the element that the button shows and hides.</summary>
        public string MenuId = "BAMainMenu";

        /// <summary>The resource key of the button's text.</summary>
        public string TextResource = "MainMenu";

        /// <summary>The button's text: the resource text, else the resource key.</summary>
        public string Text
        {
            get
            {
                string text = PrireNor.UI.WFBase.CResourceManager.RM.GetString(TextResource);
                return string.IsNullOrEmpty(text) ? TextResource : text;
            }
        }
    }
}
