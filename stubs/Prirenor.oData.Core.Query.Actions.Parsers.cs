// Stand-in for the missing product library Prirenor.oData.Core.Query.Actions.Parsers: a parser of oData
// $filter expressions (or/and/not, eq ne gt ge lt le has, add sub mul div mod, functions, paths, any/all
// lambdas, literals) into an Element<Filter> tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Prirenor.oData.Core.Query.Actions.Parsers.Elements;

namespace Prirenor.oData.Core.Query.Actions.Parsers
{
    /// <summary>Marker of the $filter grammar for Element&lt;Filter&gt;.</summary>
    public partial class Filter
    {
    }

    public partial class FilterParser
    {
        private static readonly string[] Comparison = { "eq", "ne", "gt", "ge", "lt", "le", "has" };
        private static readonly string[] Additive = { "add", "sub" };
        private static readonly string[] Multiplicative = { "mul", "div", "mod" };
        private static readonly Dictionary<string, string> Functions = new[]
        {
            "Contains", "EndsWith", "StartsWith", "Length", "IndexOf", "Substring", "ToLower", "ToUpper", "Trim", "Concat",
            "Year", "Month", "Day", "Hour", "Minute", "Second", "FractionalSeconds", "Date", "Time", "Now", "MaxDateTime",
            "MinDateTime", "Round", "Floor", "Ceiling", "Cast", "IsOf", "SubstringOf", "Replace", "TotalOffsetMinutes"
        }.ToDictionary(n => n.ToLowerInvariant(), n => n);

        private List<string> _tokens;
        private int _pos;

        /// <summary>Parses a $filter text. Throws FormatException on a malformed expression.</summary>
        public Element<Filter> Parse(string filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            _tokens = Tokenize(filter);
            _pos = 0;
            if (_tokens.Count == 0)
            {
                throw new FormatException("Empty filter");
            }

            var root = ParseOr();
            if (_pos != _tokens.Count)
            {
                throw new FormatException("Unexpected '" + _tokens[_pos] + "' in filter");
            }

            return root;
        }

        private string Peek => _pos < _tokens.Count ? _tokens[_pos] : null;

        private bool PeekIs(params string[] words)
        {
            var t = Peek;
            return t != null && words.Any(w => string.Equals(w, t, StringComparison.OrdinalIgnoreCase));
        }

        private string Next()
        {
            if (_pos >= _tokens.Count)
            {
                throw new FormatException("Unexpected end of filter");
            }

            return _tokens[_pos++];
        }

        private void Expect(string token)
        {
            var t = Next();
            if (t != token)
            {
                throw new FormatException("Expected '" + token + "' but found '" + t + "'");
            }
        }

        private Element<Filter> ParseOr()
        {
            var left = ParseAnd();
            while (PeekIs("or"))
            {
                Next();
                left = Operator("LogicalOperator", "or", left, ParseAnd());
            }

            return left;
        }

        private Element<Filter> ParseAnd()
        {
            var left = ParseUnary();
            while (PeekIs("and"))
            {
                Next();
                left = Operator("LogicalOperator", "and", left, ParseUnary());
            }

            return left;
        }

        private Element<Filter> ParseUnary()
        {
            if (PeekIs("not"))
            {
                Next();
                var operand = ParseUnary();
                var children = new List<Element<Filter>>();
                if (IsGroup(operand))
                {
                    children.AddRange(operand.Children);
                }
                else
                {
                    children.Add(new Element<Filter>(null, "not"));
                    children.Add(operand);
                }

                return new Element<Filter>("UnaryOperator", "not", children);
            }

            return ParseComparison();
        }

        private Element<Filter> ParseComparison()
        {
            var left = ParseAdditive();
            if (PeekIs(Comparison))
            {
                var op = Next().ToLowerInvariant();
                left = Operator("BinaryOperator", op, left, ParseAdditive());
            }

            return left;
        }

        private Element<Filter> ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (PeekIs(Additive))
            {
                var op = Next().ToLowerInvariant();
                left = Operator("BinaryOperator", op, left, ParseMultiplicative());
            }

            return left;
        }

        private Element<Filter> ParseMultiplicative()
        {
            var left = ParsePrimary();
            while (PeekIs(Multiplicative))
            {
                var op = Next().ToLowerInvariant();
                left = Operator("BinaryOperator", op, left, ParsePrimary());
            }

            return left;
        }

