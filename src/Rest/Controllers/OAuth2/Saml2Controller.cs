/*
 * Handles the service-provider side of SAML 2.0 under the saml2 route: consuming assertions,
 * finishing identity-provider logouts, and publishing service-provider metadata. Each public
 * action starts from a 302 Found or 200 OK response and fills in its Location header or body. The
 * assertion consumer first checks RelayState: OAuth2 calls go to the identity provider utility,
 * and all others run the SAML2 authentication flow. Options are read on demand from the options
 * manager. When the current authentication type is Multiple, the SAML settings are picked per
 * domain from the imported authenticators instead of the global SAML options.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Model;
using PrireNor.Authentication.Service;
using PrireNor.Authentication.Util;
using PrireNor.Defs;
using PrireNor.Defs.Authentication;
using PrireNor.Defs.Authentication.Multiple;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Saml2;
using PrireNor.Saml2.Errors;
using PrireNor.Saml2.Responses;
using PrireNor.Web.Interfaces.Authentication.Options;
using Prirenor.Injection;
using Prirenor.MD.Services.Forms;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Linq;

namespace PrivaTo.Rest.Controllers.OAuth2
{
    /// <summary>
    /// This controller provides a REST API that is used to authenticate Saml2 identity.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("saml2")]
    public class Saml2Controller : ApiController
    {
        #region Variables

        private readonly IAuthenticationService _authenticationService; // Authentication service
        private readonly ISaml2AuthenticationService _saml2AuthenticationService; // Saml2 flows service
        private readonly IAuthenticationUtilities _util; // Saml2 internal tools
        private readonly IOptionsManager _optionsManager;
        private readonly ISaml2ErrorResponse _errors;
        /// <summary>
        /// Set in the constructor; decides whether an assertion belongs to an OAuth2 flow and
        /// builds the error responses.
        /// </summary>
        private readonly IIdentityProviderServiceUtil _identityProviderServiceUtil = null;
        /// <summary>
        /// Read from the options manager on every access, so each use sees the options current at
        /// that moment; Logout uses it when the logout flow supplies no redirect URL.
        /// </summary>
        private PrireNor.Defs.Authentication.SamlFederateOptions Saml2Options
        {
            get
            {
                return _optionsManager.GetOptions<SamlFederateOptions>();
            }
        }

        #endregion Variables


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Saml2Controller"/> controller class.
        /// </summary>
        /// <param name="authenticationService">The authentication service.</param>
        /// <param name="util">The SAML2 utility.</param>
        /// <param name="saml2AuthenticationService">The saml2 authentication service.</param>
        public Saml2Controller(
            IAuthenticationService authenticationService,
            IAuthenticationUtilities util,
            ISaml2AuthenticationService saml2AuthenticationService,
            IOptionsManager optionsManager,
            ISaml2ErrorResponse errors,
            IIdentityProviderServiceUtil identityProviderServiceUtil)
        {
            _authenticationService = authenticationService;
            _util = util;
            _saml2AuthenticationService = saml2AuthenticationService;
            _optionsManager = optionsManager;
            _errors = errors;
            _identityProviderServiceUtil = identityProviderServiceUtil;
        }

        #endregion Constructor


        #region Public Methods

        /// <summary>
        /// Verifies the authenticity of a SAML 2.0 authentication response and proceeds to validate if the user has permissions to make logon in Prirenor Application.
        /// Responds a HTTP redirect has as destination URL one Prirenor application web address.
        /// </summary>
        /// <returns> 
        /// HTTP Response: REDIRECT.
        /// Destination URL: Prirenor application web address.
        /// </returns>
        [AllowAnonymous, HttpPost, HttpGet]
        [Route("assertionConsumer")]
        public HttpResponseMessage AssertionConsumer()
        {
            // Builds a basic HTTP response
            HttpResponseMessage httpResponse = Request.CreateResponse(HttpStatusCode.Found);
            // RelayState is read from Request.Params, so it is found whether the identity provider
            // posted it in the form or sent it in the query string; it may be null.
            string relayState = HttpContext.Current.Request.Params["RelayState"];

            // OAuth2 calls are finished by the utility, which takes the prepared 302 response;
            // every other assertion falls through to the SAML2 flow.
            if (_identityProviderServiceUtil.IsAnOAuth2AuthenticationCall(relayState))
            {
                return _identityProviderServiceUtil.OAuth2AuthenticationFlow(httpResponse, relayState, Request);
            }

            // The SAML2 flow receives the same 302 response and only has to set its Location.
            return Saml2AuthenticationFlow(httpResponse);
        }

        /// <summary>
        /// Verifies the authenticity of a SAML 2.0 single logout response and completes the logout process of a single session user.
        /// </summary>
        /// <returns>
        /// Execution props.
        /// HTTP Response: REDIRECT.
        /// Destination URL: Saml2 redirect url configured in options and founded in session props.
        /// </returns>
        [AllowAnonymous, HttpPost, HttpGet]
        [Route("logout")]
        public HttpResponseMessage Logout()
        {
            // Starts as a 302. The application URL set next is a default, and every branch below
            // replaces the Location header.
            HttpResponseMessage httpResponse = Request.CreateResponse(HttpStatusCode.Found);

            // set the default redirect url after singlelogout
            httpResponse.Headers.Location = new Uri(AuthenticationTools.GetFullApplicationUrl(HttpContext.Current));
            // SourceLogout.IdP marks this logout as started by the identity provider; the returned
            // flow says whether it succeeded and where to go next.
            var logoutFlow = _authenticationService.LogOut(HttpContext.Current, SourceLogout.IdP);

            if (logoutFlow.Logout)
            {
                if (!String.IsNullOrEmpty(logoutFlow.RedirectUrl))
                {
                    // do a http request
                    if ("REDIRECT".Equals(logoutFlow.Binding))
                    {
                        // A REDIRECT binding is followed with a server-side GET to the logout URL
                        // before the browser is sent there as well.
                        _util.HttpRequestWithGetMethod(logoutFlow.RedirectUrl);
                    }
                    else if ("POST".Equals(logoutFlow.Binding))
                    {
                        // A POST binding sends PostResponseData to the logout URL. Any other
                        // binding makes no server-side request, but the browser is still
                        // redirected to that URL.
                        _util.HttpRequestWithPostMethod(logoutFlow.RedirectUrl, logoutFlow.PostResponseData);
                    }
                    httpResponse.Headers.Location = new Uri(logoutFlow.RedirectUrl);
                }
                else
                {
                    // With no redirect URL from the flow, the SAML redirect URL derived from the
                    // current global options is used.
                    httpResponse.Headers.Location = new Uri(_util.GetSaml2RedirectUrl(Saml2Options));
                }
            }
            else
            {
                // A failed logout sends the browser to the error URL chosen by the logout flow.
                httpResponse.Headers.Location = new Uri(logoutFlow.ErrorUrl);
            }

            return httpResponse;
        }

        /// <summary>
        /// SP metadata with domain in the path
        /// </summary>
        /// <param name="encoding">Xml encoding.</param>
        /// <param name="mode">response mode.</param>
        /// <param name="domain">Email, username.</param>
        /// <param name="domainPath">Xml</param>
        /// <returns>
        /// HTTP Response: HTML with configuration options or error message
        /// </returns>
        [AllowAnonymous, HttpGet]
        [Route("metadata.xml/{domainPath=}")]
        public HttpResponseMessage MetadataGeneratorWithDomain(string encoding = "UTF-8", string mode = "attachment", string domain = "", string domainPath = "")
        {
            // The path segment wins over the query parameter, so metadata.xml/d1?domain=d2 serves
            // domain d1.
            domain = !string.IsNullOrEmpty(domainPath) ? domainPath : domain;
            SPMetadataDocumentResponse response = new SPMetadataDocumentResponse();
            HttpResponseMessage httpResponse = Request.CreateResponse(HttpStatusCode.OK);
            // The response object starts empty; each branch below either fills it from the SAML
            // service or sets ConfigurationNotFoundError.
            if (_authenticationService.GetCurrentAuthenticationType() == EAuthenticationType.Multiple)
            {
                MultipleOptions options = _optionsManager.GetOptions<MultipleOptions>();

                if (!string.IsNullOrEmpty(domain))
                {
                    //Get the domain options
                    AuthenticatorImported authenticatorImported = options.GetAuthenticatorByDomain(domain);

                    // The domain's authenticator must exist and be a Federate authenticator of
                    // subtype Saml2; a domain set up with any other kind of authenticator gets the
                    // not-found error.
                    if (authenticatorImported != null
                        && authenticatorImported.Type == EAuthenticationType.Federate
                        && authenticatorImported.Subtype == EAuthenticationSubType.Saml2)
                    {
                        SamlFederateOptions federateOptions = authenticatorImported.Options as SamlFederateOptions;
                        // Metadata is built from this domain's own SAML settings, not from the
                        // global SAML options.
                        response = _saml2AuthenticationService.GetServiceProviderMetadataDocument(encoding, federateOptions);
                    }
                    else
                    {
                        response.Error = _errors.ConfigurationNotFoundError;
                    }
                }
                else
                {
                    // Without a domain, every domain configured for SAML2 is listed; even a single
                    // match gets the HTML choice page instead of a metadata file.
                    var domains = options.GetDomainsByAuthenticatorType(EAuthenticationType.Federate, EAuthenticationSubType.Saml2);

                    if (domains.Count > 0)
                    {
                        string htmlResponse = GetMetadataDomainsPage(domains);
                        httpResponse.Content = new StringContent(htmlResponse, Encoding.UTF8, "text/html");
                        // If several configurations of a type of authentication are found corresponding to several domains, the domain must be specified.
                       return httpResponse;
                    }
                    else
                    {
                        response.Error = _errors.ConfigurationNotFoundError;
                    }
                }
            }
            else if (_authenticationService.GetCurrentAuthenticationType() == EAuthenticationType.Federate && _authenticationService.GetCurrentAuthenticationSubType() == EAuthenticationSubType.Saml2)
            {
                // Outside Multiple mode, metadata is produced only when the site itself runs
                // Federate authentication with the Saml2 subtype, using the global SAML options.
                SamlFederateOptions options = _optionsManager.GetOptions<SamlFederateOptions>();
                response = _saml2AuthenticationService.GetServiceProviderMetadataDocument(encoding, options);
            }
            else
            {
                // Any other authentication type has no metadata to offer.
                response.Error = _errors.ConfigurationNotFoundError;
            }

            // Return the response payload from the saml2 service
            if (response.HasError)
            {
                // Errors from any branch go out through the utility, with empty strings for its
                // other three detail arguments.
                return _identityProviderServiceUtil.GetErrorResponse(httpResponse, response.Error, "", "", "", Request);
            }

            // Evaluate the response mode (descarga o preview)
            string contentType = "application/xml";
            // Any mode other than preview, compared without regard to case, returns a download
            // with a fixed file name and the SAML metadata media type; mode=Preview gives inline
            // application/xml.
            if (!"preview".Equals(mode, StringComparison.InvariantCultureIgnoreCase))
            {
                httpResponse.Headers.TryAddWithoutValidation("Content-Disposition", "attachment; filename=\"bizagimetadata.xml\"");
                contentType = "application/samlmetadata+xml";
            }

            // The body uses the document text and encoding chosen by the metadata service.
            httpResponse.Content = new StringContent(response.Document, response.Encoding, contentType);

            return httpResponse;
        }

        /// <summary>
        /// Identity Provider AuthN Request Flow
        /// </summary>
        /// <param name="httpResponse">The HTTP response.</param>
        /// <returns>Http response</returns>
        private HttpResponseMessage Saml2AuthenticationFlow(HttpResponseMessage httpResponse)
        {
            // User authentication
            var authResponse = _authenticationService.UserAuthenticate(new CredentialsFromUser(), HttpContext.Current);

            // Only a failed authentication that carries an error message is answered with an
            // error; a failure with an empty error continues to the redirect below.
            if (!authResponse.IsAuthenticate && !string.IsNullOrEmpty(authResponse.Error))
            {
                // If not authenticated, done.
                return _identityProviderServiceUtil.SendErrorResponse(httpResponse, authResponse, authResponse.DomainAndUsername, "", authResponse.AssertionId, Request);
            }


            // Creates the Session
            SamlFederateOptions samlFederateOptions = null;
            // In Multiple mode the SAML settings are those of the authenticator for the user's
            // domain, extracted from DomainAndUsername; a missing authenticator or non-SAML
            // options leave them null.
            if (_authenticationService.GetCurrentAuthenticationType() == EAuthenticationType.Multiple)
            {
                var options = _authenticationService.GetAuthenticationOptions<MultipleOptions>();
                var domain = _util.ExtractDomain(authResponse.DomainAndUsername);
                var authenticatorImported = options.GetAuthenticatorByDomain(domain);
                samlFederateOptions = authenticatorImported?.Options as SamlFederateOptions;
            }
            else
            {
                samlFederateOptions = _authenticationService.GetAuthenticationOptions<SamlFederateOptions>();
            }
            // The redirect goes to the configured service-provider URL, or to the application URL
            // when no SAML settings were found.
            string defaultUrl = samlFederateOptions != null ? samlFederateOptions.ServiceProviderURL : _authenticationService.GetApplicationUrl(HttpContext.Current);

            // Redirect agains to prirenor
            httpResponse.Headers.Location = new Uri(defaultUrl);
            // The response keeps the 302 status created in AssertionConsumer.
            return httpResponse;
        }

        /// <summary>
        /// Renders the domain choice page from the domain list; the page is returned whole as a
        /// string and served by the caller as UTF-8 text/html.
        /// </summary>
        private string GetMetadataDomainsPage(List<string> domains)
        {
            string appUrl = AuthenticationTools.GetFullApplicationUrl(HttpContext.Current);
            // A trailing slash is added when missing, so an application URL X gives links such as
            // X/saml2/metadata.xml/d1.
            appUrl = appUrl.EndsWith("/") ? appUrl : appUrl + "/";

            StringBuilder domainsSb = new StringBuilder();
            string url = "";

            // One paragraph per domain, each showing the metadata URL as both link target and link
            // text.
            foreach (string domain in domains)
            {
                url = appUrl + "saml2/metadata.xml/" + domain;
                domainsSb.Append("<p class=\"txt\"><strong>Domain:</strong> " + domain + " <strong>Metadata:</strong> <a id=\"\" href=\"")
                .Append(url)
                .Append("\">")
                .Append(url)
                .Append("</a></p>");

            }

            // The domain paragraphs are inserted between fixed text that explains how to request
            // one domain's metadata by path or by query string.
            return @"<!DOCTYPE html>
                        <html>
                        <head>
                            <title>SAML 2.0 Prirenor - Metadata</title>
                            <meta charset=""utf-8"">
                            <meta http-equiv=""Cache-Control"" content=""no-cache, no-store, must-revalidate"" />
                            <meta http-equiv=""Pragma"" content=""no-cache"" />
                            <meta http-equiv=""Expires"" content=""0"" />
                            <meta http-equiv=""X-UA-Compatible"" content=""IE=edge"">
                            <meta name=""apple-mobile-web-app-capable"" content=""yes"" />
                            <meta name=""viewport"" content=""width=device-width, initial-scale=1.0, minimum-scale=1.0, maximum-scale=1.0, user-scalable=no"" />

                            <link rel=""stylesheet"" href=""../jquery/themes/prirenorDefault/devices/desktop/opensans-font.css"" />
                            <link rel=""stylesheet"" href=""../css/logout.css"">
                            <link rel=""stylesheet"" href=""../css/singlePageBase.css"" type=""text/css""/>
                            <link type=""image/x-icon"" rel=""icon"" href=""favicon.ico"" />
                        </head>
                        <body>   
                            <div id="""" class="""">
                            <div id=""content-wrapper"" class=""main-content"" style=""margin: 0 auto;width: 100%;text-align: center;"">
                                <a id=""linkUrlHome"" href=""#"" style=""color:#FFFFFF;"">
                                    <h1 class=""logo-suite"">prirenor suite</h1>
                                </a>        
                                <p class=""txt""><strong>Several configurations of SAML 2.0 were found corresponding to several domains, you must specify the domain for which you want to obtain the metadata.</strong></p>
		                        <p class=""txt"">The available metadata files are the following:</p>
		                        " + domainsSb.ToString() + @"
		                        <br>
		                        <p class=""txt"">_________________________</p>
		                        <p class=""txt"">If you want to obtain the metadata file for a specific domain, you can do it using any of the following structures:</p>		
		                        <br>
		                        <p class=""txt"">/saml2/metadata.xml/<strong>{domain}</strong></p>
		                        <p class=""txt"">/saml2/metadata.xml?<strong>domain={domain}</strong></p>
		                        <br>
		                        <p class=""txt"">Where <strong>{domain}</strong> is the domain that you want to consult.</p>
                            </div></div>
                        </body>
                        </html>";
        }
        #endregion Public Methods
    }
}
