/*
 * Reports download progress as a byte count out of a total, and is posted for each chunk written.
 * Messages with the same topic join by taking the newer counts, so a joined message shows only the
 * latest progress.
 */
using EventManager;

namespace FENRINEX.ApplicationUpdateChecker
{
    public class DownloadProgressMessage : Message
    {
        /// <summary>
        /// Zero means the server sent no Content-Length, so the total is unknown.
        /// </summary>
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

        public override bool CanJoin(Message newMessage)
        {
            return Topic.Equals(newMessage.Topic);
        }

        public override void Join(Message newMessage)
        {
            var downloadProgressMessage = (DownloadProgressMessage)newMessage;
            if (downloadProgressMessage == null)
                return;

            MaxValue = downloadProgressMessage.MaxValue;
            CurrentValue = downloadProgressMessage.CurrentValue;
        }

        public override object Clone()
        {
            return new DownloadProgressMessage(Topic, MaxValue, CurrentValue);
        }
    }
}