        private Element<Filter> ParsePrimary()
        {
            var t = Next();
            if (t == "(")
            {
                var inner = ParseOr();
                Expect(")");
                return new Element<Filter>("Value", null, new List<Element<Filter>> { Punct("("), inner, Punct(")") });
            }

            if (t == "-" && Peek != null && char.IsDigit(Peek[0]))
            {
                t = "-" + Next();
            }

            var constant = Constant(t);
            if (constant != null)
            {
                return constant;
            }

            if (!IsIdentifier(t))
            {
                throw new FormatException("Unexpected '" + t + "' in filter");
            }

            if (Peek == "(" && Functions.TryGetValue(t.ToLowerInvariant(), out var name))
            {
                return ParseFunction(name);
            }

            // A path: segments separated by "/", a segment may be an any/all lambda.
            var segments = new List<Element<Filter>> { Segment(t) };
            while (Peek == "/")
            {
                segments.Add(Punct(Next()));
                segments.Add(Segment(Next()));
            }

            if (segments.Count == 1)
            {
                return segments[0];
            }

            var hasLambda = segments.Any(s => s.Type == "LambdaFunction");
            return new Element<Filter>(hasLambda ? "XPath" : "Variable", null, segments);
        }

        private Element<Filter> Segment(string t)
        {
            if (!IsIdentifier(t))
            {
                throw new FormatException("Unexpected '" + t + "' in path");
            }

            if ((string.Equals(t, "any", StringComparison.OrdinalIgnoreCase) || string.Equals(t, "all", StringComparison.OrdinalIgnoreCase)) && Peek == "(")
            {
                var token = t.ToLowerInvariant();
                var children = new List<Element<Filter>> { new Element<Filter>(null, token), Punct(Next()) };
                if (Peek == ")")
                {
                    children.Add(Punct(Next()));
                    return new Element<Filter>("LambdaFunction", token, children);
                }

                children.Add(new Element<Filter>("Variable", Next()));
                children.Add(Punct(Next() == ":" ? ":" : throw new FormatException("Expected ':' in lambda")));
                children.Add(Unwrap(ParseOr()));
                Expect(")");
                children.Add(Punct(")"));
                return new Element<Filter>("LambdaFunction", token, children);
            }

            return new Element<Filter>("Variable", t);
        }

        private Element<Filter> ParseFunction(string name)
        {
            var children = new List<Element<Filter>> { new Element<Filter>(null, name), Punct(Next()) };
            var args = new List<Element<Filter>>();
            if (Peek != ")")
            {
                args.Add(Unwrap(ParseOr()));
                while (Peek == ",")
                {
                    args.Add(Punct(Next()));
                    args.Add(Unwrap(ParseOr()));
                }
            }

            Expect(")");
            if (args.Count == 1)
            {
                children.Add(args[0]);
            }
            else if (args.Count > 1)
            {
                children.Add(new Element<Filter>("Arguments", null, args));
            }

            children.Add(Punct(")"));
            return new Element<Filter>("Function", name, children);
        }

        private static Element<Filter> Operator(string type, string token, Element<Filter> left, Element<Filter> right)
        {
            var children = new List<Element<Filter>>();
            Add(children, left);
            Add(children, right);
            return new Element<Filter>(type, token, children);
        }

        private static void Add(List<Element<Filter>> children, Element<Filter> operand)
        {
            if (IsGroup(operand))
            {
                children.AddRange(operand.Children);
            }
            else
            {
                children.Add(operand);
            }
        }

        private static bool IsGroup(Element<Filter> e) => e.Type == "Value" && e.Token == null && e.Children != null && e.Children.Count == 3 && e.Children[0].Token == "(";

        private static Element<Filter> Unwrap(Element<Filter> e) => IsGroup(e) ? Unwrap(e.Children[1]) : e;

        private static Element<Filter> Punct(string token) => new Element<Filter>(null, token);

        private static bool IsIdentifier(string t) => t.Length > 0 && (char.IsLetter(t[0]) || t[0] == '_' || t[0] == '@' || t[0] == '$');

