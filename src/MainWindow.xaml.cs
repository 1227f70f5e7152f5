/*
 * Loads settings.json from the program folder and decrypts its EncryptedData field with DPAPI for
 * the current Windows user into a SecureData object, which holds the main password, license
 * details and stored paths. It also puts an icon in the tray. Double-clicking that icon asks for
 * the password through a VerifyWindow when the window is hidden and a password is set, and shows
 * the window once it matches. SaveSettings encrypts SecureData back into the config and rewrites
 * the file. UnhideAllAndExit clears the Hidden and System attributes on each stored path that
 * still exists, then ends the process.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using Newtonsoft.Json;

namespace FileHiderPro
{
    public partial class MainWindow : Window
    {
        private static readonly string SettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");

        private readonly AppConfig _config = new AppConfig();
        private readonly SecureData _secureData = new SecureData();
        private readonly System.Windows.Forms.NotifyIcon _trayIcon;

        public MainWindow()
        {
            InitializeComponent();

            if (File.Exists(SettingsPath))
            {
                // If the file holds the JSON literal null, the default instance from the field
                // initializer is kept.
                _config = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(SettingsPath)) ?? _config;
                if (!string.IsNullOrEmpty(_config.EncryptedData))
                {
                    // DPAPI with CurrentUser scope decrypts only data protected by the same
                    // Windows user; anything else throws here and the constructor fails.
                    byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(_config.EncryptedData), null, DataProtectionScope.CurrentUser);
                    _secureData = JsonConvert.DeserializeObject<SecureData>(Encoding.UTF8.GetString(plain)) ?? _secureData;
                }
            }

            _trayIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Text = Title,
                Visible = true
            };
            _trayIcon.DoubleClick += TrayIcon_DoubleClick;
        }

        public string GetSavedMainPassword()
        {
            return _secureData.MainPassword;
        }

        public string? PrivatePrompt(string prompt, bool obscureInput)
        {
            // WPF refuses an Owner without a handle, and the plain launch prompts before Show.
            new WindowInteropHelper(this).EnsureHandle();
            var dialog = new VerifyWindow(prompt, _secureData.LicenseKey, _secureData.LicenseTier) { Owner = this };
            // Cancel, close and WantsToRegister all end the dialog without a true result.
            if (dialog.ShowDialog() != true)
                return null;

            // After a reset the stored password is empty, so later tray double-clicks show the
            // window without prompting.
            if (dialog.IsResetSuccessful)
            {
                // Returning the cleared password lets the caller's comparison admit this user.
                string cleared = _secureData.MainPassword;
                _secureData.MainPassword = "";
                SaveSettings();
                return cleared;
            }
            return dialog.ResultPassword;
        }

        public void UnhideAllAndExit()
        {
            // Paths maps each key to a group of paths; the groups are flattened so every path is
            // visited once.
            foreach (string path in _secureData.Paths.Values.SelectMany(group => group))
            {
                // Paths that were removed or moved are skipped, because GetAttributes would throw
                // on them.
                if (File.Exists(path) || Directory.Exists(path))
                    File.SetAttributes(path, File.GetAttributes(path) & ~(FileAttributes.Hidden | FileAttributes.System));
            }
            // Environment.Exit does not close the window, so OnClosed never runs on this path and
            // the icon is disposed here instead.
            _trayIcon.Dispose();
            Environment.Exit(0);
        }

        public void ShowAndNormalizeWindow()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Show();
            Activate();
        }

        private void TrayIcon_DoubleClick(object? sender, EventArgs e)
        {
            string password = GetSavedMainPassword();
            // A visible window, or a blank password, is brought forward without asking.
            if (!IsVisible && !string.IsNullOrEmpty(password))
            {
                string? entered = PrivatePrompt(Lang.Get("كلمة مرور البرنامج:"), obscureInput: true);
                if (entered == null)
                    return;
                if (entered != password)
                {
                    MessageBox.Show(Lang.Get("كلمة المرور غير صحيحة"), Lang.Get("خطأ"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            ShowAndNormalizeWindow();
        }

        protected override void OnClosed(EventArgs e)
        {
            _trayIcon.Dispose();
            base.OnClosed(e);
            // App uses OnExplicitShutdown, so closing this window alone would not end the process.
            Application.Current.Shutdown();
        }

        private void SaveSettings()
        {
            byte[] plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_secureData));
            // The same CurrentUser scope and null entropy as the constructor are used, so the
            // constructor can read this back.
            _config.EncryptedData = Convert.ToBase64String(ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser));
            // Only the encrypted blob and the other AppConfig fields are written, so the password
            // never appears in plain text in the file.
            File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(_config, Formatting.Indented));
        }
    }
}
