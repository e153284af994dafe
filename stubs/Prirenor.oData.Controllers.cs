// Stand-in for the missing product library Prirenor.oData.Controllers: the oData controller base. One public
// catch-all action under the controller's RoutePrefix matches the request path against the [oDataRoute]
// templates of the controller's (internal) methods, binds the values in parentheses to the method's
// parameters in order, the [oDataQueryOption] parameters from the query string, and writes an oData-style
// JSON answer ({"value": ...}, "@odata.count", extra properties). When the action leaves the query options to
// it ([oDataManageQueryOptions] true), it applies $filter, $orderby, $skip and $top to the rows; a name that
// is not a property of a row is looked up among the row's Properties/parameters entries ({id or xpath, value}).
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
                    if (query.TryGetValue("$filter", out var filter) && !string.IsNullOrWhiteSpace(filter))
                    {
                        var condition = QueryOptions.ParseFilter(filter);
                        rows = rows.Where(row => QueryOptions.Holds(condition, row)).ToList();
                    }

                    var total = rows.Count();
                    if (query.TryGetValue("$orderby", out var orderby) && !string.IsNullOrWhiteSpace(orderby))
                    {
                        rows = QueryOptions.Order(rows, orderby);
                    }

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

namespace Prirenor.oData.Controllers
{
    using Prirenor.oData.Core.Query.Actions.Parsers;
    using Prirenor.oData.Core.Query.Actions.Parsers.Elements;

    /// <summary>
    /// The framework's own $filter and $orderby over the rows of an answer: comparisons (eq ne gt ge lt le),
    /// and/or/not, arithmetic (add sub mul div mod), the string functions (contains, startswith, endswith,
    /// tolower, toupper, trim, length, indexof, substring, concat) and any/all over a list. An entity row's
    /// entries are its "Properties" (or "parameters"), each named by its "id" (or "xpath"). A $filter or
    /// $orderby it can't read is a 400.
    /// </summary>
    internal static class QueryOptions
    {
        private static readonly IComparer<object> NullsFirst = Comparer<object>.Create((a, b) => a == null ? (b == null ? 0 : -1) : b == null ? 1 : Compare(a, b));

        public static Element<Filter> ParseFilter(string filter)
        {
            try
            {
                return new FilterParser().Parse(filter);
            }
            catch (FormatException ex)
            {
                throw new HttpException(400, "The $filter is not valid: " + ex.Message);
            }
        }

        public static bool Holds(Element<Filter> condition, JToken row)
        {
            var result = Evaluate(condition, row, new Dictionary<string, JToken>());
            if (result != null && !(result is bool))
            {
                throw new HttpException(400, "The $filter is not a condition");
            }

            return result is bool holds && holds;
        }

        public static IEnumerable<JToken> Order(IEnumerable<JToken> rows, string orderby)
        {
            IOrderedEnumerable<JToken> ordered = null;
            foreach (var term in orderby.Split(','))
            {
                var parts = term.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts.Length > 2 || (parts.Length == 2 && !Regex.IsMatch(parts[1], "^(asc|desc)$", RegexOptions.IgnoreCase)))
                {
                    throw new HttpException(400, "The $orderby is not valid: '" + term.Trim() + "'");
                }

                var path = parts[0].Split('/');
                var descending = parts.Length == 2 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                Func<JToken, object> key = row => Scalar(Lookup(row, path, new Dictionary<string, JToken>()));
                ordered = ordered == null
                    ? (descending ? rows.OrderByDescending(key, NullsFirst) : rows.OrderBy(key, NullsFirst))
                    : (descending ? ordered.ThenByDescending(key, NullsFirst) : ordered.ThenBy(key, NullsFirst));
            }

            return ordered ?? rows;
        }

        private static List<Element<Filter>> Operands(Element<Filter> e) => (e.Children ?? new List<Element<Filter>>()).Where(c => c.Type != null).ToList();

