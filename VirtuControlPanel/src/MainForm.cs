using System;
using System.Windows.Forms;
using VirtuControlPanel.common;

namespace VirtuControlPanel
{
    /// <summary>
    /// The main window, with a tray icon whose double-click shows and restores it. Started hidden,
    /// only the tray icon shows; minimized while minimize_gui_to_tray is "1", it hides to the tray.
    /// </summary>
    public class MainForm : Form
    {
        private NotifyIcon m_notifyIcon;
        private bool m_hidden;

        public MainForm(bool hideInCmdParams)
        {
            m_hidden = hideInCmdParams;
            this.Text = ConfigData.s_GuiName + " Control Panel";
            this.Icon = VirtuControlPanel.Properties.Resources.lucidOff;

            m_notifyIcon = new NotifyIcon();
            m_notifyIcon.Icon = VirtuControlPanel.Properties.Resources.lucidOff;
            m_notifyIcon.Text = this.Text;
            m_notifyIcon.DoubleClick += new EventHandler(notifyIcon_DoubleClick);
            m_notifyIcon.Visible = true;

            this.Resize += new EventHandler(MainForm_Resize);
            this.FormClosed += new FormClosedEventHandler(MainForm_FormClosed);
        }

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value && !m_hidden);
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            m_hidden = false;
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Activate();
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized && ConfigData.getMainAttrib("minimize_gui_to_tray") == "1")
            {
                this.Hide();
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_notifyIcon.Visible = false;
            m_notifyIcon.Dispose();
        }
    }
}
