/*
 * Exposes read-only business-policy lookups and builds each JSON response by hand. Each action
 * asks the business-policy facade for data. It then turns that data into a JSONObject itself or
 * hands it to Serializer, and wraps the result in a JsonContent response message. Application
 * creation dates are first shifted into the caller's time zone, when the current credential is a
 * CCredential, and then rendered as text.
 */
using System.Collections;
using PrireNor.Authentication;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.BL;
using PrireNor.Defs.WFES;
using PrireNor.OAuth2.CustomAttributes;
using System.Web.Http;
using System.Linq;
using PrireNor.Authentication.Service;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Web.Services.Rest.BusinessPolicyHandler.Facade;
using PrivaTo.Rest.Controllers.ControllerUtil;
using System.Web;
using System;
using Prirenor.UtilCommon.JSON;
using JsonContent = PrivaTo.Rest.Controllers.ControllerUtil.Content.JsonContent;

namespace PrivaTo.Rest.Controllers.BusinessPolicy
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/BusinessPolicy")]
    public class BusinessPolicyController : ApiController
    {
        /// <summary>
        /// Facade that supplies applications, processes and workflows; set once by the constructor.
        /// </summary>
        private IBusinessPolicyHandlerFacade _businessFacade;
        /// <summary>
        /// Used only to read the credential of the current HTTP request, which drives date
        /// localization.
        /// </summary>
        private IAuthenticationService _authenticationService;

        public BusinessPolicyController(IBusinessPolicyHandlerFacade businessFacade, IAuthenticationService authenticationService)
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
        }

        [HttpGet]
        [Route("Applications")]
        public JsonContent Applications()
        {
            // The `as` cast leaves creds null for any credential that is not a CCredential; dates
            // are then left in server time rather than failing.
            var creds = _authenticationService.GetCurrentCredential(HttpContext.Current) as CCredential;
            var applications = _businessFacade.GetAllApplications();
            return new JsonContent(Serialize(applications, creds));
        }

        /// <summary>
        /// Produces {"Applications":[{"Id","Name","DisplayName","OrganizationId","CreationDate"},
        /// ...]}, one object per item in apps, in collection order.
        /// </summary>
        private JSONObject Serialize(CApplicationCollection apps, CCredential credential)
        {
            var json = new JSONObject();
            var applications = new JSONArray();

            foreach (var app in apps.Items)
            {
                var appo = new JSONObject();
                appo.put("Id", app.Id);
                appo.put("Name", app.Name);
                appo.put("DisplayName", app.DisplayName);
                appo.put("OrganizationId", app.OrganizationId);
                // CreationDate is the only field that is converted: it goes out as localized text,
                // or as an empty string when the date is null.
                appo.put("CreationDate", FormatDateTime(app.CreationDate, credential));
                applications.put(appo);
            }

            json.put("Applications", applications);

            return json;
        }

        /// <summary>
        /// A null date yields an empty string instead of throwing on date.Value.
        /// </summary>
        private string FormatDateTime(DateTime? date, CCredential credential)
        {
            if (date == null)
            {
                return string.Empty;
            }

            var dateLocalized = date.Value;
            dateLocalized = GetGlobalizationDate(dateLocalized, credential);
            // The pattern comes from the invariant culture, so it is month/day/four-digit-year
            // followed by 24-hour hours:minutes. Because ToString is called without a provider,
            // the "/" and ":" separators are still taken from the current thread culture.
            var dateFormat = $"{System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern} {System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.ShortTimePattern}";
            var dateString = dateLocalized.ToString(dateFormat);
            return dateString;
        }

        /// <summary>
        /// Without a credential the date is returned unchanged. Otherwise it goes through
        /// CBLGlobalization's ServerDateToClientDate for the credential's TimeZoneName.
        /// </summary>
        private DateTime GetGlobalizationDate(DateTime date, CCredential credential)
        {
            if (credential != null)
            {
                date = new CBLGlobalization(credential.TimeZoneName).ServerDateToClientDate(date);
            }
            return date;
        }

        [HttpGet]
        [Route("ApplicationProcesses/{idApplication}")]
        public JsonContent ApplicationProcesses(int idApplication)
        {
            // Cast is lazy, so an element that is not a ProcessVO throws InvalidCastException only
            // when Serialize enumerates it.
            var model = _businessFacade.GetApplicationProcesses(idApplication).Cast<Prirenor.BusinessEntities.Rules.Policies.ProcessVO>();
            // The first tuple item becomes the JSON property name under which the process array is
            // written.
            var data = new System.Tuple<string,System.Collections.Generic.IEnumerable<Prirenor.BusinessEntities.Rules.Policies.ProcessVO>>("ApplicationProcesses",model);
            return new JsonContent(Serialize(data));
        }

        /// <summary>
        /// Produces {result.Item1:[{"IdProcess","ProcessDisplayName","ProcessName"}, ...]}.
        /// </summary>
        private JSONObject Serialize(System.Tuple<string, System.Collections.Generic.IEnumerable<Prirenor.BusinessEntities.Rules.Policies.ProcessVO>> result)
        {
            var json = new JSONObject();
            var applications = new JSONArray();

            foreach (var process in result.Item2)
            {
                var appo = new JSONObject();
                appo.put("IdProcess", process.IdProcess);
                appo.put("ProcessDisplayName", process.ProcessDisplayName);
                appo.put("ProcessName", process.ProcessName);
                applications.put(appo);
            }

            json.put(result.Item1, applications);

            return json;
        }

        [HttpGet]
        [Route("ProcessWorkflows/{idWfClass}")]
        public JsonContent ProcessWorkflows(int idWfClass)
        {
            // The facade's ArrayList is passed to Serializer without reshaping, under the
            // "ProcessWorkflows" key.
            ArrayList workflows = _businessFacade.GetProcessWorkflows(idWfClass);
            return new JsonContent(Serializer.Serialize("ProcessWorkflows", workflows, false));
        }

        [HttpGet]
        [Route("ConstantDefinitions/{idApplication}/{idProcess}/{idWorkflow}")]
        public JsonContent ConstantDefinitions(int idApplication, int idProcess, int idWorkflow)
        {
            var resutl = new ArrayList();
            return new JsonContent(Serializer.Serialize("ConstantDefinitions", resutl, false));
        }

        [HttpGet]
        [Route("Policies/{idApplication}/{idProcess}/{idWorkflow}")]
        public JsonContent Policies(int idApplication, int idProcess, int idWorkflow)
        {
            var resutl = new ArrayList();
            return new JsonContent(Serializer.Serialize("Policies", resutl, false));
        }
    }
}
