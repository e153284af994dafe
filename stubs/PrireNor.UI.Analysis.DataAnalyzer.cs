// Stand-in for the missing product library PrireNor.UI.Analysis.DataAnalyzer: the graphic analysis
// of the cases (the number of cases by a dimension: a process entity's attribute, else the process and
// status), drawn as a table and handed to the page's script as JSON.
namespace PrireNor.UI.Analysis.DataAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using PrireNor.BL;
    using PrireNor.Render.Util;
    using PrireNor.UI.WFBiz;

    /// <summary>What the cases are grouped by: a named attribute of the case's values (see CBLWorkPortal.Values).</summary>
    public partial class AnalysisDimension
    {
        public AnalysisDimension(string name, string attribute)
        {
            Name = name;
            Attribute = attribute;
        }

        public string Name { get; }
        public string Attribute { get; }

        /// <summary>The seed data's dimension of that name, else the attribute of that name; null for an empty name.</summary>
        public static AnalysisDimension Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            var seed = Stubs.SeedData.Array("dimensions").OfType<JObject>().FirstOrDefault(d =>
                string.Equals((string)d["name"], name, StringComparison.OrdinalIgnoreCase) || (string)d["id"] == name);
            var path = (string)seed?["entityPath"];
            return new AnalysisDimension((string)seed?["displayName"] ?? name, path == null ? name : path.Substring(path.LastIndexOf('.') + 1));
        }
    }

    /// <summary>An analysis query: the dimensions to group the cases by, and the cases' filter.</summary>
    public partial class Query
    {
        public List<AnalysisDimension> Dimensions { get; } = new List<AnalysisDimension>();
        public string Filter { get; set; }

        /// <summary>The number of cases of each combination of the dimensions' values.</summary>
        public List<KeyValuePair<string[], int>> Run()
        {
            var cases = Stubs.ProcessEngine.Cases().Where(c => CBLWorkPortal.Matches(c, Filter));
            return cases.Select(c =>
                {
                    var values = CBLWorkPortal.Values(c);
                    return Dimensions.Select(d => values.TryGetValue(d.Attribute, out var v) ? v ?? "" : "").ToArray();
                })
                .GroupBy(k => string.Join("\u0001", k))
                .Select(g => new KeyValuePair<string[], int>(g.First(), g.Count()))
                .OrderBy(p => string.Join(" ", p.Key)).ToList();
        }
    }

    /// <summary>A chart of a query's result: its title and its series (label, value).</summary>
    public partial class Chart
    {
        public string Title { get; set; }
        public List<KeyValuePair<string, int>> Series { get; } = new List<KeyValuePair<string, int>>();

        public JObject ToJson()
        {
            return new JObject
            {
                ["title"] = Title,
                ["series"] = new JArray(Series.Select(s => new JObject { ["label"] = s.Key, ["value"] = s.Value }))
            };
        }
    }

    /// <summary>
    /// The graphic analysis page: OnInit calls InitializeComponent, which wires Page_Load; Page_Load
    /// runs ExtractAllData. The dimension is ?h_Dimension (a dimension of the seed data or an
    /// attribute), else the process and the status; ?filter narrows the cases.
    /// </summary>
    public partial class CDataAnalyzerControl : CSite
    {
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        protected virtual void InitializeComponent()
        {
            Load += Page_Load;
        }

        protected virtual void Page_Load(object sender, EventArgs e)
        {
            ExtractAllData("");
        }

        /// <summary>The last chart drawn.</summary>
        public Chart Chart { get; private set; }

        /// <summary>Groups the cases (the cube's dimensions: the diagram's names joined by ",", else the request's) and draws the result.</summary>
        protected void ExtractAllData(string cubeDiagram)
        {
            var query = new Query { Filter = ReadQFString("filter", null) };
            var names = (string.IsNullOrEmpty(cubeDiagram) ? ReadQFString("h_Dimension", "") : cubeDiagram)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            query.Dimensions.AddRange(names.Select(n => AnalysisDimension.Find(n.Trim())).Where(d => d != null));
            if (query.Dimensions.Count == 0)
            {
                query.Dimensions.Add(new AnalysisDimension("Process", "Process"));
                query.Dimensions.Add(new AnalysisDimension("Status", "Status"));
            }
            var result = query.Run();
            Chart = new Chart { Title = string.Join(" / ", query.Dimensions.Select(d => d.Name)) };
            Chart.Series.AddRange(result.Select(r => new KeyValuePair<string, int>(string.Join(" / ", r.Key), r.Value)));
            PageOutput.Write(this, HtmlRender.Heading(Chart.Title)
                                   + HtmlRender.Table("analysis", query.Dimensions.Select(d => d.Name).Concat(new[] { "Cases" }), result.Select(r => r.Key.Cast<object>().Concat(new object[] { r.Value })))
                                   + "<script id=\"analysisData\">var analysisChart = " + Chart.ToJson().ToString(Newtonsoft.Json.Formatting.None).Replace("</", "<\\/") + ";</script>");
        }
    }
}
