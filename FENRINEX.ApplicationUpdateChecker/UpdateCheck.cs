/*
 * Reads an XML version feed from a URL or path and fills a VersionInfo with the latest version,
 * the links and the release date. CheckForUpdate runs synchronously. It does not throw read or
 * parse failures but stores them in Exception, which callers check after the call before trusting
 * VersionInfo. Values parsed before a failing element stay set.
 */
using System;
using System.Xml;

namespace FENRINEX.ApplicationUpdateChecker
{
    public class UpdateCheck
    {
        private readonly string _latestVersionInfoUrl;

        public VersionInfo VersionInfo { get; private set; }
        public Exception Exception { get; private set; }

        public UpdateCheck(string latestVersionInfoUrl)
        {
            _latestVersionInfoUrl = latestVersionInfoUrl;
            // Starts empty, so callers get an object with null fields instead of null when the
            // feed lacks an element or the check fails.
            VersionInfo = new VersionInfo();
            Exception = null;
        }

        public void CheckForUpdate()
        {
            using (var reader = new XmlTextReader(_latestVersionInfoUrl))
            {
                try
                {
                    // Any DOCTYPE is skipped rather than processed.
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    reader.MoveToContent();

                    Exception = null;
                    string elementName = string.Empty;

                    // Only a root element named appInfo is read. Any other root leaves VersionInfo
                    // untouched and sets no exception.
                    if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "appInfo"))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // Text is attributed to the most recently opened element, so
                                // <version>1.2.3</version> sets LatestVersion to 1.2.3. Whitespace
                                // between tags is a different node type and is skipped.
                                elementName = reader.Name;
                            }
                            else
                            {
                                if ((reader.NodeType == XmlNodeType.Text) && (reader.HasValue))
                                {
                                    switch (elementName)
                                    {
                                        case "version":
                                            // Version and date parsing throw on malformed text,
                                            // which lands in the catch below. Convert.ToDateTime
                                            // uses the current culture.
                                            VersionInfo.LatestVersion = new Version(reader.Value);
                                            break;
                                        case "homeURL":
                                            VersionInfo.HomeUrl = reader.Value;
                                            break;
                                        case "installerURL":
                                            VersionInfo.InstallerUrl = reader.Value;
                                            break;
                                        case "versionChangesURL":
                                            VersionInfo.VersionChangesUrl = reader.Value;
                                            break;
                                        case "releaseDate":
                                            VersionInfo.ReleaseDate = Convert.ToDateTime(reader.Value);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Exception = exception;
                }
            }
        }
    }
}
