// Stand-in for the missing product library PrireNor.UI.WFBiz.WorkPortal: the work portal's user
// controls (the application and category chooser).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using PrireNor.Organization;

namespace PrireNor.UI.WFBiz.WorkPortal
{
    /// <summary>
    /// Chooses an application and one of its categories: setApplicationInfo gives the applications
    /// (idApplication, appDisplayName), addCategoryInfo adds categories (idCategory, catDisplayName,
    /// idApplication); it renders the select fields idApplication and idCategory (the posted values
    /// stay chosen).
    /// </summary>
    public partial class CSelectCategoryItem : PrireNor.UI.WFBase.BaseUserControl
    {
        private readonly List<Tuple<int, string>> _applications = new List<Tuple<int, string>>();
        private readonly List<Tuple<int, string, int>> _categories = new List<Tuple<int, string, int>>();

        public void setApplicationInfo(DataSet applications, CUser user)
        {
            foreach (DataRow row in applications.Tables[0].Rows)
            {
                _applications.Add(Tuple.Create(Convert.ToInt32(row["idApplication"]), Convert.ToString(row["appDisplayName"])));
            }
        }

        public void addCategoryInfo(DataSet categories, CUser user)
        {
            foreach (DataRow row in categories.Tables[0].Rows)
            {
                _categories.Add(Tuple.Create(Convert.ToInt32(row["idCategory"]), Convert.ToString(row["catDisplayName"]), Convert.ToInt32(row["idApplication"])));
            }
        }

        /// <summary>The chosen application (posted idApplication), or 0.</summary>
        public int SelectedApplication => int.TryParse(Request?.Form["idApplication"] ?? Request?.QueryString["idApplication"], out var id) ? id : 0;

        /// <summary>The chosen category (posted idCategory), or 0.</summary>
        public int SelectedCategory => int.TryParse(Request?.Form["idCategory"] ?? Request?.QueryString["idCategory"], out var id) ? id : 0;

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            writer.Write("<select name=\"idApplication\">");
            foreach (var app in _applications)
            {
                writer.Write("<option value=\"" + app.Item1 + "\"" + (app.Item1 == SelectedApplication ? " selected" : "") + ">" + HttpUtility.HtmlEncode(app.Item2) + "</option>");
            }
            writer.Write("</select> <select name=\"idCategory\">");
            foreach (var category in _categories)
            {
                writer.Write("<option value=\"" + category.Item1 + "\" data-application=\"" + category.Item3 + "\"" + (category.Item1 == SelectedCategory ? " selected" : "") + ">"
                    + HttpUtility.HtmlEncode(category.Item2) + "</option>");
            }
            writer.Write("</select>");
        }
    }
}

