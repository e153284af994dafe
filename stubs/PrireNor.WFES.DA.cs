// Stand-in for the missing product library PrireNor.WFES.DA: the process engine's data access
// (counts of the in-memory engine state, Stubs.ProcessEngine).
using System.Linq;

namespace PrireNor.WFES.DA
{
    public static partial class CWorkItemDA
    {
        /// <summary>The pending workitems of open cases assigned to the user.</summary>
        public static int GetCurrentWorkitemsCount(int idUser)
        {
            return Stubs.ProcessEngine.Cases().Where(c => c.IsOpen).SelectMany(c => c.Pending).Count(w => w.AssigneeId == idUser);
        }
    }
}
