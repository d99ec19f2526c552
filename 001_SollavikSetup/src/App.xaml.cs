/*
 * Parses the command line, stops without .NET Framework 4.8 unless uninstalling, optionally waits
 * for another process to exit, and then takes one of three paths: rollback, a silent install or
 * uninstall with no window, or the interactive setup window. Exit code 2 means the framework check
 * failed, 1 means a rollback or silent operation threw, and 0 means success.
 */
using System;
using System.Windows;

namespace Sollavik.Setup
{
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var args = new SetupArgs(e.Args);

            if (!args.Uninstall && !Compat.NetFxCheck.Has48)
            {
                // In silent mode nothing may be shown, so the missing framework is only written to
                // the log before exiting.
                if (args.Silent)
                {
                    Installer.Log("ГРЕШКА: липсва .NET Framework 4.8 (има " + Compat.NetFxCheck.Describe(Compat.NetFxCheck.InstalledRelease()) + ")");
                    Shutdown(2);
                    return;
                }
                if (!Compat.NetFxCheck.EnsureOrExplain("Етикатор", true, AppDomain.CurrentDomain.BaseDirectory))
                {
                    Shutdown(2);
                    return;
                }
            }

            // Waiting comes before any file work so the process that started this setup has
            // released its files first; a zero or unparsed value skips it.
            if (args.WaitPid > 0)
                Installer.WaitForExit(args.WaitPid);

            if (args.Rollback)
            {
                var code = 0;
                try
                {
                    var msg = Installer.Rollback(args.From);
                    if (!args.Silent)
                        MessageBox.Show(msg, "Етикатор — предишна версия", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    Installer.Log("ГРЕШКА: " + ex);
                    if (!args.Silent)
                        MessageBox.Show("Връщането не успя: " + ex.Message, "Етикатор — предишна версия", MessageBoxButton.OK, MessageBoxImage.Error);
                    code = 1;
                }
                Shutdown(code);
                return;
            }

            if (args.Silent)
            {
                var code = 0;
                try
                {
                    // A null progress callback also makes Uninstall add /silent when it relaunches
                    // itself from a temporary copy.
                    if (args.Uninstall)
                        Installer.Uninstall(args.From, null);
                    else
                    {
                        // An explicit /dir= wins. With /wait= the registered install folder is
                        // reused, so an update lands where the running copy lives. Otherwise, or
                        // when that folder no longer exists, the default location is used.
                        var dir = args.Dir ?? (args.WaitPid > 0 ? Installer.InstalledDir : null) ?? Installer.DefaultDir;
                        Installer.Install(dir, !args.NoDesktop, !args.NoStartMenu, null);
                        if (args.Launch)
                            Installer.Launch(dir);
                    }
                }
                catch (Exception ex)
                {
                    Installer.Log("ГРЕШКА: " + ex);
                    code = 1;
                }
                Shutdown(code);
                return;
            }

            var win = new SetupWindow(args);
            MainWindow = win;
            win.Show();
        }
    }

    /// <summary>
    /// Параметри на командния ред. Кавичките около пътищата се махат.
    /// </summary>
    public class SetupArgs
    {
        public bool Silent;
        public bool Uninstall;
        public bool NoDesktop;
        public bool NoStartMenu;
        public bool Launch;
        public bool Rollback;
        public string Dir;
        public string From;
        public int WaitPid;

        /// <summary>
        /// Flags are matched case-insensitively on a lowered copy, while values are cut from the
        /// trimmed original so path casing is kept. Unrecognised arguments are ignored, and a later
        /// repeat overwrites an earlier one. A null array sets nothing. For example, /DIR="D:\X"
        /// gives Dir = D:\X. A bad /wait= value leaves WaitPid at 0, which the startup treats as no
        /// wait.
        /// </summary>
        public SetupArgs(string[] args)
        {
            foreach (var raw in args ?? new string[0])
            {
                var arg = raw.Trim();
                var l = arg.ToLowerInvariant();
                if (l == "/silent" || l == "-silent" || l == "/s") Silent = true;
                else if (l == "/uninstall" || l == "-uninstall") Uninstall = true;
                else if (l == "/nodesktop") NoDesktop = true;
                else if (l == "/nostartmenu") NoStartMenu = true;
                else if (l == "/launch") Launch = true;
                else if (l.StartsWith("/dir=")) Dir = arg.Substring(5).Trim('"');
                else if (l.StartsWith("/from=")) From = arg.Substring(6).Trim('"');
                else if (l.StartsWith("/wait=")) int.TryParse(arg.Substring(6), out WaitPid);
                else if (l == "/rollback") Rollback = true;
            }
        }
    }
}
