namespace common
{
    /// <summary>
    /// The installed version, 1.2.111.
    /// </summary>
    public class VersionValues
    {
        public const string versionMajor = "1";
        public const string versionMinor = "2";
        public const string versionBuild = "111";
    }
}
