using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AlarmHandler.Facade;
using System.Collections.Generic;
using System;
using System.Web.Http;
using Prirenor.UtilCommon.JSON;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using System.Net.Http.Formatting;
using System.Web;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrireNor.Web.Services.Rest.AlarmHandler.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;

namespace PrivaTo.Rest.Controllers.Alarms
{
    /// <summary>
    /// Every endpoint here requires an authenticated caller, user session or OAuth2, and also
    /// checks page authorization inside the method before calling the facade.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/alarm")]
    public class AlarmController : ApiController
    {
        private readonly IAlarmHandlerFacade _businessFacade;
        private readonly IAuthenticationService _authenticationService;
        private readonly PrireNor.Web.Services.Rest.AuthorizationHandler.Facade.IAuthorizationHandlerFacade _authorizationFacade;

        public AlarmController(IAlarmHandlerFacade businessFacade, IAuthenticationService authenticationService, PrireNor.Web.Services.Rest.AuthorizationHandler.Facade.IAuthorizationHandlerFacade authorizationFacade)
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        /// <summary>
        ///     <para>Method that works by reading the GET operation on the url /rest/alarm/{idAlarm}/Recipient when parameter is passed matching the number in brackets's defined route.</para>
        ///     <para><b>getAlarmRecipients</b></para>
        /// </summary>
        /// <example>
        /// /rest/alarm/{idAlarm}/Recipient
        /// <code>
        /// {"recipients":[{"id":"cey87701-678c-44f7-aefe-287ff1fe93dd","displayName":"mea203f4c4-ad48-49f6-920d-a7c675c9eefb"},{"id":"cf1f8069-003b-466c-b029-dc69ff430630","displayName":"mecdb5036c-c996-481f-a379-8c6be68942d1"},{"id":"c083439a-b892-4b2a-bfd2-580f44ef6eab","displayName":"me7877252d-17b4-4a45-9c1d-d3ef6f7b0793"},{"id":"c131eac7-d57a-4e44-888d-414f62c9b358","displayName":"ma8084f63-6417-41ce-9030-2c8902f0c02e"},{"id":"c14fc74b-d6fc-47ed-9ebc-8f61c764c90e","displayName":"m90f6e9b0-2b01-4a5d-92c9-9cf07a76cd16"},{"id":"c15100ad-e3a7-4322-8609-a14ecbfd99a6","displayName":"m2df3328b-f199-45cd-9ffd-053bc846c98a"},{"id":"c15bf470-7765-47a9-a382-0a6888a9a1ab","displayName":"m2c5f39db-d502-4386-9941-6d5cb484c37f"}]}
        /// </code>
        /// </example>
        /// <response code="200">Returns the description of the alarms's recipients.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="403">Forbidden.</response>
        /// <response code="404">Task not found, check the given information.</response>
        /// <response code="500">Internal server error.</response>
        [HttpGet, Route("{idAlarm:int}/Recipient")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement)]
        public JsonContent getAlarmRecipients(int idAlarm)
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // The authorization check is handed the current method via reflection, so it is keyed
            // to the method itself; renaming a method or moving this call into a shared helper
            // would change what is checked.
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The recipients are serialized with "id" as the Guid when it is present and the
            // integer id when it is not, so callers must accept both forms.
            var alarms = _businessFacade.GetAlarmRecipients(idAlarm);
            return new JsonContent(ControllerUtil.Serializer.Serialize(
                new Tuple<string, List<KeyValueVO>>("recipients", alarms)));
        }


        /// <summary>
        ///     <para>Method that works by reading the GET operation on the url /rest/alarm/Boss.</para>
        ///     <para><b>getBossList</b></para>
        /// </summary>
        /// <example>
        /// /rest/alarm/Boss
        /// <code>
        /// {"bosses":[{"id":"0","displayName":"boss"},{"id":"1","displayName":"boss of boss"},{"id":"2","displayName":"boss of boss of boss"},{"id":"3","displayName":"boss of boss of boss of boss"},{"id":"4","displayName":"boss of boss of boss of boss of boss"},{"id":"5","displayName":"boss of boss of boss of boss of boss of boss"}]}
        /// </code>
        /// </example>
        /// <response code="200">Returns the descriptions for the list bosses.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="403">Forbidden.</response>
        /// <response code="404">Task not found or current stage not found, check the given information.</response>
        /// <response code="500">Internal server error.</response>
        [HttpGet, Route("Boss")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement)]
        public JsonContent getBossList()
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            var bosses = _businessFacade.GetBossLevel();
            return new JsonContent(ControllerUtil.Serializer.Serialize(
                new Tuple<string, List<KeyValueVO>>("bosses", bosses)));
        }

        /// <summary>
        ///     <para>Method that works by reading the DELETE operation on the url /rest/alarm.</para>
        ///     <para><b>deleteAlarm</b></para>
        /// </summary>
        /// <param name="data">Contains the information to delete: The alarm id.</param>
        /// <example>
        /// /rest/alarm
        /// <code>
        ///  Receipt: {"idAlarm":8}
        ///  Response: {"response":true}
        /// </code>
        /// </example>
        /// <response code="200">Returns the result of the opation.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="403">Forbidden.</response>
        /// <response code="404">Task not found, check the given information.</response>
        /// <response code="500">Internal server error.</response>
        [HttpDelete, Route("")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement)]
        public JsonContent deleteAlarm(FormDataCollection data)
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // "idAlarm" is required: when it is missing, GetFormValue answers 400 before the
            // delete is attempted.
            int idAlarm = WebApiUtil.GetFormValue<int>(data, "idAlarm");
            bool response = _businessFacade.DeleteAlarm(idAlarm);
            return new JsonContent(ControllerUtil.Serializer.Serialize(
                new Tuple<string, bool>("response", response)));
        }

        /// <summary>
        ///     <para>Method that works by reading the DELETE operation on the url /rest/alarm/Recipient.</para>
        ///     <para><b>deleteRecipientsFromAlarm</b></para>
        /// </summary>
        /// <param name="data">Contains the information: The list recipients alarm id.</param>
        /// <example>
        /// /rest/alarm/Recipient
        /// <code>
        ///  Receipt: {"idRecipients":"{\"recipients\":[8]}"}
        ///  Response: {"deletedRecipients":[{"idAlarmRecipient":8,"deleted":"true"}]}
        /// </code>
        /// </example>
        /// <response code="200">Returns the result of the opation.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="403">Forbidden.</response>
        /// <response code="404">Task not found, check the given information.</response>
        /// <response code="500">Internal server error.</response>
        [HttpDelete, Route("Recipient")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement)]
        public JsonContent deleteRecipientsFromAlarm(FormDataCollection data)
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The value is itself a JSON string, for example {"recipients":[8]}, nested inside the
            // form field, so it is parsed a second time here.
            string idRecipients = WebApiUtil.GetFormValue<string>(data, "idRecipients");

            List<int> idAlarmsToBeDeleted = new List<int>();
            Prirenor.UtilCommon.JSON.JSONArray recipientsToBeDelete = null;

            // When the field is empty or missing, an empty list goes to the facade and no JSON
            // parsing happens; the field is still required by GetFormValue, so a missing key gives
            // 400 first.
            if (!string.IsNullOrEmpty(idRecipients))
            {
                idAlarmsToBeDeleted = new List<int>();
                Prirenor.UtilCommon.JSON.JSONObject mainObj = new Prirenor.UtilCommon.JSON.JSONObject(idRecipients);
                recipientsToBeDelete = mainObj.getJSONArray("recipients");

                for (int i = 0; i < recipientsToBeDelete.length(); i++)
                {
                    // Each element goes through Convert.ToInt32, so numeric strings such as "8"
                    // are accepted as well as numbers.
                    idAlarmsToBeDeleted.Add(Convert.ToInt32(recipientsToBeDelete.get(i)));
                }
            }

            // The facade result maps each recipient id to whether it was deleted; every entry is
            // echoed back with its flag.
            return new JsonContent(SerializeRecipients(_businessFacade.DeleteRecipientsToAlarm(idAlarmsToBeDeleted)));
        }

        private static JSONObject SerializeRecipients(Dictionary<int, bool> recipients)
        {
            JSONObject response = new JSONObject();
            JSONArray resultArray = new JSONArray();

            foreach (KeyValuePair<int, bool> recipient in recipients)
            {
                JSONObject jobj = new JSONObject();
                jobj.put("idAlarmRecipient", recipient.Key);
                // The flag is written as the string "true" or "false" rather than as a JSON
                // boolean, to match the documented response shape.
                jobj.put("deleted", recipient.Value.ToString().ToLower());
                resultArray.put(jobj);
            }

            response.put("deletedRecipients", resultArray);

            return response;
        }

        /// <summary>
        ///     <para>Method that works by reading the PUT operation on the url /rest/alarm/{idAlarm}.</para>
        ///     <para><b>editAlarm</b></para>
        /// </summary>
        /// <param name="idAlarm">Alarm ID to be updated</param>
        /// <param name="data">Contains the information to update: The alarm information.</param>
        [HttpPut, Route("{idAlarm:int}")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement)]
        public JsonContent editAlarm(int idAlarm, FormDataCollection data)
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // idTask and the three mode ids are required and answer 400 when missing; the time
            // fields and the assignee flag are optional and use -1 as the "not sent" marker.
            int idTask = WebApiUtil.GetFormValue<int>(data, "idTask");
            int recurrMode = WebApiUtil.GetFormValue<int>(data, "idRecurrMode");
            int lapseMode = WebApiUtil.GetFormValue<int>(data, "idLapseMode");
            int scheduleType = WebApiUtil.GetFormValue<int>(data, "scheduleType");
            int alarmTime = WebApiUtil.GetFormValue(data, "alarmTime", false, -1);
            int alarmRecurrTime = WebApiUtil.GetFormValue(data, "alarmRecurrTime", false, -1);
            int SendToCurrAssignee = WebApiUtil.GetFormValue(data, "sendToCurrentAssignee", false, -1);

            // The mode lists are reloaded on every call so that the posted ids can be resolved
            // into full KeyValueVO entries; an unknown id leaves the property null because Find
            // returns null.
            List<KeyValueVO> recurrModeList = _businessFacade.GetRecurrMode();
            List<KeyValueVO> lapseModeList = _businessFacade.GetLapseMode();
            List<KeyValueVO> scheduleTypeList = _businessFacade.GetScheduleType();

            Alarm alarm = new Alarm
            {
                IdTask = idTask,
                IdAlarm = idAlarm
            };

            if (recurrModeList != null)
            {
                alarm.RecurrMode = recurrModeList.Find(mod => mod.Id == recurrMode);
            }
            if (lapseModeList != null)
            {
                alarm.LapseMode = lapseModeList.Find(mod => mod.Id == lapseMode);
            }
            if (scheduleTypeList != null)
            {
                alarm.ScheduleType = scheduleTypeList.Find(mod => mod.Id == scheduleType);
            }
            // A value of -1 leaves the Alarm's own default in place instead of storing -1, so a
            // client cannot set a time of -1 explicitly.
            if (alarmTime != -1)
            {
                alarm.AlarmTime = alarmTime;
            }
            if (alarmRecurrTime != -1)
            {
                alarm.AlarmRecurrTime = alarmRecurrTime;
            }
            // SendAlarms is derived from the same field: only a value of 1 turns alarms on. For
            // example, 0 or an absent field (-1) gives false, and the raw value is still stored in
            // SendToCurrAssignee.
            alarm.SendAlarms = SendToCurrAssignee == 1;
            alarm.SendToCurrAssignee = SendToCurrAssignee;

            bool response = _businessFacade.EditAlarm(alarm);
            return new JsonContent(ControllerUtil.Serializer.Serialize(
                new Tuple<string, bool>("response", response)));
        }

        /// <summary>
        ///     <para>Method that works by reading the GET operation on the url /rest/alarm/LapseMode.</para>
        ///     <para><b>getLapseMode</b></para>
        /// </summary>
        /// <example>
        /// /rest/alarm/LapseMode
        /// <code>
        /// {"lapseMode":[{"id":"0","displayName":"alarmes.pasoModo.opcionesCombo.Laborables"},{"id":"1","displayName":"alarmes.pasoModo.opcionesCombo.Calendario"}]}
        /// </code>
        /// </example>
        /// <response code="200">Returns the descriptions for the list of LapseMode.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="403">Forbidden.</response>
        /// <response code="404">Lapse mode not found or current stage not found, check the given information.</response>
        /// <response code="500">Internal server error.</response>
        [HttpGet, Route("LapseMode")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement)]
        public JsonContent getLapseMode()
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            var lapseMode = _businessFacade.GetLapseMode();
            return new JsonContent(ControllerUtil.Serializer.Serialize(
                new Tuple<string, List<KeyValueVO>>("lapseMode", lapseMode)));
        }

        /// <summary>
        ///     <para>Method that works by reading the PUT operation on the url /rest/alarm.</para>
        ///     <para><b>addAlarm</b></para>
        /// </summary>
        /// <param name="data">Contains the information to creation: The new alarm information.</param>
        [HttpPut, AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement), Route("")]
        public JsonContent addAlarm(FormDataCollection data)
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The input reading and mapping here match editAlarm step for step, except that
            // IdAlarm is not set; a change to one should be made in the other too.
            int idTask = WebApiUtil.GetFormValue<int>(data, "idTask");
            int recurrMode = WebApiUtil.GetFormValue<int>(data, "idRecurrMode");
            int lapseMode = WebApiUtil.GetFormValue<int>(data, "idLapseMode");
            int scheduleType = WebApiUtil.GetFormValue<int>(data, "scheduleType");
            int alarmTime = WebApiUtil.GetFormValue(data, "alarmTime", false, -1);
            int alarmRecurrTime = WebApiUtil.GetFormValue(data, "alarmRecurrTime", false, -1);
            int SendToCurrAssignee = WebApiUtil.GetFormValue(data, "sendToCurrentAssignee", false, -1);

            List<KeyValueVO> recurrModeList = _businessFacade.GetRecurrMode();
            List<KeyValueVO> lapseModeList = _businessFacade.GetLapseMode();
            List<KeyValueVO> scheduleTypeList = _businessFacade.GetScheduleType();

            Alarm alarm = new Alarm
            {
                IdTask = idTask
            };

            if (recurrModeList != null)
            {
                alarm.RecurrMode = recurrModeList.Find(mod => mod.Id == recurrMode);
            }
            if (lapseModeList != null)
            {
                alarm.LapseMode = lapseModeList.Find(mod => mod.Id == lapseMode);
            }
            if (scheduleTypeList != null)
            {
                alarm.ScheduleType = scheduleTypeList.Find(mod => mod.Id == scheduleType);
            }
            if (alarmTime != -1)
            {
                alarm.AlarmTime = alarmTime;
            }
            if (alarmRecurrTime != -1)
            {
                alarm.AlarmRecurrTime = alarmRecurrTime;
            }
            alarm.SendAlarms = SendToCurrAssignee == 1;
            alarm.SendToCurrAssignee = SendToCurrAssignee;

            bool response = _businessFacade.AddAlarm(alarm);
            return new JsonContent(ControllerUtil.Serializer.Serialize(
                new Tuple<string, bool>("response", response)));
        }

        /// <summary>
        ///     <para>Method that works by reading the PUT operation on the url /rest/alarm/{idAlarm}/Recipient/{idRecipient:Guid}.</para>
        ///     <para><b>addRecipientToAlarm</b></para>
        /// </summary>
        /// <param name="idAlarm">Alarm ID to be updated</param>
        /// <param name="idRecipient">Entity form ID</param>
        [HttpPut, Route("{idAlarm:int}/Recipient/{idRecipient:Guid}")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement)]
        public JsonContent addRecipientToAlarm(int idAlarm, Guid idRecipient)
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            bool response = _businessFacade.AddRecipientToAlarm(idAlarm, idRecipient);
            return new JsonContent(ControllerUtil.Serializer.Serialize(
                new Tuple<string, bool>("response", response)));
        }

        /// <summary>
        ///     <para>Method that works by reading the GET operation on the url /rest/alarm/RecurrMode.</para>
        ///     <para><b>getRecurrMode</b></para>
        /// </summary>
        /// <example>
        /// /rest/alarm/RecurrMode
        /// <code>
        /// {"recurrMode":[{"id":"0","displayName":"alarmes.pasoModo.opcionesCombo.Unica"},{"id":"1","displayName":"alarmes.pasoModo.opcionesCombo.Recurrente"}]}
        /// </code>
        /// </example>
        /// <response code="200">Returns the descriptions for the list of RecurrMode.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="403">Forbidden.</response>
        /// <response code="404">RecurrMode not found or current stage not found, check the given information.</response>
        /// <response code="500">Internal server error.</response>
        [HttpGet, Route("RecurrMode")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement)]
        public JsonContent getRecurrMode()
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            var recurrMode = _businessFacade.GetRecurrMode();
            return new JsonContent(ControllerUtil.Serializer.Serialize(
                new Tuple<string, List<KeyValueVO>>("recurrMode", recurrMode)));
        }

        /// <summary>
        ///     <para>Method that works by reading the GET operation on the url /rest/alarm/ScheduleType.</para>
        ///     <para><b>getScheduleType</b></para>
        /// </summary>
        /// <example>
        /// /rest/alarm/ScheduleType
        /// <code>
        /// {"scheduleType":[{"id":"0","displayName":"alarmes.pasoModo.opcionesCombo.No recibo alarmas"},{"id":"1","displayName":"alarmes.pasoModo.opcionesCombo.Hasta que el caso pase de este paso"},{"id":"2","displayName":"alarmes.pasoModo.opcionesCombo.Durante todo el caso"}]}
        /// </code>
        /// </example>
        /// <response code="200">Return the descriptions for the list of ScheduleType.</response>
        /// <response code="400">Bad request .</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="403">Forbidden.</response>
        /// <response code="404">RecurrMode not found or current stage not found, check the given information.</response>
        /// <response code="500">Internal server error.</response>
        [HttpGet, Route("ScheduleType")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement)]
        public JsonContent getScheduleType()
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            var scheduleType = _businessFacade.GetScheduleType();
            return new JsonContent(ControllerUtil.Serializer.Serialize(
                new Tuple<string, List<KeyValueVO>>("scheduleType", scheduleType)));
        }


        /// <summary>
        ///     <para>Method that works by reading the GET operation on the url /rest/alarm/TaskAlarms, taking the task id from the query string.</para>
        ///     <para><b>getTaskAlarms</b></para>
        /// </summary>
        /// <example>
        /// /rest/alarm/TaskAlarms
        /// <code>
        /// {"alarms":[{"idAlarm":169,"idLapseMode":"0","displayNameLapseMode":"alarmes.pasoModo.opcionesCombo.Laborables","idRecurrMode":"1","displayNameRecurrMode":"alarmes.pasoModo.opcionesCombo.Recurrente","idScheduleType":"0","displayNameScheduleType":"alarmes.pasoModo.opcionesCombo.No recibo alarmas","alarmTime":10,"alarmRecurrTime":10,"active":false,"sendToCurrAssignee":0}]}
        /// </code>
        /// </example>
        /// <param name="idTask">Task id to retrieve the alarms.</param>
        /// <response code="200">Returns alarms's description.</response>
        /// <response code="400">Bad request.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="403">Forbidden.</response>
        /// <response code="404">Task not found, check the given information.</response>
        /// <response code="500">Internal server error.</response>
        [HttpGet, AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement), Route("TaskAlarms")]
        public JsonContent getTaskAlarms([FromUri]int idTask)
        {
            // idTask comes from the query string, for example /rest/alarm/TaskAlarms?idTask=5.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            List<Alarm> alarms = _businessFacade.GetTaskAlarms(idTask);
            return new JsonContent(SerializeAlarms(alarms));
        }

        /// <summary>
        /// Each alarm must have LapseMode, RecurrMode and ScheduleType set, because their Id and
        /// DisplayName are read without null checks.
        /// </summary>
        private static JSONObject SerializeAlarms(List<Alarm> alarms)
        {
            JSONObject response = new JSONObject();
            JSONArray resultArray = new JSONArray();

            foreach (Alarm alarm in alarms)
            {
                JSONObject jobj = new JSONObject();
                jobj.put("idAlarm", alarm.IdAlarm);
                jobj.put("idLapseMode", alarm.LapseMode.Id);
                jobj.put("displayNameLapseMode", alarm.LapseMode.DisplayName);
                jobj.put("idRecurrMode", alarm.RecurrMode.Id);
                jobj.put("displayNameRecurrMode", alarm.RecurrMode.DisplayName);
                jobj.put("idScheduleType", alarm.ScheduleType.Id);
                jobj.put("displayNameScheduleType", alarm.ScheduleType.DisplayName);
                jobj.put("alarmTime", alarm.AlarmTime);
                jobj.put("alarmRecurrTime", alarm.AlarmRecurrTime);
                jobj.put("active", alarm.SendAlarms);
                jobj.put("sendToCurrAssignee", alarm.SendToCurrAssignee);

                resultArray.put(jobj);
            }

            response.put("alarms", resultArray);

            return response;
        }

        /// <summary>
        ///     <para>Method that works by reading the POST operation on the url /rest/alarm/Task/{idTask:int}/ToggleAlarm when parameter is passed matching the number in brackets's defined route.</para>
        ///     <para><b>enableAlarm</b></para>
        /// </summary>
        /// <param name="idTask">Task id whose alarms are toggled.</param>
        [HttpPost, AuthorizedPages(Prirenor.Metadata.AuthorizationPages.AlarmsRoleAndRoleEntityManagement), Route("Task/{idTask:int}/ToggleAlarm")]
        public JsonContent enableAlarm(int idTask)
        {
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The facade toggles the alarms of the whole task, so the same POST switches them on
            // or off depending on their current state.
            bool response = _businessFacade.EnableDiableAlarms(idTask);
            return new JsonContent(ControllerUtil.Serializer.Serialize(
                new Tuple<string, bool>("response", response)));
        }
    }
}
