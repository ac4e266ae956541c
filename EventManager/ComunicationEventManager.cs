/*
 * A single shared instance starts one background thread that takes posted messages off a queue in
 * order and hands each to every matching listener of the subscribed clients. Listeners are
 * one-parameter methods carrying EventListenerAttribute, found by reflection, cached per client
 * type and matched on the subscription's context, the message topic and the parameter type. The
 * queue, the subscriptions and the listener cache each have their own lock, and Stop ends the
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace EventManager
{
    /// <summary>
    /// Delivers posted messages, in the order posted, from one dispatching thread to the listener
    /// methods of the clients subscribed to a context.
    /// </summary>
    public class ComunicationEventManager
    {
        /// <summary>
        /// Created eagerly, so the dispatching thread starts the first time the class is used and
        /// runs until Stop.
        /// </summary>
        private static readonly ComunicationEventManager _instance = new ComunicationEventManager();

        public static ComunicationEventManager Instance
        {
            get { return _instance; }
        }

        private class Subscription
        {
            public string Context;
            public object Client;
            public SynchronizationContext SynchronizationContext;
        }

        /// <summary>
        /// Also the monitor Run waits on; PostMessage and Stop pulse it while holding the same
        /// lock.
        /// </summary>
        private readonly List<Message> _queue = new List<Message>();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        /// <summary>
        /// Listener methods with their attributes per client type, filled once per type by
        /// GetListeners and never emptied.
        /// </summary>
        private readonly Dictionary<Type, List<KeyValuePair<EventListenerAttribute, MethodInfo>>> _listeners =
            new Dictionary<Type, List<KeyValuePair<EventListenerAttribute, MethodInfo>>>();
        /// <summary>
        /// Written under the queue lock and read by Run on its own thread.
        /// </summary>
        private volatile bool _running;

        private ComunicationEventManager()
        {
            _running = true;
            new Thread(Run) { IsBackground = true, Name = "Event Manager Thread" }.Start();
        }

        /// <summary>
        /// A waiting message that can join the new one absorbs it; otherwise the message is queued.
        /// </summary>
        public void PostMessage(Message message)
        {
            lock (_queue)
            {
                // Only the first waiting message that accepts the new one absorbs it; the new
                // message is then never queued and is delivered through that older message's place
                // in order.
                var waiting = _queue.FirstOrDefault(m => m.IsJoinable() && m.CanJoin(message));
                if (waiting != null)
                {
                    waiting.Join(message);
                    return;
                }
                _queue.Add(message);
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>
        /// The client's listeners for the context are called through the SynchronizationContext
        /// current now, where there is one, else on the dispatching thread.
        /// </summary>
        public void SubscribeContext(string context, object client)
        {
            lock (_subscriptions)
            {
                // A repeat subscription of the same client instance to the same context is
                // ignored, keeping the SynchronizationContext captured the first time.
                if (!_subscriptions.Any(s => s.Context == context && ReferenceEquals(s.Client, client)))
                {
                    _subscriptions.Add(new Subscription { Context = context, Client = client, SynchronizationContext = SynchronizationContext.Current });
                }
            }
        }

        public void UnsubscribeContext(string context, object client)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Context == context && ReferenceEquals(s.Client, client));
            }
        }

        public void Stop()
        {
            lock (_queue)
            {
                // Run returns at its next check even if messages remain queued, so those are never
                // delivered.
                _running = false;
                Monitor.Pulse(_queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                Message message;
                lock (_queue)
                {
                    // Rechecks both conditions after every wakeup, since a pulse may come from
                    // Stop rather than from a new message.
                    while (_running && _queue.Count == 0)
                    {
                        Monitor.Wait(_queue);
                    }
                    if (!_running)
                    {
                        return;
                    }
                    message = _queue[0];
                    _queue.RemoveAt(0);
                }
                // Runs outside the queue lock, so other threads can keep posting while listeners
                // execute.
                Deliver(message);
            }
        }

        private void Deliver(Message message)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
            {
                // A snapshot, so listeners can subscribe or unsubscribe during delivery without
                // changing this pass or blocking on the lock.
                subscriptions = _subscriptions.ToArray();
            }

            foreach (var subscription in subscriptions)
            {
                foreach (var listener in GetListeners(subscription.Client.GetType()))
                {
                    // For example, a listener whose parameter is ExceptionMessage is skipped for
                    // any other Message type on the same topic and context.
                    if (listener.Key.Context != subscription.Context || !listener.Key.Topics.Contains(message.Topic)
                        || !listener.Value.GetParameters()[0].ParameterType.IsInstanceOfType(message))
                    {
                        continue;
                    }
                    var method = listener.Value;
                    var client = subscription.Client;
                    // Each matching listener receives its own result of Clone rather than the
                    // posted instance.
                    var copy = message.Clone();
                    SendOrPostCallback call = state =>
                    {
                        try
                        {
                            method.Invoke(client, new[] { copy });
                        }
                        catch (TargetInvocationException)
                        {
                            // A failing listener does not stop the delivery to the others.
                        }
                    };
                    if (subscription.SynchronizationContext != null)
                    {
                        // Send waits until the listener finishes on that context, so messages keep
                        // their order across subscriptions.
                        subscription.SynchronizationContext.Send(call, null);
                    }
                    else
                    {
                        call(null);
                    }
                }
            }
        }

        private List<KeyValuePair<EventListenerAttribute, MethodInfo>> GetListeners(Type type)
        {
            lock (_listeners)
            {
                List<KeyValuePair<EventListenerAttribute, MethodInfo>> listeners;
                if (!_listeners.TryGetValue(type, out listeners))
                {
                    listeners = new List<KeyValuePair<EventListenerAttribute, MethodInfo>>();
                    // Walks up the base types because DeclaredOnly returns each type's own methods
                    // only; this is how inherited private listeners are found.
                    for (var t = type; t != null; t = t.BaseType)
                    {
                        foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            // Deliver relies on this when it reads parameter zero and passes
                            // exactly one argument.
                            if (method.GetParameters().Length != 1)
                            {
                                continue;
                            }
                            // A method is listed once for each attribute it carries, so it can be
                            // called once per matching attribute for the same message.
                            foreach (EventListenerAttribute attribute in method.GetCustomAttributes(typeof(EventListenerAttribute), false))
                            {
                                listeners.Add(new KeyValuePair<EventListenerAttribute, MethodInfo>(attribute, method));
                            }
                        }
                    }
                    _listeners[type] = listeners;
                }
                return listeners;
            }
        }
    }
}
