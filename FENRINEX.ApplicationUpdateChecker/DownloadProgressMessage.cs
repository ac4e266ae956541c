using EventManager;

namespace FENRINEX.ApplicationUpdateChecker
{
    public class DownloadProgressMessage : Message
    {
        public int MaxValue { get; private set; }
        public int CurrentValue { get; private set; }

        public DownloadProgressMessage(string topic, int maxValue, int currentValue) : base(topic)
        {
            MaxValue = maxValue;
            CurrentValue = currentValue;
        }

        public override bool IsJoinable()
        {
            return true;
        }

        public override bool CanJoin(Message previousMessage)
        {
            return Topic.Equals(previousMessage.Topic);
        }

        public override void Join(Message previousMessage)
        {
            var downloadProcessMessage = (DownloadProgressMessage)previousMessage;
            if (downloadProcessMessage == null)
                return;

            MaxValue = downloadProcessMessage.MaxValue;
            CurrentValue = downloadProcessMessage.CurrentValue;
        }

        public override object Clone()
        {
            return new DownloadProgressMessage(Topic, MaxValue, CurrentValue);
        }
    }
}
