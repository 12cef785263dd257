using System;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace common
{
    /// <summary>
    /// A BackgroundWorker started by a one-shot timer. Each run is started, and its completion
    /// handled, on the thread that built this object (the one that runs Application.Run), whichever
    /// thread asked for the run.
    /// </summary>
    public class timedBGWorker
    {
        private readonly BackgroundWorker m_worker = new BackgroundWorker();
        private readonly System.Timers.Timer m_timer = new System.Timers.Timer();
        private readonly Control m_uiThreadControl = new Control();

        public timedBGWorker(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler workCompleted, double seconds)
        {
            m_uiThreadControl.CreateControl();
            m_worker.DoWork += doWork;
            // The completion is handed to the UI thread through this object's own control rather than
            // through the thread's synchronization context: under Mono that context posts to
            // whichever thread made the first one.
            m_worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                m_uiThreadControl.BeginInvoke(workCompleted, sender, e);
            };
            m_timer.AutoReset = false;
            m_timer.Elapsed += RunBGworker;
            RestartTimer(seconds);
        }

        /// <summary>
        /// The timer fires once after the given seconds; 0 runs the worker at once.
        /// </summary>
        public void RestartTimer(double seconds)
        {
            lock (m_timer)
            {
                m_timer.Stop();
                if (seconds <= 0)
                {
                    RunBGworker(null, null);
                    return;
                }
                m_timer.Interval = seconds * 1000;
                m_timer.Start();
            }
        }

        /// <summary>
        /// Runs the worker now, unless a run is under way.
        /// </summary>
        public void RunBGworker(object sender, EventArgs e)
        {
            m_uiThreadControl.BeginInvoke((MethodInvoker)delegate
            {
                if (!m_worker.IsBusy)
                {
                    SynchronizationContext uiContext = SynchronizationContext.Current;
                    SynchronizationContext.SetSynchronizationContext(null);
                    m_worker.RunWorkerAsync();
                    SynchronizationContext.SetSynchronizationContext(uiContext);
                }
            });
        }
    }
}
