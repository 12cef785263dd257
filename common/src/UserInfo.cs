using System;

namespace common
{
    public class UserInfo
    {
        /// <summary>
        /// The user and machine names, for the activation log line.
        /// </summary>
        public static string getUserInfoString()
        {
            return Environment.UserName + "@" + Environment.MachineName;
        }
    }
}
