using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Newtonsoft.Json;

namespace FileHiderPro
{
    public partial class App : Application
    {
        private static Mutex? _mutex;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        protected override void OnStartup(StartupEventArgs e)
        {
            // Singleton: ensure only one instance of FileHiderPro runs.
            bool createdNew;
            // The "Global\" prefix makes the name machine-wide, so a second copy started from
            // another session is also refused. Holding the mutex for the whole process lifetime is
            // what keeps later launches out.
            _mutex = new Mutex(true, "Global\\FileHiderPro_Singleton_v2", out createdNew);
            if (!createdNew)
            {
                var current = Process.GetCurrentProcess();
                // Every other process with the same executable name gets restored and focused; one
                // whose main window is hidden has a zero handle and is skipped.
                foreach (var p in Process.GetProcessesByName(current.ProcessName))
                {
                    if (p.Id != current.Id)
                    {
                        IntPtr hWnd = p.MainWindowHandle;
                        if (hWnd != IntPtr.Zero)
                        {
                            ShowWindow(hWnd, 9); // SW_RESTORE
                            SetForegroundWindow(hWnd);
                        }
                    }
                }
                // Exits before any window or tray icon is built, with code 0.
                Environment.Exit(0);
                return;
            }

            // Startup may leave the main window hidden (silent start or a cancelled prompt), so
            // closing windows must not end the process; only an explicit Shutdown or
            // Environment.Exit does.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            var args = Environment.GetCommandLineArgs();
            bool isSilent = args.Contains("--silent");
            bool isUnhideAll = args.Contains("--unhide-all");

            // Preload language synchronously BEFORE constructing windows so all
            // labels, trays, tooltips, and dialogs show the selected language from a cold start.
            PreloadLanguageOnly();

            // Load main window.
            MainWindow mw = new MainWindow();
            // Assigned before any prompt, so the first window shown later (the password prompt or
            // a message box) does not become the application's main window.
            MainWindow = mw;

            // --unhide-all: unhide every file, then exit.
            if (isUnhideAll)
            {
                string? password = mw.GetSavedMainPassword();
                if (!string.IsNullOrEmpty(password))
                {
                    // The prompt needs a real window handle to attach to while the main window
                    // stays unshown.
                    new WindowInteropHelper(mw).EnsureHandle();
                    string? entered = mw.PrivatePrompt(Lang.Get("كلمة مرور البرنامج:"), obscureInput: true);
                    // A null result means the prompt was cancelled: exit code 1 with no message. A
                    // wrong entry shows an error first, then also exits with 1.
                    if (entered == null || entered != password)
                    {
                        if (entered != null)
                            MessageBox.Show(Lang.Get("كلمة المرور غير صحيحة"), Lang.Get("خطأ"), MessageBoxButton.OK, MessageBoxImage.Error);
                        Environment.Exit(1);
                        return;
                    }
                }
                mw.UnhideAllAndExit();
                return;
            }

            // --silent: start in tray.
            // Normal launch: show window and require password FIRST (before any render).
            if (!isSilent)
            {
                string? password = mw.GetSavedMainPassword();
                if (!string.IsNullOrEmpty(password))
                {
                    string? entered = mw.PrivatePrompt(Lang.Get("كلمة مرور البرنامج:"), obscureInput: true);
                    // Cancelling a normal launch leaves the process running with a hidden window,
                    // unlike a wrong password, which ends the process.
                    if (entered == null)
                    {
                        // User cancelled the prompt: do NOT show the main window at all.
                        // Just initialize handle and stay hidden.
                        new WindowInteropHelper(mw).EnsureHandle();
                        mw.Hide();
                        base.OnStartup(e);
                        return;
                    }
                    if (entered != password)
                    {
                        MessageBox.Show(Lang.Get("كلمة المرور غير صحيحة"), Lang.Get("خطأ"), MessageBoxButton.OK, MessageBoxImage.Error);
                        Environment.Exit(0);
                        return;
                    }
                }
                new WindowInteropHelper(mw).EnsureHandle();
                mw.Show();
                mw.ShowAndNormalizeWindow();
            }
            else
            {
                // Silent: stay hidden in tray.
                new WindowInteropHelper(mw).EnsureHandle();
                mw.Hide();
            }

            base.OnStartup(e);
        }

        /// <summary>
        /// Reads only the "Language" field from settings.json synchronously,
        /// before any WPF visual is rendered. Falls back to Arabic on any error.
        /// </summary>
        private void PreloadLanguageOnly()
        {
            try
            {
                string settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
                if (File.Exists(settingsPath))
                {
                    // The file is parsed untyped so only Language is read here. A missing or null
                    // field falls back to "Arabic", and a missing file leaves Lang.Current
                    // unchanged.
                    dynamic? jObj = JsonConvert.DeserializeObject(File.ReadAllText(settingsPath));
                    string lang = jObj?.Language ?? "Arabic";
                    Lang.Current = lang;
                }
            }
            catch
            {
                Lang.Current = "Arabic";
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Releases the single-instance mutex so a later launch can start.
            _mutex?.Dispose();
            base.OnExit(e);
        }
    }
}