        /// <summary>A date literal's value is its ISO 8601 text (checked to be a date), as the callers read it
        /// (Value.ToString() looks for the "T" of a time and parses the text with the culture they choose).</summary>
        private static string IsoDate(string text)
        {
            DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return text;
        }

        private static Element<Filter> Constant(string t)
        {
            if (t.StartsWith("'", StringComparison.Ordinal))
            {
                return new ConstantElement<Filter>("String", t, t.Substring(1, t.Length - 2).Replace("''", "'"));
            }

            var typed = Regex.Match(t, "^(datetime|datetimeoffset|guid|time)'(.*)'$", RegexOptions.IgnoreCase);
            if (typed.Success)
            {
                var text = typed.Groups[2].Value;
                return typed.Groups[1].Value.ToLowerInvariant() == "guid"
                    ? new ConstantElement<Filter>("Guid", t, Guid.Parse(text))
                    : new ConstantElement<Filter>("DateTime", t, IsoDate(text));
            }

            if (string.Equals(t, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(t, "false", StringComparison.OrdinalIgnoreCase))
            {
                return new ConstantElement<Filter>("Boolean", t.ToLowerInvariant(), string.Equals(t, "true", StringComparison.OrdinalIgnoreCase));
            }

            if (Regex.IsMatch(t, "^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$"))
            {
                return new ConstantElement<Filter>("Guid", t, Guid.Parse(t));
            }

            if (Regex.IsMatch(t, @"^\d{4}-\d{2}-\d{2}(T[\d:.]+(Z|[+-]\d{2}:\d{2})?)?$"))
            {
                return new ConstantElement<Filter>("DateTime", t, IsoDate(t));
            }

            if (Regex.IsMatch(t, @"^-?\d+(\.\d+)?([eE][+-]?\d+)?[mMdDfFlL]?$"))
            {
                var number = t.TrimEnd('m', 'M', 'd', 'D', 'f', 'F', 'l', 'L');
                object value;
                if (int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
                {
                    value = i;
                }
                else if (long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l))
                {
                    value = l;
                }
                else
                {
                    value = decimal.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                }

                return new ConstantElement<Filter>("Number", t, value);
            }

            return null;
        }

        private static List<string> Tokenize(string text)
        {
            var tokens = new List<string>();
            var i = 0;
            while (i < text.Length)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if (c == '(' || c == ')' || c == ',' || c == '/' || c == ':')
                {
                    tokens.Add(c.ToString());
                    i++;
                    continue;
                }

                if (c == '\'')
                {
                    tokens.Add(ReadQuoted(text, ref i, string.Empty));
                    continue;
                }

                if (c == '-' && !(i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    tokens.Add("-");
                    i++;
                    continue;
                }

                var sb = new StringBuilder();
                if (char.IsDigit(c) || c == '-')
                {
                    // Numbers, dates (2020-01-02T10:00:00Z) and guids.
                    sb.Append(c);
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '.' || text[i] == '-' || text[i] == '+'
                        || (text[i] == ':' && sb.ToString().Contains("T"))))
                    {
                        sb.Append(text[i++]);
                    }

                    tokens.Add(sb.ToString());
                    continue;
                }

                while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '@' || text[i] == '$' || text[i] == '.' || text[i] == '-'))
                {
                    sb.Append(text[i++]);
                }

                if (sb.Length == 0)
                {
                    throw new FormatException("Unexpected character '" + c + "' in filter");
                }

                if (i < text.Length && text[i] == '\'')
                {
                    // Typed literal: datetime'...', guid'...'
                    tokens.Add(ReadQuoted(text, ref i, sb.ToString()));
                    continue;
                }

                tokens.Add(sb.ToString());
            }

            return tokens;
        }

        private static string ReadQuoted(string text, ref int i, string prefix)
        {
            var sb = new StringBuilder(prefix).Append('\'');
            i++;
            while (true)
            {
                if (i >= text.Length)
                {
                    throw new FormatException("Unterminated string in filter");
                }

                if (text[i] == '\'')
                {
                    if (i + 1 < text.Length && text[i + 1] == '\'')
                    {
                        sb.Append("''");
                        i += 2;
                        continue;
                    }

                    sb.Append('\'');
                    i++;
                    return sb.ToString();
                }

                sb.Append(text[i++]);
            }
        }
    }
}
