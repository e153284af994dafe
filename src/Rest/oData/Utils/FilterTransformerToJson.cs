/*
 * Converts an OData-style filter string into a JSON array of search parameters. Transform hands
 * the string to a FilterParser, and BrowseElements then walks the parsed tree recursively. For
 * each "any" lambda it reads an "and" of two comparisons: the left one gives the xpath, and the
 * right one gives the value and whether the search is equality or contains. Date values are
 * rewritten in the current culture's short date with padded parts. Any unsupported shape throws
 * ApplicationException, which Transform catches and turns into "[]".
 */
using Prirenor.Injection.Attributes;
using Prirenor.oData.Core.Query.Actions.Parsers;
using Prirenor.oData.Core.Query.Actions.Parsers.Elements;
using PrireNor.Web.Interfaces.Forms.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace PrivaTo.Rest.oData.Utils
{
    /// <summary>
    /// One search parameter; the lowercase property names become the JSON keys value, xpath and
    /// searchType.
    /// </summary>
    internal class ParamVO
    {
        public object value { get; set; }
        public string xpath { get; set; }
        public string searchType { get; set; }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Scoped)]
    internal class FilterTransformerToJson : IFilterTransformerToJson
    {
        private FilterParser _parser;

        public FilterTransformerToJson()
        {
            _parser = new FilterParser();
        }

        /// <summary>
        /// A null or empty filter and any exception during parsing or resolving both return "[]",
        /// so callers cannot tell no filter from a rejected one.
        /// </summary>
        public string Transform(string filters)
        {
            try
            {
                if (String.IsNullOrEmpty(filters))
                    return "[]"; // If doesn't have any filters, doesn't apply advance filters
                else
                    return JsonConvert.SerializeObject(GetParameters(filters));
            }
            catch (Exception)
            {
                return "[]";
            }
        }

        private List<ParamVO> GetParameters(string filters)
        {
            var parameters = new List<ParamVO>();
            var parsedFilters = _parser.Parse(filters);
            BrowseElements(parameters, parsedFilters);
            return parameters;
        }

        private void ResolveLambda(List<ParamVO> parameters, Element<Filter> parsedFilters)
        {
            // Index 4 of the lambda element is expected to hold the predicate body, and its token
            // must be "and", so a lambda with a single comparison or an "or" is rejected.
            var actualChild = parsedFilters.Children[4];
            if (actualChild.Token.Equals("and"))
                Resolve_AndElements(parameters, actualChild);
            else
                ThrowInvalidExpression();
        }

        private static void ThrowInvalidExpression()
        {
            throw new ApplicationException("Is not a valid expression to build json for query engine");
        }

        private void BrowseElements(List<ParamVO> parameters, Element<Filter> parsedFilters)
        {
            if (parsedFilters.HasChildren)
                foreach (var child in parsedFilters.Children)
                {
                    // Lambda subtrees go to ResolveLambda and are never browsed here, so a binary
                    // operator is accepted only inside a lambda; one found at this level rejects
                    // the whole filter.
                    ValidateBinaryOperatorIsInsideLambda(child);
                    if (child.Type != null && child.Type.ToLower().Equals("lambdafunction"))
                    {
                        // Only "any" lambdas are supported; any other lambda function rejects the
                        // filter.
                        if (child.Children[0].Token.ToLower() == "any")
                            ResolveLambda(parameters, child);
                        else
                            ThrowInvalidExpression();
                    }
                    else
                        BrowseElements(parameters, child);
                }
        }

        private static void ValidateBinaryOperatorIsInsideLambda(Element<Filter> childElement)
        {
            if (childElement.Type != null && childElement.Type.ToLower() == "binaryoperator")
                ThrowInvalidExpression();
        }

        private void Resolve_AndElements(List<ParamVO> parameters, Element<Filter> parsedFilters)
        {
            var param = new ParamVO();
            var firstChild = parsedFilters.Children[0];
            // The left comparison must end in the token xpath and the right one in value; for
            // example, any(c:c/xpath eq 'Name' and c/value eq 'abc') gives xpath "Name", value
            // "abc" and searchType "Equal".
            var xpath = Resolve_EqElements(firstChild, "xpath");
            param.xpath = xpath;

            var secondChild = parsedFilters.Children[1];
            var value = Resolve_EqElements(secondChild, "value");
            param.value = Format(value);

            // An empty value, from '' or from an eq element without children, rejects the filter.
            if (param.value.Equals(""))
                ThrowInvalidExpression();

            param.searchType = GetComparisonType(secondChild);

            parameters.Add(param);
        }

        private Object Format(string value)
        {
            // Under en-US, '2021-03-05' becomes "03/05/2021" and '2021-03-05T09:07:02' becomes
            // "03/05/2021 09:07:02". The patterns are exact, so other strings, such as one with
            // fractional seconds or a zone suffix, pass through unchanged.
            DateTime dateFormat;
            // Date: If exist a lambda function with a predicate structure like any (c:c/XPATH eq 'DATE')
            if (DateTime.TryParseExact(value, "yyyy-MM-dd", Thread.CurrentThread.CurrentUICulture, DateTimeStyles.None, out dateFormat))
                return GetStringDateAsQueryEngineLikes(dateFormat);
            // Date-Time: If exist a lambda function with a predicate structure like any (c:c/XPATH eq 'DATE-TIME')
            else if (DateTime.TryParseExact(value, "yyyy-MM-ddTHH:mm:ss", Thread.CurrentThread.CurrentUICulture, DateTimeStyles.None, out dateFormat))
                return GetStringDateAsQueryEngineLikes(dateFormat) + String.Format(" {0}:{1}:{2}", dateFormat.Hour.ToString("D2"), dateFormat.Minute.ToString("D2"), dateFormat.Second.ToString("D2"));// Time
            else
                return value;
        }

        /// <summary>
        /// Pads single-digit parts of the culture's short date to two digits and joins them with
        /// '/', for example 5/3/2021 or 5.3.2021 becomes "05/03/2021".
        /// </summary>
        private string GetStringDateAsQueryEngineLikes(DateTime date)
        {
            string finalDate = null;
            string shortDate = date.ToShortDateString();
            string separator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
            if (!String.IsNullOrEmpty(shortDate) && shortDate.Contains(separator))
            {
                var parts = shortDate.Split(new[] { separator }, StringSplitOptions.None);
                // The parts are rejoined with '/' whatever the culture's own separator was, so
                // "5.3.2021" also becomes "05/03/2021".
                for (int i = 0; i < parts.Length; i++)
                {
                    var actual = parts[i];
                    if (actual.Length == 1)
                        finalDate += String.Format("0{0}", actual);
                    else
                        finalDate += actual;

                    if (i != parts.Length - 1)
                        finalDate += "/";
                }
            }
            return finalDate;
        }

        private string GetComparisonType(Element<Filter> valueSide)
        {
            var searchType = ComparisonType.Equal;
            // Any token other than contains counts as Equal, and the enum member's name is what
            // goes into the JSON.
            if (valueSide.Token.ToLower().Equals("contains")) searchType = ComparisonType.Contains;
            return searchType.ToString();
        }


        private string Resolve_EqElements(Element<Filter> element, string tokenToFind)
        {
            var elementToken = element.Token.ToLower();
            if (elementToken.Equals("eq"))
            {
                //eq
                if (element.HasChildren)
                {
                    var child = element.Children[0];
                    // For eq, the last token of the left child must match tokenToFind, and the
                    // result is the right child's token without its quotes.
                    if (child.HasChildren && child.Children[child.Children.Count - 1].Token.ToLower().Equals(tokenToFind))
                        return RemoveQuotes(element.Children[1].Token);
                    else
                        ThrowInvalidExpression();
                }
                return string.Empty;
            }
            else
            {
                //contains
                if (elementToken.Equals("contains"))
                    return RemoveQuotes(element.Children[2].Children[2].Token);
                else
                    ThrowInvalidExpression();
                return string.Empty;
            }
        }

        private string RemoveQuotes(string token)
        {
            // Removes at most one leading and one trailing quote, so "'abc'" becomes "abc" and a
            // lone "'" becomes an empty string.
            if (token.StartsWith("'")) token = token.Remove(0, 1);
            if (token.EndsWith("'")) token = token.Remove(token.Length - 1);
            return token;
        }
    }
}