        private static object Evaluate(Element<Filter> e, JToken row, Dictionary<string, JToken> scope)
        {
            if (e is ConstantElement<Filter> constant)
            {
                return constant.Type == "DateTime" ? ToDate(constant.Value) : constant.Value is Guid guid ? guid.ToString() : constant.Value;
            }

            var operands = Operands(e);
            switch (e.Type)
            {
                case "LogicalOperator":
                    return e.Token == "and" ? operands.All(o => Evaluate(o, row, scope) is bool b && b) : operands.Any(o => Evaluate(o, row, scope) is bool b && b);
                case "UnaryOperator":
                    return !(Evaluate(operands.Single(), row, scope) is bool holds && holds);
                case "BinaryOperator":
                    return Binary(e.Token, Evaluate(operands[0], row, scope), Evaluate(operands[1], row, scope));
                case "Function":
                    var arguments = operands.Count == 1 && operands[0].Type == "Arguments" ? Operands(operands[0]) : operands;
                    return Function(e.Token.ToLowerInvariant(), arguments.Select(a => Evaluate(a, row, scope)).ToList());
                case "Value":
                    return Evaluate(operands.Single(), row, scope);
                case "Variable":
                    if (e.Token == "null")
                    {
                        return null;
                    }

                    return Scalar(Lookup(row, e.HasChildren ? operands.Select(o => o.Token).ToArray() : new[] { e.Token }, scope));
                case "XPath":
                    // A path that ends in an any/all lambda: the lambda's body holds for some/every item of the list.
                    var lambda = operands.Last();
                    var items = Lookup(row, operands.Take(operands.Count - 1).Select(o => o.Token).ToArray(), scope) as JArray;
                    if (lambda.Type != "LambdaFunction" || operands.Take(operands.Count - 1).Any(o => o.Type != "Variable"))
                    {
                        goto default;
                    }

                    var parts = Operands(lambda);
                    Func<JToken, bool> body = item => parts.Count < 2 || Evaluate(parts[1], row, new Dictionary<string, JToken>(scope) { [parts[0].Token] = item }) is bool b && b;
                    return lambda.Token == "all" ? (items ?? new JArray()).All(body) : (items ?? new JArray()).Any(body);
                default:
                    throw new HttpException(400, "The $filter uses what the framework doesn't apply: " + e);
            }
        }

        private static object Binary(string op, object left, object right)
        {
            switch (op)
            {
                case "eq":
                    return left == null || right == null ? left == right : Compare(left, right) == 0;
                case "ne":
                    return left == null || right == null ? left != right : Compare(left, right) != 0;
                case "gt":
                    return left != null && right != null && Compare(left, right) > 0;
                case "ge":
                    return left != null && right != null && Compare(left, right) >= 0;
                case "lt":
                    return left != null && right != null && Compare(left, right) < 0;
                case "le":
                    return left != null && right != null && Compare(left, right) <= 0;
            }

            if (left == null || right == null)
            {
                return null;
            }

            if (!TryNumber(left, out var x) || !TryNumber(right, out var y))
            {
                throw new HttpException(400, "The $filter's '" + op + "' takes numbers");
            }

            switch (op)
            {
                case "add": return x + y;
                case "sub": return x - y;
                case "mul": return x * y;
                case "div": return x / y;
                case "mod": return x % y;
                default: throw new HttpException(400, "The $filter's '" + op + "' is not applied by the framework");
            }
        }

        private static object Function(string name, List<object> args)
        {
            if (args.Any(a => a == null))
            {
                return name == "contains" || name == "startswith" || name == "endswith" ? (object)false : null;
            }

