using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PrireNor.UI.WFBase;

namespace PrivaTo.App.ListaDetalle.Forms 
{
		/// <summary>
		/// Summary description for DisableDelegate.
		/// </summary>
		public class DisableDelegate :  PrireNor.UI.WFBiz.CSite
		{
				/// <summary>
				/// Disables the delegation given by idUser, then redirects back, using ReturnURL
				/// only when it points to this same host.
				/// </summary>
				protected void Page_Load(object sender, System.EventArgs e)
				{
						string returnUrl = Request.QueryString["ReturnURL"];
						// Convert.ToInt32 returns 0 when idUser is missing and throws on text that
						// is not a number.
						int iDelegationid = Convert.ToInt32(Request.QueryString["idUser"]);
						this.DisableDelegation(iDelegationid);
						// The delegation is disabled before the redirect, because
						// Response.Redirect ends the request.
						if (IsLocalUrl(returnUrl))
						{
								Response.Redirect(returnUrl);
						}
						else
						{
								// Any ReturnURL that is missing or off-site sends the user to the
								// application root.
								Response.Redirect(Request.ApplicationPath);
						}
				}

				/// <summary>
				/// True only for an http or https URL whose host matches the current request;
				/// relative paths are resolved against the current URL first.
				/// </summary>
				private bool IsLocalUrl(string url)
				{
						if (string.IsNullOrEmpty(url))
						{
								return false;
						}
						Uri target;
						if (!Uri.TryCreate(Request.Url, url, out target))
						{
								return false;
						}
						// Comparing both the scheme and the host rejects javascript: URLs as well
						// as absolute links to other sites.
						return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
								&& string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
				}

				override protected void OnInit(EventArgs e)
				{
						// CODEGEN: This call is required by the ASP.NET Web Form Designer.
						InitializeComponent();
		    
						base.OnInit(e);
				}
		
				/// <summary>
				/// Required method for Designer support - do not modify
				/// the contents of this method with the code editor.
				/// </summary>
				private void InitializeComponent()
				{    
						this.Load += new System.EventHandler(this.Page_Load);
				}

		}
}
