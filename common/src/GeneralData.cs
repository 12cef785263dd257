using System;
using System.IO;

namespace common
{
    /// <summary>
    /// Folders and constants shared by the programs.
    /// </summary>
    public class GeneralData
    {
        /// <summary>
        /// The running program's folder.
        /// </summary>
        public static string m_installDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>
        /// The user's SynoZo folder under the application-data folder.
        /// </summary>
        public static string m_synozoUserProfileDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SynoZo");

        /// <summary>
        /// How long a balloon stays up, in milliseconds (60 seconds).
        /// </summary>
        public const int c_baloonTipDuration = 60000;
    }
}