            var text = args.Select(Text).ToList();
            switch (name)
            {
                case "contains" when args.Count == 2: return text[0].Contains(text[1]);
                case "startswith" when args.Count == 2: return text[0].StartsWith(text[1], StringComparison.Ordinal);
                case "endswith" when args.Count == 2: return text[0].EndsWith(text[1], StringComparison.Ordinal);
                case "tolower" when args.Count == 1: return text[0].ToLowerInvariant();
                case "toupper" when args.Count == 1: return text[0].ToUpperInvariant();
                case "trim" when args.Count == 1: return text[0].Trim();
                case "length" when args.Count == 1: return text[0].Length;
                case "indexof" when args.Count == 2: return text[0].IndexOf(text[1], StringComparison.Ordinal);
                case "concat" when args.Count == 2: return text[0] + text[1];
                case "substring" when args.Count == 2 || args.Count == 3:
                    var start = Math.Min(Math.Max(System.Convert.ToInt32(args[1], CultureInfo.InvariantCulture), 0), text[0].Length);
                    var rest = text[0].Substring(start);
                    return args.Count == 2 ? rest : rest.Substring(0, Math.Min(Math.Max(System.Convert.ToInt32(args[2], CultureInfo.InvariantCulture), 0), rest.Length));
                default:
                    throw new HttpException(400, "The $filter's function '" + name + "' with " + args.Count + " arguments is not applied by the framework");
            }
        }

        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Properties"] = "parameters", ["parameters"] = "Properties", ["id"] = "xpath", ["xpath"] = "id"
        };

        /// <summary>The value at a path (from a lambda's variable, else from the row): a property by name (or its alias),
        /// else the value of the entity row's entry with that name.</summary>
        private static JToken Lookup(JToken row, IList<string> path, Dictionary<string, JToken> scope)
        {
            var bound = path.Count > 0 && scope.ContainsKey(path[0]);
            var current = bound ? scope[path[0]] : row;
            foreach (var name in path.Skip(bound ? 1 : 0))
            {
                if (!(current is JObject o))
                {
                    return null;
                }

                var member = Property(o, name) ?? (Aliases.TryGetValue(name, out var alias) ? Property(o, alias) : null);
                var entries = (Property(o, "Properties") ?? Property(o, "parameters"))?.Value as JArray;
                current = member != null
                    ? member.Value
                    : entries?.OfType<JObject>().FirstOrDefault(p => string.Equals((string)(p["id"] ?? p["xpath"]), name, StringComparison.OrdinalIgnoreCase))?["value"];
            }

            return current;
        }

        private static JProperty Property(JObject o, string name) =>
            o.Property(name) ?? o.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        private static object Scalar(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return null;
            }

            return token is JValue value ? value.Value : token.ToString(Formatting.None);
        }

        private static int Compare(object a, object b)
        {
            if ((IsNumber(a) || IsNumber(b)) && TryNumber(a, out var x) && TryNumber(b, out var y))
            {
                return x.CompareTo(y);
            }

            if ((a is bool || b is bool) && bool.TryParse(Text(a), out var p) && bool.TryParse(Text(b), out var q))
            {
                return p.CompareTo(q);
            }

            if ((a is DateTime || a is DateTimeOffset || b is DateTime || b is DateTimeOffset) && ToDate(a) is DateTimeOffset d && ToDate(b) is DateTimeOffset e)
            {
                return d.CompareTo(e);
            }

            return string.CompareOrdinal(Text(a), Text(b));
        }

        private static bool IsNumber(object o) => o is int || o is long || o is decimal || o is double || o is float || o is short || o is byte;

        private static bool TryNumber(object o, out decimal number)
        {
            try
            {
                number = o is string s ? decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) : System.Convert.ToDecimal(o, CultureInfo.InvariantCulture);
                return !(o is bool);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                number = 0;
                return false;
            }
        }

        private static object ToDate(object o)
        {
            switch (o)
            {
                case DateTimeOffset offset:
                    return offset;
                case DateTime date:
                    return date.Kind == DateTimeKind.Unspecified ? new DateTimeOffset(date, TimeSpan.Zero) : new DateTimeOffset(date);
                default:
                    return DateTimeOffset.TryParse(Text(o), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed) ? (object)parsed : null;
            }
        }

        private static string Text(object o) => o is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : System.Convert.ToString(o, CultureInfo.InvariantCulture);
    }
}
