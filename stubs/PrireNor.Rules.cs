// Stand-in for the missing product library PrireNor.Rules: the rule engine. A rule is found by its guid
// among the entities' actions of the seed data; evaluating an unknown rule writes the error to the event
// log and gives null.
using System;
using System.Linq;
using Prirenor.UtilCommon.Logger.EventLogCore;

namespace PrireNor.Rules
{
    public static partial class CRuleEngine
    {
        /// <summary>
        /// Evaluates the rule on the case; the result is the action's definition (JSON) found for the
        /// rule's guid, or null (with an event-log error) when there is none.
        /// </summary>
        public static object evalRule(Guid ruleGuid, int idCase, string xPathContext, object parameters)
        {
            var action = Stubs.SeedData.Array("entities")
                .SelectMany(e => e["actions"] ?? new Newtonsoft.Json.Linq.JArray())
                .FirstOrDefault(a => string.Equals((string)a["guid"], ruleGuid.ToString(), StringComparison.OrdinalIgnoreCase));
            if (action == null)
            {
                Prirenor.Injection.ServiceLocator.GlobalLazyComponentForLegacyCode<IEventLogService>.Service
                    .WriteErrorInEventLog("Rule " + ruleGuid + " was not found (case " + idCase + ").");
                return null;
            }
            return action.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
