// Stand-in for the missing product library PrireNor.Render.Util: the namespace the project's files import; the types it
// holds join here as their callers are brought into the build.
namespace PrireNor.Render.Util
{
    /// <summary>Names this namespace for the files that import it (no type of it is used yet).</summary>
    internal static partial class ODataNamespaceMarker
    {
    }
}

namespace PrireNor.Render.Util
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Web;
    using PrireNor.UI.WFContainer.ColorSchemes.Container;

    /// <summary>HTML of the pages' results: tables and field lists, every value HTML-encoded.</summary>
    public static partial class HtmlRender
    {
        public static string Encode(object value)
        {
            var text = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : Convert.ToString(value);
            return HttpUtility.HtmlEncode(text ?? "");
        }

        /// <summary>A table with a header row and one row per item (id is the table's HTML id).</summary>
        public static string Table(string id, IEnumerable<string> headers, IEnumerable<IEnumerable<object>> rows)
        {
            var scheme = CContainerColorScheme.Default;
            var html = new StringBuilder();
            html.Append("<table id=\"").Append(Encode(id)).Append("\" style=\"").Append(scheme.TableStyle).Append("\"><tr>");
            foreach (var header in headers)
            {
                html.Append("<th style=\"").Append(scheme.HeaderStyle).Append("\">").Append(Encode(header)).Append("</th>");
            }
            html.Append("</tr>");
            foreach (var row in rows)
            {
                html.Append("<tr>");
                foreach (var cell in row)
                {
                    html.Append("<td style=\"").Append(scheme.CellStyle).Append("\">").Append(Encode(cell)).Append("</td>");
                }
                html.Append("</tr>");
            }
            return html.Append("</table>").ToString();
        }

        /// <summary>A table of name/value pairs.</summary>
        public static string Fields(string id, IEnumerable<KeyValuePair<string, object>> fields)
        {
            return Table(id, new[] { "Field", "Value" }, fields.Select(f => new object[] { f.Key, f.Value }));
        }

        public static string Heading(string text)
        {
            return "<h2>" + Encode(text) + "</h2>";
        }

        public static string Paragraph(string id, string text)
        {
            return "<p id=\"" + Encode(id) + "\">" + Encode(text) + "</p>";
        }
    }
}
