// Stand-in for the missing product library PrireNor.Render.JQuery.Facade: the render layer's workflow
// facade (reads a workitem of a case from the process engine's state).
using System.Collections.Generic;
using PrireNor.WFES;

namespace PrireNor.Render.JQuery.Facade
{
    public partial class WFEFacade
    {
        private static readonly WFEFacade Instance = new WFEFacade();

        public static WFEFacade GetInstance() => Instance;

        /// <summary>The workitem of the case; KeyNotFoundException when the case has no such workitem.</summary>
        public CWorkItem GetWorkItem(PrireNor.Defs.ICredential credential, int idCase, long idWorkItem)
        {
            var workItem = Stubs.ProcessEngine.FindWorkItem(idWorkItem);
            if (workItem == null || workItem.CaseId != idCase)
            {
                throw new KeyNotFoundException($"Case {idCase} has no workitem {idWorkItem}.");
            }
            return new CWorkItem(workItem);
        }
    }
}
