// Stand-in for the missing product library PrireNor.Defs.Extensions: small string extensions.
using Newtonsoft.Json;

namespace PrireNor.Defs.Extensions
{
    public static partial class StringExtensions
    {
        /// <summary>The text escaped as the body of a JSON string (without the quotes).</summary>
        public static string EncodeJson(this string text)
        {
            if (text == null) return null;
            var quoted = JsonConvert.ToString(text);
            return quoted.Substring(1, quoted.Length - 2);
        }
    }

    public static partial class StringComparisonExtensions
    {
        /// <summary>Whether the text holds the value, compared as given.</summary>
        public static bool Contains(this string text, string value, System.StringComparison comparison)
        {
            return text != null && value != null && text.IndexOf(value, comparison) >= 0;
        }

        /// <summary>Whether the list holds the value, compared as given.</summary>
        public static bool Contains(this System.Collections.Generic.IEnumerable<string> values, string value, System.StringComparison comparison)
        {
            foreach (var item in values)
            {
                if (string.Equals(item, value, comparison)) return true;
            }
            return false;
        }
    }
}
