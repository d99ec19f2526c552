/*
 * Reads the installed .NET Framework 4.x release number and, if it is below 4.8, shows a Yes/No
 * prompt. The prompt offers to run an offline installer found in a given folder, or else to open
 * the download page. InstalledRelease is the only source of the number. Has48 and EnsureOrExplain
 * both call it again, so after the offline installer exits, a fresh registry read decides whether
 * setup can go on. An environment variable can replace the registry value for tests.
 * EnsureOrExplain returns true when 4.8 is present or gets installed during the call; otherwise it
 * returns the opposite of blocking.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace Sollavik.Setup.Compat
{
    /// <summary>
    /// Проверка за .NET Framework 4.8 — безплатен компонент на Windows. Ако липсва, предлага
    /// offline инсталатора до exe-то или страницата на Microsoft за изтегляне.
    /// </summary>
    public static class NetFxCheck
    {
        /// <summary>Минимален Release за .NET 4.8.</summary>
        public const int Release48 = 528040;

        /// <summary>Името на offline инсталатора на .NET 4.8, търсен в offlineDir.</summary>
        public const string OfflineInstallerName = "ndp48-x86-x64-allos-enu.exe";

        public const string DownloadUrl = "https://dotnet.microsoft.com/download/dotnet-framework/net48";

        /// <summary>Текущо инсталираният .NET Framework 4.x. 0 = няма 4.x.</summary>
        public static int InstalledRelease()
        {
            // За тестове: UITEST_NETFX_RELEASE подменя стойността от регистъра.
            var forced = Environment.GetEnvironmentVariable("UITEST_NETFX_RELEASE");
            // Any value that parses as an int wins, including 0 or a negative number, which makes
            // the check report no 4.x. An unset or non-numeric variable falls through to the
            // registry.
            if (int.TryParse(forced, out var testRelease))
            {
                return testRelease;
            }

            // The 64-bit view is tried first, so even a 32-bit process sees the native key. If
            // that key is missing or unreadable, the 32-bit view is tried next.
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                // Registry errors in one view are swallowed so the other view still gets its turn.
                try
                {
                    using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                    {
                        var v = key?.GetValue("Release");
                        // Only a DWORD value, boxed as int, counts. A string or other type is
                        // ignored and the loop moves on to the next view.
                        if (v is int rel) return rel;
                    }
                }
                catch (Exception)
                {
                }
            }
            // 0 means neither view had a usable Release value, and Describe reports it as 4.0 or
            // older.
            return 0;
        }

        /// <summary>
        /// Not cached: each access reads the override or the registry again.
        /// </summary>
        public static bool Has48 => InstalledRelease() >= Release48;

        /// <summary>
        /// Thresholds are checked from highest to lowest, so the first match is the newest version
        /// reached. For example, 461900 fails the 4.8.1 and 4.8 checks, then matches 4.7.2 at
        /// 461808.
        /// </summary>
        public static string Describe(int release)
        {
            if (release >= 533320) return "4.8.1";
            if (release >= Release48) return "4.8";
            if (release >= 461808) return "4.7.2";
            if (release >= 461308) return "4.7.1";
            if (release >= 460798) return "4.7";
            if (release >= 394802) return "4.6.2";
            if (release >= 394254) return "4.6.1";
            if (release >= 393295) return "4.6";
            if (release >= 379893) return "4.5.2";
            if (release >= 378675) return "4.5.1";
            if (release >= 378389) return "4.5";
            return "4.0 или по-стара";
        }

        /// <summary>
        /// Ако няма .NET 4.8, обяснява и предлага инсталиране или изтегляне.
        /// true = може да се продължи (има 4.8 или проверката не е блокираща).
        /// </summary>
        public static bool EnsureOrExplain(string product, bool blocking, string offlineDir)
        {
            var rel = InstalledRelease();
            if (rel >= Release48) return true;

            // With no offlineDir, offline stays null, haveOffline is false and the prompt offers
            // the download page instead.
            var offline = string.IsNullOrEmpty(offlineDir) ? null : Path.Combine(offlineDir, OfflineInstallerName);
            var haveOffline = offline != null && File.Exists(offline);

            var msg = product + " иска Microsoft .NET Framework 4.8 — безплатен компонент на Windows.\n" +
                      "На този компютър е " + Describe(rel) + ".\n\n" +
                      (haveOffline
                          ? "Инсталаторът на .NET 4.8 е до този файл. Да го пусна ли сега?\n" +
                            "(иска права на администратор; след него може да е нужен рестарт)\n\n"
                          : "Да отворя ли страницата на Microsoft за изтегляне?\n" +
                            "Без интернет или при проблем: обадете се на поддръжката.\n\n") +
                      (blocking
                          ? "Без .NET 4.8 инсталацията спира.\n"
                          : "Програмата ще продължи, но може да спре с грешка, докато .NET 4.8 липсва.\n") +
                      "Поддръжка: 0800 100 200 · support@vendor.example";

            // Answering No skips both actions and goes straight to the blocking-based result.
            if (MessageBox.Show(msg, product + " — нужен е .NET Framework 4.8",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    if (haveOffline)
                    {
                        var psi = new ProcessStartInfo(offline) { UseShellExecute = true };
                        using (var p = Process.Start(psi))
                        {
                            // Blocks the calling thread with no timeout until the installer exits.
                            // A null process skips the wait.
                            p?.WaitForExit();
                        }
                        // If the release is still below 4.8 (installer cancelled, failed, or not
                        // yet effective), no message is shown and control reaches the final
                        // return.
                        if (Has48)
                        {
                            MessageBox.Show(".NET Framework 4.8 е инсталиран. Продължаваме. " +
                                            "Ако Windows поиска рестарт — рестартирайте преди първото пускане на " +
                                            product + ".",
                                product, MessageBoxButton.OK, MessageBoxImage.Information);
                            return true;
                        }
                    }
                    else
                    {
                        // The page is opened without waiting or re-checking, so this path always
                        // ends at the final return.
                        Process.Start(new ProcessStartInfo(DownloadUrl) { UseShellExecute = true });
                    }
                }
                catch (Exception)
                {
                }
            }
            // A blocking caller gets false here; a non-blocking caller continues even without 4.8.
            return !blocking;
        }
    }
}
