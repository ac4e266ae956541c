/*
 * Operation that, once run, uses a thread-pool timer to post an empty EVENT_TIMER_TICK message
 * through ComunicationEventManager immediately and then every second.
 */
using System.Threading;
using AccesstoolLite.Communication;
using AccesstoolLite.Communication.Messages;

namespace AccesstoolLite.Services.Operations
{
    public class TimerOperation : BaseOperation
    {
        public const string EVENT_CONTEXT_NAME = "TimerOperation";
        public const string EVENT_TIMER_TICK = "TimerOperationTick";

        private Timer _timer;
        
        public TimerOperation()
            : base(EVENT_CONTEXT_NAME)
        {
        }

        protected override void Run()
        {
            // Kept in a field because an unreferenced System.Threading.Timer can be garbage
            // collected and stop firing.
            _timer = new Timer(AutomaticUpdateDevicesTimerCallback);
            _timer.Change(0, 1000);
        }

        private static void AutomaticUpdateDevicesTimerCallback(object state)
        {
            EventManager.ComunicationEventManager.Instance.PostMessage(new EmptyMessage(EVENT_TIMER_TICK));
        }
    }
}
