/*
 * Checks that a command queued on the shared command manager runs once and that its start and end
 * events reach a client subscribed to the manager's event context, in that order. CountCommand
 * counts its runs. Client records each event's topic, tagged by whether the event concerns its own
 * command. The test subscribes before queuing so the start event cannot be missed, waits for the
 * end event, then unsubscribes before asserting.
 */
using System.Collections.Generic;
using System.Threading;
using CommandManager;
using EventManager;
using Xunit;

namespace Tests.CommandManager
{
    public class CommandManagerTests
    {
        private class CountCommand : TaskCommand
        {
            public int Runs;

            public CountCommand() : base("CountCommand")
            {
            }

            protected override void Run()
            {
                // Interlocked keeps the count exact if Run is called on a thread other than the
                // test's.
                Interlocked.Increment(ref Runs);
            }

            public override void RouteEvents(object client)
            {
            }

            public override void UnrouteEvents(object client)
            {
            }
        }

        private class Client
        {
            public readonly List<string> Events = new List<string>();

            [EventListener("CommandManagerEvents", "CommandStarted", "CommandEnded")]
            private void OnCommandEvent(CommandEventMessage message)
            {
                // The lock is needed because listeners add to the list while the test reads it.
                // "other" marks events from commands other than this client's, which the assertion
                // filters out.
                lock (Events) { Events.Add(message.Topic + ":" + (message.Command == Command ? "mine" : "other")); }
            }

            public Command Command;
        }

        [Fact]
        public void EnqueuedTaskCommandRunsAndReportsStartAndEnd()
        {
            var command = new CountCommand();
            var client = new Client { Command = command };
            ComunicationEventManager.Instance.SubscribeContext("CommandManagerEvents", client);

            global::CommandManager.CommandManager.Instance.EnqueueCommand(command, client);

            SpinWait.SpinUntil(() => { lock (client.Events) { return client.Events.Contains("CommandEnded:mine"); } }, 5000);
            ComunicationEventManager.Instance.UnsubscribeContext("CommandManagerEvents", client);
            Assert.Equal(1, command.Runs);
            lock (client.Events)
            {
                Assert.Equal(new[] { "CommandStarted:mine", "CommandEnded:mine" }, client.Events.FindAll(e => e.EndsWith("mine")));
            }
        }
    }
}
