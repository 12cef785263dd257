/*
 * Builds the tray icon's right-click menu and routes its three commands into Program. The commands
 * are: check now, hide the icon, or push the next check as far out as an int millisecond count
 * allows.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using common;

namespace LucidServices {
    class LucidServicesContextMenu {
        private static ContextMenu contextMenu;
        private static MenuItem menuItem_CheckNow;
        private static MenuItem menuItem_RemoveIcon;
        private static MenuItem menuItem_DontCheckAnymore;

        /// <summary>
        /// Each call creates fresh items and overwrites the static fields, so only the most
        /// recently built menu is referenced here.
        /// </summary>
        public static ContextMenu generateContextMenu() {
            menuItem_CheckNow = new MenuItem("Check now", new EventHandler(CheckNow));
            menuItem_RemoveIcon = new MenuItem("Remove icon", new EventHandler(RemoveIcon));
            menuItem_DontCheckAnymore = new MenuItem("Don't check anymore", new EventHandler(DontCheckAnymore));
            contextMenu = new ContextMenu();
            contextMenu.MenuItems.AddRange(new MenuItem[]{
                menuItem_CheckNow,
                menuItem_RemoveIcon,
                menuItem_DontCheckAnymore
                });
            return contextMenu;
        }

        private static void CheckNow(object sender, EventArgs e) {
            // One millisecond stores a next-check time just past now, and 1/1000 in integer
            // division hands the timer a 0-second delay.
            Program.scheduleNextCheck(1);
        }

        private static void RemoveIcon(object sender, EventArgs e) {
            Program.notifyIcon.Visible = false;
            Program.notifyIcon.BalloonTipClosed -= new EventHandler(Program.notifyIcon_BalloonTipClosed);
        }
        private static void DontCheckAnymore(object sender, EventArgs e) {
            Program.notifyIcon.Visible = false;
            Program.notifyIcon.BalloonTipClosed -= new EventHandler(Program.notifyIcon_BalloonTipClosed);
            // Int32.MaxValue ms becomes 2,147,483 seconds for the timer after integer division,
            // about 24.8 days, and the same span is written to the registry.
            Program.scheduleNextCheck(Int32.MaxValue);
        }
    }
}
