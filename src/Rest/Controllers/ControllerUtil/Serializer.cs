/*
 * Builds the JSONObject and JSONArray wrappers that controllers pass to JsonContent, each putting
 * its payload under a label chosen by the caller. The two tuple overloads build their results by
 * hand, either an array of id/displayName pairs or a single boolean. The other methods turn
 * arbitrary objects into Json.NET text and parse that text back into the wrapper types.
 * Camel-casing of property names is opt-in for lists but on by default for single objects and
 * arrays.
 */
using Prirenor.UtilCommon.JSON;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Collections;
using System;

namespace PrivaTo.Rest.Controllers.ControllerUtil
{
    class Serializer
    {
        public static JSONObject Serialize(Tuple<string, List<KeyValueVO>> result)
        {
            JSONObject response = new JSONObject();
            JSONArray resultArray = new JSONArray();

            // Item2 is enumerated directly, so it must not be null; an empty list yields the label
            // mapped to an empty array.
            foreach (KeyValueVO item in result.Item2)
            {
                JSONObject jobj = new JSONObject();
                // A set Guid wins over the numeric Id, and both become strings: a KeyValueVO with
                // no Guid and Id 3 gives {"id":"3"}.
                jobj.put("id", item.Guid.HasValue ? item.Guid.ToString() : item.Id.ToString());
                jobj.put("displayName", item.DisplayName);

                resultArray.put(jobj);
            }
            response.put(result.Item1, resultArray);

            return response;
        }

        public static JSONObject Serialize(Tuple<string, bool> result)
        {
            JSONObject response = new JSONObject();
            response.put(result.Item1, result.Item2);

            return response;
        }

        public static JSONObject Serialize(string label, IEnumerable list, bool camelCaseOnProperties = false)
        {
            JSONObject response = new JSONObject();
            JSONArray resultArray = new JSONArray();
            foreach (var item in list)
            {
                JSONObject jobj;
                // Strings are wrapped as {"name": value} rather than serialized, since a string's
                // JSON text is not an object.
                if (item is string)
                {
                    jobj = new JSONObject();
                    jobj.put("name", item);
                }
                else
                {
                    JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
                    jsonSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

                    // Every other item is written as compact JSON text and parsed back into a
                    // JSONObject; the camel-case resolver is applied only when requested.
                    jobj = new JSONObject(camelCaseOnProperties ? JsonConvert.SerializeObject(item, Formatting.None, jsonSettings) : JsonConvert.SerializeObject(item, Formatting.None));
                }

                resultArray.put(jobj);
            }

            response.put(label, resultArray);

            return response;
        }

        public static JSONObject SerializeValue(string label, object value)
        {
            JSONObject response = new JSONObject();
            response.put(label, value);

            return response;
        }

        public static JSONObject SerializeObject(object value, bool camelCaseOnProperties = true)
        {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            // Defaults to camel case, the opposite of the list overload's default.
            return new JSONObject(camelCaseOnProperties ? JsonConvert.SerializeObject(value, jsonSettings) : JsonConvert.SerializeObject(value));
        }

        public static JSONArray SerializeArray(object value, bool camelCaseOnProperties = true)
        {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            return new JSONArray(camelCaseOnProperties ? JsonConvert.SerializeObject(value, jsonSettings) : JsonConvert.SerializeObject(value));
        }
    }
}
