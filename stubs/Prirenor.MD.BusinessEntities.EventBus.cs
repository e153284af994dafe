// Stand-in for the missing product library Prirenor.MD.BusinessEntities.EventBus: a message of the
// metadata event bus.
using System;

namespace Prirenor.MD.BusinessEntities.EventBus
{
    public partial class EventBusMessage
    {
        public string Topic { get; set; }

        public string Payload { get; set; }

        public DateTime Date { get; set; } = DateTime.Now;
    }
}
