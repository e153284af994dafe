// Stand-in for the missing product library PrireNor.UI.BusinessPolicies.Control: the side panels of the
// business-policy editor (an item's components and properties, the toolbox, the vocabulary context),
// over the policies of PrireNor.UI.BusinessPolicies.BusinessPolicyStore.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.UI.BusinessPolicies;
using PrireNor.UI.WFBiz;

namespace PrireNor.UI.BusinessPolicies.Control
{
    /// <summary>The components of an item (?idPolicy, ?idItem): its condition and its statements.</summary>
    public partial class CPolicyItemComponents : CBusinessPolicyPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var item = BusinessPolicyStore.FindItem(IdPolicy, IdItem);
            PageOutput.Write(this, PageOutput.Table("components", new[] { "Component", "Expression" }, new[] { "condition", "then", "else" }
                .Where(k => item?[k] != null).Select(k => new object[] { k, BusinessPolicyStore.Text(item, k) })));
        }
    }

    /// <summary>The properties of an item (?idPolicy, ?idItem): name, display name, description, priority, enabled, from, to.</summary>
    public partial class CPolicyItemProperties : CBusinessPolicyPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var item = BusinessPolicyStore.FindItem(IdPolicy, IdItem);
            if (item == null)
            {
                PageOutput.Write(this, "<p class=\"error\">" + PageOutput.E(PageOutput.Text("BPItemNotFound", "There is no such item.")) + "</p>");
                return;
            }
            PageOutput.SetText(this, "lblName", "Name: " + BusinessPolicyStore.Text(item, "name"));
            PageOutput.SetText(this, "lblDisplayName", "Display name: " + BusinessPolicyStore.Text(item, "displayName"));
            PageOutput.SetText(this, "lblDescription", "Description: " + BusinessPolicyStore.Text(item, "description"));
            PageOutput.SetText(this, "lblPriority", "Priority: " + (int?)item["priority"]);
            PageOutput.SetText(this, "lblEnabled", "Enabled: " + (bool?)item["enabled"]);
            PageOutput.SetText(this, "lblEnabledFrom", "From: " + BusinessPolicyStore.Text(item, "enabledFrom"));
            PageOutput.SetText(this, "lblEnabledTo", "To: " + BusinessPolicyStore.Text(item, "enabledTo"));
        }
    }

    /// <summary>The toolbox: the kinds of element an item's expressions are made of.</summary>
    public partial class CPolicyItemToolbox : CBusinessPolicyPage
    {
        private static readonly string[][] Tools =
        {
            new[] { "Condition", "Compares an attribute with a value" }, new[] { "And", "Both conditions" }, new[] { "Or", "Either condition" },
            new[] { "Assignment", "Sets an attribute" }, new[] { "Constant", "A fixed value (true, false, number, text)" }
        };

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.Write(this, PageOutput.Table("toolbox", new[] { "Element", "Use" }, Tools.Select(t => new object[] { t[0], t[1] })));
        }
    }

    /// <summary>The vocabulary that a policy's expressions may use: the definitions of the vocabularies of the policy's process (seed "vocabularies").</summary>
    public partial class CPolicyItemVocabularyContext : CBusinessPolicyPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var process = (int?)BusinessPolicyStore.Find(IdPolicy)?["process"];
            var definitions = Stubs.SeedData.Array("vocabularies").OfType<JObject>().Where(v => process == null || (int?)v["process"] == process)
                .SelectMany(v => (v["definitions"] as JArray ?? new JArray()).OfType<JObject>().Select(d => new object[] { (string)v["name"], (string)d["name"], (string)d["value"] }));
            PageOutput.Write(this, PageOutput.Table("vocabulary", new[] { "Vocabulary", "Term", "Value" }, definitions));
        }
    }
}
