// Stand-in for the missing product library PrireNor.Web.Interfaces.QuickAction: the quick actions a
// case list offers on the activities of its tasks (take the activity, reassign it).
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.UtilCommon.JSON;

namespace PrireNor.Web.Interfaces.QuickAction
{
    public partial interface IQuickActionManager
    {
        /// <summary>The quick actions of each task given: [{"idTask":..,"actions":[{"name":..,"displayName":..}]}].</summary>
        JSONArray GetActionsByListIdTask(HashSet<int> listIdTask);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class QuickActionManager : IQuickActionManager
    {
        public JSONArray GetActionsByListIdTask(HashSet<int> listIdTask)
        {
            var result = new JSONArray();
            foreach (var idTask in (listIdTask ?? new HashSet<int>()).OrderBy(t => t))
            {
                var task = Stubs.ProcessEngine.FindTask(idTask);
                if (task == null) continue;
                var actions = new JSONArray();
                actions.put(new JSONObject().put("name", "TakeOwnership").put("displayName", "Take " + task.DisplayName));
                actions.put(new JSONObject().put("name", "Reassign").put("displayName", "Reassign " + task.DisplayName));
                result.put(new JSONObject().put("idTask", idTask).put("actions", actions));
            }
            return result;
        }
    }
}
