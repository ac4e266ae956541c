/*
 * A message carrying an exception under a topic; it never absorbs or joins others, so each one
 * posted is queued on its own, and its clone keeps the same Exception instance.
 */
using System;

namespace EventManager
{
    public class ExceptionMessage : Message
    {
        public Exception Exception { get; private set; }

        public ExceptionMessage(string topic, Exception exception)
            : base(topic)
        {
            Exception = exception;
        }

        public override bool IsJoinable()
        {
            return false;
        }

        public override bool CanJoin(Message newMessage)
        {
            return false;
        }

        public override void Join(Message newMessage)
        {
        }

        public override object Clone()
        {
            return new ExceptionMessage(Topic, Exception);
        }
    }
}
