using System;
using System.Diagnostics;

namespace common
{
    /// <summary>
    /// Writes log lines through System.Diagnostics.Trace, each behind Prefix, while ShouldWrite is on.
    /// </summary>
    public class Logger
    {
        public static bool ShouldWrite = false;
        public static string Prefix = "";

        private static readonly Logger s_instance = new Logger();
        public static Logger Instance { get { return s_instance; } }

        private Logger() { }

        public void write(string line)
        {
            if (ShouldWrite)
            {
                Trace.WriteLine(Prefix + " " + line);
            }
        }

        public void writeArray(string[] lines)
        {
            if (lines == null) return;
            foreach (string line in lines)
            {
                write(line);
            }
        }
    }
}
