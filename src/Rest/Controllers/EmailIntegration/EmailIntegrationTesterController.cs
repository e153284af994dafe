/*
 * Tests an email inbox connection from settings posted as a JSON body. It reads each setting under
 * the exact name of a JTokenKey member, builds an EmailIntegrationConnectionModel, passes it to
 * the email integration facade's TestEmailConnection, and returns the result's error message and
 * success flag as JSON. JObject lookups are case-sensitive, so the body must use keys such as
 * "Host" and "UserName" spelled exactly. Any exception thrown inside the action is caught and
 * returned through InternalServerError, including the 400 HttpException raised for a missing
 * required key.
 */
using System;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using Prirenor.MD.BusinessLogic.EmailIntegration;
using Prirenor.MD.BusinessLogic.EmailIntegration.Interfaces;
using Prirenor.MD.BusinessLogic.EmailIntegration.Models;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.EmailIntegration
{
    /// <summary>
    /// Controller to test email inbox connections.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/emailIntegration")]
    public class EmailIntegrationTesterController : ApiController
    {
        private readonly IEmailIntegrationFacade _emailIntegrationFacade;

        public EmailIntegrationTesterController(IEmailIntegrationFacade emailIntegrationFacade)
        {
            _emailIntegrationFacade = emailIntegrationFacade;
        }

        [Route("inbox-test")]
        [HttpPost]
        public IHttpActionResult TestEmailConnection([FromBody] JObject connectionParams)
        {
            try
            {
                // SSL is optional and becomes "1", "0" or null. A JSON true serializes as "True",
                // is lowercased to "true" and maps to "1". Any other value, such as "yes", maps to
                // "0". When the key is absent the value stays null.
                string sslEnabled = null;
                if (connectionParams[JTokenKey.SSL.ToString()] != null)
                {
                    sslEnabled = connectionParams[JTokenKey.SSL.ToString()].ToString().ToLower().Equals("true") ? "1" : "0";
                }

                // Port is the only optional setting besides SSL. Protocol must be an EmailProtocol
                // member name, because Enum.Parse is case-sensitive by default and throws on an
                // unknown name.
                EmailIntegrationConnectionModel connectionTestParams = new EmailIntegrationConnectionModel
                {
                    EmailIntegrationEnableSSL = sslEnabled,
                    EmailIntegrationHost = GetRequiredJSonValue(connectionParams, JTokenKey.Host),
                    EmailIntegrationPassword = GetRequiredJSonValue(connectionParams, JTokenKey.Password),
                    EmailIntegrationPort = GetOptionalJSonValue(connectionParams, JTokenKey.Port),
                    EmailIntegrationUsername = GetRequiredJSonValue(connectionParams, JTokenKey.UserName),
                    Protocol = (EmailProtocol)Enum.Parse(typeof(EmailProtocol), GetRequiredJSonValue(connectionParams, JTokenKey.Protocol))
                };


                EmailIntegrationConnectionResult testResult = _emailIntegrationFacade.TestEmailConnection(connectionTestParams, true);
                // The response always has the same two-property shape, whether the test succeeded
                // or not.
                var testResultJson = JObject.FromObject(new
                {
                    message = testResult.MessageError,
                    successful = testResult.Successful
                });

                return Ok(testResultJson);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Returns null instead of failing when the key is absent, so a missing Port reaches the
        /// model as null.
        /// </summary>
        private string GetOptionalJSonValue(JToken jtoken, JTokenKey key)
        {
            if (jtoken[key.ToString()] != null)
            {
                return jtoken[key.ToString()].ToString();
            }
            return null;
        }
        
        /// <summary>
        /// Reads a setting that the connection test cannot run without, returning its token text.
        /// </summary>
        private string GetRequiredJSonValue(JToken jtoken, JTokenKey key)
        {
            if (jtoken[key.ToString()] != null)
            {
                return jtoken[key.ToString()].ToString();
            }
            // A missing key ends the request through this exception, thrown before the facade is
            // called.
            throw new HttpException(400, "Parameter '" + key.ToString() + "' is required");
        }

        /// <summary>
        /// The member names are used verbatim as JSON property names through ToString(). Renaming a
        /// member changes the key the client must send.
        /// </summary>
        private enum JTokenKey
        {
            SSL, Host, Password, Port, UserName, Protocol
        }

    }
}
