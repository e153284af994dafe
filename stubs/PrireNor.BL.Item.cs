// Stand-in for the missing product library PrireNor.BL.Item: the workflow items' business object
// (task definitions of the process engine, Stubs.ProcessEngine).
using PrireNor.WFES;

namespace PrireNor.BL.Item
{
    public partial class CItemWFBiz
    {
        /// <summary>The task with that id; a bare task of that id when the engine has none.</summary>
        public CTask GetTaskInfo(int idTask)
        {
            var task = Stubs.ProcessEngine.FindTask(idTask);
            return task != null ? new CTask(task) : new CTask { Id = idTask, DisplayName = "", Guid = Stubs.ProcessEngine.StableGuid("task", idTask) };
        }
    }
}
