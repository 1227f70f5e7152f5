/*
 * Shows a modal dialog that either collects a password or, through the forgot link, switches to a
 * license-key reset form. After the dialog closes, the caller reads DialogResult together with
 * ResultPassword, IsResetSuccessful and WantsToRegister. Confirm returns true with the typed
 * password. The forgot link either offers registration to tier-0 users, closing with false, or
 * swaps the password box for a key box and the Reset button. Reset succeeds only when
 * VerifyResetWithApi accepts the trimmed key and that key equals the one given to the constructor.
 */
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace FileHiderPro
{
    public partial class VerifyWindow : Window
    {
        /// <summary>
        /// Only the reset path sets this, which tells its true DialogResult apart from an ordinary
        /// password confirm.
        /// </summary>
        public bool IsResetSuccessful { get; private set; } = false;
        public bool WantsToRegister { get; private set; } = false;
        public string ResultPassword { get; private set; } = "";

        private string _licenseKey;
        private int _licenseTier;

        /// <summary>
        /// A tier of 0 sends the forgot link to the registration prompt instead of the reset form;
        /// showForgot false hides the link.
        /// </summary>
        public VerifyWindow(string promptContent, string licenseKey, int tier, bool showForgot = true)
        {
            InitializeComponent();
            _licenseKey = licenseKey;
            _licenseTier = tier;
            
            // 多语言
            this.Title = Lang.Get("VerifyTitle");
            TxtPrompt.Text = promptContent;
            BtnConfirm.Content = Lang.Get("BtnConfirm");
            BtnReset.Content = Lang.Get("BtnReset");
            TxtForgotPwd.Text = Lang.Get("TxtForgotPwd");
            
            TxtForgotPwd.Visibility = showForgot ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Activate();
            // Focus is queued at ContextIdle so it runs after pending layout and activation work
            // rather than inside Loaded.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                PwdInput.Focus();
                Keyboard.Focus(PwdInput);
            }), DispatcherPriority.ContextIdle);
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // ResultPassword is stored before DialogResult so the caller can read it as soon as
            // ShowDialog returns.
            ResultPassword = PwdInput.Password;
            this.DialogResult = true;
            this.Close();
        }

        private void TxtForgotPwd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tier 0 cannot reset: OK closes with WantsToRegister true, while Cancel leaves the
            // dialog open unchanged.
            if (_licenseTier == 0)
            {
                if (MessageBox.Show(Lang.Get("MsgOldTier"), Lang.Get("BtnConfirm"), MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    WantsToRegister = true;
                    this.DialogResult = false;
                    this.Close();
                }
                return;
            }

            // From here the dialog is in reset mode, and only BtnReset can close it successfully.
            TxtPrompt.Text = Lang.Get("MsgResetPrompt");
            PwdInput.Visibility = Visibility.Collapsed;
            TxtLicenseKey.Visibility = Visibility.Visible;
            TxtLicenseKey.Focus();
            
            TxtForgotPwd.Visibility = Visibility.Collapsed;
            BtnConfirm.Visibility = Visibility.Collapsed;
            BtnReset.Visibility = Visibility.Visible;
        }

        private async void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // A blank key is ignored and the button stays enabled.
            if (string.IsNullOrWhiteSpace(TxtLicenseKey.Text)) return;
            
            // The button stays disabled during the await so repeated clicks cannot send
            // overlapping requests.
            BtnReset.IsEnabled = false;
            BtnReset.Content = Lang.Get("BtnRegistering");

            bool isValid = await VerifyResetWithApi(TxtLicenseKey.Text.Trim());
            
            if (isValid)
            {
                // Even after the server accepts a key, it must equal the stored key; for example,
                // an accepted key from another license still shows MsgInvalidKey.
                if (TxtLicenseKey.Text.Trim() == _licenseKey)
                {
                    IsResetSuccessful = true;
                    MessageBox.Show(Lang.Get("MsgResetSuccess"), Lang.Get("MsgTitleSuccess"), MessageBoxButton.OK, MessageBoxImage.Information);
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    MessageBox.Show(Lang.Get("MsgInvalidKey"), Lang.Get("MsgTitleFail"), MessageBoxButton.OK, MessageBoxImage.Error);
                    BtnReset.IsEnabled = true;
                    BtnReset.Content = Lang.Get("BtnReset");
                }
            }
            else
            {
                MessageBox.Show(Lang.Get("MsgInvalidKey"), Lang.Get("MsgTitleFail"), MessageBoxButton.OK, MessageBoxImage.Error);
                BtnReset.IsEnabled = true;
                BtnReset.Content = Lang.Get("BtnReset");
            }
        }

        private async Task<bool> VerifyResetWithApi(string key)
        {
            // A match with a non-empty stored key returns true without any network call.
            if (key == _licenseKey && !string.IsNullOrEmpty(_licenseKey)) return true;

            try
            {
                // Any exception, including the 10-second timeout, falls through to return false.
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    client.DefaultRequestHeaders.Add("User-Agent", "FileHiderPro/WPF");
                    var content = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("licenseKey", key) });
                    var response = await client.PostAsync("https://license-server.example/api/verify", content);
                    if (response.IsSuccessStatusCode)
                    {
                        var result = await response.Content.ReadAsStringAsync();
                        // Any response body that contains the substring "ok" counts as acceptance.
                        if (result.Contains("ok")) return true;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
