// Stand-in helper (namespace Stubs, beside Stubs.SeedData): writes a plain one-sheet .xlsx workbook
// (inline strings, stored zip entries) for the stand-ins whose callers download Excel reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;

namespace Stubs
{
    /// <summary>
    /// Builds a minimal one-sheet .xlsx in memory. Every cell is written as an escaped inline
    /// string, so numbers and dates arrive as text. Column turns a zero-based index into letters,
    /// e.g. 27 becomes index 28, giving 'B' and then 'A', so "AB". The sheet name defaults to
    /// Sheet1 and is cut to 31 characters. Zip then packs the five package parts uncompressed, with
    /// a CRC-32 from Crc32 for each entry. The central directory and end record are written after
    /// the local entries.
    /// </summary>
    public static class Xlsx
    {
        /// <summary>A workbook with one sheet holding the rows (the first row is usually the header).</summary>
        public static byte[] Write(string sheetName, IEnumerable<string[]> rows)
        {
            var sheet = new StringBuilder();
            sheet.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            sheet.Append("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
            var r = 0;
            foreach (var row in rows)
            {
                r++;
                sheet.Append("<row r=\"").Append(r).Append("\">");
                for (var c = 0; c < row.Length; c++)
                {
                    sheet.Append("<c r=\"").Append(Column(c)).Append(r).Append("\" t=\"inlineStr\"><is><t>")
                        .Append(SecurityElement.Escape(row[c] ?? string.Empty)).Append("</t></is></c>");
                }
                sheet.Append("</row>");
            }
            sheet.Append("</sheetData></worksheet>");

            var name = SecurityElement.Escape(string.IsNullOrEmpty(sheetName) ? "Sheet1" : (sheetName.Length > 31 ? sheetName.Substring(0, 31) : sheetName));
            var files = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("[Content_Types].xml",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>"),
                new KeyValuePair<string, string>("_rels/.rels",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>"),
                new KeyValuePair<string, string>("xl/workbook.xml",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
                    "<sheets><sheet name=\"" + name + "\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>"),
                new KeyValuePair<string, string>("xl/_rels/workbook.xml.rels",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>"),
                new KeyValuePair<string, string>("xl/worksheets/sheet1.xml", sheet.ToString())
            };
            return Zip(files);
        }

        private static string Column(int index)
        {
            var name = string.Empty;
            for (index++; index > 0; index = (index - 1) / 26)
            {
                name = (char)('A' + (index - 1) % 26) + name;
            }
            return name;
        }

        /// <summary>A zip archive of the files, stored without compression.</summary>
        private static byte[] Zip(IEnumerable<KeyValuePair<string, string>> files)
        {
            using (var output = new MemoryStream())
            {
                var writer = new BinaryWriter(output);
                var central = new MemoryStream();
                var centralWriter = new BinaryWriter(central);
                var count = 0;
                foreach (var file in files)
                {
                    var nameBytes = Encoding.UTF8.GetBytes(file.Key);
                    var data = Encoding.UTF8.GetBytes(file.Value);
                    var crc = Crc32(data);
                    var offset = (uint)output.Position;
                    writer.Write(0x04034b50u); writer.Write((ushort)20); writer.Write((ushort)0x0800); writer.Write((ushort)0);
                    writer.Write((ushort)0); writer.Write((ushort)0x21);
                    writer.Write(crc); writer.Write((uint)data.Length); writer.Write((uint)data.Length);
                    writer.Write((ushort)nameBytes.Length); writer.Write((ushort)0);
                    writer.Write(nameBytes); writer.Write(data);

                    centralWriter.Write(0x02014b50u); centralWriter.Write((ushort)20); centralWriter.Write((ushort)20); centralWriter.Write((ushort)0x0800);
                    centralWriter.Write((ushort)0); centralWriter.Write((ushort)0); centralWriter.Write((ushort)0x21);
                    centralWriter.Write(crc); centralWriter.Write((uint)data.Length); centralWriter.Write((uint)data.Length);
                    centralWriter.Write((ushort)nameBytes.Length); centralWriter.Write((ushort)0); centralWriter.Write((ushort)0);
                    centralWriter.Write((ushort)0); centralWriter.Write((ushort)0); centralWriter.Write(0u); centralWriter.Write(offset);
                    centralWriter.Write(nameBytes);
                    count++;
                }
                var centralOffset = (uint)output.Position;
                centralWriter.Flush();
                var centralBytes = central.ToArray();
                writer.Write(centralBytes);
                writer.Write(0x06054b50u); writer.Write((ushort)0); writer.Write((ushort)0);
                writer.Write((ushort)count); writer.Write((ushort)count);
                writer.Write((uint)centralBytes.Length); writer.Write(centralOffset); writer.Write((ushort)0);
                writer.Flush();
                return output.ToArray();
            }
        }

        private static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
