/*
 * Allows only one instance of the application to run. Before App is first used, its static
 * constructor creates a named semaphore keyed on the assembly name. When that semaphore already
 * exists, it looks for another process with the same name, brings its main window to the front,
 * restores it, and ends this process before any window opens.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace wpfSplendid
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        private static readonly Semaphore s_singleInstanceWatcher;
        private static readonly bool s_createdNew;

        static App()
        {
            // The semaphore is used only for its createdNew flag. Keeping it in a static field
            // keeps the name registered for as long as this process lives.
            s_singleInstanceWatcher = new Semaphore(0, 1, Assembly.GetExecutingAssembly().GetName().Name, out s_createdNew);

            if (s_createdNew) { return; }

            var current = System.Diagnostics.Process.GetCurrentProcess();
            // Only the first process with a different Id is activated; the loop then stops.
            foreach (var process in System.Diagnostics.Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id != current.Id)
                {
                    NativeMethods.SetForegroundWindow(process.MainWindowHandle);
                    NativeMethods.ShowWindow(process.MainWindowHandle, WindowShowStyle.Restore);
                    break;
                }
            }

            // Exit code -2 marks a start that handed off to a running instance.
            Environment.Exit(-2);
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            internal static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);
        }

        /// <summary>
        /// The values are the Win32 ShowWindow nCmdShow codes. Restore (9) un-minimizes the other
        /// instance's window.
        /// </summary>
        internal enum WindowShowStyle : uint
        {
            Hide = 0,
            ShowNormal = 1,
            ShowMinimized = 2,
            ShowMaximized = 3,
            Maximize = 3,
            ShowNormalNoActivate = 4,
            Show = 5,
            Minimize = 6,
            ShowMinNoActivate = 7,
            ShowNoActivate = 8,
            Restore = 9,
            ShowDefault = 10,
            ForceMinimized = 11
        }
    }
}
