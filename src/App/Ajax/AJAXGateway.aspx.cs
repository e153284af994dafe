using System;
using System.Collections;
using System.Collections.Specialized;

using PrireNor.UI.WFBase;
using PrireNor.WorkPortal.ValueObject;
using PrireNor.WorkPortal.ValueObject.GraphicAnalysis;
using PrireNor.UI.WFBiz;
using PrireNor.UI.AJAX;

using Prirenor.UtilCommon.JSON;

namespace PrivaTo.App.Ajax
{
	/// <summary>
	///     Customized page that dispatches AJAX actions
	///     Add here additional functionality (as validations, protections)
	/// </summary>
	public class AJAXGateway : PrireNor.UI.WFBiz.CSite
	{

        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Clear();
            // Expires -1 together with no-cache keeps browsers and proxies from reusing action
            // results.
            Response.Expires = -1;
            Response.AddHeader("Cache-Control", "no-cache");
         
            // If any query-string parameter is present, posted form values are ignored entirely.
            Hashtable htIncommingParams = Request.QueryString.Count > 0 ? 
                ConvertQueryStringToHashTable(Request.QueryString): ConvertQueryStringToHashTable(Request.Form);
             
            //get the action id from the querystring
            String sActionId = htIncommingParams["action"] != null ? htIncommingParams["action"].ToString() : null;
            int iActionId = -1;

            if ((sActionId != null) && (sActionId.Length > 0))
            {
                // Convert.ToInt32 throws on a non-numeric action.
                iActionId = Convert.ToInt32(sActionId);
            }
            else
            {
                // A missing or empty action is rejected before any lookup.
                throw new AJAXActionException("Unknown action");
            }

            AJAXAction action = AJAXActionManager.GetInstance(this).GetAction(iActionId);

            // Actions either return JSON or a plain string, and each path writes its own result.
            if (!action.hasStringResult())
            {
                try
                {
                    // A null JSON result writes nothing.
                    JSONObject json = action.execute(htIncommingParams);

                    if (json != null)
                    {
                        string sJSONResult = json.ToString();
                        Response.Write(RemoveNewLineCharacter(sJSONResult));
                    }
                }
                catch (Exception)
                {
                    // Check if the cause of an exception is Sharepoint because in the newer versions of 
                    // it, when a user is not authenticated, it send us a 401 HTTP status.
                    if (Response.GetStatusCode() == 401)
                    {
                        Response.Write(" ");
                    }
                    else
                    {
                        throw;
                    }
                }                
            }
            else
            {
                string sTemp = action.executeToString(htIncommingParams);
                Response.Write(RemoveNewLineCharacter(sTemp));
            }

            // Response.End stops the request, so no further page output follows the result.
            Response.End();
        }
		/// <summary>
		/// Method to convert a Name/Value into a Hashtable (used to pass as a parameter)
		/// </summary>
		/// <param name="nvParams">Name/Value Params to transform</param>
		/// <returns>Values into a Hastable</returns>
		private Hashtable ConvertQueryStringToHashTable(NameValueCollection nvParams)
		{
		    string values = "";
            var htOutgoingParams = new Hashtable();

			foreach(string key in nvParams.AllKeys)
			{
			    var keys = nvParams.GetValues(key);

                // Repeated keys are joined into one string. BusinessValues uses "~" and every
                // other key uses ",", so a=1&a=2 becomes "1,2".
                if (key == "BusinessValues")
                {
                    values = String.Join("~", keys);
                }
                else
                {
                    values = String.Join(",", keys);
                }

				htOutgoingParams[key] = values;			
			}

            return htOutgoingParams;
		}

		/// <summary>
		///     On prirenor initialization
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			this.InitializeComponent();
			base.OnInit(e);
		}
		
        /// <summary>
        ///     Initialize components
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);
        }
    }
}
