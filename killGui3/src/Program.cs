using System;
using System.Diagnostics;


namespace killGui3
{
    class Program
    {

        static void Main(string[] args)
        {
            string killVCP = "VirtuControlPanel";
            string killUVCP = "UniversalVirtuControlPanel";
            string killMVP = "MVPControlPanel";
            string killLuci = "LucidServices";
            Process[] listProcess = Process.GetProcesses();
            foreach (Process p in listProcess)
            {
                if(p.ProcessName.StartsWith(killVCP) || p.ProcessName.StartsWith(killUVCP) || p.ProcessName.StartsWith(killMVP) || p.ProcessName.StartsWith(killLuci))
                    {
                        p.Kill();
                    }
            }

        }
    }
}
