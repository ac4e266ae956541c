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

        public override bool CanJoin(Message message)
        {
            return false;
        }

        public override void Join(Message message)
        {
        }

        public override object Clone()
        {
            return new ExceptionMessage(Topic, Exception);
        }
    }
}
