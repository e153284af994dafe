/*
 * Contract for a controller that returns processes as JSON content. Every argument is optional, so
 * callers pass only the filters they need.
 */
using PrivaTo.Rest.Controllers.ControllerUtil.Content;

namespace PrivaTo.Rest.Controllers.Processes
{
    public interface IProcessesRestController
    {
        JsonContent GetAllProcesses(
            string taskState = null,
            bool onlyFavorites = false,
            bool myActivities = false,
            int idCustomFolder = -1,
            int idSimpleSmartFolder = -1,
            int idWorkflow = -1,
            bool mobileDevice = false);
    }
}
