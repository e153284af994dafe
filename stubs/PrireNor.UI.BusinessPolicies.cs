// Stand-in for the missing product library PrireNor.UI.BusinessPolicies: the business-policy editor's
// pages (selector, documentation, precondition, rule, rule table, decision table) and its tree loader,
// over an in-memory store of policies seeded from stubs/seed.json ("businessPolicies": each policy
// holds items of type Precondition, Rule, RuleTable or DecisionTable with a condition, a then and an
// else statement; an item's editor shows its if/then container's else block when the item has an else).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json.Linq;
using PrireNor.UI.WFBiz;
using Prirenor.Metadata;

namespace PrireNor.UI.BusinessPolicies
{
    /// <summary>The business policies and their items, in memory.</summary>
    public static partial class BusinessPolicyStore
    {
        private static readonly object _lock = new object();
        private static List<JObject> _policies;

        private static List<JObject> Policies => _policies ?? (_policies = Stubs.SeedData.Array("businessPolicies").OfType<JObject>().Select(p => (JObject)p.DeepClone()).ToList());

        /// <summary>Copies of every policy.</summary>
        public static List<JObject> All()
        {
            lock (_lock) { return Policies.Select(p => (JObject)p.DeepClone()).ToList(); }
        }

        /// <summary>A copy of the policy, or null.</summary>
        public static JObject Find(int idPolicy)
        {
            lock (_lock) { return (JObject)Policies.FirstOrDefault(p => (int?)p["id"] == idPolicy)?.DeepClone(); }
        }

        /// <summary>A copy of the policy's item, or null.</summary>
        public static JObject FindItem(int idPolicy, int idItem)
        {
            return (Find(idPolicy)?["items"] as JArray)?.OfType<JObject>().FirstOrDefault(i => (int?)i["id"] == idItem);
        }

        /// <summary>Changes the policy (or its item, when idItem is not 0) by setting the given values; false when there is none.</summary>
        public static bool Update(int idPolicy, int idItem, IDictionary<string, string> values)
        {
            lock (_lock)
            {
                var policy = Policies.FirstOrDefault(p => (int?)p["id"] == idPolicy);
                var target = idItem == 0 ? policy : (policy?["items"] as JArray)?.OfType<JObject>().FirstOrDefault(i => (int?)i["id"] == idItem);
                if (target == null)
                {
                    return false;
                }
                foreach (var pair in values.Where(v => v.Value != null))
                {
                    target[pair.Key] = pair.Value;
                }
                return true;
            }
        }

        /// <summary>Adds an item of that type to the policy; returns its id, or 0 when there is no such policy.</summary>
        public static int AddItem(int idPolicy, string type, string name)
        {
            lock (_lock)
            {
                var policy = Policies.FirstOrDefault(p => (int?)p["id"] == idPolicy);
                if (policy == null)
                {
                    return 0;
                }
                var items = policy["items"] as JArray ?? (JArray)(policy["items"] = new JArray());
                var id = items.OfType<JObject>().Select(i => (int?)i["id"] ?? 0).DefaultIfEmpty(0).Max() + 1;
                items.Add(new JObject
                {
                    ["id"] = id, ["type"] = type, ["name"] = name, ["displayName"] = name, ["description"] = "", ["priority"] = id, ["enabled"] = true,
                    ["condition"] = "", ["then"] = ""
                });
                return id;
            }
        }

        public static string Text(JObject o, string key) => (string)o?[key] ?? "";
    }