namespace PrireNor.UI.WFBiz.WorkPortal
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Newtonsoft.Json.Linq;
    using PrireNor.Render.Util;
    using PrireNor.WorkPortal.ValueObject;
    using PrireNor.WorkPortal.ValueObject.GraphicAnalysis;

    /// <summary>A node of a work-portal tree as it is drawn: its text, link, icon and where it sits.</summary>
    public partial class WPFolderTreeNode
    {
        public WPFolderTreeNode(string text, string href, string image, string location)
        {
            Text = text;
            HRef = href;
            Image = image;
            Location = location;
        }

        public string Text { get; }
        public string HRef { get; }
        public string Image { get; }
        public string Location { get; }
        public string NodeId { get; private set; }
        public bool Selected { get; set; }

        public void setNodeId(string nodeId)
        {
            NodeId = nodeId;
        }

        /// <summary>The node's item (its children's list goes inside, before the closing tag).</summary>
        public virtual string ToHtml(string childrenHtml)
        {
            var href = HRef ?? "";
            if (!href.StartsWith("/", StringComparison.Ordinal) && !href.Contains(".aspx") && !href.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                href = "javascript:" + href;
            }
            return "<li data-node=\"" + HtmlRender.Encode(NodeId) + "\"" + (Selected ? " class=\"selected\"" : "") + "><img src=\"" + HtmlRender.Encode(Image)
                   + "\" alt=\"\"/><a href=\"" + HtmlRender.Encode(href) + "\">" + HtmlRender.Encode(Text) + "</a>" + childrenHtml + "</li>";
        }
    }

    /// <summary>A node of the date-range filter tree.</summary>
    public partial class CWPDateRangeFilterTreeNode : WPFolderTreeNode
    {
        public CWPDateRangeFilterTreeNode(string text, string href, string image, string location)
            : base(text, href, image, location)
        {
        }
    }

    /// <summary>
    /// A page that draws a tree of work-portal folders: GetQueryData gives the nodes (by default the
    /// user's query folders), CreateNode draws each, nested by their parents' ids, at pre-render.
    /// </summary>
    public partial class CWPTreePage : CSite
    {
        public CWPTreePage()
            : this("")
        {
        }

        public CWPTreePage(string contextMenuId)
        {
            ContextMenuId = contextMenuId;
        }

        public string ContextMenuId { get; set; }

        protected virtual ArrayList GetQueryData()
        {
            return new ArrayList(oBLWorkPortal.GetUserWPQueries());
        }

        protected virtual WPFolderTreeNode CreateNode(IWPFolder oWPNode, string sFolderLocation)
        {
            return new WPFolderTreeNode(oWPNode.getName(), GetWPHRef(oWPNode), "../../img/WorkPortal/Tree/folder.gif", sFolderLocation);
        }

        /// <summary>The link of a node (by default the query folder's cases).</summary>
        protected virtual string GetWPHRef(IWPFolder WPQuery)
        {
            return ResolveUrl("~/App/ListaDetalle/WPQueryDetail.aspx?h_WPFolder=" + WPQuery.getId());
        }

        protected virtual string GetNodeContextMenu()
        {
            return ContextMenuId;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            var nodes = GetQueryData().OfType<IWPFolder>().ToList();
            var ids = new HashSet<int>(nodes.Select(n => n.getId()));
            PageOutput.Write(this, "<ul class=\"wpTree\" data-contextmenu=\"" + HtmlRender.Encode(GetNodeContextMenu()) + "\">"
                                   + Branch(nodes, nodes.Where(n => !ids.Contains(n.getParentId())), "") + "</ul>");
        }

        private string Branch(List<IWPFolder> all, IEnumerable<IWPFolder> level, string location)
        {
            var html = new StringBuilder();
            foreach (var folder in level)
            {
                var here = location + "/" + folder.getName();
                var node = CreateNode(folder, here);
                node.Selected = (folder as WPDateRangeFilterTO)?.isSelected() ?? false;
                var children = all.Where(c => c.getParentId() == folder.getId()).ToList();
                html.Append(node.ToHtml(children.Count == 0 ? "" : "<ul>" + Branch(all, children, here) + "</ul>"));
            }
            return html.ToString();
        }
    }

    /// <summary>A query folder's page: the cases of ?h_WPFolder; without it, the user's query folders.</summary>
    public partial class WPFolderDetail : CSite
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idFolder = ReadQFInt("h_WPFolder", -1);
            if (idFolder == -1)
            {
                PageOutput.Write(this, HtmlRender.Table("folders", new[] { "Id", "Name", "Filter" },
                    oBLWorkPortal.GetUserWPQueries().Select(q => new object[] { q.Id, q.Name, q.Filter })));
                return;
            }
            WPQueryTO folder;
            try
            {
                folder = (WPQueryTO)oBLWorkPortal.GetWPQuery(idFolder);
            }
            catch (KeyNotFoundException ex)
            {
                throw EndWithStatus(404, ex.Message);
            }
            PageOutput.Write(this, HtmlRender.Heading(folder.Name) + HtmlRender.Paragraph("folderFilter", folder.Filter)
                                   + CaseOutput.Table("folderCases", oBLWorkPortal.GetFolderCases(folder), oUser.Credential.UserId));
        }
    }

    /// <summary>What the folder configuration pages share: the folder of ?iQueryFormId and its saving.</summary>
    public abstract partial class CWPConfigureFolderBase : CSite
    {
        protected WPQueryTO Folder { get; private set; }

        protected void LoadFolder()
        {
            var idFolder = ReadQFInt("iQueryFormId", 0);
            if (idFolder > 0)
            {
                try
                {
                    Folder = (WPQueryTO)oBLWorkPortal.GetWPQuery(idFolder);
                }
                catch (KeyNotFoundException ex)
                {
                    throw EndWithStatus(404, ex.Message);
                }
            }
        }

        /// <summary>
        /// Saves the folder from the posted name, idWfClass and the filter (the folder's own name when none is posted),
        /// with the last period of its cases from the posted txtMonths and txtDays (the folder's own when not posted).
        /// </summary>
        protected void SaveFolder(string filter)
        {
            var name = Request.Form["name"];
            if (string.IsNullOrWhiteSpace(name))
            {
                name = Folder?.Name ?? throw EndWithStatus(400, "A folder needs a name.");
            }
            var idWfClass = ReadQFInt("idWfClass", Folder?.IdWfClass ?? 0);
            var id = oBLWorkPortal.SaveWPQuery(Folder?.Id ?? 0, name.Trim(), idWfClass, filter, Posted("txtMonths", Folder?.Months ?? 0), Posted("txtDays", Folder?.Days ?? 0));
            Folder = (WPQueryTO)oBLWorkPortal.GetWPQuery(id);
            PageOutput.Write(this, HtmlRender.Paragraph("saved", PageOutput.Text("FolderSaved", "The folder was saved") + ": " + Folder.Name + " (" + Folder.Id + ")"));
        }

        private int Posted(string field, int saved) =>
            Request.Form[field] == null ? saved : int.TryParse(Request.Form[field], out var value) ? value : 0;

        protected void ShowFolder()
        {
            if (Folder != null)
            {
                PageOutput.Write(this, HtmlRender.Fields("folder", new[]
                {
                    new KeyValuePair<string, object>("Id", Folder.Id),
                    new KeyValuePair<string, object>("Name", Folder.Name),
                    new KeyValuePair<string, object>("Process", Stubs.ProcessEngine.FindProcess(Folder.IdWfClass)?.DisplayName),
                    new KeyValuePair<string, object>("Filter", Folder.Filter),
                    new KeyValuePair<string, object>("Months", Folder.Months),
                    new KeyValuePair<string, object>("Days", Folder.Days)
                }));
            }
        }
    }

    /// <summary>
    /// A custom folder's configuration: the folder of ?iQueryFormId (a new one without it); a POST
    /// with h_Button = save and a name saves it (with its filter as it was, or the posted filter).
    /// </summary>
    public partial class CWPConfigureCustomFolter : CWPConfigureFolderBase
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadFolder();
            if (IsPostBack && string.Equals(Request.Form["h_Button"], "save", StringComparison.OrdinalIgnoreCase))
            {
                SaveFolder(Request.Form["filter"] ?? Folder?.Filter ?? "");
            }
            ShowFolder();
        }
    }

    /// <summary>
    /// A filtered (smart) folder's configuration: the folder of ?iQueryFormId; a POST with a name saves
    /// it with the posted filter, months and days (its cases are then those created in that last period).
    /// The page's valMonths and valDays check the month and day inputs (txtMonths, txtDays) that this page
    /// adds before them; a value out of their range is refused.
    /// </summary>
    public partial class CWPConfigureFilteredFolter : CWPConfigureFolderBase
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            AddValidatedInput("valMonths", "txtMonths");
            AddValidatedInput("valDays", "txtDays");
        }

        private void AddValidatedInput(string validatorId, string inputId)
        {
            if (FindControl(validatorId) is BaseValidator validator && string.IsNullOrEmpty(validator.ControlToValidate))
            {
                var input = new TextBox { ID = inputId, Columns = 4 };
                validator.Parent.Controls.AddAt(validator.Parent.Controls.IndexOf(validator), input);
                validator.ControlToValidate = inputId;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadFolder();
            if (IsPostBack && Request.Form["name"] != null)
            {
                Validate();
                if (!IsValid)
                {
                    PageOutput.Write(this, HtmlRender.Paragraph("invalid", PageOutput.Text("InvalidRange", "The months or days are out of range.")));
                    return;
                }
                SaveFolder(Request.Form["filter"] ?? Folder?.Filter ?? "");
            }
            ShowFolder();
        }
    }

    /// <summary>
    /// A folder filter's page: the attribute (the page's Attributes list) and its values (text boxes
    /// value0..valueN in PlaceHolderValues); a POST with "save" puts "ATTRIBUTE = v1|v2" in the filter
    /// of the folder ?iQueryFormId (replacing the condition on that attribute).
    /// </summary>
    public abstract partial class CWPQueryFilterBase : CWPConfigureFolderBase
    {
        /// <summary>The application whose processes the filter is of (?idApplication; -1: any).</summary>
        protected int idApplication;

        /// <summary>The values entered.</summary>
        protected List<string> oValues = new List<string>();

        /// <summary>How many value inputs the page shows.</summary>
        protected int NumberOfControls
        {
            get { return ViewState["NumberOfControls"] is int count ? count : 0; }
            set { ViewState["NumberOfControls"] = value; }
        }

        private DropDownList AttributeList => FindControl("Attributes") as DropDownList;

        private Control ValuesHolder => FindControl("PlaceHolderValues");

        /// <summary>Reads the folder, the application and the posted values.</summary>
        protected void LoadData()
        {
            LoadFolder();
            idApplication = ReadQFInt("idApplication", -1);
            oValues.Clear();
            for (var i = 0; Request.Form["value" + i] != null; i++)
            {
                if (!string.IsNullOrWhiteSpace(Request.Form["value" + i]))
                {
                    oValues.Add(Request.Form["value" + i].Trim());
                }
            }
            NumberOfControls = Math.Max(Math.Max(NumberOfControls, oValues.Count), 1);
        }

        /// <summary>With a posted "save", saves the filter; shows the folder.</summary>
        protected void ProcessButton()
        {
            var attribute = AttributeList?.SelectedValue;
            if (Request.Form["save"] != null && !string.IsNullOrEmpty(attribute) && oValues.Count > 0)
            {
                if (Folder == null)
                {
                    throw EndWithStatus(400, "Give the folder to filter (iQueryFormId).");
                }
                var conditions = (Folder.Filter ?? "").Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(c => !c.Trim().StartsWith(attribute + " ", StringComparison.OrdinalIgnoreCase)).ToList();
                conditions.Add(attribute + " = " + string.Join("|", oValues));
                SaveFolder(string.Join(" AND ", conditions));
            }
            ShowFolder();
        }

        /// <summary>Adds a value input.</summary>
        protected void btnAddNewValue_Click(object sender, EventArgs e)
        {
            NumberOfControls++;
        }

        /// <summary>Draws the value inputs (at least one), once the request's events ran.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            var holder = ValuesHolder;
            for (var i = 0; holder != null && i < Math.Max(NumberOfControls, 1); i++)
            {
                holder.Controls.Add(new TextBox { ID = "value" + i, Text = i < oValues.Count ? oValues[i] : "" });
            }
        }
    }

    /// <summary>The business-attribute filter: the attributes of the process entity of the folder (else of every process).</summary>
    public partial class CWPQueryBusinessFilter : CWPQueryFilterBase
    {
        /// <summary>Fills the page's Attributes list with the entity attributes.</summary>
        protected void LoadDictionaryData()
        {
            LoadFolder();
            var entityGuids = Stubs.ProcessEngine.Processes().Where(p => Folder == null || Folder.IdWfClass <= 0 || p.Id == Folder.IdWfClass)
                .Select(p => p.EntityGuid.ToString()).ToList();
            var names = Stubs.SeedData.Array("entities").OfType<JObject>()
                .Where(x => entityGuids.Contains(((string)x["guid"] ?? "").ToLowerInvariant()))
                .SelectMany(x => (x["attributes"] as JArray ?? new JArray()).Select(a => (string)a["name"]))
                .Distinct();
            if (FindControl("Attributes") is DropDownList list)
            {
                foreach (var name in names)
                {
                    list.Items.Add(new ListItem(name, name));
                }
            }
        }
    }

    /// <summary>The process-attribute filter (process, category, creator login, task state; the page lists them).</summary>
    public partial class CWPQueryProcessFilter : CWPQueryFilterBase
    {
    }
}
