// Stand-in for the missing product library PrireNor.Web.Services.Rest.AlarmHandler.Model.ValueObject:
// the alarm of a process task, as the alarm handler reads and writes it.
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;

namespace PrireNor.Web.Services.Rest.AlarmHandler.Model.ValueObject
{
    public partial class Alarm
    {
        public int IdAlarm { get; set; }
        public int IdTask { get; set; }
        public KeyValueVO RecurrMode { get; set; }
        public KeyValueVO LapseMode { get; set; }
        public KeyValueVO ScheduleType { get; set; }

        /// <summary>Minutes before the alarm fires.</summary>
        public int AlarmTime { get; set; }

        /// <summary>Minutes between recurrent alarms.</summary>
        public int AlarmRecurrTime { get; set; }

        public bool SendAlarms { get; set; }
        public int SendToCurrAssignee { get; set; }
    }
}
