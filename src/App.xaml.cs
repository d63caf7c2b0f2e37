using WelleTia.Common;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WelleTia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// True when started with the -tray argument (at boot): MainWindow starts minimized and
        /// Window_Loaded hides it to the tray.
        /// </summary>
        public static bool toTray = false;

        private static System.Windows.Forms.NotifyIcon notifyIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Config/ and Image/ are read from the working folder, which an autostart need not set.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // A running instance is found by the Title of MainWindow.xaml, hidden or not.
            IntPtr running = FindWindow(null, "M800Pro Driver");
            if (running != IntPtr.Zero)
            {
                PostMessage(running, WelleTia.MainWindow.WM_PROCESSISRUNNING, IntPtr.Zero, IntPtr.Zero);
                Shutdown();
                return;
            }
            toTray = e.Args.Contains("-tray");
            new MainWindow().Show();
        }

        /// <summary>
        /// Adds the tray icon on the first call only. Double-clicking it brings the window
        /// back through WM_PROCESSISRUNNING, as a second start does. Its exit item is the only way
        /// out, since closing the window only hides it.
        /// </summary>
        public static void AddTrayIcon()
        {
            if (notifyIcon != null)
            {
                return;
            }
            IntPtr hwnd = new WindowInteropHelper(Current.MainWindow).Handle;
            var exit = new System.Windows.Forms.ToolStripMenuItem();
            exit.Click += (sender, e) =>
            {
                JsonData.CloseUSB();
                // The disposed icon stays in the field, so the close that Shutdown raises adds none.
                notifyIcon.Dispose();
                Current.Shutdown();
            };
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetExecutingAssembly().Location);
            notifyIcon.Text = Current.MainWindow.Title;
            notifyIcon.DoubleClick += (sender, e) => PostMessage(hwnd, WelleTia.MainWindow.WM_PROCESSISRUNNING, IntPtr.Zero, IntPtr.Zero);
            notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add(exit);
            // Read on each opening, so the text follows the language button.
            notifyIcon.ContextMenuStrip.Opening += (sender, e) => exit.Text = Universal.LanguageString("exit");
            notifyIcon.Visible = true;
        }
    }
}
