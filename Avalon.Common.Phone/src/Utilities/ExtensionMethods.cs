/*
 * Extends Prism's IEventAggregator so that each message type T gets its own
 * CompositePresentationEvent<T>, letting publishers and subscribers meet by type alone without
 * declaring event classes. Every call goes through DispatcherHelper.InvokeOnUiThread: it runs at
 * once on the UI thread, but from another thread it is queued and returns before the publish or
 * subscribe has taken place.
 */
#region

using Microsoft.Practices.Prism.Events;

#endregion

namespace Avalon.Common.Utilities
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// A Subscribe queued from a background thread may not be in place yet when a Publish runs,
        /// and then that subscriber misses the message.
        /// </summary>
        public static void Publish<T>(this IEventAggregator eventAggregator, T message)
        {
            DispatcherHelper.InvokeOnUiThread(() =>
                {
                    var eventBus = GetEventBus<T>(eventAggregator);
                    eventBus.Publish(message);
                });
        }

        public static void Subscribe<T>(this IEventAggregator eventAggregator, System.Action<T> action)
        {
            DispatcherHelper.InvokeOnUiThread(() =>
                {
                    var eventBus = GetEventBus<T>(eventAggregator);
                    eventBus.Subscribe(action);
                });
        }

        /// <summary>
        /// With keepSubscriberReferenceAlive false, Prism holds the action weakly, so the
        /// subscription can end once its target is collected.
        /// </summary>
        public static void Subscribe<T>(this IEventAggregator eventAggregator, System.Action<T> action, bool keepSubscriberReferenceAlive)
        {
            DispatcherHelper.InvokeOnUiThread(() =>
                {
                    var eventBus = GetEventBus<T>(eventAggregator);
                    eventBus.Subscribe(action, keepSubscriberReferenceAlive);
                });
        }
        /// <summary>
        /// The thread option sets where the handler later runs, separate from the UI thread used
        /// here to register it.
        /// </summary>
        public static void Subscribe<T>(this IEventAggregator eventAggregator, System.Action<T> action, ThreadOption threadOption)
        {
            DispatcherHelper.InvokeOnUiThread(() =>
                {
                    var eventBus = GetEventBus<T>(eventAggregator);
                    eventBus.Subscribe(action, threadOption);
                });
        }

        public static void Subscribe<T>(this IEventAggregator eventAggregator, System.Action<T> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, System.Predicate<T> where)
        {
            DispatcherHelper.InvokeOnUiThread(() =>
                {
                    var eventBus = GetEventBus<T>(eventAggregator);
                    eventBus.Subscribe(action, threadOption, keepSubscriberReferenceAlive, where);
                });
        }

        /// <summary>
        /// Prism matches the subscription by delegate equality, so pass the same delegate used to
        /// subscribe.
        /// </summary>
        public static void Unsubscribe<T>(this IEventAggregator eventAggregator, System.Action<T> action)
        {
            DispatcherHelper.InvokeOnUiThread(() =>
                {
                    var eventBus = GetEventBus<T>(eventAggregator);
                    eventBus.Unsubscribe(action);
                });
        }

        /// <summary>
        /// Prism's GetEvent hands back the same event instance for the same type, which is what
        /// pairs publishers and subscribers of T.
        /// </summary>
        private static CompositePresentationEvent<T> GetEventBus<T>(IEventAggregator eventAggregator)
        {
            return eventAggregator.GetEvent<CompositePresentationEvent<T>>();
        }
    }
}
