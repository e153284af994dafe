using PrireNor.UI.WFBiz;

namespace PrivaTo.App.Admin.LocalizationResources
{
    /// <summary>
    /// Main Localization Resources Page
    /// </summary>
    public class AdminLocResources : CAdminLocResources
    {
        
        #region Web Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contens of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion


    }
}
