// Stand-in for the missing product library Prirenor.oData.Controllers: the oData controller base. One public
// catch-all action under the controller's RoutePrefix matches the request path against the [oDataRoute]
// templates of the controller's (internal) methods, binds the values in parentheses to the method's
// parameters in order, the [oDataQueryOption] parameters from the query string, and writes an oData-style
// JSON answer ({"value": ...}, "@odata.count", extra properties).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prirenor.oData.Core.Routing;

namespace Prirenor.oData.Controllers
{
    public abstract partial class oDataController : ApiController
    {
        private sealed class RouteEntry
        {
            public MethodInfo Method;
            public string Template;
            public Regex Pattern;
            public int Literals;
            public int Values;
        }

        private static readonly Dictionary<Type, List<RouteEntry>> RouteTables = new Dictionary<Type, List<RouteEntry>>();

        /// <summary>The one Web API action of every oData controller: dispatches to the [oDataRoute] methods.</summary>
        [Route("{*odataPath}")]
        [AcceptVerbs("GET", "POST", "PUT", "PATCH", "DELETE")]
        public HttpResponseMessage oDataDispatch(string odataPath = null)
        {
            var path = (odataPath ?? string.Empty).Trim('/');
            var query = Request.GetQueryNameValuePairs().GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);
            var queryJson = new JObject();
            foreach (var pair in query)
            {
                queryJson[pair.Key] = pair.Value;
            }

            JObject body = null;
            if (Request.Content != null)
            {
                var text = Request.Content.ReadAsStringAsync().Result;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    try
                    {
                        var token = JToken.Parse(text);
                        body = token as JObject ?? new JObject { ["value"] = token };
                    }
                    catch (JsonException)
                    {
                        body = new JObject { ["value"] = text };
                    }
                }
            }

