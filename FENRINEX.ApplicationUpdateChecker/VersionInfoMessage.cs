/*
 * Carries the VersionInfo from a successful update check. Messages with the same topic join by
 * adopting the newer message's VersionInfo.
 */
using System;
using EventManager;

namespace FENRINEX.ApplicationUpdateChecker
{
    public class VersionInfoMessage : Message
    {
        public VersionInfo VersionInfo { get; private set; }

        public VersionInfoMessage(string topic, VersionInfo versionInfo) : base(topic)
        {
            VersionInfo = versionInfo;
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
            var versionInfoMessage = (VersionInfoMessage)newMessage;
            if (versionInfoMessage == null)
                return;

            // This shares the newer message's object rather than copying it.
            VersionInfo = versionInfoMessage.VersionInfo;
        }

        public override object Clone()
        {
            // Builds a new VersionInfo, so the copy's fields can be changed without touching this
            // message's object. Version itself is immutable.
            return new VersionInfoMessage(Topic, new VersionInfo(VersionInfo.LatestVersion,
                VersionInfo.HomeUrl, VersionInfo.InstallerUrl, VersionInfo.VersionChangesUrl, VersionInfo.ReleaseDate));
        }
    }
}
