/*
 * Turns an OData filter string into a flat list of ParamVO entries, each holding an xpath, a value
 * and a comparison type, plus "(" and ")" markers. GetParameters parses the text with
 * FilterParser, and BrowseElements walks the tree depth-first. When the walk meets an any()
 * lambda, its joining logical operator is handed to Resolve_AndElements, which builds and appends
 * a ParamVO. Afterwards, parenthesis tokens among the root's children are inserted as marker
 * entries. Any shape the code does not accept ends in an ApplicationException from
 * ThrowInvalidExpression.
 */
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;
using Prirenor.oData.Core.Query.Actions.Parsers;
using Prirenor.oData.Core.Query.Actions.Parsers.Elements;
using PrireNor.Web.Interfaces.Forms.Model;

namespace PrivaTo.Rest.oData.Utils.Filters
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Transient)]
    public class FilterToParamVoList : IFilterToParamVoList
    {
        /// <summary>
        /// Created once per instance and reused by every GetParameters call on it.
        /// </summary>
        private FilterParser _parser;

        public FilterToParamVoList()
        {
            _parser = new FilterParser();
        }

        /// <summary>
        /// An instance of this class is got from a DependencyContainer 
        /// </summary>
        public List<ParamVO> GetParameters(string odataFilter, bool isQueryEngineFilter)
        {
            List<ParamVO> parameters = new List<ParamVO>();
            // Index at which the next parenthesis marker is inserted into the list already filled
            // by BrowseElements.
            int insertOperatorPosition = 0;

            Element<Filter> parsedFilters = _parser.Parse(odataFilter);
            ParamVO paramVO = BrowseElements(parameters, parsedFilters, isQueryEngineFilter);
            // Clears the operator on the ParamVO returned by the walk, since no condition follows
            // it to be joined.
            if (paramVO != null)
                paramVO.logicalOperator = null;

            try
            {
                // For example, if a child with 3 children is followed by a "(" token, the marker
                // is inserted at index 4.
                foreach (Element<Filter> filterElement in parsedFilters.Children)
                {
                    if (filterElement.Token == "(")
                        parameters.Insert(insertOperatorPosition, new ParamVO { value = "(", searchType = "(" });
                    if (filterElement.Token == ")")
                        parameters.Insert(insertOperatorPosition, new ParamVO { value = ")", searchType = ")" });

                    if (filterElement.Children != null)
                        insertOperatorPosition = filterElement.Children.Count + 1;
                }
            }
            catch (Exception)
            {
                // An index past the list's end makes Insert throw, and a null Children list throws
                // too; both are reported here as an invalid expression.
                ThrowInvalidExpression();
            }


            return parameters;
        }

        private ParamVO ResolveLambda(List<ParamVO> parameters, Element<Filter> parsedFilters, bool isQueryEngineFilter)
        {
            // The fifth child of the lambda node must be the logical operator that joins the
            // lambda body's conditions.
            var lambdaLogicalOperator = parsedFilters.Children[4];
            if (lambdaLogicalOperator.Type.ToLower() == "logicaloperator")
            {
                var token = lambdaLogicalOperator.Token.ToLower();
                // In query-engine mode, "and" is the only joining operator accepted.
                if (isQueryEngineFilter && token != "and")
                    ThrowInvalidExpression();
                return Resolve_AndElements(parameters, lambdaLogicalOperator, isQueryEngineFilter);
            }

            ThrowInvalidExpression();
            // Never reached, because ThrowInvalidExpression always throws; the return is there
            // only to satisfy the method's return type.
            return null;
        }

        private static void ThrowInvalidExpression()
        {
            throw new ApplicationException("Is not a valid expression to build json for query engine");
        }

        /// <summary>
        /// Returns the ParamVO produced by the last child that yields one, or null for a node
        /// without children. Each result is tagged with its parent's logical operator in lower
        /// case.
        /// </summary>
        private ParamVO BrowseElements(List<ParamVO> parameters, Element<Filter> parsedFilters, bool isQueryEngineFilter)
        {
            ParamVO paramVO = null;

            if (parsedFilters.HasChildren)
            {
                foreach (var childElement in parsedFilters.Children)
                {
                    // Lambda nodes are handed to ResolveLambda without being browsed, so any
                    // binary operator met here lies outside an any() and is rejected.
                    ValidateBinaryOperatorIsInsideLambda(childElement);

                    if (childElement.Type != null && childElement.Type.ToLower().Equals("lambdafunction"))
                    {
                        // An "any" lambda ends this level of the walk at once, so later siblings
                        // at this level are not visited.
                        if (childElement.Children[0].Token.ToLower() == "any") return ResolveLambda(parameters, childElement, isQueryEngineFilter);
                        ThrowInvalidExpression();
                    }
                    else
                    {
                        paramVO = BrowseElements(parameters, childElement, isQueryEngineFilter);
                        if (paramVO != null && parsedFilters.Type.ToLower() == "logicaloperator")
                            paramVO.logicalOperator = parsedFilters.Token.ToLower();
                    }
                }
            }

            return paramVO;
        }

        private static void ValidateBinaryOperatorIsInsideLambda(Element<Filter> childElement)
        {
            if (childElement.Type != null && childElement.Type.ToLower() == "binaryoperator")
            {
                ThrowInvalidExpression();
            }
        }

        private ParamVO Resolve_AndElements(List<ParamVO> parameters, Element<Filter> parsedFilters, bool isQueryEngineFilter)
        {
            ParamVO param = new ParamVO();
            var variableSide = parsedFilters.Children[0];

            // The xpath side is resolved with the flag set to true, so it must use "eq" and loses
            // its quotes in either mode.
            param.xpath = Resolve_BinaryOperatorElements(variableSide, "xpath", true);

            //"Eq", "Contains" etc
            var valueSide = parsedFilters.Children[1];

            var value = Resolve_BinaryOperatorElements(valueSide, "value", isQueryEngineFilter);
            param.value = Format(value, isQueryEngineFilter);
            // An empty value is rejected, for example a binary operator without children, or a
            // quoted empty string in query-engine mode.
            if (param.value.Equals(""))
                ThrowInvalidExpression();
            param.searchType = GetComparisonType(valueSide);

            parameters.Add(param);

            return param;
        }

        /// <summary>
        /// Recognises date-only and date-time text and rewrites it. Query-engine mode uses the
        /// slash form; otherwise the text is returned in single quotes. Any other text is returned
        /// unchanged.
        /// </summary>
        private object Format(string value, bool isQueryEngineFilter)
        {
            const string cultureFormat = "yyyy-MM-dd";
            const string cultureFormatWithTime = "yyyy-MM-ddTHH:mm:ss";
           
            System.DateTime date;
            // The text is parsed with the UI culture, but the output is built from the current
            // culture's short date and separator.
            var cultureInfoUI = System.Threading.Thread.CurrentThread.CurrentUICulture;

            if (System.DateTime.TryParseExact(value, cultureFormat, cultureInfoUI, System.Globalization.DateTimeStyles.None, out date))
            {
                return isQueryEngineFilter ? GetStringDateAsQueryEngineLikes(date) : "'" + value + "'";
            }

            if (System.DateTime.TryParseExact(value, cultureFormatWithTime, cultureInfoUI, System.Globalization.DateTimeStyles.None, out date))
            {
                if (!isQueryEngineFilter) return "'" + value + "'";

                string dateAsQueryEngineParam = GetStringDateAsQueryEngineLikes(date);
                // Appends two-digit time parts, so a time of 9 hours, 5 minutes and 0 seconds adds
                // " 09:05:00".
                dateAsQueryEngineParam += " " + date.Hour.ToString("D2") + ":" + date.Minute.ToString("D2") + ":" + date.Second.ToString("D2");

                return dateAsQueryEngineParam;
            }

            return value;
        }

        /// <summary>
        /// Pads each part of the culture's short date to two digits and rejoins the parts with "/".
        /// If the short date contains no date separator, this returns null.
        /// </summary>
        private string GetStringDateAsQueryEngineLikes(DateTime date)
        {
            // Starts as null; C# treats null as empty when concatenating, so the first += yields
            // just that part.
            string dateAsQueryEngineFormat = null;
            string shortDate = date.ToShortDateString();
            string separator = System.Globalization.DateTimeFormatInfo.CurrentInfo.DateSeparator;

            bool dateIsWellFormed = !string.IsNullOrEmpty(shortDate) && shortDate.Contains(separator);
            if (dateIsWellFormed)
            {
                string[] monthDayYear = shortDate.Split(new[] { separator }, StringSplitOptions.None);
                for (int i = 0; i < monthDayYear.Length; i++)
                {
                    var partOfDate = monthDayYear[i];
                    // Only single-character parts are padded: "7" becomes "07", while longer parts
                    // stay as they are.
                    dateAsQueryEngineFormat += (partOfDate.Length == 1) ? "0" + partOfDate : partOfDate;

                    bool isNotLastPartOfDate = (i != monthDayYear.Length - 1);
                    if (isNotLastPartOfDate)
                    {
                        dateAsQueryEngineFormat += "/";
                    }
                }
            }

            return dateAsQueryEngineFormat;
        }

        /// <summary>
        /// Convert "Contains" operator  to "Approx".
        /// All others are set on the fly
        /// </summary>
        private string GetComparisonType(Element<Filter> valueSide)
        {
            // Only "contains" and "eq" are mapped, to "Approx" and "Exact". Any other token is passed
            // through in lower case.
            var valueToken = valueSide.Token.ToLower();
            ComparisonType searchType = ComparisonType.Eq;

            switch (valueToken)
            {
                case "contains":
                    // Approx
                    searchType = ComparisonType.Approx;
                    break;

                case "eq":
                    // Exact
                    searchType = ComparisonType.Exact;
                    break;

                default:
                    return valueToken;
            }

            // Returns the enum member's name, "Approx" or "Exact".
            return searchType.ToString();
        }
       
        /// <summary>
        /// For a binary operator, the last child of the left operand must carry the token
        /// tokenToFind ("xpath" or "value"); the right operand's token is then returned. For a
        /// function node, the token is read from its third child's third child. A binary operator
        /// without children yields an empty string.
        /// </summary>
        private string Resolve_BinaryOperatorElements(Element<Filter> element, string tokenToFind, bool isQueryEngineFilter)
        {
            string elementType = element.Type.ToLower();

            if (elementType == "binaryoperator")
            {
                // In query-engine mode, "eq" is the only comparison allowed inside the lambda.
                if (isQueryEngineFilter && element.Token.ToLower() != "eq")
                    ThrowInvalidExpression();

                if (element.HasChildren)
                {
                    var variableSide = element.Children[0];

                    if (variableSide.HasChildren) /// Is not a constant element  (Constants doesn't have children).
                    {
                        if (variableSide.Children[variableSide.Children.Count - 1].Token.ToLower().Equals(tokenToFind))
                        {
                            return RemoveQuotes(element.Children[1].Token, isQueryEngineFilter);
                        }
                    }
                    ThrowInvalidExpression();
                }
            }
            else
            {
                if (elementType.Equals("function"))
                {
                    return RemoveQuotes(element.Children[2].Children[2].Token, isQueryEngineFilter);
                }
                ThrowInvalidExpression();
            }
            return string.Empty;
        }

        /// <summary>
        /// Strips at most one leading and one trailing quote, and only in query-engine mode;
        /// "'abc'" becomes "abc", and a lone "'" becomes an empty string.
        /// </summary>
        private string RemoveQuotes(string token, bool isQueryEngineFilter)
        {
            if (isQueryEngineFilter)
            {
                if (token.StartsWith("'"))
                    token = token.Remove(0, 1);

                if (token.EndsWith("'"))
                    token = token.Remove(token.Length - 1);
            }
            return token;
        }
    }
}
