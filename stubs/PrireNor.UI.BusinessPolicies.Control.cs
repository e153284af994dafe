// Stand-in for the missing product library PrireNor.UI.BusinessPolicies.Control: the side panels of the
// business-policy editor (an item's components and properties, the toolbox, the vocabulary context),
// over the policies of PrireNor.UI.BusinessPolicies.BusinessPolicyStore; the vocabulary context reads the
// vocabulary service (IVocabularyFacade), so a definition changed through api/vocabularies shows there.
using System;
using System.Linq;
using PrireNor.UI.BusinessPolicies;
using PrireNor.UI.WFBiz;
using PrireNor.Web.Interfaces.Vocabulary;
using Prirenor.Injection;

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

    /// <summary>
    /// The vocabulary that a policy's expressions may use: the definitions of the vocabularies of the policy's process, as the
    /// vocabulary service (IVocabularyFacade, the one behind api/vocabularies) holds them for the signed-in user.
    /// </summary>
    public partial class CPolicyItemVocabularyContext : CBusinessPolicyPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var process = (int?)BusinessPolicyStore.Find(IdPolicy)?["process"];
            var processGuid = process == null ? (Guid?)null : Stubs.ProcessEngine.FindProcess(process.Value)?.Guid;
            var vocabularies = ServiceLocator.GlobalLazyComponentForLegacyCode<IVocabularyFacade>.Service;
            var credential = oUser?.Credential;
            var definitions = vocabularies.GetAllApplicationsNode(credential).Applications.SelectMany(a => a.Processes)
                .Where(p => process == null || p.Id == processGuid).SelectMany(p => p.Vocabularies)
                .SelectMany(v => vocabularies.GetDefinitionsByVocabulary(v.Id, credential).Definitions.Select(d => new object[] { v.Name, d.Name, d.Value }));
            PageOutput.Write(this, PageOutput.Table("vocabulary", new[] { "Vocabulary", "Term", "Value" }, definitions));
        }
    }
}
