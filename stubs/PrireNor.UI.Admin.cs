// Stand-in for the missing product library PrireNor.UI.Admin: administration pages of the designer
// tools (the alarms of a task).
using System;
using System.Linq;
using PrireNor.UI.WFBiz;
using PrireNor.Web.Services.Rest.AlarmHandler.Facade;
using Prirenor.Injection;

namespace PrireNor.UI.Admin
{
    /// <summary>
    /// The alarms of a task (?idTask; every task's when absent), from the alarm stand-in; a POST
    /// action=toggle switches the task's alarms on or off.
    /// </summary>
    public partial class CAlarmTaskAdmin : CAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var alarms = ServiceLocator.GlobalLazyComponentForLegacyCode<IAlarmHandlerFacade>.Service;
            var idTask = ReadQFInt("idTask", 0);
            if (Request.HttpMethod == "POST" && Request.Form["action"] == "toggle" && idTask != 0)
            {
                alarms.EnableDiableAlarms(idTask);
            }
            var tasks = Stubs.ProcessEngine.Processes().SelectMany(p => p.Tasks).Where(t => idTask == 0 || t.Id == idTask).ToList();
            PageOutput.Write(this, PageOutput.Table("alarms", new[] { "Task", "Alarm", "Time (min)", "Recurrence (min)", "Sends", "Recipients" }, tasks.SelectMany(t =>
                alarms.GetTaskAlarms(t.Id).Select(a => new object[]
                {
                    PageOutput.Link(Request.Path + "?idTask=" + t.Id, t.DisplayName), a.IdAlarm, a.AlarmTime, a.AlarmRecurrTime, a.SendAlarms,
                    alarms.GetAlarmRecipients(a.IdAlarm).Count
                })))
                + (idTask != 0 ? "<form method=\"post\"><button type=\"submit\" name=\"action\" value=\"toggle\">Switch alarms on/off</button></form>" : ""));
        }
    }
}
