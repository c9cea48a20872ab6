// Stand-in for the Prism library (Prism.Core, Prism.Wpf, Prism.Unity), which NuGet does not serve
// here. Only the members that the program calls, written from its callers.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Holds one event object per event type; every GetEvent of the same type returns it.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Delivers synchronously, on the publisher's thread, to the subscribers in subscription order.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Delegate> subscribers = new List<Delegate>();

        protected void Add(Delegate subscriber)
        {
            lock (subscribers)
                subscribers.Add(subscriber);
        }

        protected Delegate[] Subscribers()
        {
            lock (subscribers)
                return subscribers.ToArray();
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => Add(action);

        public void Publish()
        {
            foreach (Action action in Subscribers())
                action();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => Add(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in Subscribers())
                action(payload);
        }
    }
}

namespace Prism.Modularity
{
    public interface IModule
    {
    }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase
    {
    }
}
