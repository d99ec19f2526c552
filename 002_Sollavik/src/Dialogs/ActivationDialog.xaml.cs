/*
 * Offers three ways to license: online activation with a code, applying an offline voucher, or a
 * local activation or reset code handled by LicenseService. Each successful path shows a green
 * message and sets DialogResult to true, which closes the modal window and tells the caller to
 * refresh. Failures keep the window open with a red message. The code is checked as the user
 * types, and online activation runs inside Busy, which disables the window for the call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Sollavik.Licensing;
using Sollavik.Services;

namespace Sollavik.Dialogs
{
    /// <summary>
    /// License activation: activate online with a code, apply an offline license voucher, or
    /// enter a local activation or reset code.
    /// </summary>
    public partial class ActivationDialog : Window
    {
        private readonly LicenseService _license;
        private readonly OnlineLicenseService _online;

        public ActivationDialog(LicenseService license, OnlineLicenseService online)
        {
            InitializeComponent();
            _license = license;
            _online = online;
            HardwareIdBox.Text = license.GetHardwareId();
            FingerprintBox.Text = online.FingerprintText();
            Refresh();
            // Opens on the second tab when a licence file already exists, otherwise on the first.
            OfflineTab.SelectedIndex = online.HasLicenseFile ? 1 : 0;
            // Focus is set on Loaded, once the tab content exists, choosing the input box of
            // whichever tab was selected.
            Loaded += (_, _) => (OfflineTab.SelectedIndex == 0 ? CodeBox : OfflineVoucherBox).Focus();
        }

        private void Code_TextChanged(object sender, TextChangedEventArgs e)
        {
            string raw = CodeBox.Text;
            if (string.IsNullOrWhiteSpace(raw))
            {
                CodeVoucherInfo.Text = Strings.CodeHint();
                CodeVoucherInfo.Foreground = System.Windows.Media.Brushes.Gray;
                return;
            }
            // A null description means the code is accepted; any text explains why it is not.
            string? description = LicenseNumber.Describe(raw);
            if (description is null)
            {
                CodeVoucherInfo.Text = Strings.CodeAccepted();
                CodeVoucherInfo.Foreground = System.Windows.Media.Brushes.DarkGreen;
            }
            else
            {
                // Once the normalized code has at least 12 characters the description is shown in
                // dark red; shorter input keeps it gray.
                bool hasDigits = LicenseNumber.Normalize(raw).Length >= 12;
                CodeVoucherInfo.Text = description;
                CodeVoucherInfo.Foreground = hasDigits ? System.Windows.Media.Brushes.DarkRed : System.Windows.Media.Brushes.Gray;
            }
        }

        private void Activate_Click(object sender, RoutedEventArgs e)
        {
            // Busy shows the wait message and disables the window before the blocking online call;
            // finally re-enables it even if Activate throws.
            Busy(true);
            try
            {
                var (ok, message) = _online.Activate(CodeBox.Text);
                // An empty success message falls back to the generic activated text; a failure
                // always shows the returned message.
                ShowMessage(ok
                    ? Strings.SuccessPrefix() + (message.Length > 0 ? message : Strings.ActivatedMessage())
                    : Strings.FailurePrefix() + message, ok);
                if (ok)
                {
                    // The fingerprint and status are re-read before the dialog closes.
                    FingerprintBox.Text = _online.FingerprintText();
                    Refresh();
                    DialogResult = true;
                }
            }
            finally { Busy(false); }
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            try { Clipboard.SetText(FingerprintBox.Text); ShowMessage(Strings.FingerprintCopied(), true); }
            catch { ShowMessage(Strings.CopyFailed(), false); }
        }

        private void ApplyOfflineVoucher_Click(object sender, RoutedEventArgs e)
        {
            var (ok, message) = _online.ApplyVoucher(OfflineVoucherBox.Text);
            ShowMessage((ok ? Strings.SuccessPrefix() : Strings.FailurePrefix()) + message, ok);
            if (ok)
            {
                OfflineVoucherBox.Clear();
                Refresh();
                DialogResult = true;
            }
        }

        private void Refresh()
        {
            // Reads the service's Status property as it stands, unlike AboutDialog, which calls
            // _online.Refresh() first.
            LicenseStatus status = _online.Status;
            if (!_online.HasLicenseFile)
            {
                LicenseStatusText.Text = Strings.NoLicenseFile();
                return;
            }
            // Without an end date, the status message replaces the licence number and date.
            LicenseStatusText.Text = status.ValidUntil.HasValue
                ? string.Format(Strings.LicenseStatusFormat(), status.LicenseNo, status.ValidUntil.Value)
                : status.Message;
        }

        private void CopyHwId_Click(object sender, RoutedEventArgs e)
        {
            try { Clipboard.SetText(HardwareIdBox.Text); ShowMessage(Strings.HardwareIdCopiedMessage(), true); }
            catch { ShowMessage(Strings.HardwareIdCopyFailed(), false); }
        }

        private void LocalActivate_Click(object sender, RoutedEventArgs e)
        {
            // The input is trimmed, and an empty code is rejected here without calling
            // LicenseService.
            string code = LocalCodeBox.Text.Trim();
            if (code.Length == 0)
            {
                ShowMessage(Strings.EnterActivationCode(), false);
                return;
            }
            // Only a successful local activation closes the dialog with a true result; a failure
            // keeps it open with a red message.
            if (_license.ActivateLicense(code))
            {
                ShowMessage(Strings.LocalActivationSucceeded(), true);
                DialogResult = true;
            }
            else
            {
                ShowMessage(Strings.LocalActivationFailed(), false);
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            string code = ResetCodeBox.Text.Trim();
            if (code.Length == 0)
            {
                ShowMessage(Strings.EnterResetCode(), false);
                return;
            }
            var (ok, message) = _license.UseResetCode(code);
            ShowMessage((ok ? Strings.SuccessPrefix() : Strings.FailurePrefix()) + message, ok);
            // As with online activation, only success closes the dialog.
            if (ok) DialogResult = true;
        }

        private void Busy(bool busy)
        {
            Cursor = busy ? Cursors.Wait : null;
            IsEnabled = !busy;
            if (busy) ShowMessage(Strings.PleaseWait(), true);
            // Invoking an empty action at Render priority lets pending rendering run first. The
            // wait cursor, disabled state and message are therefore drawn before the synchronous
            // activation call blocks the UI thread.
            Dispatcher.Invoke(() => { }, DispatcherPriority.Render);
        }

        private void ShowMessage(string text, bool ok)
        {
            // The message area becomes visible with the first message and stays visible after
            // that.
            MessageBorder.Visibility = Visibility.Visible;
            MessageLabel.Text = text;
            MessageLabel.Foreground = ok ? System.Windows.Media.Brushes.DarkGreen : System.Windows.Media.Brushes.DarkRed;
        }
    }
}
