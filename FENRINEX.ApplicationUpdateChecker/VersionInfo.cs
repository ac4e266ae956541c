/*
 * Holds what the version feed reports about the latest release. A field left null was absent from
 * the feed, which is why ReleaseDate is nullable.
 */
using System;

namespace FENRINEX.ApplicationUpdateChecker
{
    public class VersionInfo
    {
        public Version LatestVersion { get; set; }
        public string HomeUrl { get; set; }
        public string InstallerUrl { get; set; }
        public string VersionChangesUrl { get; set; }
        public DateTime? ReleaseDate { get; set; }

        public VersionInfo()
        {
            LatestVersion = null;
            HomeUrl = null;
            InstallerUrl = null;
            VersionChangesUrl = null;
            ReleaseDate = null;
        }

        /// <summary>
        /// Used by VersionInfoMessage.Clone to build a copy with the same values.
        /// </summary>
        public VersionInfo(Version latestVersion, string homeUrl, string installerUrl, string versionChangesUrl, DateTime? releaseDate)
        {
            LatestVersion = latestVersion;
            HomeUrl = homeUrl;
            InstallerUrl = installerUrl;
            VersionChangesUrl = versionChangesUrl;
            ReleaseDate = releaseDate;
        }
    }
}
