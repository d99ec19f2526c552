/*
 * Tests the setup program, reached through the `setup` extern alias, against real disk and
 * registry state. SetupArgs parses the installer's switches. Installer installs, rolls back and
 * uninstalls, working in a temporary folder and the current user's registry. NetFxCheck and
 * DataAccess, the compatibility helpers, are checked without touching the machine's own settings.
 * xUnit builds a new InstallerTests instance for each test, so each one gets its own folder, and
 * Dispose removes that folder and both registry keys afterwards.
 */
extern alias setup;
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using setup::Sollavik.Setup;
using setup::Sollavik.Setup.Compat;
using Xunit;

namespace Sollavik.Tests
{
    public class SetupArgsTests
    {
        [Fact]
        public void SwitchesIgnoreCaseAndValuesKeepTheirs()
        {
            // Switch names come in mixed case. The DIR value carries quotes and a space. The
            // trailing "junk" has no slash, and parsing must not fail on it.
            var a = new SetupArgs(new[] { "/SILENT", "/Uninstall", "/DIR=\"D:\\My Apps\"", "/wait=4242", "/NoDesktop", "/launch", "/from=E:\\X", "junk" });
            Assert.True(a.Silent && a.Uninstall && a.NoDesktop && a.Launch);
            // Switches that are not given stay false.
            Assert.False(a.NoStartMenu || a.Rollback);
            // The surrounding quotes are stripped, and the inner space and the value's own case
            // are kept.
            Assert.Equal("D:\\My Apps", a.Dir);
            Assert.Equal("E:\\X", a.From);
            Assert.Equal(4242, a.WaitPid);
            // A non-numeric wait value gives 0 instead of throwing.
            Assert.Equal(0, new SetupArgs(new[] { "/wait=abc" }).WaitPid);
        }
    }

    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps this instance's folder apart from other runs and other tests.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "sollavik-setup-" + Guid.NewGuid().ToString("N"));
        private string Dir => Path.Combine(_root, "Sollavik");

        public void Dispose()
        {
            // Errors are swallowed so the registry cleanup below still runs. This matters when
            // Uninstall already removed the folder or the test never created it.
            try { Directory.Delete(_root, true); } catch (Exception) { }
            // Passing false means a missing key is not an error. These keys live under the real
            // current user hive, so they must be removed after every test.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Sollavik", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Sollavik", false);
        }

