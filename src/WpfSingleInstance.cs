using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace com.dormetro.iw_driver
{
    /// <summary>
    /// One instance per user, held by a named mutex. A second start asks the running instance to
    /// show its menu (MainWindow.WndProc answers WM_IS02_SHOW_CONTROL_PANEL) and ends before its
    /// MainWindow is created.
    /// </summary>
    public static class WpfSingleInstance
    {
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        // Kept for the life of the process, so the mutex is not collected and released.
        private static Mutex instanceMutex;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegisterWindowMessage")]
        private static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static void Make(String name, Application app)
        {
            bool createdNew;
            instanceMutex = new Mutex(true, name + " " + WindowsIdentity.GetCurrent().User.Value, out createdNew);
            if (!createdNew)
            {
                PostMessage(HWND_BROADCAST, RegisterWindowMessage("WM_IS02_SHOW_CONTROL_PANEL"), IntPtr.Zero, IntPtr.Zero);
                app.Shutdown();
                Environment.Exit(0);
            }
        }
    }
}
