using System;
using System.Collections.Generic;
using System.Net;
using Prirenor.Injection.Attributes;
using Prirenor.UtilCommon.JSON;
using PrireNor.Web.Services.Rest.UserDelegateHandler.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Prirenor.Interfaces.UserDelegate;

namespace PrivaTo.Rest.Controllers.UserDelegate
{
    /// <summary>
    /// User delegates serializer
    /// </summary>
    [DefaultInterfaceImplementation]
    public class UserDelegatesSerializer : IUserDelegateSerializer
    {
        #region IUserDelegateSerializer implementation

        /// <summary>
        /// Serialize the request
        /// </summary>
        /// <param name="listValidation">ValidationResults messages to serialize</param>
        /// <returns>JsonContent serialize with the messages</returns>
        public JsonContent Serialize(List<ErrorMessageVO> listValidation)
        {
            JSONObject jsonResult = new JSONObject();

            // An empty list means success: the body is {"assignated": true} with the default
            // status. A null list throws here.
            if (listValidation.Count == 0)
            {
                jsonResult.put("assignated", true);
                return new JsonContent(jsonResult);
            }
            else
            {
                JSONArray messages = SerializeArrayMessages(listValidation);
                jsonResult.put("messages", messages);

                // Any validation message turns the response into 400 Bad Request.
                JsonContent byResponse = new JsonContent(jsonResult) { StatusCode = HttpStatusCode.BadRequest };

                return byResponse;
            }
        }


        /// <summary>
        /// Serialize array of list validation messages
        /// </summary>
        /// <param name="listValidation">ValidationResults list</param>
        /// <returns>JsonContent serialize with the messages</returns>
        private JSONArray SerializeArrayMessages(List<ErrorMessageVO> listValidation)
        {
            JSONArray messages = new JSONArray();
            // count keys each entry, so messages looks like [{"0":{...}},{"1":{...}}]: each array
            // element is an object keyed by its index as a string.
            int count = 0;

            foreach (var message in listValidation)
            {
                JSONObject jsonMessage = new JSONObject();
                JSONObject jsonMessageKey = new JSONObject();
                // The error value is a key built from message.Exception; an Exception of X gives
                // "workportal-widget-userdelegation-error-X".
                jsonMessageKey.put("error", string.Format("workportal-widget-userdelegation-error-{0}", message.Exception));
                // string.Format renders a null Data as an empty string instead of failing.
                jsonMessageKey.put("message", string.Format("{0}", message.Data));

                jsonMessage.put(string.Format("{0}", count), jsonMessageKey);
                messages.put(jsonMessage);

                count++;
            }

            return messages;
        }

        /// <summary>
        /// Serialize response users with details (PageInfo)
        /// </summary>
        /// <param name="response">List of users</param>
        /// <returns>JsonContent</returns>
        public JsonContent Serialize(UserDelegatesPageInfo response)
        {
            JSONObject jsonResult = new JSONObject();

            JSONArray userJson = SerializeArrayUsers(response.Data, false);

            // page echoes the page number held in PagInfo.
            jsonResult.put("page", response.PagInfo.CurrentPage);
            jsonResult.put("records", response.PagInfo.TotalPages);
            jsonResult.put("delegations", userJson);

            return new JsonContent(jsonResult);
        }

        /// <summary>
        /// Serialize array of users
        /// </summary>
        /// <param name="usersDelegate">List of Users</param>
        /// <param name="includeRemovableProperty">Include "Removeable" Property</param>
        /// <returns>Array of users</returns>
        private JSONArray SerializeArrayUsers(List<UserDelegateInfo> usersDelegate, bool includeRemovableProperty)
        {
            JSONArray delegationsJson = new JSONArray();

            // Users
            foreach (UserDelegateInfo user in usersDelegate)
            {
                JSONObject userJson = new JSONObject();

                userJson.put("idDelegation", user.IdBaDelegate);
                userJson.put("idUser", user.IdUser);
                userJson.put("idDelegate", user.IdDelegate);
                userJson.put("idProcess", user.IdProcess);
                userJson.put("userName", user.UserFullName);
                userJson.put("delegatedName", user.UserDelegateFullName);
                userJson.put("processName", user.ProcessName);
                // In a custom format "/" stands for the culture's date separator, so the output
                // depends on the server culture and is not always slash-separated.
                userJson.put("startDate", user.StartDate.ToString("MM/dd/yyyy") ?? "");
                userJson.put("endDate", user.EndDate.ToString("MM/dd/yyyy") ?? "");
                userJson.put("enableSubDelegate", user.EnableSubDelegate);
                userJson.put("editable", IsEditable(user));

                delegationsJson.put(userJson);
            }

            return delegationsJson;
        }

        /// <summary>
        /// Whether the delegation has not ended yet
        /// </summary>
        /// <param name="user">The user we are validating</param>
        /// <returns>If the end date of the userdelegation is now or later</returns>
        private bool IsEditable(UserDelegateInfo user)
        {
            // The comparison is against local DateTime.Now, time of day included, so a delegation
            // ending at 00:00 today is already not editable for the rest of today.
            if (user.EndDate >= DateTime.Now)
            {
                return true;
            }
            return false;
        }

        #endregion

    }
}
