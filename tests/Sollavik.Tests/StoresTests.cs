/*
 * Tests the JSON stores in the shared data folder: the print batch, saved sets, templates with
 * their images, and app settings. It also tests the cloud template refresh and the update check,
 * both served over HTTP by CloudServer from a temporary folder. Tests that change a shared file
 * (batch.json, current.json, settings.json) read its contents first and pass them to Restore in a
 * finally block, so data already on the machine survives the run. Store entries get names made by
 * Unique so they cannot clash with real ones, and a loopback address on port 1 is used as a
 * service that cannot be reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Sollavik.Models;
using Sollavik.Services;
using Sollavik.Stubs;
using Xunit;

namespace Sollavik.Tests
{
    /// <summary>The stores under ProgramData\Sollavik, the cloud templates and the update check.</summary>
    public class StoresTests
    {
        /// <summary>
        /// The first 12 hex digits of a GUID follow the prefix, for example "set " plus 12
        /// characters.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        private static LabelRow Row(string name, int copies, string price = "1") => new LabelRow { Name = name, Copies = copies, Price = price };

        private static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Unique("sollavik-"))).FullName;

        /// <summary>Puts back a shared file as it was before the test (or removes it).</summary>
        private static void Restore(string file, string before)
        {
            // A null value means the file did not exist before the test, so it is deleted to
            // return to that state.
            if (before != null) File.WriteAllText(file, before);
            else File.Delete(file);
        }

        [Fact]
        public void BatchAddsEachRowOnceKeepsItsOwnCopyAndSurvivesAReload()
        {
            string file = Path.Combine(AppFolders.Data, "Data", "batch.json");
            string before = File.Exists(file) ? File.ReadAllText(file) : null;
            var batch = new PrintBatch();
            try
            {
                // Clear comes first so that whatever batch.json already held cannot change the
                // counts below.
                batch.Clear();
                LabelRow a = Row("A", 2), b = Row("B", 3);
                // The row with 0 copies is skipped, so Add reports 2 rows added.
                Assert.Equal(2, batch.Add(new[] { a, b, Row("no copies", 0) }));
                // A new row named "A" and the same b object are both refused, so matching is not
                // by reference alone. The total stays 2 + 3 = 5, so A keeps its first count of 2,
                // not 5.
                Assert.Equal(0, batch.Add(new[] { Row("A", 5), b }));
                // Changing the caller's row after Add leaves the batch total at 5, so the batch
                // holds its own copy of each row.
                a.Copies = 0;
                Assert.Equal(2, batch.Count);
                Assert.Equal(5, batch.Total);

                // A fresh instance sees both rows after Load, so Add has already written them to
                // disk.
                var reloaded = new PrintBatch();
                reloaded.Load();
                Assert.Equal(new[] { "A", "B" }, reloaded.Items.Select(r => r.Name));
                // Removing A (2 copies) from the reloaded batch leaves 5 − 2 = 3. The first
                // instance then reloads and sees only one row, so Remove is saved too.
                reloaded.Remove(reloaded.Items[0]);
                Assert.Equal(3, reloaded.Total);
                batch.Load();
                Assert.Equal(1, batch.Count);

                // Clear is saved as well, and the other instance finds nothing after reloading.
                batch.Clear();
                reloaded.Load();
                Assert.Equal(0, reloaded.Count);
            }
            finally
            {
                Restore(file, before);
            }
        }

        [Fact]
        public void SetsSaveListLoadOverwriteDeleteAndRefreshFromTheTable()
        {
            Assert.NotNull(AppFolders.Data);
            // Sanitize removes characters such as < > : * ? | / and the surrounding spaces. Here
            // nothing is left, the dot included.
            Assert.Equal("", PrintSets.Sanitize(" <>:*?|. "));
            Assert.Equal("ab", PrintSets.Sanitize(" a/b? "));
            var sets = new PrintSets();
            string name = Unique("set ");
            try
            {
                sets.Save(name, new List<LabelRow> { Row("Milk", 2), Row("Bread", 1), Row("Gone", 4) });
                Assert.Contains(name, sets.Names());
                Assert.True(sets.Exists(name));
                List<LabelRow> rows = sets.Load(name);

                // The table rows match "Bread" despite the different case and the trailing space.
                // Their 0 copies show that Refresh takes only the price.
                var table = new List<LabelRow> { Row("bread ", 0, "9"), Row("Milk", 0, "7") };
                // Two rows are refreshed. "Gone" is not in the table, so it keeps its price of
                // "1", and every row keeps the copies saved in the set.
                Assert.Equal(2, PrintSets.Refresh(rows, table));
                Assert.Equal(new[] { "7", "9", "1" }, rows.Select(r => r.Price));
                Assert.Equal(new[] { 2, 1, 4 }, rows.Select(r => r.Copies));

                // Saving under an existing name replaces the set, here with a single row.
                sets.Save(name, rows.Take(1).ToList());
                Assert.Single(sets.Load(name));
            }
            finally
            {
                sets.Delete(name);
            }
            // After Delete, Exists is false and Load returns null rather than an empty list.
            Assert.False(sets.Exists(name));
            Assert.Null(sets.Load(name));
        }

        [Fact]
        public void TemplatesSaveListLoadDeleteAndTheCurrentOneSurvivesAReload()
        {
            Assert.NotNull(AppFolders.Data);
            var store = new TemplateService();
            string name = Unique("tpl ");
            TemplateSettings t = TemplateSettings.TemplateC();
            // The width is changed so that the loaded template can be told from the factory one.
            t.WidthMm = 33;
            store.Save(t, name);
            Assert.True(store.Exists(name));
            // List yields tuples whose first item is the template name.
            Assert.Contains(store.List(), e => e.Item1 == name);
            Assert.Equal(33, store.LoadByName(name).WidthMm);
            // Delete reports true only while the template exists; the second call gives false.
            Assert.True(store.Delete(name));
            Assert.False(store.Delete(name));
            Assert.Null(store.LoadByName(name));

            string current = Path.Combine(AppFolders.Data, "Data", "current.json");
            string before = File.Exists(current) ? File.ReadAllText(current) : null;
            try
            {
                t.Name = name;
                // SaveCurrent writes current.json, and a new service reads the same template back
                // through LoadCurrent.
                store.SaveCurrent(t);
                Assert.Equal(name, new TemplateService().LoadCurrent().Name);
            }
            finally
            {
                Restore(current, before);
            }
        }

        [Fact]
        public void AnImportedImageIsCopiedIntoTheImagesFolderAndOverwritesNoOther()
        {
            Assert.NotNull(AppFolders.Data);
            string dir = TempDir(), file = Unique("img") + ".png";
            // Two folders hold files with the same name but different bytes.
            string one = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "1")).FullName, file);
            string two = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "2")).FullName, file);
            File.WriteAllBytes(one, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(two, new byte[] { 4, 5 });
            var store = new TemplateService();
            // Importing the same file twice returns the same stored path. The second file shares
            // the name but not the bytes, so it gets another path and does not overwrite the
            // first.
            string first = store.ImportImage(one), again = store.ImportImage(one), second = store.ImportImage(two);
            try
            {
                // Each copy lands directly in ImagesDir. Comparing full paths avoids false
                // mismatches from relative forms.
                Assert.Equal(Path.GetFullPath(TemplateService.ImagesDir), Path.GetDirectoryName(Path.GetFullPath(first)));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(first));
                Assert.Equal(first, again);
                Assert.NotEqual(first, second);
                Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(second));
            }
            finally
            {
                // The imported copies sit in the shared images folder, outside the temporary
                // folder, so they are removed one by one.
                File.Delete(first);
                File.Delete(second);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ASettingSurvivesSaveAndANewServiceAndADamagedFileGivesTheDefaults()
        {
            string file = Path.Combine(AppFolders.Data, "Data", "settings.json");
            string before = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                var service = new AppSettingsService();
                service.Settings.DefaultTemplate = Unique("tpl ");
                service.Save();
                Assert.Equal(service.Settings.DefaultTemplate, new AppSettingsService().Settings.DefaultTemplate);

                // Truncated JSON makes a new service fall back to the defaults, where
                // DefaultTemplate is "", instead of throwing.
                File.WriteAllText(file, "{ \"DefaultTemplate\": ");
                Assert.Equal("", new AppSettingsService().Settings.DefaultTemplate);
            }
            finally
            {
                Restore(file, before);
            }
        }

        [Fact]
        public void CloudRefreshStoresOnlyNewerRevisionsAndReportsAnUnreachableService()
        {
            Assert.NotNull(AppFolders.Data);
            // Cloud templates are listed under Strings.CloudPrefix followed by the plain name the
            // package was exported with.
            string dir = TempDir(), plain = Unique("cloud "), name = Strings.CloudPrefix + plain;
            string package = Path.Combine(dir, "a.etpk");
            var cloud = new CloudTemplates();
            try
            {
                using (var server = new CloudServer(dir))
                {
                    string address = server.Address + "templates";
                    // Revision 2 is exported into the folder the server serves, so the first
                    // Refresh stores it.
                    TemplatePackage.Export(TemplateSettings.TemplateC(), plain, 2, package);
                    // The second argument can be an object describing this installation or null;
                    // both calls in this test succeed.
                    CloudRefresh first = cloud.Refresh(address, new { InstallId = "test" });
                    Assert.Null(first.Error);
                    Assert.Equal(new[] { name }, first.Updated);
                    Assert.Contains(name, cloud.Names());
                    Assert.NotNull(cloud.Find(name));
                    Assert.Equal(name, cloud.LoadByName(name).Name);
                    Assert.Equal(2, cloud.Revision(name));

                    // Offering revision 2 again updates nothing.
                    Assert.Empty(cloud.Refresh(address, null).Updated);

                    // Only the higher revision 3 replaces the stored template.
                    TemplatePackage.Export(TemplateSettings.TemplateC(), plain, 3, package);
                    Assert.Equal(new[] { name }, cloud.Refresh(address, null).Updated);
                    Assert.Equal(3, cloud.Revision(name));
                }
                // Once the server is disposed, an address on port 1 is treated as unreachable.
                // Refresh reports this through Error with an empty update list instead of
                // throwing.
                CloudRefresh down = cloud.Refresh("http://127.0.0.1:1/templates", null);
                Assert.NotNull(down.Error);
                Assert.Empty(down.Updated);
            }
            finally
            {
                // The refreshed template is stored in the shared data folder, so it is located
                // through Find and deleted.
                string stored = cloud.Find(name);
                if (stored != null) File.Delete(stored);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UpdateCheckOffersOnlyANewerVersionAndReportsAnUnreachableServer()
        {
            string dir = TempDir(), manifest = Path.Combine(dir, "update.json");
            Version running = Version.Parse(UpdateService.CurrentVersion);
            // This is one minor version above the running build, for example 1.4.2 gives "1.5".
            string newer = new Version(running.Major, running.Minor + 1).ToString();
            try
            {
                using (var server = new CloudServer(dir))
                {
                    // The manifest marks the update mandatory, and the check passes that flag and
                    // the version through.
                    File.WriteAllText(manifest, JsonConvert.SerializeObject(new { version = newer, published = "2031-02-03", mandatory = true, notes = "Fixes" }));
                    UpdateCheck check = UpdateService.Check(server.Address + "update.json");
                    Assert.Null(check.Error);
                    Assert.True(check.HasUpdate && check.Mandatory);
                    Assert.Equal(newer, check.Version);

                    // A manifest with the running version offers no update, so only a strictly
                    // newer version counts.
                    File.WriteAllText(manifest, JsonConvert.SerializeObject(new { version = UpdateService.CurrentVersion }));
                    Assert.False(UpdateService.Check(server.Address + "update.json").HasUpdate);
                }
                // An unreachable server sets Error and leaves HasUpdate false.
                UpdateCheck down = UpdateService.Check("http://127.0.0.1:1/update.json");
                Assert.NotNull(down.Error);
                Assert.False(down.HasUpdate);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
