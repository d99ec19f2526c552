/*
 * Drives the setup window in one of two modes chosen by the arguments. In uninstall mode it shows
 * only the target folder and a danger-coloured action button. In install mode, radio buttons pick
 * the default folder, the current install folder or a custom path. The constructor sets the first
 * choice and status line, and Where_Changed and DirBox_Changed then keep the path box and status
 * in step with the choice. Action_Click runs the Installer work on a pool thread, with progress
 * passed back through the dispatcher. The _done flag then turns the action button into a close
 * button.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;
using Sollavik.Setup.Compat;
using Forms = System.Windows.Forms;

namespace Sollavik.Setup
{
    public partial class SetupWindow : Window
    {
        private readonly SetupArgs _args;
        /// <summary>
        /// Set only after an install or uninstall finishes without throwing. From then on, the
        /// action button closes the window and Where_Changed leaves the status text alone.
        /// </summary>
        private bool _done;

        public SetupWindow(SetupArgs args)
        {
            InitializeComponent();
            _args = args;
            LoadHeaderIcon();

            var payloadVersion = Installer.PayloadVersion;
            // Whole megabytes by integer division: 5,500,000 bytes → 5371 KB → 5 MB.
            VersionText.Text = payloadVersion != null
                ? $"Версия {payloadVersion}  ·  пакет {Installer.PayloadSize / 1024 / 1024} MB"
                : "";

            if (_args.Uninstall)
            {
                Title = "Деинсталиране на Етикатор";
                SubtitleText.Text = "Деинсталиране";
                InstallPanel.Visibility = Visibility.Collapsed;
                UninstallPanel.Visibility = Visibility.Visible;
                // An explicit From argument beats the detected install folder. With neither, the
                // action button stays disabled.
                var target = _args.From ?? Installer.InstalledDir;
                UninstallText.Text = target == null
                    ? "Не намирам инсталиран Етикатор за този потребител."
                    : $"Ще бъде премахнат Етикатор от папка {target}.";
                ActionBtn.Content = "Деинсталирай";
                ActionBtn.Background = (Brush)FindResource("DangerBrush");
                ActionBtn.IsEnabled = target != null;
                return;
            }

            // Инсталация.
            var installed = Installer.InstalledDir;
            DefaultRb.Content = $"По подразбиране: {Installer.DefaultDir}";
            // The existing-folder option appears only when an install sits somewhere other than
            // the default. The comparison ignores case and a trailing backslash on the installed
            // path.
            if (installed != null && !string.Equals(
                installed.TrimEnd('\\'), Installer.DefaultDir, StringComparison.OrdinalIgnoreCase))
            {
                ExistingRb.Content = $"Където е сега: {installed}";
                ExistingRb.Visibility = Visibility.Visible;
            }
            // The first choice follows this priority: a Dir argument, then the existing folder,
            // then the default.
            if (_args.Dir != null)
            {
                DirBox.Text = _args.Dir;
                CustomRb.IsChecked = true;
            }
            else if (ExistingRb.Visibility == Visibility.Visible)
            {
                ExistingRb.IsChecked = true;
            }
            else
            {
                DefaultRb.IsChecked = true;
            }

            // Without a payload, the action button stays disabled whatever folder is chosen.
            if (!Installer.HasPayload)
            {
                StatusText.Text = "Този инсталатор е без вграден пакет (билд за разработка). " +
                                  "Пълният се прави с tools\\release.ps1.";
                ActionBtn.IsEnabled = false;
            }
            else if (installed != null)
            {
                SubtitleText.Text = "Обновяване на съществуваща инсталация";
                StatusText.Text = $"Намерена е инсталация в {installed} — ще бъде обновена на място.";
            }
            else
            {
                StatusText.Text = "Готов за инсталиране.";
            }
        }

        private void LoadHeaderIcon()
        {
            try
            {
                var src = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/sollavik.ico"));
                if (src == null) return;
                var decoder = BitmapDecoder.Create(src.Stream,
                    BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                // The icon can hold several sizes, and the widest frame is used. An icon with no
                // frames makes First throw, and the catch absorbs that.
                HeaderIcon.Source = decoder.Frames.OrderByDescending(f => f.PixelWidth).First();
            }
            catch (Exception)
            {
                // без иконка — няма проблем
            }
        }

        private string ChosenDir
        {
            get
            {
                // If no install is detected any more, this falls back to the default folder.
                if (ExistingRb.IsChecked == true) return Installer.InstalledDir ?? Installer.DefaultDir;
                // Trimmed but not otherwise checked; an empty result is rejected in Action_Click.
                if (CustomRb.IsChecked == true) return DirBox.Text.Trim();
                return Installer.DefaultDir;
            }
        }

        private void Where_Changed(object sender, RoutedEventArgs e)
        {
            // The handler can run before the named controls are assigned, which is why DirBox and
            // StatusText are null-checked.
            if (DirBox == null) return;
            var custom = CustomRb.IsChecked == true;
            DirBox.IsEnabled = custom;
            BrowseBtn.IsEnabled = custom;
            // For non-custom choices, the box mirrors the resolved folder, so switching to Custom
            // starts from that path.
            if (!custom) DirBox.Text = ChosenDir;
            if (StatusText != null && Installer.HasPayload && !_done)
            {
                // The invalid-character test comes first so that Path.Combine and File.Exists are
                // skipped for such paths; those paths just get the will-install message.
                StatusText.Text = ChosenDir.IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0
                                  && File.Exists(System.IO.Path.Combine(ChosenDir, "Sollavik.exe"))
                    ? $"В {ChosenDir} има Етикатор — ще бъде обновен на място."
                    : $"Ще се инсталира в {ChosenDir}.";
            }
        }

        private void DirBox_Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Typing refreshes the status only while Custom is checked. Where_Changed ignores its
            // event arguments, so passing null is harmless.
            if (CustomRb != null && CustomRb.IsChecked == true) Where_Changed(sender, null);
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            using (var dlg = new Forms.FolderBrowserDialog
            {
                Description = "Папка за Етикатор (записваема, без администратор)",
                SelectedPath = DirBox.Text,
            })
            {
                if (dlg.ShowDialog() == Forms.DialogResult.OK) DirBox.Text = dlg.SelectedPath;
            }
        }

        private async void Action_Click(object sender, RoutedEventArgs e)
        {
            if (_done)
            {
                Close();
                return;
            }
            // Both buttons are disabled so nothing can be started or closed mid-run. CloseBtn
            // comes back in the finally block whatever the outcome.
            ActionBtn.IsEnabled = false;
            CloseBtn.IsEnabled = false;
            // Called from the pool thread. BeginInvoke queues the status update on the UI thread
            // without waiting for it.
            Action<string> progress = s => Dispatcher.BeginInvoke(new Action(() => StatusText.Text = s));

            try
            {
                if (_args.Uninstall)
                {
                    var from = _args.From;
                    // A true result closes the window at once; false falls through to the
                    // on-screen message.
                    var ran = await System.Threading.Tasks.Task.Run(() => Installer.Uninstall(from, progress));
                    if (ran)
                    {
                        Close();
                        return;
                    }
                    StatusText.Text = "Етикатор е премахнат. Данните в ProgramData\\Sollavik са запазени.";
                }
                else
                {
                    // Folder and checkbox values are read on the UI thread before Task.Run,
                    // because the lambda runs off the UI thread.
                    var dir = ChosenDir;
                    if (dir.Length == 0)
                    {
                        StatusText.Text = "Избери папка.";
                        ActionBtn.IsEnabled = true;
                        CloseBtn.IsEnabled = true;
                        return;
                    }
                    var desk = DesktopChk.IsChecked == true;
                    var sm = StartMenuChk.IsChecked == true;
                    await System.Threading.Tasks.Task.Run(() =>
                        Installer.Install(dir, desk, sm, progress));
                    StatusText.Text = $"Готово! Етикатор {Installer.PayloadVersion} е инсталиран в {dir}.";
                    // Launch happens only after Install has returned without throwing.
                    if (LaunchChk.IsChecked == true) Installer.Launch(dir);
                }
                _done = true;
                ActionBtn.Content = "Готово";
                ActionBtn.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // The screen shows only the exception message, while the full exception goes to
                // the log. _done stays false and the action button is re-enabled, so the same
                // action can be retried.
                StatusText.Text = $"Не успя: {ex.Message}\nЛог: {Installer.LogPath}";
                Installer.Log("ГРЕШКА: " + ex);
                ActionBtn.IsEnabled = true;
            }
            finally
            {
                CloseBtn.IsEnabled = true;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
