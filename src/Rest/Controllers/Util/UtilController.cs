/*
 * Hosts miscellaneous REST utilities under rest/Util. These cover string encryption and
 * decryption, random password generation, operation status, email sending, mobile update info,
 * frontend feature flags, and two endpoints that connect to external services using credentials
 * from a ProxyModel. Every action marked with AuthorizedPages resolves the current credential and
 * passes it, with the executing method's MethodBase, to ValidatePageAuthorization before doing its
 * work. Proxy generation writes an assembly and its config to disk and returns both
 * Base64-encoded. Repository loading returns folders or repositories as an Id-to-Value dictionary
 * inside a RestResponseVo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using System.Web.Services.Protocols;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.ContentManager;
using PrireNor.Defs;
using PrireNor.Commons;
using Prirenor.Injection;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.UtilHandler;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using Prirenor.Settings;
using PrireNor.Web.Services.Rest.UtilHandler.Facade;
using Newtonsoft.Json;
using PrireNor.Web.Interfaces.Operations.Model;

namespace PrivaTo.Rest.Controllers.Util
{
    [RoutePrefix("rest/Util")]
    [AllowUserAuthenticated]
    [AllowOAuth2]
    public class UtilController : ApiController
    {
        private IUtilHandlerFacade _businessFacade;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        private readonly PrireNor.Authentication.Service.IAuthenticationService _authenticationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="UtilController"/> class.
        /// </summary>
        public UtilController(IUtilHandlerFacade businessFacade, PrireNor.Authentication.Service.IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        /// <summary>
        /// Encripts the string.
        /// </summary>
        [HttpPost]
        [Route("EncryptString")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.Administration)]
        public JsonContent EncriptString([FromBody]FormDataCollection formData)
        {// Take the string from tipedata
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // GetCurrentMethod yields this action's own MethodBase because the method is
            // synchronous; the async GenerateDownloadingResources below cannot use it this way.
            _authorizationFacade.ValidatePageAuthorization(currentCredential, MethodBase.GetCurrentMethod());

            // The plaintext comes from the "entry" form field and is encrypted by the utility
            // facade; the result goes back under the key encryptedPassword.
            string strEncrypt = WebApiUtil.GetFormValue<string>(formData, "entry");

            //Encrypt the string
            string encryptedString = _businessFacade.EncriptString(strEncrypt);

            //Create return json
            return new JsonContent(Serializer.SerializeValue("encryptedPassword", encryptedString));
        }
        /// <summary>
        /// Encripts the string.
        /// </summary>
        [HttpPut]
        [Route("EncryptString")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.Administration)]
        public JsonContent EncryptString([FromBody]string value)
        {
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(currentCredential, MethodBase.GetCurrentMethod());

            // Unlike the POST variant, this PUT takes the raw body string and calls Encryption
            // directly instead of the utility facade, but it answers with the same
            // encryptedPassword key.
            string encryptedString = Encryption.EncryptString(value) as string;
            return new JsonContent(Serializer.SerializeValue("encryptedPassword", encryptedString));
        }
        /// <summary>
        /// Decrypts the string.
        /// </summary>
        [HttpPut]
        [Route("DecryptString")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.Administration)]
        public JsonContent DecryptString([FromBody]string value)
        {
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(currentCredential, MethodBase.GetCurrentMethod());

            // Applies the reverse of the PUT EncryptString and answers under the key
            // decryptedPassword.
            string decryptedString = Encryption.DecryptString(value) as string;
            return new JsonContent(Serializer.SerializeValue("decryptedPassword", decryptedString));
        }
        /// <summary>
        /// Generates a random password.
        /// </summary>
        [HttpPost]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.UserAdministration)]
        [Route("generateRandomPassword")]
        public JsonContent generateRandomPassword()
        {
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(currentCredential, MethodBase.GetCurrentMethod());

            var password = _businessFacade.GenerateRandomPassword();

            return new JsonContent(Serializer.SerializeValue("randomPassword", password));
        }

        /// <summary>
        /// Get the operation status
        /// </summary>
        [HttpGet]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.CaseList)]
        [Route("OperationStatus")]
        public object operationStatus(string opType = "")
        {
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(currentCredential, MethodBase.GetCurrentMethod());

            // opType must match an OperationType member name, and this TryParse overload is
            // case-sensitive. The default empty string fails and raises the exception below. A
            // numeric string also parses, even when it matches no defined member.
            if (Enum.TryParse(opType, out OperationType operationType))
            {
                return _businessFacade.GetOperation(operationType);
            }
            else
            {
                throw new ApplicationException("Invalid operation type");
            }
        }

        /// <summary>
        /// Send a notification email to the given emails
        /// </summary>
        [HttpPost]
        [Route("sendEmail")]
        public JsonContent sendEmail([FromBody] FormDataCollection formData)
        {
            string emailTo = WebApiUtil.GetFormValue<string>(formData, "emailTo");
            string subject = WebApiUtil.GetFormValue<string>(formData, "subject");
            string body = WebApiUtil.GetFormValue<string>(formData, "body");
            // The constructor takes subject and body before the recipient, which is the reverse of
            // the order the form fields are read above.
            var emailData = new EmailAuthenticationData(subject, body, emailTo);
            bool executed = _businessFacade.SendEmail(emailData);
            return new JsonContent(Serializer.SerializeValue("executed", executed));
        }

        /// <summary>
        /// Get mobile app updates
        /// </summary>
        [HttpGet]
        [Route("MobileUpdates")]
        public Dictionary<string, string> GetMobileUpdates(string device = "")
        {
            // The device query parameter defaults to an empty string and is passed through
            // unchanged.
            return _businessFacade.GetMobileUpdates(device);
        }

        /// <summary>
        /// Returns a list of features activated in the case settings. 
        /// That features are necessary in the frontend code to evaluate the existence of a 
        /// determinate behavior and change the view according to that.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        [Route("Features")]
        public Dictionary<string, bool> GetFeatures()
        {
            // The two business-policies flags are fixed. The other four are read from settings,
            // with true as the fallback when a setting has no value.
            return new Dictionary<string, bool>
            {
                {"enableNewBusinessPoliciesAdministration", false },
                {"enableOldBusinessPoliciesAdministration", true },
                { "EnableLiveFilters",CSettingsFactory.GetValue<bool>("EnableLiveFilters", true) },
                { "EnableSmartInbox",CSettingsFactory.GetValue<bool>("EnableSmartInbox", true) },
                { "enableDefaultInbox",CSettingsFactory.GetValue<bool>("enableDefaultInbox", true) },
                { "enableQueryDetailView",CSettingsFactory.GetValue<bool>("enableQueryDetailView", true) }
            };
        }

        /// <summary>
        /// Endpoint to consume from the Designer
        /// </summary>
        [HttpPost]
        [Route("GenerateDownloadingResourcesProxy")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.Administration)]
        public async Task<IHttpActionResult> GenerateDownloadingResources([FromBody] string modelJson)
        {
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // In an async method GetCurrentMethod does not return the action itself, so the method
            // is fetched by name through reflection. GetMethod by name throws an
            // AmbiguousMatchException if an overload with this name is ever added.
            _authorizationFacade.ValidatePageAuthorization(currentCredential, typeof(UtilController).GetMethod(nameof(GenerateDownloadingResources)));

            try
            {
                var model = JsonConvert.DeserializeObject<ProxyModel>(modelJson);
                string error = string.Empty;
                // The generator receives an empty SAP context string and the system temp folder,
                // and hands back the generated path through assemblyPath.
                string webHelperSAPContext = "";
                string project = CSettingsFactory.Settings["Project"];
                // The target folder is the LocalAssemblies folder of the project named by the
                // Project setting.
                string folderPath = CPathManager.PrireNorPaths.GetProjectFolder(CPathManager.EProjectFolder.LocalAssemblies, project);
                string assemblyPath;
                NetworkCredential credentials = new NetworkCredential(model.User, model.Pwd, model.Domain);
                ServiceLocator.GlobalLazyComponentForLegacyCode<Vision.Web.IProxyGeneratorFacade>
                    .Service.GenerateDownloadingResources(
                    model.Url,
                    credentials,
                    webHelperSAPContext,
                    project,
                    ref error,
                    Path.GetTempPath(),
                    out assemblyPath,
                    true,
                    folderPath,
                    true,
                    null,
                    null,
                    null,
                    true);

                // assemblyPath points at the generated config file, and the assembly is read from
                // the same path with .config replaced by .dll. For example, Temp\Proxy.config maps
                // to Temp\Proxy.dll.
                var proxyAssemblyBytes = GetFileByteArray(assemblyPath.Replace(".config", ".dll"));
                var proxyConfigBytes = GetFileByteArray(assemblyPath);

                string proxyAssembly = Convert.ToBase64String(proxyAssemblyBytes);
                string proxyConfig = Convert.ToBase64String(proxyConfigBytes);

                // Task.Run only wraps the already-built result; the generation and file reads
                // above run synchronously on the request thread.
                return await System.Threading.Tasks.Task.Run(() => Ok(new { ProxyAssembly = proxyAssembly, ProxyConfig = proxyConfig }));
            }
            catch (Exception ex)
            {
                // Any exception from deserialization, generation or file reading becomes a 500
                // response that carries the exception.
                return await System.Threading.Tasks.Task.Run(() => InternalServerError(ex));
            }
        }

        /// <summary>
        /// Endpoint to consume from the Designer
        /// </summary>
        [HttpPost]
        [Route("ConnectRespository")]
        public RestResponseVo<IDictionary<string, string>> LoadRepositories([FromBody]string modelJson)
        {
            var errorReason = string.Empty;
            CECMIdValueTO[] folders = null;
            try
            {
                var model = JsonConvert.DeserializeObject<ProxyModel>(modelJson);
                // With a repository id, the folders under FolderExternalId in that repository are
                // fetched. Without one, the available repositories at the URL are listed instead.
                if (model.RepositoryExternalId.HasValue)
                {
                    CECMMetadata metadata = new CECMMetadata(model.Url, model.User, model.Pwd, model.RepositoryExternalId.Value.ToString(), false);
                    folders = metadata.GetFolder(model.FolderExternalId);
                }
                else
                {
                    CECMMetadata metadata = new CECMMetadata(model.Url, model.User, model.Pwd, false);
                    folders = metadata.GetRepositories();
                }
            }
            catch (WebException)
            {
                errorReason = "Cannot connect with the specified repository";
            }
            catch (UriFormatException)
            {
                errorReason = "The specified URL is invalid";
            }
            catch (SoapHeaderException)
            {
                errorReason = "Cannot connect with the specified repository";
            }
            catch (NullReferenceException)
            {
                errorReason = "Cannot connect with the specified repository";
            }

            // Success needs both an empty errorReason and a non-null array. ToDictionary requires
            // unique Ids and throws an ArgumentException if two entries share an Id.
            if (string.IsNullOrEmpty(errorReason) && folders != null)
            {
                return RestResponseVo<IDictionary<string, string>>.GetRestResponseVo(
                    folders.ToDictionary(x => x.Id, x => x.Value),
                    StatusEnum.Successful);
            }
            else
            {
                return RestResponseVo<IDictionary<string, string>>.GetRestResponseVo(null,
                    StatusEnum.Failed, errorReason);
            }
        }

        /// <summary>
        /// Get a file byte array
        /// </summary>
        private static byte[] GetFileByteArray(string assemblyPath)
        {
            // Reads the whole file into a buffer sized to its length. FileMode.Open makes a
            // missing file throw, and GenerateDownloadingResources turns that into a 500 response.
            FileStream assemblyFileStream = new FileStream(assemblyPath, FileMode.Open, FileAccess.Read);
            byte[] assemblyBytes = new byte[assemblyFileStream.Length];
            assemblyFileStream.Read(assemblyBytes, 0, (int)assemblyFileStream.Length);
            assemblyFileStream.Close();

            return assemblyBytes;
        }
    }
}
