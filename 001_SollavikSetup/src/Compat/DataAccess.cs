using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Sollavik.Setup.Compat
{
    /// <summary>
    /// Права за запис на Users (BUILTIN\Users) в папките с данни: проверка, даване на наследимо
    /// право M върху папката и върху файловете, в които не може да се пише, и пускане на
    /// поправката през <c>runas</c> (UAC).
    /// </summary>
    public static class DataAccess
    {
        /// <summary>
        /// Argument that switches the program into fix mode; RunElevatedFix and RunFixMode must
        /// agree on it.
        /// </summary>
        public const string FixArg = "--fix-data-access";

        // BUILTIN\Users (S-1-5-32-545).
        private static readonly SecurityIdentifier Users =
            new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

        /// <summary>
        /// Modify without ChangePermissions or TakeOwnership, so Users can edit data but not
        /// rewrite its ACL.
        /// </summary>
        private const FileSystemRights Modify = FileSystemRights.ReadData
            | FileSystemRights.WriteData
            | FileSystemRights.AppendData
            | FileSystemRights.ReadExtendedAttributes
            | FileSystemRights.WriteExtendedAttributes
            | FileSystemRights.ExecuteFile
            | FileSystemRights.ReadAttributes
            | FileSystemRights.WriteAttributes
            | FileSystemRights.Delete
            | FileSystemRights.ReadPermissions
            | FileSystemRights.Synchronize;

        /// <summary>Команда за поддръжката, когато auto-fix не успее.</summary>
        public static string ManualCommand(string dir) =>
            $"icacls \"{dir.TrimEnd('\\')}\" /grant *S-1-5-32-545:(OI)(CI)M /T";

        /// <summary>Имат ли Users наследимо право M върху папката, без deny за запис?</summary>
        public static bool UsersCanModify(string dir)
        {
            try
            {
                var rules = new DirectoryInfo(dir)
                    .GetAccessControl(AccessControlSections.Access)
                    .GetAccessRules(includeExplicit: true, includeInherited: true, typeof(SecurityIdentifier))
                    .OfType<FileSystemAccessRule>();
                FileSystemRights allow = 0, deny = 0;
                foreach (var r in rules)
                {
                    // Only rules for BUILTIN\Users count; rights gained through other groups are
                    // ignored.
                    if (!Users.Equals(r.IdentityReference)) continue;
                    var containerInherit = (r.InheritanceFlags & InheritanceFlags.ContainerInherit)
                                           == InheritanceFlags.ContainerInherit;
                    var objectInherit = (r.InheritanceFlags & InheritanceFlags.ObjectInherit)
                                        == InheritanceFlags.ObjectInherit;
                    // Deny rules count whatever their inheritance, since any deny can block
                    // writes.
                    if (r.AccessControlType == AccessControlType.Deny)
                    {
                        deny |= r.FileSystemRights;
                    }
                    else if (containerInherit && objectInherit &&
                             (r.PropagationFlags & PropagationFlags.InheritOnly) == 0)
                    {
                        allow |= r.FileSystemRights;
                    }
                }
                // Passes only if the full Modify set is allowed and no write right is denied.
                return (allow & FileSystemRights.Modify) == FileSystemRights.Modify
                       && (deny & FileSystemRights.Write) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Дава на Users наследимо право M върху папката (ако го нямат) и поотделно върху всеки
        /// файл в нея, който не може да се отвори за запис. Не хвърля; връща дали накрая Users
        /// могат да пишат в папката.
        /// </summary>
        public static bool TryGrantUsers(string dir, bool deep = true)
        {
            try
            {
                // Empty paths would throw in CreateDirectory; they count as a failure.
                if (string.IsNullOrEmpty(dir)) return false;
                Directory.CreateDirectory(dir);
                // With deep false an already writable folder is accepted without scanning its
                // files.
                if (UsersCanModify(dir) && !deep) return true;
                if (!UsersCanModify(dir))
                {
                    var dInfo = new DirectoryInfo(dir);
                    var dSec = dInfo.GetAccessControl(AccessControlSections.Access);
                    dSec.AddAccessRule(new FileSystemAccessRule(
                        Users,
                        Modify,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow));
                    dInfo.SetAccessControl(dSec);
                }
                // Folders are skipped because the inheritable rule above already covers them;
                // files with their own ACLs still need an explicit rule each.
                foreach (var path in Directory.EnumerateFileSystemEntries(dir, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        if (Directory.Exists(path))
                        {
                            continue;
                        }
                        // The fix runs elevated and can open files that Users can't, so the file's
                        // own rules for Users decide too.
                        if (CanWriteFile(path) && UsersCanModifyFile(path))
                        {
                            continue; // вече може да се пише — не го пипаме
                        }
                        var info = new FileInfo(path);
                        var sec = info.GetAccessControl(AccessControlSections.Access);
                        // Per-file rule needs no inheritance flags, since files have no children.
                        sec.AddAccessRule(new FileSystemAccessRule(
                            Users,
                            Modify,
                            AccessControlType.Allow));
                        info.SetAccessControl(sec);
                        if ((info.Attributes & FileAttributes.ReadOnly) != 0)
                        {
                            // ReadOnly would still block writes after the ACL grant.
                            info.Attributes &= ~FileAttributes.ReadOnly;
                        }
                    }
                    catch (Exception)
                    {
                        // един файл не бива да пречи на останалите.
                    }
                }
                // The result reflects the folder rule only; files that still failed are not
                // reported.
                return UsersCanModify(dir);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Позволяват ли правилата на файла M на Users, без deny за запис?</summary>
        private static bool UsersCanModifyFile(string path)
        {
            FileSystemRights allow = 0, deny = 0;
            foreach (FileSystemAccessRule r in new FileInfo(path).GetAccessControl(AccessControlSections.Access)
                         .GetAccessRules(includeExplicit: true, includeInherited: true, typeof(SecurityIdentifier)))
            {
                if (!Users.Equals(r.IdentityReference)) continue;
                if (r.AccessControlType == AccessControlType.Deny) deny |= r.FileSystemRights;
                else allow |= r.FileSystemRights;
            }
            return (allow & FileSystemRights.Modify) == FileSystemRights.Modify
                   && (deny & FileSystemRights.Write) == 0;
        }

        /// <summary>Може ли текущият потребител да отвори файла за запис? Липсващ файл = да.</summary>
        public static bool CanWriteFile(string path)
        {
            // A file that does not exist yet can be created, so it does not block writing.
            if (!File.Exists(path)) return true;
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite,
                    FileShare.ReadWrite | FileShare.Delete))
                {
                }
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                // A sharing violation means the permission itself is present.
                return true; // заключен от друг процес — правата не са проблемът
            }
        }

        /// <summary>
        /// Проверка за запис в базата (db + -wal + -shm + -journal) и в папката ѝ.
        /// false = няма права за запис.
        /// </summary>
        public static bool CanWriteDb(string dbPath)
        {
            // SQLite side files: an unwritable -wal, -shm or -journal fails the database even when
            // the main file is writable.
            foreach (string p in new[] { dbPath, dbPath + "-wal", dbPath + "-shm", dbPath + "-journal" })
            {
                if (!CanWriteFile(p)) return false;
            }
            try
            {
                var dir = Path.GetDirectoryName(dbPath);
                // No folder to probe means nothing more to check, so it passes.
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return true; // пробата не е нужна
                // A random name avoids clashing with a real file or another concurrent probe.
                var test = Path.Combine(dir, ".write-test-" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(test, "");
                File.Delete(test);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Извиква <c>exe --fix-data-access [dirs…]</c> през <c>runas</c> (UAC). false при
        /// отказ, грешка или изходен код различен от 0.
        /// </summary>
        public static bool RunElevatedFix(string exe, string[] dirs)
        {
            try
            {
                // Empty and duplicate folders are dropped; the trailing backslash is trimmed so it
                // cannot escape the closing quote.
                var args = FixArg + " " + string.Join(" ",
                    dirs.Where(d => !string.IsNullOrEmpty(d)).Distinct(StringComparer.OrdinalIgnoreCase)
                        .Select(d => "\"" + d.TrimEnd('\\') + "\""));
                using (var p = Process.Start(new ProcessStartInfo
                {
                    FileName = exe,
                    Arguments = args,
                    UseShellExecute = true,
                    Verb = "runas",
                }))
                {
                    if (p == null) return false;
                    // Waits at most two minutes; a process still running then counts as failure.
                    p.WaitForExit(120000);
                    return p.HasExited && p.ExitCode == 0;
                }
            }
            catch (Win32Exception) // отказ в UAC
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Режимът <c>exe --fix-data-access dir1 [dir2 ...]</c>: не вдига UAC, само дава правата.
        /// Връща 0 при успех за всички папки, иначе 1.
        /// </summary>
        public static int RunFixMode(string[] args)
        {
            // Only arguments after the flag are folders, so other leading arguments are ignored.
            var dirs = args.SkipWhile(a => a != FixArg).Skip(1).Where(a => !string.IsNullOrWhiteSpace(a)).ToList();
            // No folders given counts as failure, and one failing folder makes the whole run
            // return 1.
            bool ok = dirs.Count > 0;
            foreach (var d in dirs) ok &= TryGrantUsers(d, deep: true);
            return ok ? 0 : 1;
        }

        /// <summary>Текущият процес с права на администратор ли е?</summary>
        public static bool IsAdmin()
        {
            try
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent())
                    .IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
