// Stand-in for the missing product library PrireNor.Render.JQuery.View: view helpers (the content type of a
// file by its extension).
using System;
using System.IO;
using System.Web;

namespace PrireNor.Render.JQuery.View
{
    public static partial class ViewUtil
    {
        public static string GetContentType(string fileName)
        {
            var extension = Path.GetExtension(fileName ?? string.Empty);
            return string.IsNullOrEmpty(extension) ? "application/octet-stream" : MimeMapping.GetMimeMapping(fileName);
        }
    }
}