            try
            {
                if (string.Equals(path, "$metadata", StringComparison.OrdinalIgnoreCase) && MetadataDescriptor != null)
                {
                    var host = Request.RequestUri.GetLeftPart(UriPartial.Authority) + (Request.GetRequestContext()?.VirtualPathRoot ?? "/").TrimEnd('/') + "/";
                    var descriptor = MetadataDescriptor.Replace("{REST_HOST}", host).Replace("{TYPE_NAMESPACE}", "Prirenor.");
                    var metadata = Request.CreateResponse(HttpStatusCode.OK);
                    metadata.Content = new StringContent(descriptor, Encoding.UTF8, "application/json");
                    return metadata;
                }

                var match = FindRoute(GetType(), path, out var values);
                if (match == null)
                {
                    return Error(HttpStatusCode.NotFound, "No oData route matches '" + path + "'");
                }

                var parameters = match.Method.GetParameters();
                var args = new object[parameters.Length];
                var position = 0;
                foreach (var p in parameters)
                {
                    if (p.IsOut || p.GetCustomAttribute<oDataTotalCountAttribute>() != null
                        || p.GetCustomAttribute<oDataManageQueryOptionsAttribute>() != null
                        || p.GetCustomAttribute<oDataExtraPropertiesAttribute>() != null)
                    {
                        continue;
                    }

                    var option = p.GetCustomAttribute<oDataQueryOptionAttribute>();
                    if (option != null)
                    {
                        args[p.Position] = query.TryGetValue(option.Name, out var raw) && raw != null
                            ? Convert(raw, p.ParameterType)
                            : DefaultOf(p);
                        continue;
                    }

                    if (position < values.Count)
                    {
                        args[p.Position] = ConvertRouteValue(values[position++], p.ParameterType, query, body);
                        continue;
                    }

                    // Not in the template: the query string by name, then the body.
                    if (query.TryGetValue(p.Name, out var q))
                    {
                        args[p.Position] = Convert(q, p.ParameterType);
                    }
                    else if (body != null && body[p.Name] != null)
                    {
                        args[p.Position] = FromToken(body[p.Name], p.ParameterType);
                    }
                    else if (body != null && (p.ParameterType == typeof(JToken) || p.ParameterType == typeof(JObject)))
                    {
                        args[p.Position] = body;
                    }
                    else
                    {
                        args[p.Position] = DefaultOf(p);
                    }
                }

                object result;
                RegisterIsODataInOperationalCache?.Invoke();
                try
                {
                    result = match.Method.Invoke(this, args);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                finally
                {
                    UnregisterIsODataFromOperationalCache?.Invoke();
                }

                int? count = null;
                var frameworkDoesTheJob = false;
                Dictionary<string, object> extra = null;
                foreach (var p in parameters)
                {
                    if (p.GetCustomAttribute<oDataTotalCountAttribute>() != null && args[p.Position] is int c)
                    {
                        count = c;
                    }
                    else if (p.GetCustomAttribute<oDataManageQueryOptionsAttribute>() != null && args[p.Position] is bool b)
                    {
                        frameworkDoesTheJob = b;
                    }
                    else if (p.GetCustomAttribute<oDataExtraPropertiesAttribute>() != null)
                    {
                        extra = args[p.Position] as Dictionary<string, object>;
                    }
                }

                var data = result == null ? JValue.CreateNull() : result as JToken ?? JToken.FromObject(result);
                var answer = BuildAnswer(data, count, frameworkDoesTheJob, extra, query);
                CallBackResponse(Request.RequestUri.ToString(), queryJson, body, answer);
                var response = Request.CreateResponse(HttpStatusCode.OK);
                response.Content = new StringContent(answer.ToString(Formatting.None), Encoding.UTF8, "application/json");
                return response;
            }
            catch (HttpResponseException)
            {
                throw;
            }
            catch (HttpException ex)
            {
                CallBackError(ex.Message, ex.GetHttpCode().ToString(CultureInfo.InvariantCulture));
                return Error((HttpStatusCode)ex.GetHttpCode(), ex.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                CallBackError(ex.Message, "401");
                return Error(HttpStatusCode.Unauthorized, ex.Message);
            }
            catch (Exception ex)
            {
                CallBackError(ex.Message, "500");
                return Error(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>Raised before an oData action runs (controllers register their per-request caches).</summary>
        protected event Action RegisterIsODataInOperationalCache;

        /// <summary>Raised after an oData action ran, also when it failed.</summary>
        protected event Action UnregisterIsODataFromOperationalCache;

        /// <summary>The JSON description of the controller's entity sets, served at $metadata.</summary>
        protected virtual string MetadataDescriptor => null;

        /// <summary>Called with each answer (tracing).</summary>
        public virtual void CallBackResponse(string url, JObject querystring, JObject body, JToken data)
        {
        }

        /// <summary>Called with each error (tracing).</summary>
        public virtual void CallBackError(string message, string status)
        {
        }

        private HttpResponseMessage Error(HttpStatusCode status, string message)
        {
            var error = new JObject { ["error"] = new JObject { ["code"] = ((int)status).ToString(CultureInfo.InvariantCulture), ["message"] = message } };
            var response = Request.CreateResponse(status);
            response.Content = new StringContent(error.ToString(Formatting.None), Encoding.UTF8, "application/json");
            return response;
        }

        private static JToken BuildAnswer(JToken data, int? count, bool frameworkDoesTheJob, Dictionary<string, object> extra, Dictionary<string, string> query)
        {
            JObject answer;
            if (data is JArray array)
            {
                IEnumerable<JToken> rows = array;
                if (frameworkDoesTheJob)
                {
                    var total = array.Count;
                    if (query.TryGetValue("$skip", out var skip) && int.TryParse(skip, out var s) && s > 0)
                    {
                        rows = rows.Skip(s);
                    }

                    if (query.TryGetValue("$top", out var top) && int.TryParse(top, out var t) && t >= 0)
                    {
                        rows = rows.Take(t);
                    }

                    if (count == null || count < 0)
                    {
                        count = total;
                    }
                }

                var page = new JArray();
                foreach (var row in rows.ToList())
                {
                    page.Add(row);
                }

                answer = new JObject { ["value"] = page };
            }
            else if (data is JObject obj)
            {
                answer = obj;
            }
            else
            {
                answer = new JObject { ["value"] = data };
            }

            if (count.HasValue && count.Value >= 0)
            {
                answer["@odata.count"] = count.Value;
            }
            else if (count.HasValue && data is JArray a)
            {
                answer["@odata.count"] = a.Count;
            }

            if (extra != null)
            {
                foreach (var pair in extra)
                {
                    answer[pair.Key] = pair.Value == null ? JValue.CreateNull() : pair.Value as JToken ?? JToken.FromObject(pair.Value);
                }
            }

            return answer;
        }

        private static RouteEntry FindRoute(Type controller, string path, out List<string> values)
        {
            values = null;
            RouteEntry best = null;
            foreach (var entry in GetRoutes(controller))
            {
                var m = entry.Pattern.Match(path);
                if (!m.Success)
                {
                    continue;
                }

                if (best == null || entry.Literals > best.Literals || (entry.Literals == best.Literals && entry.Values < best.Values))
                {
                    best = entry;
                    values = Enumerable.Range(0, entry.Values).Select(i => Uri.UnescapeDataString(m.Groups["p" + i].Value)).ToList();
                }
            }

            return best;
        }

        private static List<RouteEntry> GetRoutes(Type controller)
        {
            lock (RouteTables)
            {
                if (RouteTables.TryGetValue(controller, out var list))
                {
                    return list;
                }

                list = new List<RouteEntry>();
                for (var type = controller; type != null && type != typeof(oDataController); type = type.BaseType)
                {
                    foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        foreach (var attribute in method.GetCustomAttributes<oDataRouteAttribute>())
                        {
                            list.Add(Compile(method, attribute.Template));
                        }
                    }
                }

                RouteTables[controller] = list;
                return list;
            }
        }

        private static RouteEntry Compile(MethodInfo method, string template)
        {
            var pattern = new StringBuilder("^");
            var literals = 0;
            var index = 0;
            var last = 0;
            template = template.Trim('/');
            foreach (Match m in Regex.Matches(template, @"\{[^}]+\}"))
            {
                var literal = template.Substring(last, m.Index - last);
                literals += literal.Length;
                pattern.Append(Regex.Escape(literal));
                // A value after '=' (name={parameters}) may hold JSON: it runs to the closing parenthesis.
                var wide = literal.EndsWith("=", StringComparison.Ordinal);
                pattern.Append("(?<p" + index++ + ">" + (wide ? ".*" : "[^/]*?") + ")");
                last = m.Index + m.Length;
            }

            var tail = template.Substring(last);
            literals += tail.Length;
            pattern.Append(Regex.Escape(tail)).Append("/?$");
            return new RouteEntry
            {
                Method = method,
                Template = template,
                Pattern = new Regex(pattern.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline),
                Literals = literals,
                Values = index
            };
        }

        private static object ConvertRouteValue(string raw, Type type, Dictionary<string, string> query, JObject body)
        {
            // parameters=@alias takes the alias from the query string; an empty value takes the body.
            if (raw.StartsWith("@", StringComparison.Ordinal) && query.TryGetValue(raw, out var aliased))
            {
                raw = aliased;
            }
            else if (raw.Length == 0 && body != null && (type == typeof(JToken) || type == typeof(JObject)))
            {
                return body["parameters"] ?? body;
            }

            return Convert(raw, type);
        }

        private static object Convert(string raw, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (typeof(JToken).IsAssignableFrom(target))
            {
                if (string.IsNullOrWhiteSpace(raw))
                {
                    return target == typeof(JObject) ? new JObject() : (JToken)JValue.CreateNull();
                }

                try
                {
                    var token = JToken.Parse(raw);
                    return target == typeof(JObject) ? token as JObject ?? new JObject { ["value"] = token } : token;
                }
                catch (JsonException)
                {
                    return new JValue(Unquote(raw));
                }
            }

            var text = Unquote(raw);
            if (string.IsNullOrEmpty(text) && type != typeof(string))
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }

            if (target == typeof(string))
            {
                return text;
            }

            if (target == typeof(Guid))
            {
                return Guid.Parse(text);
            }

            if (target.IsEnum)
            {
                return Enum.Parse(target, text, true);
            }

            if (target == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            if (target == typeof(bool))
            {
                return text == "1" || bool.Parse(text);
            }

            return System.Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }

        private static object FromToken(JToken token, Type type)
        {
            if (typeof(JToken).IsAssignableFrom(type))
            {
                return token;
            }

            return token.Type == JTokenType.String ? Convert((string)token, type) : token.ToObject(type);
        }

        private static string Unquote(string raw)
        {
            var text = raw.Trim();
            var quoted = Regex.Match(text, "^(?:guid|datetime|datetimeoffset)?'(.*)'$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return quoted.Success ? quoted.Groups[1].Value.Replace("''", "'") : text;
        }

        private static object DefaultOf(ParameterInfo p)
        {
            if (p.HasDefaultValue)
            {
                return p.DefaultValue;
            }

            return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
        }
    }
}