        [Fact]
        public void InstallExtractsRegistersAndKeepsThePreviousExe()
        {
            // The setup assembly must carry a payload, or Install has nothing to extract.
            Assert.True(Installer.HasPayload);
            Installer.Install(Dir, false, false, null);
            Assert.True(File.Exists(Path.Combine(Dir, "Sollavik.exe")));
            Assert.True(File.Exists(Path.Combine(Dir, "Sollavik.Setup.exe")));
            // InstalledDir reports back the folder that was just installed to.
            Assert.Equal(Dir, Installer.InstalledDir);
            using (var k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Sollavik"))
            {
                Assert.Equal(Installer.AppName, k.GetValue("DisplayName"));
                Assert.Equal(Installer.PayloadVersion, k.GetValue("DisplayVersion"));
                // The uninstall entry invokes the same /uninstall switch that SetupArgs parses.
                Assert.Contains("/uninstall", (string)k.GetValue("UninstallString"));
            }
            // A first install has no earlier program to keep, so no previous copy exists yet.
            Assert.False(File.Exists(Path.Combine(Dir, "Sollavik.prev.exe")));

            // A second install over the first keeps the existing program as Sollavik.prev.exe.
            Installer.Install(Dir, false, false, null);
            Assert.True(File.Exists(Path.Combine(Dir, "Sollavik.prev.exe")));
        }

        [Fact]
        public void RollbackSwapsBothWaysAndNeedsAPreviousVersion()
        {
            Directory.CreateDirectory(Dir);
            // Without a previous copy, Rollback throws, and the message names the folder.
            var ex = Assert.Throws<InvalidOperationException>(() => Installer.Rollback(Dir));
            Assert.Contains(Dir, ex.Message);

            // The distinct contents "new" and "old" make the direction of each swap visible.
            File.WriteAllText(Path.Combine(Dir, "Sollavik.exe"), "new");
            File.WriteAllText(Path.Combine(Dir, "Sollavik.prev.exe"), "old");
            // The swapped-in program can't be started here; the swap is what is checked.
            try { Installer.Rollback(Dir); } catch (System.ComponentModel.Win32Exception) { }
            Assert.Equal("old", File.ReadAllText(Path.Combine(Dir, "Sollavik.exe")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(Dir, "Sollavik.prev.exe")));
            // A second rollback swaps the files back, so two rollbacks restore the starting state.
            try { Installer.Rollback(Dir); } catch (System.ComponentModel.Win32Exception) { }
            Assert.Equal("new", File.ReadAllText(Path.Combine(Dir, "Sollavik.exe")));
        }

        [Fact]
        public void UninstallRemovesFilesAndKeysButKeepsData()
        {
            Installer.Install(Dir, false, false, null);
            var data = AppFolders.Data;
            // A uniquely named file in the shared data folder checks that Uninstall leaves user
            // data alone.
            var keep = Path.Combine(data, "keep-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(keep, "x");
            try
            {
                // Uninstall returns false here. The second call at the end shows that uninstalling
                // an already removed folder also returns false rather than throwing.
                Assert.False(Installer.Uninstall(Dir, null));
                Assert.False(Directory.Exists(Dir));
                // Both registry keys are gone, not only the uninstall entry.
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Sollavik"));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Sollavik"));
                Assert.True(File.Exists(keep));
                Assert.False(Installer.Uninstall(Dir, null));
            }
            finally { File.Delete(keep); }
        }
    }

    public class CompatTests
    {
        [Fact]
        public void NetFxCheckReadsTheTestOverrideAndNamesReleases()
        {
            // The previous value is saved so the finally block can put the environment back as it
            // was.
            var old = Environment.GetEnvironmentVariable("UITEST_NETFX_RELEASE");
            try
            {
                // The environment override makes InstalledRelease return the given value instead
                // of reading the machine.
                Environment.SetEnvironmentVariable("UITEST_NETFX_RELEASE", "461808");
                Assert.Equal(461808, NetFxCheck.InstalledRelease());
                Assert.False(NetFxCheck.Has48);
                Environment.SetEnvironmentVariable("UITEST_NETFX_RELEASE", "528040");
                Assert.True(NetFxCheck.Has48);
            }
            finally { Environment.SetEnvironmentVariable("UITEST_NETFX_RELEASE", old); }
            // Describe takes the release as an argument, so it is checked after the override is
            // restored. In these asserts 528040 is described as 4.8 and 528039 as 4.7.2, so that
            // boundary sits exactly between them. The lowest value falls back to a label for older
            // versions.
            Assert.Equal("4.8.1", NetFxCheck.Describe(533320));
            Assert.Equal("4.8", NetFxCheck.Describe(528040));
            Assert.Equal("4.7.2", NetFxCheck.Describe(528039));
            Assert.Equal("4.0 или по-стара", NetFxCheck.Describe(378388));
        }

        [Fact]
        public void DataAccessWriteChecksAndFixModeWithoutFolders()
        {
            var dir = Path.Combine(Path.GetTempPath(), "sollavik-da-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var db = Path.Combine(dir, "data.db");
                // CanWriteFile accepts a file that does not exist yet in a writable folder.
                // CanWriteDb is checked only after an empty file is created.
                Assert.True(DataAccess.CanWriteFile(db));
                File.WriteAllText(db, "");
                Assert.True(DataAccess.CanWriteDb(db));
                // RunFixMode returns 1 both when the fix argument is given with no folders and
                // when there are no arguments at all.
                Assert.Equal(1, DataAccess.RunFixMode(new[] { "x", DataAccess.FixArg }));
                Assert.Equal(1, DataAccess.RunFixMode(new string[0]));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
