namespace AccesstoolLite.Private
{
    /// <summary>
    /// Download settings of ApplicationUpdate. The download token is not part of this tree: it is
    /// left empty here.
    /// </summary>
    public static class Constants
    {
        public const string DOWNLOAD_TOKEN = "";
        public const string INSTALLER_FILENAME = "AccesstoolLiteSetup.msi";
    }
}
