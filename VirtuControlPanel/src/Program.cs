/*
 * Enforces a single running instance through a named mutex. The first instance sets up Windows
 * Forms, reads the hide command-line flag and the tray setting from config, and runs MainForm. A
 * later launch starts no new form; it looks up the existing "Virtu Control Panel" window by title,
 * restores it and brings it to the front.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using VirtuControlPanel.common;

namespace VirtuControlPanel
{
    static class Program
    {
        private static MainForm m_mainForm;
        [STAThread]
        static void Main()
        {
            bool createdNew;
            // createdNew is true only for the process that created the named mutex; any later
            // launch takes the activation branch.
            Mutex LockApp = new Mutex(false, "HydraControlPanelMutex", out createdNew);

            if (createdNew)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                bool hideInCmdParams = common.utils.hasHideInCmdParam();
                bool minimizeToTray = hasMinimizedToTray();
                ConfigData.s_GuiName = "Virtu";
                if (hideInCmdParams)
                {
                    if (minimizeToTray)
                    {
                        m_mainForm = new MainForm(hideInCmdParams);
                        Application.Run(m_mainForm);
                        // Keeps the mutex reachable until Run returns, so collection cannot
                        // release it early.
                        GC.KeepAlive(LockApp);
                    }
                    else
                    {
                        // A hidden start is allowed only when tray minimizing is enabled;
                        // otherwise the process exits with code -1.
                        System.Environment.Exit(-1);
                        return;
                    }
                }
                else
                {
                    m_mainForm = new MainForm(hideInCmdParams);
                    Application.Run(m_mainForm);
                    GC.KeepAlive(LockApp);
                }
            }
            else
            {
                //activate app..
                Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                if (processes.Length > 0)
                {
                    IntPtr hWnd = NativeMethods.FindWindow(null, "Virtu Control Panel");

                    // Restore window if minimised. SW_RESTORE 
                    NativeMethods.ShowWindow(hWnd, 9);
                    // Shows the window with code 5 after restoring it with code 9.
                    NativeMethods.ShowWindow(hWnd, 5);
                    NativeMethods.SetForegroundWindow(hWnd);
                }
            }
        }

        /// <summary>
        /// Loads the config tree before reading the attribute; returns true only for the exact
        /// string "1".
        /// </summary>
        private static bool hasMinimizedToTray()
        {
            //get minimize to tray from config / tree
            ConfigData.loadTreeFromFiles();
            string minimizeToTray = ConfigData.getMainAttrib("minimize_gui_to_tray");
            return minimizeToTray == "1";
        }


    }

}
