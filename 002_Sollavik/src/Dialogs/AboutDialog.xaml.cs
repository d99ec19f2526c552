/*
 * Shows the program version, logo and licence state, and lets the user copy the hardware ID, open
 * activation, view the licence agreement or follow links. Refresh builds the status panel from two
 * sources. The online service takes over whenever a licence file exists. Otherwise the local
 * LicenseService state decides, and it always supplies the hardware ID. After a confirmed
 * activation the panel is rebuilt and LicenseChanged is set, for the owner to read once this
 * window closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Sollavik.Models;
using Sollavik.Services;

namespace Sollavik.Dialogs
{
    public partial class AboutDialog : Window
    {
        private readonly LicenseService _license;
        private readonly OnlineLicenseService _online;

        /// <summary>
        /// Becomes true only when ActivationDialog returns true; it stays false if the user only
        /// views or copies data.
        /// </summary>
        public bool LicenseChanged { get; private set; }

        public AboutDialog(LicenseService license, OnlineLicenseService online)
        {
            InitializeComponent();
            _license = license;
            _online = online;

            // Only Major, Minor and Build go into the format, so the revision is dropped; a
            // missing version shows the not-available text.
            Version? v = Assembly.GetExecutingAssembly().GetName().Version;
            VersionText.Text = Strings.VersionLabel() + (v is null
                ? Strings.NotAvailable()
                : string.Format(Strings.VersionFormat(), v.Major, v.Minor, v.Build));
            // If the logo cannot be loaded the exception is swallowed and the image stays empty,
            // so the dialog still opens.
            try { Logo.Source = BitmapFrame.Create(new Uri(Strings.LogoUri(), UriKind.Absolute)); }
            catch { /* brak assetu — pusty obraz */ }

            Refresh();
        }

        private void Refresh()
        {
            // A status that cannot be read stays null, as in the main window's banner, and is
            // shown as no licence.
            Sollavik.Models.LicenseInfo? info;
            try { info = _license.GetStatus(); }
            catch (Exception ex)
            {
                info = null;
                Logger.Log("Nie można odczytać stanu licencji: {0}", ex.Message);
            }
            HardwareIdBox.Text = info?.HardwareId ?? Strings.NotAvailable();

            // Online status is re-read on every Refresh, so the panel shows changes made in
            // ActivationDialog.
            var status = _online.Refresh();
            if (_online.HasLicenseFile)
            {
                bool ok = status.HasUsableLicense;
                StateText.Text = (ok ? Strings.LicenseActivePrefix() : Strings.LicenseInvalidPrefix())
                                 + (status.LicenseNo ?? Strings.NotAvailable())
                                 + (string.IsNullOrEmpty(status.ClientName) ? Strings.NoValue() : Strings.ClientNameSeparator() + status.ClientName);
                var parts = new List<string>();

                // A perpetual plan name (compared case-insensitively), a missing end date or an
                // end year of 2099 or later all show as perpetual, with no plan or date line.
                // Because of the second test, ValidUntil.Value in the else branch always has a
                // value.
                if (string.Equals(status.Plan, Strings.PerpetualPlan(), StringComparison.OrdinalIgnoreCase)
                    || !status.ValidUntil.HasValue
                    || status.ValidUntil.Value.Year >= 2099)
                {
                    parts.Add(Strings.PerpetualText());
                }
                else
                {
                    if (!string.IsNullOrEmpty(status.Plan)) parts.Add(Strings.PlanPrefix() + status.Plan);
                    parts.Add(string.Format(Strings.ValidUntilFormat(), status.ValidUntil.Value));
                }
                // The status message is appended when the licence is unusable or a detail exists;
                // the detail follows it after a separator.
                if (!ok || !string.IsNullOrEmpty(status.Detail)) parts.Add(status.Message + (string.IsNullOrEmpty(status.Detail) ? Strings.NoValue() : Strings.DetailSeparator() + status.Detail));
                DetailText.Text = string.Join(Strings.LineSeparator(), parts) + Strings.DetailSuffix();
                StatePanel.Background = new SolidColorBrush(ok
                    ? Color.FromRgb(212, 237, 218) // light green
                    : Color.FromRgb(248, 215, 218)); // light red
            }
            else
            {
                // Tryb próby / licencja lokalna
                switch (info?.State)
                {
                    // A null info from an unreadable status matches no case and shows as inactive
                    // through default. In the Trial and Active cases info is non-null, because its
                    // State matched.
                    case LicenseState.Trial:
                        StateText.Text = Strings.TrialStateText();
                        DetailText.Text = string.Format(Strings.TrialDetailFormat(), info.DaysRemaining, info.LabelsRemaining) + Strings.TrialDetailSuffix();
                        StatePanel.Background = new SolidColorBrush(Color.FromRgb(255, 243, 205)); // light yellow
                        break;
                    case LicenseState.Active:
                        StateText.Text = Strings.ActiveStateText();
                        DetailText.Text = string.Format(Strings.ActiveDetailFormat(), info.LabelsPrinted);
                        StatePanel.Background = new SolidColorBrush(Color.FromRgb(212, 237, 218));
                        break;
                    default:
                        StateText.Text = info?.StatusText ?? Strings.NotAvailable();
                        DetailText.Text = Strings.InactiveDetailText();
                        StatePanel.Background = new SolidColorBrush(Color.FromRgb(248, 215, 218));
                        break;
                }
            }
        }

        private void CopyHwId(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(HardwareIdBox.Text);
            // Replaces the licence details as confirmation until the next Refresh rebuilds them.
            DetailText.Text = Strings.HardwareIdCopied();
        }

        private void Activate_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new ActivationDialog(_license, _online) { Owner = this };
            if (dlg.ShowDialog() == true)
            {
                LicenseChanged = true;
                Refresh();
            }
        }

        /// <summary>
        /// Pokazuje tekst umowy licencyjnej.
        /// </summary>
        private void ShowEula_Click(object sender, RoutedEventArgs e)
        {
            new EulaDialog(false) { Owner = this }.ShowDialog();
        }

        private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute hands the URL to the system's default handler; a failure is only
            // logged.
            try { Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true }); }
            catch (Exception ex) { Logger.Log(Strings.OpenLinkFailed(), ex.Message); }
            // Set even after a failure, so the Hyperlink does not try to navigate by itself.
            e.Handled = true;
        }
    }
}
