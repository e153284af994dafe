// Stand-in for the missing product library PrireNor.Web.Services.Rest.AuthorizationHandler.Model: the menu
// options (authorization pages) a user may open.
using System.Collections.Generic;

namespace PrireNor.Web.Services.Rest.AuthorizationHandler.Model
{
    /// <summary>A menu option (an AuthorizationPages name) and the options under it.</summary>
    public partial class MenuList
    {
        public string Page { get; set; }
        public List<MenuList> SubPages { get; set; } = new List<MenuList>();
    }
}

namespace PrireNor.Web.Services.Rest.AuthorizationHandler.Model
{
    public partial class MenuList
    {
        /// <summary>Whether the user holds the page; the facade lists only pages (and sub-pages) the user holds, so true unless set otherwise.</summary>
        public bool HasAccess { get; set; } = true;
    }
}
