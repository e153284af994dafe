/*
 * Converts process-related results into JSON content for the REST controllers, with one Serialize
 * overload per result type. The compiler picks the overload from the argument's static type, so
 * each new result type needs an overload here and in every implementation.
 */
using Prirenor.BusinessEntities.Processes;
using PrireNor.Defs.WFES;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using System.Collections.Generic;

namespace PrivaTo.Rest.Controllers.Processes
{
    public interface IProcessSerializer
    {
        JsonContent Serialize(VersionVO response);
        JsonContent Serialize(List<CWorkflowClassVO> response);
        /// <summary>
        /// Takes a label next to the categories data. The label-less CategoriesData overload is a
        /// separate member and can produce different output.
        /// </summary>
        JsonContent Serialize(string label, CategoriesData response);
        JsonContent Serialize(List<CApplicationVO> response);
        JsonContent Serialize(CasesList response);
        JsonContent Serialize(CustomizedColumnsDataInfo response);
        JsonContent Serialize(List<WFClassInfo> response);
        JsonContent Serialize(CategoriesData response);
        JsonContent Serialize(CustomizedColumnsData response);
        JsonContent Serialize(Proccesses response);
        JsonContent Serialize(List<TasksInfoVO> response);
        JsonContent Serialize(List<Dictionary<string, string>> response);
        JsonContent Serialize(List<Task> response);
        JsonContent Serialize(Workflow response);
        JsonContent Serialize(Task response);
        JsonContent Serialize(Dictionary<ApplicationInfoVO, List<CategoryInfo>> response);
        JsonContent Serialize(StartedProcess response);
    }
}
