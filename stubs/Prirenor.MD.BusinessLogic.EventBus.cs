// Stand-in for the missing product library Prirenor.MD.BusinessLogic.EventBus: the metadata event bus,
// in memory: published messages go to the subscribers of their topic and are kept for reading.
using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.MD.BusinessEntities.EventBus;

namespace Prirenor.MD.BusinessLogic.EventBus
{
    public partial interface IEventBus
    {
        void Publish(EventBusMessage message);

        void Subscribe(string topic, Action<EventBusMessage> handler);

        List<EventBusMessage> Published(string topic);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class EventBus : IEventBus
    {
        private readonly List<EventBusMessage> _messages = new List<EventBusMessage>();
        private readonly List<KeyValuePair<string, Action<EventBusMessage>>> _handlers = new List<KeyValuePair<string, Action<EventBusMessage>>>();

        public void Publish(EventBusMessage message)
        {
            List<Action<EventBusMessage>> handlers;
            lock (_messages)
            {
                _messages.Add(message);
                handlers = _handlers.Where(h => h.Key == message.Topic).Select(h => h.Value).ToList();
            }
            handlers.ForEach(h => h(message));
        }

        public void Subscribe(string topic, Action<EventBusMessage> handler)
        {
            lock (_messages)
            {
                _handlers.Add(new KeyValuePair<string, Action<EventBusMessage>>(topic, handler));
            }
        }

        public List<EventBusMessage> Published(string topic)
        {
            lock (_messages)
            {
                return _messages.Where(m => m.Topic == topic).ToList();
            }
        }
    }
}