    /// <summary>The policy tree's fragments for the editor: a node type and id give the HTML list of its children.</summary>
    public partial class CBusinessPoliciesLoader
    {
        /// <summary>root: the policies; policy (id): its items; item (policyId.itemId): its condition and statements.</summary>
        public string GetElementTree(string nodeType, string nodeId)
        {
            var sb = new StringBuilder("<ul class=\"policyTree\" data-node-type=\"").Append(HttpUtility.HtmlAttributeEncode(nodeType)).Append("\">");
            switch ((nodeType ?? "").ToLowerInvariant())
            {
                case "root":
                    foreach (var p in BusinessPolicyStore.All())
                    {
                        sb.Append("<li data-node-type=\"policy\" data-node-id=\"").Append((int?)p["id"]).Append("\">").Append(HttpUtility.HtmlEncode(BusinessPolicyStore.Text(p, "displayName"))).Append("</li>");
                    }
                    break;
                case "policy":
                    int idPolicy;
                    int.TryParse(nodeId, out idPolicy);
                    foreach (var item in (BusinessPolicyStore.Find(idPolicy)?["items"] as JArray ?? new JArray()).OfType<JObject>())
                    {
                        sb.Append("<li data-node-type=\"item\" data-item-type=\"").Append(HttpUtility.HtmlAttributeEncode(BusinessPolicyStore.Text(item, "type")))
                          .Append("\" data-node-id=\"").Append(idPolicy).Append('.').Append((int?)item["id"]).Append("\">")
                          .Append(HttpUtility.HtmlEncode(BusinessPolicyStore.Text(item, "displayName"))).Append("</li>");
                    }
                    break;
                case "item":
                    var parts = (nodeId ?? "").Split('.');
                    int p1 = 0, i1 = 0;
                    var found = parts.Length == 2 && int.TryParse(parts[0], out p1) && int.TryParse(parts[1], out i1) ? BusinessPolicyStore.FindItem(p1, i1) : null;
                    foreach (var key in new[] { "condition", "then", "else" })
                    {
                        if (found?[key] != null)
                        {
                            sb.Append("<li data-node-type=\"").Append(key).Append("\">").Append(HttpUtility.HtmlEncode(key + ": " + BusinessPolicyStore.Text(found, key))).Append("</li>");
                        }
                    }
                    break;
            }
            return sb.Append("</ul>").ToString();
        }
    }

    /// <summary>The base of the editor's pages: the policy (?idPolicy) and item (?idItem) asked for.</summary>
    public abstract partial class CBusinessPolicyPage : CSite
    {
        protected int IdPolicy => ReadQFInt("idPolicy", 0);

        protected int IdItem => ReadQFInt("idItem", 0);

        /// <summary>Whether the base checks the BusinessRulesDesigner authorization itself.</summary>
        protected virtual bool ChecksDesignerAuthorization => true;

        protected override void OnLoad(EventArgs e)
        {
            if (ChecksDesignerAuthorization)
            {
                CheckUserAuthorization(AuthorizationPages.BusinessRulesDesigner);
            }
            base.OnLoad(e);
        }

        protected void SetButton(string id, string text)
        {
            if (FindControl(id) is HtmlInputButton button)
            {
                button.Value = text;
            }
        }
    }

