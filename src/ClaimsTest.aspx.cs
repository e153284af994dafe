using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.IdentityModel.Claims;
using System.Security.Claims;
using PrireNor.Defs.Authentication;

namespace PrivaTo
{
    public class ClaimsTest : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.GridView dgrClaims;
        protected System.Web.UI.WebControls.Label lblUserName;
        protected System.Web.UI.WebControls.Label lblStatus;

        /// <summary>
        /// Shows user name, authentication state and claims; the grid stays unbound when the
        /// identity is not an IClaimsIdentity.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // cast the web identity as a claims identity 
            IClaimsIdentity claimsIdentity = User.Identity as IClaimsIdentity;

            // Display the user name 
            lblUserName.Text = AuthenticationTools.GetDomainAndUsernameFromPrincipal(HttpContext.Current.User);

            // display the authentication status of the user 
            lblStatus.Text = HttpContext.Current.User.Identity.IsAuthenticated.ToString();


            if (claimsIdentity != null)
            {
                // display the claims in the grid view 
                dgrClaims.DataSource = claimsIdentity.Claims;
                dgrClaims.DataBind();
            }
        }
    }
}
