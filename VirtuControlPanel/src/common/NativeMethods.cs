using System;
using System.Runtime.InteropServices;

namespace VirtuControlPanel.common
{
    public class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The graphics driver's GUI library: the GPU vendor as a bit position.
        /// </summary>
        [DllImport("lucidgui.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GUI_getVendorMask();
    }
}
