namespace PrivaTo.App.Admin
{
    /// <summary>
    /// This class handles the current user image operations
    /// </summary>
    public class CurrentUserImage : PrireNor.UI.WFBiz.CCurrentUserImage
    {
        /// <summary>
        /// Default class constructor.
        /// </summary>
        public CurrentUserImage()
        {

        }
    }
}
