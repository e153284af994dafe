// Stand-in helper: the in-memory store of the files that the stand-ins produce (generated case
// documents...), by id, for the handlers that serve or join them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs
{
    public partial class StoredFile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public byte[] Content { get; set; }
        public int? CaseId { get; set; }
        public DateTime Created { get; set; } = DateTime.Now;
    }

    public static partial class FileStore
    {
        private static readonly List<StoredFile> _files = new List<StoredFile>();

        public static StoredFile Add(string name, string contentType, byte[] content, int? caseId = null)
        {
            var file = new StoredFile { Id = Guid.NewGuid(), Name = name, ContentType = contentType, Content = content, CaseId = caseId };
            lock (_files) { _files.Add(file); }
            return file;
        }

        public static StoredFile Get(Guid id)
        {
            lock (_files) { return _files.FirstOrDefault(f => f.Id == id); }
        }

        /// <summary>A file by its id, else the latest file of that name.</summary>
        public static StoredFile Find(string idOrName)
        {
            Guid id;
            if (Guid.TryParse(idOrName, out id)) return Get(id);
            lock (_files) { return _files.LastOrDefault(f => string.Equals(f.Name, idOrName, StringComparison.OrdinalIgnoreCase)); }
        }

        public static List<StoredFile> All()
        {
            lock (_files) { return _files.ToList(); }
        }
    }

    /// <summary>Writes a plain PDF (Helvetica text, one page per document) from lines of text.</summary>
    public static partial class SimplePdf
    {
        public static byte[] Write(IEnumerable<IEnumerable<string>> pages)
        {
            var pageList = pages.Select(p => p.ToList()).ToList();
            if (pageList.Count == 0) pageList.Add(new List<string>());
            var objects = new List<string>();
            // 1: catalog, 2: pages, 3: font, then per page: page object, content stream.
            var kids = new List<string>();
            for (var i = 0; i < pageList.Count; i++) kids.Add((4 + 2 * i) + " 0 R");
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add("<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + pageList.Count + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            for (var i = 0; i < pageList.Count; i++)
            {
                var text = new System.Text.StringBuilder("BT /F1 12 Tf 50 800 Td 16 TL");
                foreach (var line in pageList[i])
                {
                    var escaped = (line ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                    text.Append(" (" + new string(escaped.Select(c => c < 128 ? c : '?').ToArray()) + ") Tj T*");
                }
                text.Append(" ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream");
            }
            var pdf = new System.Text.StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return System.Text.Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
