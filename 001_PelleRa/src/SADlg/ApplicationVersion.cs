namespace PelleRa.SADlg
{
    /// <summary>
    /// The program's version, read from its assembly.
    /// </summary>
    public static class ApplicationVersion
    {
        public static string BuildVersion { get { return typeof(ApplicationVersion).Assembly.GetName().Version.ToString(3); } }

        public static string PhysBuildVersion { get { return typeof(ApplicationVersion).Assembly.GetName().Version.ToString(); } }
    }
}
