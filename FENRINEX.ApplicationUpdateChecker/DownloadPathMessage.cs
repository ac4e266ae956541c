/*
 * Carries the outcome of an installer download: the local file path and whether the download ran
 * to its end instead of being cancelled. Messages with the same topic join by taking the newer
 * message's values.
 */
using EventManager;

namespace FENRINEX.ApplicationUpdateChecker
{
    public class DownloadPathMessage : Message
    {
        public string InstallerDownloadPath { get; private set; }
        public bool DownloadEnded { get; private set; }

        public DownloadPathMessage(string topic, string installerDownloadPath, bool downloadEnded) : base(topic)
        {
            InstallerDownloadPath = installerDownloadPath;
            DownloadEnded = downloadEnded;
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
            // A null message leaves both values as they are. Otherwise both are overwritten
            // together, so the path and the completion flag always come from the same report.
            var downloadPathMessage = (DownloadPathMessage)newMessage;
            if (downloadPathMessage == null)
                return;

            InstallerDownloadPath = downloadPathMessage.InstallerDownloadPath;
            DownloadEnded = downloadPathMessage.DownloadEnded;
        }

        public override object Clone()
        {
            return new DownloadPathMessage(Topic, InstallerDownloadPath, DownloadEnded);
        }
    }
}
