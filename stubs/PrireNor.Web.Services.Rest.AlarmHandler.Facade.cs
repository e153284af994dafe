// Stand-in for the missing product library PrireNor.Web.Services.Rest.AlarmHandler.Facade: the alarms
// of process tasks and their recipients, kept in memory and seeded from stubs/seed.json ("alarms";
// tasks from "processes", recipients from "users").
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using PrireNor.Web.Services.Rest.AlarmHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;

namespace PrireNor.Web.Services.Rest.AlarmHandler.Facade
{
    public partial interface IAlarmHandlerFacade
    {
        List<KeyValueVO> GetAlarmRecipients(int idAlarm);

        List<KeyValueVO> GetBossLevel();

        bool DeleteAlarm(int idAlarm);

        /// <summary>Deletes the given alarm recipients; answers, for each id, whether it was deleted.</summary>
        Dictionary<int, bool> DeleteRecipientsToAlarm(List<int> idRecipients);

        bool EditAlarm(Alarm alarm);

        bool AddAlarm(Alarm alarm);

        bool AddRecipientToAlarm(int idAlarm, Guid idRecipient);

        List<KeyValueVO> GetLapseMode();

        List<KeyValueVO> GetRecurrMode();

        List<KeyValueVO> GetScheduleType();

        List<Alarm> GetTaskAlarms(int idTask);

