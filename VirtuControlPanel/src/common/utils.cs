using System;

namespace VirtuControlPanel.common
{
    public class utils
    {
        /// <summary>
        /// True when the command line holds /hide, in any case.
        /// </summary>
        public static bool hasHideInCmdParam()
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
            {
                if (string.Equals(args[i], "/hide", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
