/*
 * Checks the event manager singleton in three ways: a client gets its context's messages in order,
 * messages queued behind a blocked delivery are merged by topic, and an unsubscribed client gets
 * nothing. Release lets a test hold Client.OnMessage open and keep the dispatcher busy, and
 * Entered reports that a delivery has begun. The assembly attribute turns off parallel runs for
 * the whole test project, so tests sharing singletons run one at a time.
 */
using System.Collections.Generic;
using System.Threading;
using EventManager;
using FENRINEX.ApplicationUpdateChecker;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.EventManager
{
    public class ComunicationEventManagerTests
    {
        private class Client
        {
            public readonly List<DownloadProgressMessage> Received = new List<DownloadProgressMessage>();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim(true);
            public readonly ManualResetEventSlim Entered = new ManualResetEventSlim(false);

            [EventListener("EventTests", "EventTestsFirst", "EventTestsSecond")]
            private void OnMessage(DownloadProgressMessage message)
            {
                lock (Received) { Received.Add(message); }
                Entered.Set();
                // This blocks the dispatcher until the test sets Release. Release starts set, so
                // deliveries normally pass straight through.
                Release.Wait();
            }

            [EventListener("OtherContext", "EventTestsFirst")]
            public void OnOtherContext(object message)
            {
                // A null entry marks a delivery from a context this client never subscribed to,
                // and it would break the topic assertions.
                lock (Received) { Received.Add(null); }
            }
        }

        private static void WaitFor(System.Func<bool> condition)
        {
            SpinWait.SpinUntil(condition, 5000);
        }

        [Fact]
        public void SubscribedClientGetsItsContextInOrderAndWaitingMessagesJoin()
        {
            var client = new Client();
            var manager = ComunicationEventManager.Instance;
            manager.SubscribeContext("EventTests", client);
            client.Release.Reset();

            manager.PostMessage(new DownloadProgressMessage("EventTestsFirst", 10, 1));
            Assert.True(client.Entered.Wait(5000));
            // The dispatcher is held in the first delivery: these wait in the queue.
            manager.PostMessage(new DownloadProgressMessage("EventTestsSecond", 10, 2));
            manager.PostMessage(new DownloadProgressMessage("EventTestsFirst", 10, 3));
            manager.PostMessage(new DownloadProgressMessage("EventTestsSecond", 10, 4));
            client.Release.Set();

            WaitFor(() => { lock (client.Received) { return client.Received.Count >= 3; } });
            // The pause gives any extra delivery time to arrive before the counts are checked.
            Thread.Sleep(100);
            manager.UnsubscribeContext("EventTests", client);
            lock (client.Received)
            {
                Assert.Equal(new[] { "EventTestsFirst", "EventTestsSecond", "EventTestsFirst" }, client.Received.ConvertAll(m => m.Topic));
                // Queued behind message 1 were Second 2, First 3 and Second 4. The later Second 4
                // took Second 2's place, so delivery went 4 then 3, and 2 never arrived.
                Assert.Equal(new[] { 1, 4, 3 }, client.Received.ConvertAll(m => m.CurrentValue));
            }
        }

        [Fact]
        public void UnsubscribedClientGetsNothing()
        {
            var client = new Client();
            var listening = new Client();
            var manager = ComunicationEventManager.Instance;
            manager.SubscribeContext("EventTests", client);
            manager.UnsubscribeContext("EventTests", client);
            manager.SubscribeContext("EventTests", listening);

            manager.PostMessage(new DownloadProgressMessage("EventTestsFirst", 1, 1));
            WaitFor(() => listening.Entered.IsSet);
            Thread.Sleep(100);
            manager.UnsubscribeContext("EventTests", listening);

            Assert.Single(listening.Received);
            Assert.Empty(client.Received);
        }
    }
}
