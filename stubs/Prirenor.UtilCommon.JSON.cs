// Stand-in for the missing product library Prirenor.UtilCommon.JSON: a small org.json-style
// JSON object/array API (put/get/length, ToString as compact JSON) kept over Newtonsoft's JObject/JArray.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prirenor.UtilCommon.JSON
{
    internal static class JsonTokens
    {
        public static JToken ToToken(object value)
        {
            switch (value)
            {
                case null: return JValue.CreateNull();
                case JSONObject o: return o.Token;
                case JSONArray a: return a.Token;
                case JToken t: return t;
                case string s: return new JValue(s);
                case Enum e: return new JValue(Convert.ToInt64(e));
                case IConvertible _: return new JValue(value);
                case Guid g: return new JValue(g.ToString());
                default: return JToken.FromObject(value);
            }
        }

        public static object FromToken(JToken token)
        {
            switch (token)
            {
                case null: return null;
                case JObject o: return new JSONObject(o);
                case JArray a: return new JSONArray(a);
                case JValue v: return v.Value;
                default: return token.ToString(Formatting.None);
            }
        }
    }

    public partial class JSONObject
    {
        internal JObject Token { get; }

        public JSONObject() { Token = new JObject(); }

        public JSONObject(string json) { Token = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json); }

        internal JSONObject(JObject token) { Token = token ?? new JObject(); }

        public JSONObject put(string key, object value)
        {
            Token[key] = JsonTokens.ToToken(value);
            return this;
        }

        public object get(string key)
        {
            JToken token;
            if (!Token.TryGetValue(key, out token))
            {
                throw new KeyNotFoundException("JSONObject[\"" + key + "\"] not found.");
            }
            return JsonTokens.FromToken(token);
        }

        public bool has(string key) => Token.ContainsKey(key);

        public JSONArray getJSONArray(string key)
        {
            var token = Token[key] as JArray;
            if (token == null) throw new InvalidCastException("JSONObject[\"" + key + "\"] is not a JSONArray.");
            return new JSONArray(token);
        }

        public JSONObject getJSONObject(string key)
        {
            var token = Token[key] as JObject;
            if (token == null) throw new InvalidCastException("JSONObject[\"" + key + "\"] is not a JSONObject.");
            return new JSONObject(token);
        }

        public string getString(string key) => Convert.ToString(get(key));

        public int length() => Token.Count;

        public IEnumerable<string> keys() => Token.Properties().Select(p => p.Name).ToList();

        public override string ToString() => Token.ToString(Formatting.None);
    }

    public partial class JSONArray
    {
        internal JArray Token { get; }

        public JSONArray() { Token = new JArray(); }

        public JSONArray(string json) { Token = string.IsNullOrWhiteSpace(json) ? new JArray() : JArray.Parse(json); }

        internal JSONArray(JArray token) { Token = token ?? new JArray(); }

        public JSONArray put(object value)
        {
            Token.Add(JsonTokens.ToToken(value));
            return this;
        }

        public object get(int index)
        {
            if (index < 0 || index >= Token.Count) throw new IndexOutOfRangeException("JSONArray[" + index + "] not found.");
            return JsonTokens.FromToken(Token[index]);
        }

        public JSONObject getJSONObject(int index) => (JSONObject)get(index);

        public int length() => Token.Count;

        public override string ToString() => Token.ToString(Formatting.None);
    }
}

namespace Prirenor.UtilCommon.JSON
{
    public partial class JSONArray
    {
        /// <summary>Appends a value (as put does).</summary>
        public void Add(object value)
        {
            put(value);
        }
    }
}

namespace Prirenor.UtilCommon.JSON
{
    public partial class JSONArray
    {
        /// <summary>The number of elements (same as length()).</summary>
        public int Length => Token.Count;
    }
}
