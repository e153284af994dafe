// Stand-in for the missing product library PrireNor.UI.Analysis: the analysis pages (the editor of an
// analysis dimension, over the seed data's "dimensions", kept in memory).
namespace PrireNor.UI.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using Newtonsoft.Json.Linq;
    using PrireNor.Render.Util;
    using PrireNor.UI.WFBiz;

    /// <summary>
    /// The dimension editor: the dimension ?idDimension (the list of dimensions without it); a POST
    /// with displayName renames it. Requires the Dimensions authorization.
    /// </summary>
    public partial class CDimensionEdit : CSite
    {
        private static readonly object _lock = new object();
        private static List<JObject> _dimensions;

        /// <summary>The dimensions (copies of the seed data's, changed in memory).</summary>
        internal static List<JObject> Dimensions
        {
            get
            {
                lock (_lock)
                {
                    return _dimensions ?? (_dimensions = Stubs.SeedData.Array("dimensions").OfType<JObject>().Select(d => (JObject)d.DeepClone()).ToList());
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            CheckUserAuthorization(Prirenor.Metadata.AuthorizationPages.Dimensions);
            var id = ReadQFInt("idDimension", 0);
            if (id == 0)
            {
                PageOutput.Write(this, HtmlRender.Table("dimensions", new[] { "Id", "Name", "Display name", "Entity path" },
                    Dimensions.Select(d => new object[] { (int?)d["id"], (string)d["name"], (string)d["displayName"], (string)d["entityPath"] })));
                return;
            }
            var dimension = Dimensions.FirstOrDefault(d => (int?)d["id"] == id) ?? throw EndWithStatus(404, "The dimension " + id + " does not exist.");
            var displayName = Request.Form["displayName"];
            if (string.Equals(Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(displayName))
            {
                lock (_lock)
                {
                    dimension["displayName"] = displayName.Trim();
                }
            }
            PageOutput.Write(this, HtmlRender.Fields("dimension", dimension.Properties().Select(p => new KeyValuePair<string, object>(p.Name, p.Value.ToString()))));
        }
    }
}
