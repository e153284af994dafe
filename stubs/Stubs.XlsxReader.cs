// Stand-in helper (namespace Stubs, beside Stubs.Xlsx): reads the rows of the first sheet of an
// uploaded .xlsx workbook (stored or deflated zip entries; shared or inline strings).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Stubs
{
    /// <summary>
    /// Reads the first worksheet as rows of text. ReadZip walks the local file headers, inflates
    /// deflated entries, and takes the size from the central directory when a header defers it.
    /// Each cell goes to the column of its r reference, or just after the previous cell, and gaps
    /// are filled with empty strings. The sheet read is the shortest-named sheet part, not the
    /// first sheet listed in workbook.xml, which sets the sheet order in the Office Open XML
    /// format.
    /// </summary>
    public static class XlsxReader
    {
        public static List<string[]> ReadRows(byte[] workbook)
        {
            var entries = ReadZip(workbook);
            XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            var shared = new List<string>();
            if (entries.TryGetValue("xl/sharedStrings.xml", out var sharedXml))
            {
                shared = XDocument.Parse(Encoding.UTF8.GetString(sharedXml)).Root.Elements(ns + "si")
                    .Select(si => string.Concat(si.Descendants(ns + "t").Select(t => t.Value))).ToList();
            }
            var sheetName = entries.Keys.Where(k => k.StartsWith("xl/worksheets/sheet", StringComparison.OrdinalIgnoreCase))
                .OrderBy(k => k.Length).ThenBy(k => k, StringComparer.Ordinal).FirstOrDefault();
            var rows = new List<string[]>();
            if (sheetName == null) return rows;
            var sheet = XDocument.Parse(Encoding.UTF8.GetString(entries[sheetName]));
            foreach (var row in sheet.Descendants(ns + "row"))
            {
                var cells = new SortedDictionary<int, string>();
                int next = 0;
                foreach (var c in row.Elements(ns + "c"))
                {
                    int index = ColumnIndex((string)c.Attribute("r")) ?? next;
                    next = index + 1;
                    var type = (string)c.Attribute("t");
                    string value;
                    if (type == "inlineStr") value = string.Concat(c.Descendants(ns + "t").Select(t => t.Value));
                    else if (type == "s") value = int.TryParse((string)c.Element(ns + "v"), out var i) && i < shared.Count ? shared[i] : string.Empty;
                    else value = (string)c.Element(ns + "v") ?? string.Empty;
                    cells[index] = value;
                }
                var width = cells.Count == 0 ? 0 : cells.Keys.Max() + 1;
                rows.Add(Enumerable.Range(0, width).Select(i => cells.TryGetValue(i, out var v) ? v : string.Empty).ToArray());
            }
            return rows;
        }

        private static int? ColumnIndex(string reference)
        {
            if (string.IsNullOrEmpty(reference)) return null;
            int index = 0;
            foreach (var ch in reference.TakeWhile(char.IsLetter))
            {
                index = index * 26 + (char.ToUpperInvariant(ch) - 'A' + 1);
            }
            return index - 1;
        }

        /// <summary>The files of a zip archive by name (local file headers).</summary>
        private static Dictionary<string, byte[]> ReadZip(byte[] zip)
        {
            var files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            int pos = 0;
            while (pos + 30 <= zip.Length && BitConverter.ToUInt32(zip, pos) == 0x04034b50)
            {
                int flags = BitConverter.ToUInt16(zip, pos + 6);
                int method = BitConverter.ToUInt16(zip, pos + 8);
                int compressed = BitConverter.ToInt32(zip, pos + 18);
                int nameLength = BitConverter.ToUInt16(zip, pos + 26);
                int extraLength = BitConverter.ToUInt16(zip, pos + 28);
                var name = Encoding.UTF8.GetString(zip, pos + 30, nameLength);
                int start = pos + 30 + nameLength + extraLength;
                if ((flags & 8) != 0 && compressed == 0)
                {
                    // Sizes follow the data: take them from the central directory.
                    compressed = CentralSize(zip, name);
                }
                var data = new byte[compressed];
                Array.Copy(zip, start, data, 0, compressed);
                if (method == 8)
                {
                    using (var input = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
                    using (var output = new MemoryStream())
                    {
                        input.CopyTo(output);
                        data = output.ToArray();
                    }
                }
                files[name] = data;
                pos = start + compressed;
                if ((flags & 8) != 0)
                {
                    pos += BitConverter.ToUInt32(zip, pos) == 0x08074b50 ? 16 : 12;
                }
            }
            return files;
        }

        private static int CentralSize(byte[] zip, string name)
        {
            for (int pos = 0; pos + 46 <= zip.Length; pos++)
            {
                if (BitConverter.ToUInt32(zip, pos) != 0x02014b50) continue;
                int nameLength = BitConverter.ToUInt16(zip, pos + 28);
                if (Encoding.UTF8.GetString(zip, pos + 46, nameLength) == name) return BitConverter.ToInt32(zip, pos + 20);
            }
            throw new InvalidDataException("The workbook is not a readable zip archive.");
        }
    }
}
