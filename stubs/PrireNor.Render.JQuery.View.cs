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

namespace PrireNor.Render.JQuery.View
{
    using System;
    using System.Web;
    using PrireNor.Render.JQuery.Model;
    using PrireNor.Render.JQuery.View.Views;

    /// <summary>The request a view renders into.</summary>
    public partial class PrireNorRenderContext
    {
        public PrireNorRenderContext(HttpContext context)
        {
            HttpContext = context ?? throw new ArgumentNullException(nameof(context));
        }

        public HttpContext HttpContext { get; }
    }

    /// <summary>Chooses the view of a model (every model is written as JSON).</summary>
    public static partial class ViewFactory
    {
        public static AbstractView GetView(PrireNorRenderContext context, AbstractModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            return new JsonView(context);
        }
    }
}
