/*
 * Converts an OData-style filter string into the text of a SQL WHERE condition. Transform parses
 * the filter once and passes the tree to BuildWhere, which recurses through it and appends to a
 * single StringBuilder. BuildWhere rewrites "(" tokens kept by the parser as bracketed groups, and
 * uses GetSQLOperator, BuildStringContainsFunction, BuildDateFunctions and BuildComplexPath for
 * operators, LIKE patterns, date parts and multi-token field paths. Any exception during parsing
 * or building becomes the text "[]".
 */
using System.Linq;
using System.Text;

namespace PrivaTo.Rest.oData.Utils
{
    using Prirenor.Injection.Attributes;
    using Prirenor.oData.Core.Query.Actions.Parsers;
    using Prirenor.oData.Core.Query.Actions.Parsers.Elements;

    /// <inheritdoc/>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class FilterTransformerToSQL : IFilterTransformerToSQL
    {
        /// <summary>
        /// The _parser.
        /// </summary>
        private FilterParser _parser;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterTransformerToSQL"/> class.
        /// </summary>
        public FilterTransformerToSQL()
        {
            // One parser is created here and reused by every Transform call on this singleton
            // instance.
            this._parser = new FilterParser();
        }

        /// <inheritdoc/>
        public string Transform(string filters, bool filterNotInLambda = false)
        {
            try
            {
                // Null or empty input returns an empty string without parsing.
                if (string.IsNullOrEmpty(filters))
                {
                    return string.Empty;
                }

                var filtersList = _parser.Parse(filters);
                var filterSQL = new StringBuilder();
                this.BuildWhere(filterSQL, filtersList);

                return filterSQL.ToString();
            }
            catch
            {
                // Any failure returns "[]" instead of throwing, so callers receive that text
                // rather than partial SQL.
                return "[]";
            }
        }

        /// <summary>
        /// Builds the where.
        /// </summary>
        /// <param name="strWhere">The string where.</param>
        /// <param name="element">The element.</param>
        private void BuildWhere(StringBuilder strWhere, Element<Filter> element)
        {
            // lef indexes the left operand and posRight the right one. posRight starts at 1 for
            // the plain [left, right] layout of children.
            int lef = 0;
            bool parenthesis = false;
            int countClosingParenthesis = 0;
            int posRight = 1;
            bool parenthesisRight = false;
            int countClosingParenthesisRight = 0;

            // Leaf elements append nothing here, because their tokens are written by the parent.
            if (element.HasChildren)
            {
                if (string.Equals(element.Type, "BinaryOperator"))
                {
                    #region BinaryOperator
                    // Counting opening parenthesis ("(") in the left
                    while (element.Children[lef].Token == "(")
                    {
                        lef += 1;
                        // Each leading "(" shifts the left operand by one and the right operand by
                        // two. For example, with one "(" the left operand is read at index 1 and
                        // the right at index 3.
                        posRight += 2;
                        parenthesis = true;
                        countClosingParenthesis++;
                        strWhere.Append(" (");
                    }

                    // Bracketed, nested binary or function left operands are recursed into, and
                    // others are written directly.
                    if (parenthesis || (element.Children[lef].HasChildren && string.Equals(element.Children[lef].Type, "BinaryOperator")) ||
                        (element.Children[lef].HasChildren && string.Equals(element.Children[lef].Type, "Function")))
                    {
                        this.BuildWhere(strWhere, element.Children[lef]);
                    }
                    else
                    {
                        // A Variable with children is written as its joined path; otherwise the
                        // first child's token is written. Index 0 equals lef here because no
                        // parenthesis was counted.
                        strWhere.Append(element.Children[lef].HasChildren && string.Equals(element.Children[lef].Type, "Variable") ? BuildComplexPath(element.Children[lef]) : element.Children[0].Token);
                    }

                    if (parenthesis)
                    {
                        // One ")" is written per counted "(", so two give "))".
                        strWhere.Append(new string(')', countClosingParenthesis) + " ");
                    }
                    else
                    {
                        strWhere.Append(" ");
                    }

                    // An unknown operator adds an empty string, which leaves only the surrounding
                    // spaces.
                    strWhere.Append(this.GetSQLOperator(element.Token));

                    // Counting opening parenthesis ("(") in the right
                    while (element.Children[posRight].Token == "(")
                    {
                        // On the right, each "(" advances the operand index by one.
                        posRight += 1;
                        countClosingParenthesisRight++;
                        parenthesisRight = true;
                        strWhere.Append(" (");
                    }

                    strWhere.Append(" ");
                    // Unlike the left side, a function operand on the right is not recursed into.
                    if (parenthesisRight || (element.Children[posRight].HasChildren && string.Equals(element.Children[posRight].Type, "BinaryOperator")))
                    {
                        this.BuildWhere(strWhere, element.Children[posRight]);
                    }
                    else
                    {
                        strWhere.Append(element.Children[posRight].HasChildren && string.Equals(element.Children[0].Type, "Variable") ? BuildComplexPath(element.Children[posRight]) : element.Children[posRight].Token);
                    }

                    if (parenthesisRight)
                    {
                        strWhere.Append(new string(')', countClosingParenthesisRight) + " ");
                    }

                    #endregion
                }
                else if (element.Type != null && string.Equals(element.Type, "LogicalOperator"))
                {
                    #region LogicalOperator

                    // Counting opening parenthesis ("(") in the left
                    while (element.Children[lef].Token == "(")
                    {
                        lef += 1;
                        posRight += 2;
                        parenthesis = true;
                        countClosingParenthesis++;
                        strWhere.Append(" (");
                    }

                    // Both sides of a logical operator are always recursed into, whatever their
                    // type.
                    this.BuildWhere(strWhere, element.Children[lef]);

                    if (parenthesis)
                    {
                        strWhere.Append(new string(')', countClosingParenthesis) + " ");
                    }

                    // The logical token is copied verbatim between spaces, for example " and ".
                    strWhere.Append($" {element.Token} ");

                    // Counting opening parenthesis ("(") in the right
                    while (element.Children[posRight].Token == "(")
                    {
                        posRight += 1;
                        parenthesisRight = true;
                        countClosingParenthesisRight++;
                        strWhere.Append(" (");
                    }

                    strWhere.Append(" ");

                    this.BuildWhere(strWhere, element.Children[posRight]);

                    if (parenthesisRight)
                    {
                        strWhere.Append(new string(')', countClosingParenthesisRight) + " ");
                    }

                    #endregion
                }
                else if (element.Type != null && string.Equals(element.Type, "UnaryOperator"))
                {
                    #region UnaryOperator
                    // The unary token opens a call-like group; for example, not gives " not( ",
                    // then the operand at index 1, then ")".
                    strWhere.Append($" {element.Token}( ");
                    this.BuildWhere(strWhere, element.Children[1]);
                    strWhere.Append(")");
                    #endregion
                }
                else if (element.Type != null && string.Equals(element.Type, "Function"))
                {
                    #region Functions
                    if (string.Equals(element.Token, "Contains") || string.Equals(element.Token, "EndsWith") || string.Equals(element.Token, "StartsWith"))
                    {
                        // The Arguments child supplies both the field path and the literal.
                        // Function tokens not listed in either branch append nothing.
                        strWhere.Append(this.BuildStringContainsFunction(element.Token, element.Children.Find((e) => string.Equals(e.Type, "Arguments"))));
                    }
                    else if (string.Equals(element.Token, "Year") || string.Equals(element.Token, "Month") || string.Equals(element.Token, "Day") || string.Equals(element.Token, "Hour") || string.Equals(element.Token, "Minute") || string.Equals(element.Token, "Second") || string.Equals(element.Token, "Date"))
                    {
                        // Date functions read the first Variable child as their field.
                        strWhere.Append(this.BuildDateFunctions(element.Token, element.Children.Find((e) => string.Equals(e.Type, "Variable"))));
                    }

                    #endregion
                }
                else if (element.Type != null && string.Equals(element.Type, "Value"))
                {
                    #region Values
                    // Checking an opening parenthesis ("(") in the left
                    if (element.Children[lef].Token == "(")
                    {
                        // Value nodes accept at most one opening parenthesis, which is closed by a
                        // single ")".
                        lef += 1;
                        posRight += 2;
                        parenthesis = true;
                        strWhere.Append(" (");
                    }

                    this.BuildWhere(strWhere, element.Children[lef]);

                    if (parenthesis)
                    {
                        strWhere.Append(") ");
                    }

                    #endregion
                }
            }
        }

        /// <summary>
        /// Gets the sql operator.
        /// </summary>
        /// <param name="operatorToken">The operator.</param>
        /// <returns>Selects sql operator</returns>
        public string GetSQLOperator(string operatorToken)
        {
            var operatorSql = string.Empty;

            // Tokens are matched without regard to case, and any token not listed yields an empty
            // string.
            var symbol = operatorToken.ToLower();
            switch (symbol)
            {
                // Comparison operators
                case "eq":
                    operatorSql = "=";
                    break;
                case "ne":
                    operatorSql = "<>";
                    break;
                case "gt":
                    operatorSql = ">";
                    break;
                case "ge":
                    operatorSql = ">=";
                    break;
                case "lt":
                    operatorSql = "<";
                    break;
                case "le":
                    operatorSql = "<=";
                    break;

                // Arithmetic operators
                case "add":
                    operatorSql = "+";
                    break;
                case "sub":
                    operatorSql = "-";
                    break;
                case "mul":
                    operatorSql = "*";
                    break;
                case "div":
                    operatorSql = "/";
                    break;
                case "mod":
                    operatorSql = "%";
                    break;
            }

            return operatorSql;
        }

        /// <summary>
        /// Builds the string contains function.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns>Builds the contains function</returns>
        private string BuildStringContainsFunction(string token, Element<Filter> arguments)
        {
            // Contains gives '%v%', StartsWith gives 'v%' and EndsWith gives '%v'. Single quotes
            // are removed from the literal, so Contains on 'ab' becomes "<path> like '%ab%'".
            return string.Format("{0} like '{1}{2}{3}'", this.BuildComplexPath(arguments.Children[0]), token == "Contains" || token == "EndsWith" ? "%" : string.Empty, arguments.Children[2].Token.Replace("'", string.Empty), token == "Contains" || token == "StartsWith" ? "%" : string.Empty);
        }

        /// <summary>
        /// Builds the date functions.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="variable">The variable.</param>
        /// <returns>return the valid expression</returns>
        private string BuildDateFunctions(string token, Element<Filter> variable)
        {
            if (token == "Year" || token == "Month" || token == "Day" || token == "Hour" || token == "Minute" || token == "Second")
            {
                // The token is lower-cased into the date part name; for example, Year gives
                // "DATEPART(year, <path>)".
                return $"DATEPART({token.ToLower()}, {this.BuildComplexPath(variable)})";
            }
            else if (token == "Date")
            {
                // Date keeps only the date portion through CONVERT(date, ...).
                return $"CONVERT(date, {this.BuildComplexPath(variable)})";
            }

            // Any other token yields an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Builds the complex path.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>Builds the full path</returns>
        private string BuildComplexPath(Element<Filter> element)
        {
            var fullPath = new StringBuilder();
            // Only direct children are joined, with no separator, and deeper levels are not
            // descended.
            foreach (var child in element.Children)
            {
                fullPath.Append(child.Token);
            }

            return fullPath.ToString();
        }
    }
}
