// Stand-in for the missing product library Prirenor.oData.Core.Query.Actions.Parsers.Elements: the nodes of
// a parsed oData $filter. An operator node holds its operands as Children (a parenthesized operand appears as
// "(", operand, ")"); a path holds its segments and "/" separators; leaves have no children (null).
using System.Collections.Generic;

namespace Prirenor.oData.Core.Query.Actions.Parsers.Elements
{
    public partial class Element<T>
    {
        public Element()
        {
        }

        public Element(string type, string token, List<Element<T>> children = null)
        {
            Type = type;
            Token = token;
            Children = children;
        }

        /// <summary>BinaryOperator, LogicalOperator, UnaryOperator, Function, Arguments, LambdaFunction,
        /// Variable, XPath, Value, or String/Number/Boolean/DateTime/Guid for constants; null for punctuation.</summary>
        public string Type { get; set; }

        public string Token { get; set; }

        public List<Element<T>> Children { get; set; }

        public bool HasChildren => Children != null && Children.Count > 0;

        public override string ToString()
        {
            if (!HasChildren)
            {
                return Token ?? string.Empty;
            }

            var parts = new List<string>();
            foreach (var child in Children)
            {
                parts.Add(child.ToString());
            }

            return (Type == "Function" || Type == "LambdaFunction" || Token == null ? string.Empty : Token + ":") + string.Join(" ", parts);
        }
    }

    /// <summary>A literal: Token is the text as written (strings keep their quotes), Value the typed value.</summary>
    public partial class ConstantElement<T> : Element<T>
    {
        public ConstantElement()
        {
        }

        public ConstantElement(string type, string token, object value)
            : base(type, token)
        {
            Value = value;
        }

        public object Value { get; set; }
    }
}
