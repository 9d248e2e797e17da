// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events), which no package
// registry serves: only the members this project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Microsoft.Practices.Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public interface IEventAggregator
    {
        /// <summary>
        /// This stub accepts any type with a parameterless constructor. Prism's GetEvent also
        /// constrains the type to EventBase, which this CompositePresentationEvent does not derive
        /// from.
        /// </summary>
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    /// <summary>One event instance per event type, made on first request.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    _events[typeof(TEventType)] = existing = new TEventType();
                }
                return (TEventType)existing;
            }
        }
    }

    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// These overloads return nothing in this stub. Prism's Subscribe overloads return a
        /// SubscriptionToken that can be passed to Unsubscribe.
        /// </summary>
        public void Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread, false, null);

        public void Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false, null);

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_subscriptions)
            {
                _subscriptions.Add(new Subscription(action, threadOption, keepSubscriberReferenceAlive, filter));
            }
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Matches(subscriber));
            }
        }

        /// <summary>Drops subscribers that were collected, then hands the payload to each live one whose filter accepts it.</summary>
        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> targets;
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => !s.IsAlive);
                targets = _subscriptions.Select(s => s.GetExecutionAction(payload)).Where(a => a != null).ToList();
            }
            foreach (var target in targets)
            {
                target(payload);
            }
        }

        private sealed class Subscription
        {
            private readonly Action<TPayload> _strongAction;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly ThreadOption _threadOption;
            private readonly Predicate<TPayload> _filter;

            public Subscription(Action<TPayload> action, ThreadOption threadOption, bool keepAlive, Predicate<TPayload> filter)
            {
                // Static methods have no target to lose, so they are held like kept-alive ones.
                if (keepAlive || action.Target == null) _strongAction = action;
                else
                {
                    _target = new WeakReference(action.Target);
                    _method = action.Method;
                }
                _threadOption = threadOption;
                _filter = filter;
            }

            public bool IsAlive => _strongAction != null || _target.IsAlive;

            public bool Matches(Action<TPayload> action) =>
                _strongAction != null ? _strongAction == action : _method == action.Method && ReferenceEquals(_target.Target, action.Target);

            private Action<TPayload> Action
            {
                get
                {
                    if (_strongAction != null) return _strongAction;
                    var target = _target.Target;
                    return target == null ? null : (Action<TPayload>)_method.CreateDelegate(typeof(Action<TPayload>), target);
                }
            }

            public Action<TPayload> GetExecutionAction(TPayload payload)
            {
                var action = Action;
                if (action == null || (_filter != null && !_filter(payload))) return null;
                switch (_threadOption)
                {
                    case ThreadOption.UIThread:
                        return p => Deployment.Current.Dispatcher.BeginInvoke(() => action(p));
                    case ThreadOption.BackgroundThread:
                        return p => ThreadPool.QueueUserWorkItem(_ => action(p));
                    default:
                        return action;
                }
            }
        }
    }
}
