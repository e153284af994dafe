// Stand-in for the missing product library PrireNor.UI.AJAX.Action.WorkPortal: the work portal's AJAX
// answers (the removal of a smart folder).
using Prirenor.UtilCommon.JSON;

namespace PrireNor.UI.AJAX.Action.WorkPortal
{
    public static partial class RemoveSmartFolderAction
    {
        public static JSONObject Serialize(int idSmartFolder, bool done, string message)
        {
            return new JSONObject().put("idSmartFolder", idSmartFolder).put("done", done).put("message", message);
        }
    }
}