    /// <summary>
    /// The policy selector: without ?idPolicy the policies; with it, the policy's documentation links,
    /// its definition (a POST action=update saves displayName and description) and the links that
    /// add a precondition, rule, decision table or rule group (a POST action=add with type).
    /// </summary>
    public partial class CBusinessPoliciesSelector : CBusinessPolicyPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var idPolicy = IdPolicy;
            var action = Request.HttpMethod == "POST" ? Request.Form["action"] : null;
            if (action == "update")
            {
                BusinessPolicyStore.Update(idPolicy, 0, new Dictionary<string, string> { { "displayName", Request.Form["displayName"] }, { "description", Request.Form["description"] } });
            }
            else if (action == "add")
            {
                var type = Request.Form["type"];
                if (new[] { "Precondition", "Rule", "DecisionTable", "RuleTable" }.Contains(type))
                {
                    BusinessPolicyStore.AddItem(idPolicy, type, Request.Form["name"] ?? ("New" + type));
                }
            }
            var policy = BusinessPolicyStore.Find(idPolicy);
            if (policy == null)
            {
                PageOutput.Write(this, PageOutput.Table("policies", new[] { "Policy", "Description", "Items" }, BusinessPolicyStore.All().Select(p => new object[]
                {
                    PageOutput.Link(Request.Path + "?idPolicy=" + (int?)p["id"], BusinessPolicyStore.Text(p, "displayName")), BusinessPolicyStore.Text(p, "description"), (p["items"] as JArray)?.Count ?? 0
                })));
                return;
            }
            PageOutput.SetText(this, "lblDocumentation", PageOutput.Text("BPDocumentation", "Documentation"));
            PageOutput.SetText(this, "lblRTFLink", "BusinessPolicyDocumentation.aspx?idPolicy=" + idPolicy);
            PageOutput.SetText(this, "lblAttachmentLink", "BusinessPolicyDocumentation.aspx?idPolicy=" + idPolicy + "&download=1");
            PageOutput.SetText(this, "lblEditDefinition", PageOutput.Text("BPEditDefinition", "Definition") + ": " + BusinessPolicyStore.Text(policy, "displayName"));
            PageOutput.SetText(this, "lblEditDefinitionDescription", BusinessPolicyStore.Text(policy, "description"));
            PageOutput.SetText(this, "lblAddPrecondition", PageOutput.Text("BPAddPrecondition", "Add a precondition"));
            PageOutput.SetText(this, "lblAddPolicyRule", PageOutput.Text("BPAddRule", "Add a rule"));
            PageOutput.SetText(this, "lblAddDecisionTable", PageOutput.Text("BPAddDecisionTable", "Add a decision table"));
            PageOutput.SetText(this, "lblAddRuleGroup", PageOutput.Text("BPAddRuleGroup", "Add a rule group"));
            SetButton("btnBack", PageOutput.Text("Back", "Back"));
            SetButton("btnCancel", PageOutput.Text("Cancel", "Cancel"));
            SetButton("btnUpdate", PageOutput.Text("Update", "Update"));
            PageOutput.Write(this, PageOutput.Table("policyItems", new[] { "Type", "Item", "Priority", "Enabled" }, (policy["items"] as JArray ?? new JArray()).OfType<JObject>().Select(i => new object[]
            {
                BusinessPolicyStore.Text(i, "type"), PageOutput.Link(EditorOf(BusinessPolicyStore.Text(i, "type")) + "?idPolicy=" + idPolicy + "&idItem=" + (int?)i["id"], BusinessPolicyStore.Text(i, "displayName")),
                (int?)i["priority"], (bool?)i["enabled"]
            }))
                + "<p><input name=\"displayName\" value=\"" + PageOutput.E(BusinessPolicyStore.Text(policy, "displayName")) + "\"> <input name=\"description\" value=\""
                + PageOutput.E(BusinessPolicyStore.Text(policy, "description")) + "\"> <button type=\"submit\" name=\"action\" value=\"update\">Update</button></p>"
                + "<p><select name=\"type\"><option>Precondition</option><option>Rule</option><option>DecisionTable</option><option>RuleTable</option></select> <input name=\"name\"> "
                + "<button type=\"submit\" name=\"action\" value=\"add\">Add</button></p>");
        }

        private static string EditorOf(string type)
        {
            switch (type)
            {
                case "Precondition": return "BusinessPolicyPrecondition.aspx";
                case "DecisionTable": return "BusinessPolicyDecisionTable.aspx";
                case "RuleTable": return "BusinessPolicyRuleTable.aspx";
                default: return "BusinessPolicyRule.aspx";
            }
        }
    }

    /// <summary>The documentation of a policy (?idPolicy): its definition and items; ?download=1 gives it as a text file.</summary>
    public partial class CBusinessPolicyDocumentation : CBusinessPolicyPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var policy = BusinessPolicyStore.Find(IdPolicy);
            if (policy == null)
            {
                Response.StatusCode = 404;
                PageOutput.Write(this, "<p class=\"error\">" + PageOutput.E("The business policy " + IdPolicy + " does not exist.") + "</p>");
                return;
            }
            var items = (policy["items"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            if (ReadQFInt("download", 0) == 1)
            {
                var text = new StringBuilder(BusinessPolicyStore.Text(policy, "displayName")).Append("\r\n").Append(BusinessPolicyStore.Text(policy, "description")).Append("\r\n");
                foreach (var i in items)
                {
                    text.Append("\r\n").Append(BusinessPolicyStore.Text(i, "type")).Append(' ').Append(BusinessPolicyStore.Text(i, "displayName"))
                        .Append(": if ").Append(BusinessPolicyStore.Text(i, "condition")).Append(" then ").Append(BusinessPolicyStore.Text(i, "then"));
                }
                Response.Clear();
                Response.ContentType = "text/plain";
                Response.AddHeader("Content-Disposition", "attachment; filename=" + BusinessPolicyStore.Text(policy, "name") + ".txt");
                Response.Write(text.ToString());
                Response.Flush();
                Response.SuppressContent = true;
                Context.ApplicationInstance.CompleteRequest();
                return;
            }
            PageOutput.Write(this, "<h2>" + PageOutput.E(BusinessPolicyStore.Text(policy, "displayName")) + "</h2><p>" + PageOutput.E(BusinessPolicyStore.Text(policy, "description")) + "</p>"
                + PageOutput.Table("documentation", new[] { "Type", "Item", "Description", "If", "Then", "Else" }, items.Select(i => new object[]
                {
                    BusinessPolicyStore.Text(i, "type"), BusinessPolicyStore.Text(i, "displayName"), BusinessPolicyStore.Text(i, "description"),
                    BusinessPolicyStore.Text(i, "condition"), BusinessPolicyStore.Text(i, "then"), BusinessPolicyStore.Text(i, "else")
                })));
        }
    }

    /// <summary>
    /// The editor of one policy item (?idPolicy, ?idItem): shows its condition, then and else
    /// statements in a form; a POST action=save stores the posted condition, then and else. The page's
    /// if/then container (ifThenContainer) shows its else block (ShowThenElse) when the item has an else.
    /// </summary>
    public abstract partial class CBusinessPolicyItemEditor : CBusinessPolicyPage
    {
        protected abstract string ItemType { get; }

        protected abstract string[] Buttons { get; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (var id in Buttons)
            {
                SetButton(id, PageOutput.Text(id, id.Substring(3)));
            }
            if (Request.HttpMethod == "POST" && Request.Form["action"] == "save")
            {
                var saved = BusinessPolicyStore.Update(IdPolicy, IdItem, new Dictionary<string, string>
                {
                    { "condition", Request.Form["condition"] }, { "then", Request.Form["then"] }, { "else", Request.Form["else"] }
                });
                PageOutput.Write(this, "<p class=\"message\">" + PageOutput.E(saved ? PageOutput.Text("Saved", "Saved.") : PageOutput.Text("BPItemNotFound", "There is no such item.")) + "</p>");
            }
            var item = BusinessPolicyStore.FindItem(IdPolicy, IdItem);
            if (item == null)
            {
                PageOutput.Write(this, "<p class=\"error\">" + PageOutput.E(PageOutput.Text("BPItemNotFound", "There is no such item.")) + "</p>");
                return;
            }
            var ifThenContainer = FindControl("ifThenContainer");
            ifThenContainer?.GetType().GetProperty("ShowThenElse")?.SetValue(ifThenContainer, BusinessPolicyStore.Text(item, "else") != "");
            PageOutput.Write(this, "<h3>" + PageOutput.E(ItemType + ": " + BusinessPolicyStore.Text(item, "displayName")) + "</h3>"
                + "<p><label>If <input name=\"condition\" value=\"" + PageOutput.E(BusinessPolicyStore.Text(item, "condition")) + "\"></label></p>"
                + "<p><label>Then <input name=\"then\" value=\"" + PageOutput.E(BusinessPolicyStore.Text(item, "then")) + "\"></label></p>"
                + "<p><label>Else <input name=\"else\" value=\"" + PageOutput.E(BusinessPolicyStore.Text(item, "else")) + "\"></label></p>"
                + "<p><button type=\"submit\" name=\"action\" value=\"save\">Save</button></p>");
        }
    }

    public partial class CBusinessPolicyPrecondition : CBusinessPolicyItemEditor
    {
        /// <summary>The precondition page checks the designer authorization in its own Page_Load.</summary>
        protected override bool ChecksDesignerAuthorization => false;

        protected override string ItemType => "Precondition";

        protected override string[] Buttons => new[] { "btnReloadPrecondition", "btnSavePrecondition" };
    }

    public partial class CBusinessPolicyRule : CBusinessPolicyItemEditor
    {
        protected override string ItemType => "Rule";

        protected override string[] Buttons => new[] { "btnReloadRule", "btnSaveRule" };
    }

    public partial class CBusinessPolicyRuleTable : CBusinessPolicyItemEditor
    {
        protected override string ItemType => "RuleTable";

        protected override string[] Buttons => new[] { "btnReload", "btnSave", "btnDiscard", "btnApply" };
    }

    public partial class CBusinessDecisionTable : CBusinessPolicyItemEditor
    {
        protected override string ItemType => "DecisionTable";

        protected override string[] Buttons => new[] { "btnReloadRule", "btnSaveRule" };
    }
}
