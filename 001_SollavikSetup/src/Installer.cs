/*
 * Installs, rolls back and uninstalls a per-user copy of the program from a zip embedded as a
 * manifest resource. Install first saves the existing executable as a previous copy, then extracts
 * the zip into the chosen folder. It also copies the setup itself there, creates shortcuts that
 * call that copy with /uninstall and /rollback, and writes two HKCU keys. InstalledDir reads one
 * of those keys back, which is how Rollback and Uninstall find the folder later. Rollback
 * exchanges the current and previous executables with three renames. Uninstall relaunches itself
 * from the temp folder when it runs from inside the folder it must delete.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

namespace Sollavik.Setup
{
    /// <summary>
    /// Инсталацията: пакет (zip, вграден като ресурс) =&gt; избраната папка, преки пътища
    /// и регистрация в „Програми и функции“.
    /// </summary>
    public static class Installer
    {
        public const string AppName = "Етикатор";
        public const string Publisher = "ALREVIO ТРЕЙД ООД";
        /// <summary>
        /// Both keys live under HKCU, so registration and removal apply only to the current user.
        /// </summary>
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Sollavik";
        private const string AppKey = @"Software\Sollavik";
        // Smetaloto пази папката си тук.
        private const string SmetalotoKey = @"Software\Smetaloto";

        private const string ExeName = "Sollavik.exe";
        /// <summary>
        /// Name of the copy kept from the previous install; Rollback exchanges it with the main
        /// executable.
        /// </summary>
        private const string PrevName = "Sollavik.prev.exe";
        private const string SetupName = "Sollavik.Setup.exe";
        private const string Description = "Етикатор — етикети за стоки";

        /// <summary>
        /// Nests under the other program's InstallDir only when that value is non-empty and the
        /// folder exists. Any registry error keeps C:\Smetaloto. For example, "D:\Apps\" gives
        /// "D:\Apps\Sollavik".
        /// </summary>
        public static string DefaultDir
        {
            get
            {
                // В папката на Smetaloto, ако е инсталирана; иначе под C:\Smetaloto.
                var parent = @"C:\Smetaloto";
                try
                {
                    using (var k = Registry.CurrentUser.OpenSubKey(SmetalotoKey))
                    {
                        var p = k == null ? null : k.GetValue("InstallDir") as string;
                        if (!string.IsNullOrEmpty(p) && Directory.Exists(p)) parent = p.TrimEnd('\\');
                    }
                }
                catch (Exception) { }
                return Path.Combine(parent, "Sollavik");
            }
        }

        /// <summary>
        /// Fixed file name in the per-user temp folder, so every run, including a relaunched
        /// uninstall copy, appends to the same log.
        /// </summary>
        public static string LogPath => Path.Combine(Path.GetTempPath(), "Sollavik-setup.log");

        public static string PayloadVersion
        {
            get
            {
                // Version text embedded next to the package; null when the resource is absent,
                // which Install stores as an empty string.
                using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.version"))
                {
                    if (s == null) return null;
                    using (var r = new StreamReader(s)) return r.ReadToEnd().Trim();
                }
            }
        }

        /// <summary>
        /// Checks resource names without opening the stream; Install refuses to run when this is
        /// false.
        /// </summary>
        public static bool HasPayload =>
            Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains("payload.zip");

        public static long PayloadSize
        {
            get
            {
                // Length of the compressed resource, or 0 when it is absent.
                using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
                    return s == null ? 0 : s.Length;
            }
        }

        /// <summary>Къде е инсталиран, според регистъра — null ако не е инсталиран.</summary>
        public static string InstalledDir
        {
            get
            {
                // Gives null when the key is absent or the recorded folder no longer exists, so
                // callers fall through to their next choice.
                using (var k = Registry.CurrentUser.OpenSubKey(AppKey))
                {
                    var p = k == null ? null : k.GetValue("InstallDir") as string;
                    return !string.IsNullOrEmpty(p) && Directory.Exists(p) ? p : null;
                }
            }
        }

        public static void Log(string line)
        {
            // The encoding argument requests a byte-order mark for the Cyrillic messages. Write
            // failures are swallowed so logging never stops an install.
            try { File.AppendAllText(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + line + Environment.NewLine, new UTF8Encoding(true)); }
            catch (Exception) { }
        }

        /// <summary>Изчаква процес да приключи — за самообновяване.</summary>
        public static void WaitForExit(int pid)
        {
            try
            {
                // An already exited process makes GetProcessById throw, which is caught and
                // treated as done; after 60 s the setup proceeds anyway.
                using (var p = Process.GetProcessById(pid))
                {
                    Log("Изчаквам процес " + pid + " (" + p.ProcessName + ") да приключи…");
                    if (!p.WaitForExit(60000)) Log("Процесът не приключи за 60 с — продължавам.");
                }
            }
            catch (Exception) { }
        }

        /// <summary>Има ли пуснат Sollavik.exe — от тази папка или, при null, отвсякъде.</summary>
        public static bool IsAppRunning(string dir)
        {
            foreach (var p in Process.GetProcessesByName("Sollavik"))
            {
                try
                {
                    // Reading MainModule can fail for a process of another user or one with higher
                    // rights; the catch counts it as running rather than risk overwriting its
                    // files.
                    var path = p.MainModule.FileName;
                    if (dir == null || path.StartsWith(dir, StringComparison.OrdinalIgnoreCase)) return true;
                }
                catch (Exception) { return true; }   // не можем да го пипнем — взимаме го за пуснат
            }
            return false;
        }

        /// <summary>
        /// Инсталира пакета в папката: пази предишната версия, разархивира файловете,
        /// създава преки пътища и регистрацията.
        /// </summary>
        public static void Install(string dir, bool desktopShortcut, bool startMenu, Action<string> progress)
        {
            // Every message goes to the log and, when a callback is given, to the UI.
            Action<string> say = s => { Log(s); progress?.Invoke(s); };

            if (!HasPayload) throw new InvalidOperationException("Този инсталатор няма вграден пакет — билдни го през tools\\release.ps1.");

            // Normalising here gives the prefix checks below and the registry values one form; for
            // example " D:\Apps\X\ " becomes D:\Apps\X.
            dir = Path.GetFullPath(dir.Trim().TrimEnd('\\'));
            if (IsAppRunning(dir)) throw new InvalidOperationException("Етикатор е отворен. Затвори програмата и опитай пак.");

            say("Папка: " + dir);
            Directory.CreateDirectory(dir);

            // Предишната версия — за връщане.
            var current = Path.Combine(dir, ExeName);
            if (File.Exists(current))
            {
                // Overwrites any older saved copy, so only one previous version is kept; a failure
                // is logged but does not stop the install.
                try { File.Copy(current, Path.Combine(dir, PrevName), true); say("Предишната версия е запазена."); }
                catch (Exception ex) { Log("Предишната версия не се запази: " + ex.Message); }
            }

            say("Разархивирам пакета…");
            // Entries are written over existing files; files from an earlier install that the
            // package lacks stay in place.
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
            using (var z = new ZipArchive(s, ZipArchiveMode.Read))
            {
                foreach (var e in z.Entries)
                {
                    // Folders are created on demand from each file entry's path, so directory
                    // entries add nothing.
                    if (string.IsNullOrEmpty(e.Name)) continue;   // папка
                    // Zip paths use forward slashes, so they are converted before being combined
                    // and resolved to an absolute path.
                    var target = Path.GetFullPath(Path.Combine(dir, e.FullName.Replace('/', '\\')));
                    if (!target.StartsWith(dir, StringComparison.OrdinalIgnoreCase)) continue;   // zip slip
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    e.ExtractToFile(target, true);
                }
            }

            // Checked only after extraction, so files already written stay when the package lacks
            // the main executable.
            if (!File.Exists(Path.Combine(dir, ExeName))) throw new InvalidOperationException("Пакетът не съдържа Sollavik.exe.");

            // Инсталаторът се копира в папката — деинсталирането го ползва.
            var self = Assembly.GetExecutingAssembly().Location;
            var setupTarget = Path.Combine(dir, SetupName);
            // Skipped when the setup already runs from that path, since copying a file onto itself
            // throws. The uninstall and rollback shortcuts and the registry strings all point to
            // this copy.
            if (!string.Equals(self, setupTarget, StringComparison.OrdinalIgnoreCase)) File.Copy(self, setupTarget, true);

            var exe = Path.Combine(dir, ExeName);

            if (desktopShortcut)
            {
                say("Пряк път на десктопа…");
                CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Етикатор.lnk"), exe, dir, Description);
            }
            if (startMenu)
            {
                say("Старт меню…");
                // Programs is the current user's Start menu Programs folder.
                var menu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), AppName);
                Directory.CreateDirectory(menu);
                CreateShortcut(Path.Combine(menu, "Етикатор.lnk"), exe, dir, Description);
                CreateShortcut(Path.Combine(menu, "Деинсталиране на Етикатор.lnk"), setupTarget, dir, "Деинсталиране на Етикатор", "/uninstall");
                CreateShortcut(Path.Combine(menu, "Етикатор — предишна версия.lnk"), setupTarget, dir, "Връщане на предишната версия на Етикатор", "/rollback");
            }

            // Данните живеят в %ProgramData%\Sollavik — тук им се дават права за всички потребители.
            var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sollavik");
            // The result only picks the message; a false return does not stop the install.
            say(Compat.DataAccess.TryGrantUsers(dataDir, true)
                ? "Данни: " + dataDir + " — всички потребители пишат."
                : "Данни: " + dataDir + " — правата ще се проверят при старта на програмата.");

            say("Регистрирам в „Програми и функции“…");
            // Size in KB of everything now in the folder, including the saved previous copy and
            // the setup; 5,000,000 bytes gives 4882.
            long sizeKb = new DirectoryInfo(dir).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) / 1024;

            using (var k = Registry.CurrentUser.CreateSubKey(UninstallKey))
            {
                k.SetValue("DisplayName", AppName);
                k.SetValue("DisplayVersion", PayloadVersion ?? "");
                k.SetValue("Publisher", Publisher);
                k.SetValue("InstallLocation", dir);
                k.SetValue("DisplayIcon", exe);
                k.SetValue("UninstallString", "\"" + setupTarget + "\" /uninstall");
                k.SetValue("QuietUninstallString", "\"" + setupTarget + "\" /uninstall /silent");
                k.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                // Clamped because EstimatedSize is written as a 32-bit DWORD.
                k.SetValue("EstimatedSize", (int)Math.Min(int.MaxValue, sizeKb), RegistryValueKind.DWord);
                // NoModify and NoRepair leave only the uninstall action in Programs and Features.
                k.SetValue("NoModify", 1, RegistryValueKind.DWord);
                k.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
            using (var k = Registry.CurrentUser.CreateSubKey(AppKey))
            {
                // InstalledDir reads this value, and later rollbacks, uninstalls and silent
                // updates depend on it.
                k.SetValue("InstallDir", dir);
                k.SetValue("Version", PayloadVersion ?? "");
            }

            say("Готово: Етикатор " + PayloadVersion + " в " + dir);
        }

        /// <summary>Разменя текущата и предишната версия и пуска програмата — второ извикване връща новата.</summary>
        public static string Rollback(string fromDir)
        {
            var self = Assembly.GetExecutingAssembly().Location;
            // Order: an explicit /from=, then the registered folder, then the setup's own folder,
            // which is where the Start menu shortcut runs it from.
            var dir = fromDir ?? InstalledDir ?? Path.GetDirectoryName(self);
            dir = Path.GetFullPath(dir.TrimEnd('\\'));
            var current = Path.Combine(dir, ExeName);
            var prev = Path.Combine(dir, PrevName);
            var swap = Path.Combine(dir, "Sollavik.swap.exe");

            if (!File.Exists(prev)) throw new InvalidOperationException("Няма запазена предишна версия в " + dir + ".");
            if (IsAppRunning(dir)) throw new InvalidOperationException("Етикатор е отворен. Затвори програмата и опитай пак.");

            Log("Връщане на предишната версия в " + dir);
            // A leftover swap file from an interrupted earlier run is removed first, because
            // File.Move fails when the target exists.
            if (File.Exists(swap)) File.Delete(swap);
            // The three renames move current to swap, previous to current, and swap to previous;
            // running rollback again swaps them back.
            File.Move(current, swap);
            File.Move(prev, current);
            File.Move(swap, prev);

            // The version is read from the file now in place. Any failure leaves it empty, and the
            // message then omits the parentheses.
            var ver = ""; try { ver = FileVersionInfo.GetVersionInfo(current).FileVersion ?? ""; } catch (Exception) { }
            Launch(dir);
            return "Върната е предишната версия" + (ver.Length > 0 ? " (" + ver + ")" : "") + ". Повторно щракване връща новата обратно.";
        }

        public static void Launch(string dir)
        {
            var exe = Path.Combine(dir, ExeName);
            // Does nothing when the executable is absent; shell execute starts it as a separate
            // process with its own folder as the working directory.
            if (File.Exists(exe)) Process.Start(new ProcessStartInfo { FileName = exe, WorkingDirectory = dir, UseShellExecute = true });
        }

        // ---------------------------------------------------------------- деинсталиране

        /// <summary>
        /// Деинсталира: преките пътища, папката, регистрацията. Данните в %ProgramData%\Sollavik
        /// се пазят. Връща true, когато деинсталирането продължава от временно копие.
        /// </summary>
        public static bool Uninstall(string fromDir, Action<string> progress)
        {
            Action<string> say = s => { Log(s); progress?.Invoke(s); };
            var self = Assembly.GetExecutingAssembly().Location;
            // The setup's own folder is taken only when it holds the program, so a downloaded
            // setup never empties the folder it was started from.
            var own = Path.GetDirectoryName(self);
            // Throws only when none of the three sources yields a folder.
            var dir = fromDir ?? InstalledDir ?? (File.Exists(Path.Combine(own, ExeName)) ? own : null)
                      ?? throw new InvalidOperationException("Не намирам инсталиран Етикатор за този потребител.");
            dir = Path.GetFullPath(dir.TrimEnd('\\'));

            // Ако бягаме от самата инсталация — копираме се и продължаваме от копието.
            if (self.StartsWith(dir, StringComparison.OrdinalIgnoreCase))
            {
                // The unique name avoids clashes with earlier copies. The copy runs outside the
                // folder and is given /from, so it takes the normal removal path. Returning true
                // tells the caller this process removed nothing.
                var temp = Path.Combine(Path.GetTempPath(), "Sollavik-uninstall-" + Guid.NewGuid().ToString("N") + ".exe");
                File.Copy(self, temp, true);
                // Without a progress callback the copy runs silently too; with one, it opens its
                // own window.
                var args = "/uninstall /from=\"" + dir + "\"" + (progress == null ? " /silent" : "");
                Process.Start(new ProcessStartInfo { FileName = temp, Arguments = args, UseShellExecute = true });
                say("Деинсталирането продължава от временно копие.");
                return true;
            }

            // This check runs only after the relaunch decision, so the temporary copy is the one
            // that performs it.
            if (IsAppRunning(dir)) throw new InvalidOperationException("Етикатор е отворен. Затвори програмата и опитай пак.");

            say("Махам преките пътища…");
            TryDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Етикатор.lnk"));
            var menu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), AppName);
            // Deletes the whole Start menu folder, including the uninstall and rollback shortcuts.
            if (Directory.Exists(menu)) try { Directory.Delete(menu, true); } catch (Exception) { }

            say("Махам файловете в " + dir + " …");
            if (Directory.Exists(dir))
            {
                // Files are deleted one by one with attributes reset, so read-only files do not
                // block the recursive delete. Errors are swallowed, so locked files and the folder
                // can remain.
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) TryDelete(f);
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }

            say("Махам регистрацията…");
            // The false argument makes a missing key no error; removing AppKey makes InstalledDir
            // return null afterwards.
            try { Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false); } catch (Exception) { }
            try { Registry.CurrentUser.DeleteSubKeyTree(AppKey, false); } catch (Exception) { }

            // ProgramData\Sollavik is never touched here.
            say("Готово. Данните в ProgramData\\Sollavik (шаблони, настройки, лиценз) са запазени.");
            return false;
        }

        private static void TryDelete(string path)
        {
            // Resetting attributes first lets read-only or hidden files be deleted.
            try { if (File.Exists(path)) { File.SetAttributes(path, FileAttributes.Normal); File.Delete(path); } }
            catch (Exception) { }
        }

        // ---------------------------------------------------------------- преки пътища

        /// <summary>Пряк път през WScript.Shell (dynamic) — без допълнителна interop библиотека.</summary>
        private static void CreateShortcut(string lnkPath, string target, string workDir, string description, string args = null)
        {
            // Late-bound COM through the WScript.Shell ProgID; the .lnk is written only by Save,
            // which replaces an existing shortcut at that path.
            var t = Type.GetTypeFromProgID("WScript.Shell");
            dynamic shell = Activator.CreateInstance(t);
            dynamic sc = shell.CreateShortcut(lnkPath);
            sc.TargetPath = target;
            sc.WorkingDirectory = workDir;
            // ",0" selects the first icon inside the target file.
            sc.IconLocation = target + ",0";
            sc.Description = description;
            if (!string.IsNullOrEmpty(args)) sc.Arguments = args;
            sc.Save();
        }
    }
}
