namespace TalbeNor.Windows.File
{
    /// <summary>
    /// Paths of the form \\host\share\...
    /// </summary>
    public static class UNCPath
    {
        public static bool isUNCPath(string path)
        {
            return path.StartsWith(@"\\") && getHostPart(path).Length > 0;
        }

        /// <summary>
        /// The host of \\host\share\..., e.g. "server" for \\server\logs\rcs.
        /// </summary>
        public static string getHostPart(string path)
        {
            return path.TrimStart('\\').Split('\\')[0];
        }
    }
}
