/*
 * Runs a tray-resident update checker for one product named on the command line. Main validates
 * that argument, allows one process at a time through a named mutex, and builds a hidden tray
 * icon. It then starts registry monitoring and a timed background worker whose first delay comes
 * from the stored next-check time. The worker fetches the remote version, and the completion
 * handler chooses whether to show a balloon, then calls scheduleNextCheck, which persists the next
 * time and re-arms the timer. Balloon click and close handlers are attached per balloon and
 * detached when it closes, using CurrentBalloonTipClickedEH as shared state.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using LucidServices;
using System.Timers;
using System.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using common;

namespace LucidServices
{
    class Program
    {
        public static NotifyIcon notifyIcon = null;
        private static timedBGWorker timedBGW_updateChecker = null;
        /// <summary>
        /// Holds the click handler attached by the last ShowToolTipToUser call, so
        /// notifyIcon_BalloonTipClosed can detach exactly that delegate and it does not fire on
        /// later balloons.
        /// </summary>
        private static EventHandler CurrentBalloonTipClickedEH = null;
        private static string m_productName;

        public static  void BGWorker_DoWork(object sender, DoWorkEventArgs e) {
            Logger.Instance.write("BGWorker_DoWork");
            string serverUrl = string.Format(VersionUpdateChecker.c_updateServerUrlFormat, m_productName.ToLower() );
            // The result reaches BGWorker_RunWorkerCompleted through e.Result as an EShouldUpdate
            // value.
            e.Result = VersionUpdateChecker.checkForUpdate(serverUrl);
        }

        public static  void BGWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            VersionUpdateChecker.EShouldUpdate shouldUpdate = (VersionUpdateChecker.EShouldUpdate)e.Result;
            Logger.Instance.write("RunWorkerCompleted. result: " + shouldUpdate);

            // The check-now flag is read and then cleared before branching, so only this
            // completion counts as user-requested and later timer-driven checks stay silent on
            // no-update or error.
            bool isFromGUI = VersionUpdateChecker.getCheckUpdateNowKey();
            VersionUpdateChecker.setCheckUpdateNowKey(false);
            // Update found: always show a balloon and recheck in 24 hours. No update: 7 days.
            // Error: 1 hour. Those last two show a balloon only when the check was user-requested.
            switch (shouldUpdate)
            {
                case VersionUpdateChecker.EShouldUpdate.e_su_update:
                    ShowToolTipToUser(VersionUpdateChecker.c_updateNeeded, 
                                                   new EventHandler(updateNeededBalloonTipClicked));
                    scheduleNextCheck( VersionUpdateChecker.c_nextCheckOnUpdate  );
                    break;
                case VersionUpdateChecker.EShouldUpdate.e_su_noUpdate:
                    if (isFromGUI) { 
                        ShowToolTipToUser(VersionUpdateChecker.c_noUpdateNeeded, new EventHandler(notifyIcon_BalloonTipClosed)); }
                    scheduleNextCheck( VersionUpdateChecker.c_nextCheckOnNoUpdate  );
                    break;
                case VersionUpdateChecker.EShouldUpdate.e_su_error:
                default:
                    if (isFromGUI) { 
                        ShowToolTipToUser(VersionUpdateChecker.c_updateError, new EventHandler(notifyIcon_BalloonTipClosed)); }
                    scheduleNextCheck( VersionUpdateChecker.c_nextCheckOnError  );
                    break;
            }

            Logger.Instance.write(string.Format("should update? {0}; isFromGUI? {1}", shouldUpdate, isFromGUI));
        }

        /// <summary>
        /// Makes the icon visible so the balloon can appear and subscribes a close handler on each
        /// call; whichever of click or close runs first hides the icon and detaches the click
        /// handler.
        /// </summary>
        private static void ShowToolTipToUser(string toolTipMsg, EventHandler BalloonTipClickedEH) {
            notifyIcon.Visible = true;
            if (BalloonTipClickedEH != null) { notifyIcon.BalloonTipClicked += BalloonTipClickedEH; }
            CurrentBalloonTipClickedEH = BalloonTipClickedEH;
            notifyIcon.BalloonTipClosed += new EventHandler(notifyIcon_BalloonTipClosed);
            notifyIcon.ShowBalloonTip(GeneralData.c_baloonTipDuration, "Virtu " + m_productName + " Update notification", toolTipMsg, ToolTipIcon.Info);
        }

        public static void updateNeededBalloonTipClicked(object sender, EventArgs e) {
            // Cleans up first, so the icon is hidden and this handler detached before the update
            // page is opened.
            notifyIcon_BalloonTipClosed(sender, e);
            VersionUpdateChecker.openUpdateVersionUrl();
        }

        public static void notifyIcon_BalloonTipClosed(object sender, EventArgs e) {
            notifyIcon.Visible = false;
            if (CurrentBalloonTipClickedEH != null) { 
                notifyIcon.BalloonTipClicked -= CurrentBalloonTipClickedEH;
                CurrentBalloonTipClickedEH = null;
            }
            // Removal with a new delegate works because delegates compare equal by target and
            // method; each call removes one subscription.
            notifyIcon.BalloonTipClosed -= new EventHandler(notifyIcon_BalloonTipClosed);
            Logger.Instance.write("notifyIcon1_BalloonTipClosed");
        }

        /// <summary>
        /// Milliseconds go to the registry setter as given but are truncated to whole seconds for
        /// the timer, e.g. 86,400,000 ms becomes 86,400 s.
        /// </summary>
        public static void scheduleNextCheck(int msForNextCheck) {
            VersionUpdateChecker.setNextTimeToCheckForUpdate(msForNextCheck);
            timedBGW_updateChecker.RestartTimer(msForNextCheck/1000);
        }


        [STAThread]
        static void Main(string[] args)
        {
            // Logging is enabled only when a marker file exists.
            Logger.ShouldWrite = File.Exists("c:\\EL");
            Logger.Prefix = "[Updater]";
            if (args.Length != 1) {
                Logger.Instance.write("wrong number of parameters in command line params");
                Environment.Exit(-1);
            }
            m_productName = args[0];
            // The match is case-insensitive because the argument is lowercased; the original
            // casing is still used in the icon text and balloon title.
            String[] validNames = { "virtu", "home", "mvp", "universal" };
            if( !validNames.Contains(m_productName.ToLower()) ){
                Logger.Instance.write("invalid parameter, unknown: " + m_productName);
                Environment.Exit(-1);
            }


            bool createdNew;
            // createdNew is false when another process already holds this system-wide name, so a
            // second instance exits.
            Mutex mutex = new Mutex(false, "LucidServicesMutex", out createdNew);

            if (!createdNew) {
                    Logger.Instance.write("another instance of LucidServices is up already. Exiting.");
                    Environment.Exit(-1);
            }

            notifyIcon = new NotifyIcon();
            notifyIcon.ContextMenu = LucidServicesContextMenu.generateContextMenu();
            notifyIcon.Icon = Properties.Resources.lucid;
            if (m_productName.ToLower().Equals("virtu")) {
                // case of "Virtu Updater" is aligned with Control Panel
                notifyIcon.Text = "Virtu Updater";
            } else {
                notifyIcon.Text = "Virtu " + m_productName + " Updater";
            }
            notifyIcon.Visible = true;
            notifyIcon.BalloonTipClosed += new EventHandler(notifyIcon_BalloonTipClosed);
            notifyIcon.Visible = false;

            // Clears a flag left over from an earlier run so the first completion does not treat a
            // timer-driven check as a user request.
            VersionUpdateChecker.setCheckUpdateNowKey(false);
            #region start background worker
            DoWorkEventHandler doWorkEH = new DoWorkEventHandler(BGWorker_DoWork);
            RunWorkerCompletedEventHandler runWorkerCompletedEH = new RunWorkerCompletedEventHandler(BGWorker_RunWorkerCompleted);
            EventHandler regChangedEH = new EventHandler(timeToCheckUpdate_RegChangedEvent);

            VersionUpdateChecker.StartRegMonitoring(regChangedEH);
            // The stored next-check time, at least 1 second away, sets the first delay, so a
            // restart keeps the schedule an earlier run wrote.
            double nextIntervalSecs = VersionUpdateChecker.getNextTimeToCheckForUpdateInSecs();

            timedBGW_updateChecker = new timedBGWorker(doWorkEH, runWorkerCompletedEH, nextIntervalSecs);
            #endregion
            // Keeping the mutex reachable on both sides of the message loop stops it from being
            // collected, and so released, while the process is still running.
            GC.KeepAlive(mutex);
            Application.Run();  // not for windows form application - just means the app should stay open
            GC.KeepAlive(mutex);
        }

        private static void timeToCheckUpdate_RegChangedEvent(object sender, EventArgs e) {
            // Raised on value changes under the monitored key. A set check-now flag runs the
            // worker at once; otherwise the timer is re-armed from the stored next-check time,
            // truncated to whole seconds.
            if (VersionUpdateChecker.getCheckUpdateNowKey())
            {
                //with parameters of null
                timedBGW_updateChecker.RunBGworker(null, null); // no need to restart the timer. if user checks now, this function will restart the timer with next time to check according to "last time updated" reg key
            }
            else
            {
                int secondsForNextCheck = (int)VersionUpdateChecker.getNextTimeToCheckForUpdateInSecs();
                timedBGW_updateChecker.RestartTimer(secondsForNextCheck);
            }
        }
    }

}