        /// <summary>Switches the alarms of a task on when they are off and off when they are on.</summary>
        bool EnableDiableAlarms(int idTask);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AlarmHandlerFacade : IAlarmHandlerFacade
    {
        private class RecipientRecord
        {
            public int Id;
            public int IdAlarm;
            public Guid Recipient;
        }

        private readonly object _lock = new object();
        private readonly List<Alarm> _alarms = new List<Alarm>();
        private readonly List<RecipientRecord> _recipients = new List<RecipientRecord>();
        private int _nextAlarm = 1;
        private int _nextRecipient = 1;

        private static readonly string[] LapseModes = { "Working days", "Calendar days" };
        private static readonly string[] RecurrModes = { "Once", "Recurrent" };
        private static readonly string[] ScheduleTypes = { "No alarms", "Until the case leaves this task", "During the whole case" };

        public AlarmHandlerFacade()
        {
            foreach (JObject seed in Stubs.SeedData.Array("alarms").OfType<JObject>())
            {
                var alarm = new Alarm
                {
                    IdAlarm = (int)seed["id"],
                    IdTask = (int)seed["task"],
                    LapseMode = Lookup(LapseModes, (int?)seed["lapseMode"] ?? 0),
                    RecurrMode = Lookup(RecurrModes, (int?)seed["recurrMode"] ?? 0),
                    ScheduleType = Lookup(ScheduleTypes, (int?)seed["scheduleType"] ?? 1),
                    AlarmTime = (int?)seed["alarmTime"] ?? 0,
                    AlarmRecurrTime = (int?)seed["alarmRecurrTime"] ?? 0,
                    SendToCurrAssignee = (int?)seed["sendToCurrentAssignee"] ?? 0
                };
                alarm.SendAlarms = (bool?)seed["active"] ?? alarm.SendToCurrAssignee == 1;
                _alarms.Add(alarm);
                _nextAlarm = Math.Max(_nextAlarm, alarm.IdAlarm + 1);
                foreach (var recipient in (seed["recipients"] as JArray ?? new JArray()))
                {
                    _recipients.Add(new RecipientRecord { Id = _nextRecipient++, IdAlarm = alarm.IdAlarm, Recipient = Guid.Parse((string)recipient) });
                }
            }
        }

        private static KeyValueVO Lookup(string[] names, int id)
        {
            return id >= 0 && id < names.Length ? new KeyValueVO { Id = id, DisplayName = names[id] } : null;
        }

        private static List<KeyValueVO> List(string[] names)
        {
            return names.Select((name, i) => new KeyValueVO { Id = i, DisplayName = name }).ToList();
        }

        private static bool TaskExists(int idTask)
        {
            return Stubs.SeedData.Array("processes").SelectMany(p => p["tasks"] as JArray ?? new JArray())
                .Any(t => (int?)t["id"] == idTask);
        }

        private static Alarm Copy(Alarm alarm)
        {
            return (Alarm)alarm.GetType().GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(alarm, null);
        }

        public List<KeyValueVO> GetAlarmRecipients(int idAlarm)
        {
            lock (_lock)
            {
                return _recipients.Where(r => r.IdAlarm == idAlarm).Select(r => new KeyValueVO
                {
                    Id = r.Id,
                    Guid = r.Recipient,
                    DisplayName = Stubs.Users.All().FirstOrDefault(u => u.Guid == r.Recipient)?.FullName ?? r.Recipient.ToString()
                }).ToList();
            }
        }

        public List<KeyValueVO> GetBossLevel()
        {
            var levels = new List<KeyValueVO>();
            var name = "boss";
            for (int level = 0; level < 6; level++)
            {
                levels.Add(new KeyValueVO { Id = level, DisplayName = name });
                name = "boss of " + name;
            }
            return levels;
        }

        public bool DeleteAlarm(int idAlarm)
        {
            lock (_lock)
            {
                _recipients.RemoveAll(r => r.IdAlarm == idAlarm);
                return _alarms.RemoveAll(a => a.IdAlarm == idAlarm) > 0;
            }
        }

        public Dictionary<int, bool> DeleteRecipientsToAlarm(List<int> idRecipients)
        {
            var result = new Dictionary<int, bool>();
            lock (_lock)
            {
                foreach (var id in idRecipients ?? new List<int>())
                {
                    result[id] = _recipients.RemoveAll(r => r.Id == id) > 0;
                }
            }
            return result;
        }

        private static bool IsValid(Alarm alarm)
        {
            return alarm != null && TaskExists(alarm.IdTask) && alarm.LapseMode != null && alarm.RecurrMode != null && alarm.ScheduleType != null;
        }

        public bool EditAlarm(Alarm alarm)
        {
            if (!IsValid(alarm)) return false;
            lock (_lock)
            {
                var index = _alarms.FindIndex(a => a.IdAlarm == alarm.IdAlarm);
                if (index < 0) return false;
                var stored = Copy(alarm);
                // Times that were not sent keep the stored values.
                if (alarm.AlarmTime == 0) stored.AlarmTime = _alarms[index].AlarmTime;
                if (alarm.AlarmRecurrTime == 0) stored.AlarmRecurrTime = _alarms[index].AlarmRecurrTime;
                _alarms[index] = stored;
                return true;
            }
        }

        public bool AddAlarm(Alarm alarm)
        {
            if (!IsValid(alarm)) return false;
            lock (_lock)
            {
                var stored = Copy(alarm);
                stored.IdAlarm = _nextAlarm++;
                alarm.IdAlarm = stored.IdAlarm;
                _alarms.Add(stored);
                return true;
            }
        }

        public bool AddRecipientToAlarm(int idAlarm, Guid idRecipient)
        {
            lock (_lock)
            {
                if (!_alarms.Any(a => a.IdAlarm == idAlarm)) return false;
                if (!Stubs.Users.All().Any(u => u.Guid == idRecipient)) return false;
                if (_recipients.Any(r => r.IdAlarm == idAlarm && r.Recipient == idRecipient)) return true;
                _recipients.Add(new RecipientRecord { Id = _nextRecipient++, IdAlarm = idAlarm, Recipient = idRecipient });
                return true;
            }
        }

        public List<KeyValueVO> GetLapseMode() => List(LapseModes);

        public List<KeyValueVO> GetRecurrMode() => List(RecurrModes);

        public List<KeyValueVO> GetScheduleType() => List(ScheduleTypes);

        public List<Alarm> GetTaskAlarms(int idTask)
        {
            lock (_lock)
            {
                return _alarms.Where(a => a.IdTask == idTask).Select(Copy).ToList();
            }
        }

        public bool EnableDiableAlarms(int idTask)
        {
            lock (_lock)
            {
                var alarms = _alarms.Where(a => a.IdTask == idTask).ToList();
                if (alarms.Count == 0) return false;
                var enable = !alarms.Any(a => a.SendAlarms);
                alarms.ForEach(a => a.SendAlarms = enable);
                return true;
            }
        }
    }
}
