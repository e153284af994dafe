// Stand-in for the missing product library PrireNor.Web.Services.Rest.UserHandler.Serializer: turns
// the user handler's value objects into the JSON the user controllers answer.
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Organization;
using PrireNor.Web.Services.Rest.Base.ValueObject;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using PrireNor.Web.Interfaces.User.Model;
using PrireNor.Defs.DTO;
using Prirenor.Injection.Attributes;
using Prirenor.UtilCommon.JSON;

namespace PrireNor.Web.Services.Rest.UserHandler.Serializer
{
    public partial interface IJsonUserHandlerSerializer
    {
        JSONObject Serialize(UserVO user, bool withGuid);
        JSONObject Serialize(string label, List<KeyValueVO> items);
        JSONObject Serialize(List<UserVO> users);
        JSONObject Serialize(PaginationUsersVO page, bool withGuid);
        JSONObject Serialize(RequestInformation requests);
        JSONObject Serialize(PaginationUsersLog log);
        JSONObject Serialize(PaginationAuthLog log);
        JSONObject Serialize(UserAuthenticationInfoVO info);
        JSONObject Serialize(EmailAuthenticationData data);
        JSONObject Serialize(List<DefaultWFClassUser> assignees);
        JSONObject Serialize(Dictionary<int, CPosition> positions);
        JSONObject Serialize(List<PictureVO> pictures, bool withGuid);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class JsonUserHandlerSerializer : IJsonUserHandlerSerializer
    {
        private static JSONObject Paging(JSONObject json, PaginationInfo pagInfo)
        {
            if (pagInfo != null)
            {
                json.put("page", pagInfo.ActualPage).put("totalPages", pagInfo.TotalPages).put("records", pagInfo.TotalRecords);
            }
            return json;
        }

        private static JSONObject User(UserVO user, bool withGuid)
        {
            var json = new JSONObject();
            if (withGuid)
            {
                json.put("id", user.UserGuid.ToString());
                json.put("idUser", user.UserGuid.ToString());
            }
            else
            {
                json.put("id", user.IdUser);
                json.put("idUser", user.IdUser);
                json.put("guid", user.UserGuid.ToString());
            }
            json.put("user", user.UserName);
            json.put("userName", user.UserName);
            json.put("fullName", user.UserFullName);
            json.put("name", user.UserFullName);
            json.put("domain", user.Domain);
            json.put("email", user.Email);
            json.put("language", user.Language);
            json.put("startPage", user.UserStartPage);
            json.put("notifyByEmail", user.NotifyByEmail);
            json.put("delegateEnabled", user.DelegateEnabled);
            json.put("delegateUser", user.IdDelegateUser);
            json.put("enabled", user.Enabled);
            json.put("enabledForAssignation", user.EnabledForAssignation);
            json.put("timeZone", user.TimeZone);
            var roles = new JSONArray();
            foreach (var role in user.Roles)
            {
                roles.put(role);
            }
            json.put("roles", roles);
            var org = new JSONArray();
            foreach (var item in user.Organization)
            {
                org.put(new JSONObject().put("id", withGuid && item.Guid.HasValue ? (object)item.Guid.ToString() : item.Id).put("displayName", item.DisplayName));
            }
            json.put("organization", org);
            return json;
        }

        private static JSONArray Users(IEnumerable<UserVO> users, bool withGuid)
        {
            var array = new JSONArray();
            foreach (var user in users)
            {
                array.put(User(user, withGuid));
            }
            return array;
        }

        public JSONObject Serialize(UserVO user, bool withGuid)
        {
            return User(user ?? new UserVO(), withGuid);
        }

        public JSONObject Serialize(string label, List<KeyValueVO> items)
        {
            var array = new JSONArray();
            foreach (var item in items)
            {
                array.put(new JSONObject().put("id", item.Id).put("guid", item.Guid?.ToString()).put("displayName", item.DisplayName));
            }
            return new JSONObject().put(label, array);
        }

        public JSONObject Serialize(List<UserVO> users)
        {
            return new JSONObject().put("users", Users(users, false));
        }

        public JSONObject Serialize(PaginationUsersVO page, bool withGuid)
        {
            return Paging(new JSONObject().put("users", Users(page.Users, withGuid)), page.PagInfo);
        }

        public JSONObject Serialize(RequestInformation requests)
        {
            var array = new JSONArray();
            foreach (var r in requests.Requests)
            {
                array.put(new JSONObject().put("idUser", r.IdUser).put("user", r.UserName).put("domain", r.Domain)
                    .put("userName", r.FullName).put("request", r.Request));
            }
            return Paging(new JSONObject().put("requests", array), requests.PagInfo);
        }

        public JSONObject Serialize(PaginationUsersLog log)
        {
            var array = new JSONArray();
            foreach (var l in log.Logs)
            {
                array.put(new JSONObject().put("idUser", l.IdUser).put("date", l.Date.ToString("s")).put("action", l.Action)
                    .put("detail", l.Detail).put("admin", l.Admin));
            }
            return Paging(new JSONObject().put("logs", array), log.PagInfo);
        }

        public JSONObject Serialize(PaginationAuthLog log)
        {
            var array = new JSONArray();
            foreach (var l in log.Logs)
            {
                array.put(new JSONObject().put("id", l.Id).put("idUser", l.IdUser).put("domain", l.Domain).put("userName", l.UserName)
                    .put("date", l.Date.ToString("s")).put("eventType", l.EventType.ToString()).put("eventSubType", l.EventSubType.ToString())
                    .put("detail", l.Detail));
            }
            return Paging(new JSONObject().put("logs", array), log.PagInfo);
        }

        public JSONObject Serialize(UserAuthenticationInfoVO info)
        {
            return new JSONObject().put("idUser", info.IdUser).put("userName", info.UserName).put("domain", info.Domain)
                .put("enabled", info.Enabled).put("expired", info.Expired).put("locked", info.Locked)
                .put("lastLogin", info.LastLogin?.ToString("s"));
        }

        public JSONObject Serialize(EmailAuthenticationData data)
        {
            return new JSONObject().put("subject", data.Subject).put("body", data.Body).put("emailTo", data.EmailTo);
        }

        public JSONObject Serialize(List<DefaultWFClassUser> assignees)
        {
            var array = new JSONArray();
            foreach (var a in assignees)
            {
                array.put(new JSONObject().put("idWfClass", a.IdWfClass).put("idUser", a.IdUser).put("guidUser", a.UserGuid.ToString()).put("userName", a.UserName));
            }
            return new JSONObject().put("processes", array);
        }

        public JSONObject Serialize(Dictionary<int, CPosition> positions)
        {
            var json = new JSONObject();
            foreach (var p in positions)
            {
                var users = new JSONArray();
                foreach (var id in p.Value.Users)
                {
                    users.put(id);
                }
                json.put(p.Key.ToString(), new JSONObject().put("id", p.Value.Id).put("guid", p.Value.Guid.ToString())
                    .put("name", p.Value.Name).put("displayName", p.Value.DisplayName).put("users", users));
            }
            return new JSONObject().put("positions", json);
        }

        public JSONObject Serialize(List<PictureVO> pictures, bool withGuid)
        {
            var array = new JSONArray();
            foreach (var p in pictures)
            {
                array.put(new JSONObject().put("id", withGuid ? (object)p.Guid.ToString() : p.Id).put("fullName", p.FullName)
                    .put("picture", p.Picture).put("width", p.Width).put("height", p.Height));
            }
            return new JSONObject().put("pictures", array);
        }
    }
}
