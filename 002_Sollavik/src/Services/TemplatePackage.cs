/*
 * Bundles a TemplateSettings into a zip package and restores it, and supplies a fixed table of
 * code-built template presets. Export clones the template and copies each existing image file into
 * the archive under images/ with a unique name. It rewrites the field paths to point there, then
 * writes meta.json and template.json beside them. Import reads those entries back, extracts each
 * images/ reference into a local folder under a caller-chosen prefix, and rewrites the paths to
 * the extracted files. TemplatePresets finds presets by exact, case-sensitive name and stamps each
 * freshly built template with the preset's revision.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Sollavik.Models;
using Newtonsoft.Json;
namespace Sollavik.Services
{
    // ───────── TemplatePackage — portable single-file template bundle ─────────
    //
    // The .etpk is a zip archive holding:
    //   meta.json     → { product, name, version, builtUtc, app }
    //   template.json → the full TemplateSettings, with image paths rewritten
    //                   to images/<file> (portable).
    //   images/<file> → the logo/photo bytes referenced from the template.
    //
    // EXPORT deep-clones the template (so the caller's instance stays untouched)
    // and stamps it with the chosen name and version.
    // IMPORT extracts the images (with a name prefix) and hands back the settings
    // + meta.
    public static class TemplatePackage
    {
        /// <summary>
        /// Import looks up meta.json and template.json by exactly these names, so renaming them
        /// stops existing packages from reading.
        /// </summary>
        private const string MetaEntry = "meta.json";
        private const string TemplateEntry = "template.json";
        /// <summary>
        /// The trailing slash matters: Export prefixes bundled names with it, and Import recognises
        /// portable image paths by this prefix.
        /// </summary>
        private const string ImagesDir = "images/";

        /// <summary>
        /// This is read back from meta.json on import; a missing field keeps its initializer, so an
        /// absent version reads as 1.
        /// </summary>
        public sealed class Meta
        {
            [JsonProperty("product")] public string Product { get; set; } = "";
            [JsonProperty("name")] public string Name { get; set; } = "";
            [JsonProperty("version")] public int Version { get; set; } = 1;
            [JsonProperty("builtUtc")] public string BuiltUtc { get; set; } = "";
            [JsonProperty("app")] public string App { get; set; } = "";
        }

        /// <summary>
        /// Any existing file at etpkPath is replaced. A field whose image file does not exist keeps
        /// its original path, and no image is bundled for it.
        /// </summary>
        public static void Export(TemplateSettings template, string name, int version, string etpkPath)
        {
            // Deep clone through JSON so the caller's template stays untouched.
            var clone = JsonConvert.DeserializeObject<TemplateSettings>(
                            JsonConvert.SerializeObject(template))
                        ?? template;
            // These are stamped on the clone only, so template.json carries the chosen name and
            // version while the caller's object keeps its own.
            clone.Name = name;
            clone.PresetRevision = version;

            // Keys compare case-insensitively, so LOGO.png and logo.png count as the same bundled
            // name.
            var images = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); // bundled filename → source path
            foreach (var fs in clone.Fields)
            {
                if (!string.IsNullOrEmpty(fs.ImagePath) && File.Exists(fs.ImagePath))
                {
                    string file = Path.GetFileName(fs.ImagePath);
                    string bundled = file;
                    int n = 1;
                    // A repeated source path reuses its bundled name. A different path with the
                    // same file name gets a numbered suffix starting at 2: C:\a\logo.png stays
                    // logo.png and C:\b\logo.png becomes logo_2.png.
                    while (images.TryGetValue(bundled, out string existing) &&
                           !string.Equals(existing, fs.ImagePath, StringComparison.OrdinalIgnoreCase))
                        bundled = Path.GetFileNameWithoutExtension(file) + "_" + (++n) + Path.GetExtension(file);
                    // Recording the source path here is what lets later fields with the same path
                    // take the reuse branch above.
                    images[bundled] = fs.ImagePath;
                    fs.ImagePath = ImagesDir + bundled;   // portable zip-relative ref
                }
            }

            // BuiltUtc is UTC text with a literal Z and no fractional seconds; App records the
            // running application's version.
            var meta = new Meta
            {
                Name = name,
                Version = version,
                BuiltUtc = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                App = UpdateService.CurrentVersion
            };

            // ZipArchiveMode.Create opens the file with FileMode.CreateNew, which fails on an
            // existing file, so the old package is removed first.
            if (File.Exists(etpkPath)) File.Delete(etpkPath);
            using (var zip = ZipFile.Open(etpkPath, ZipArchiveMode.Create))
            {
                WriteJson(zip, MetaEntry, JsonConvert.SerializeObject(meta, Formatting.Indented));
                WriteJson(zip, TemplateEntry, JsonConvert.SerializeObject(clone, Formatting.Indented));
                // Each distinct bundled name is stored once, even when several fields point at it.
                foreach (var img in images)
                    zip.CreateEntryFromFile(img.Value, ImagesDir + img.Key, CompressionLevel.Optimal);
            }
        }

        private static void WriteJson(ZipArchive zip, string entry, string json)
        {
            using var stream = zip.CreateEntry(entry, CompressionLevel.Optimal).Open();
            // The JSON is written as UTF-8 without a byte-order mark; ReadEntry decodes it as
            // UTF-8.
            var bytes = new UTF8Encoding(false).GetBytes(json);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Import: extracts images (prefixed) into imagesDir and returns the settings + meta.</summary>
        public static TemplateSettings Import(string etpkPath, string imagesDir, string imagePrefix, out Meta meta)
        {
            // This gives ExtractToFile a target folder and does nothing if the folder already
            // exists.
            Directory.CreateDirectory(imagesDir);
            using (var zip = ZipFile.OpenRead(etpkPath))
            {
                // A package without meta.json still imports with default Meta values; only
                // template.json is required.
                meta = ReadEntry<Meta>(zip, MetaEntry) ?? new Meta();
                var settings = ReadEntry<TemplateSettings>(zip, TemplateEntry)
                             ?? throw new InvalidOperationException("Invalid package: missing template.json");
                foreach (var fs in settings.Fields)
                {
                    // Only paths beginning with images/ are treated as bundled; any other path
                    // passes through unchanged.
                    if (!string.IsNullOrEmpty(fs.ImagePath) &&
                        fs.ImagePath.StartsWith(ImagesDir, StringComparison.OrdinalIgnoreCase))
                    {
                        // Zip entry names use forward slashes, so backslashes in the stored path
                        // are converted before lookup.
                        var entry = zip.GetEntry(fs.ImagePath.Replace('\\', '/'));
                        // The prefix keeps images from different imports apart: prefix p1_ with
                        // images/logo_2.png gives imagesDir\p1_logo_2.png.
                        string dest = Path.Combine(imagesDir, imagePrefix + Path.GetFileName(fs.ImagePath));
                        // An existing file at dest is overwritten. If the entry is absent, nothing
                        // is extracted, but the path is still rewritten below.
                        if (entry != null) entry.ExtractToFile(dest, overwrite: true);
                        fs.ImagePath = dest;
                    }
                }
                return settings;
            }
        }

        /// <summary>
        /// Returns null both when the entry is absent and when its JSON deserializes to null, so
        /// each caller chooses a default or throws.
        /// </summary>
        private static T ReadEntry<T>(ZipArchive zip, string entry) where T : class
        {
            var e = zip.GetEntry(entry);
            if (e == null) return null;
            using (var stream = e.Open())
            using (var sr = new StreamReader(stream, Encoding.UTF8))
                return JsonConvert.DeserializeObject<T>(sr.ReadToEnd());
        }
    }

    // Code-owned built-in template presets. A preset's `Build` returns a FRESH
    // TemplateSettings per call — the caller owns the instance.
    public static class TemplatePresets
    {
        // `Revision` is the preset's own contract number; `Build(name)` stamps it
        // onto the built template as `TemplateSettings.PresetRevision`.
        public sealed class Preset
        {
            public string Name = "";
            public string Hint = "";
            public int Revision = 1;
            /// <summary>
            /// A Preset created without its own Build still yields a TemplateC-based template.
            /// </summary>
            public Func<TemplateSettings> Build = () => TemplateSettings.TemplateC();
        }
        /// <summary>
        /// Every lookup below returns the first exact match in this array, so a duplicated name
        /// would hide the later entry.
        /// </summary>
        public static readonly Preset[] All = new[]
        {
            new Preset
            {
                Name = "EanLabelA7",
                Hint = "A7 landscape (105×74.25): EAN-13 top, retail card — panel block + price/2 + Қосымша Ақпарат on one white table. Empty fields drop with their rows.",
                Revision = 1,
                Build = () => { var t = TemplateSettings.TemplateC(); t.Name = "EanLabelA7"; return t; }
            },
            new Preset
            {
                Name = "EanLabelA8Mirenix",
                Hint = "A8 landscape (74.25×52.5): price block, EAN-13 top-left, Қосымша Ақпарат right, barcode bottom-right. Empty fields drop with their rows.",
                Revision = 2,
                Build = () =>
                {
                    // BeldavexLogo.Ensure() is called on every build, and its result is passed
                    // into the template factory.
                    var t = TemplateSettings.TemplateBeldavex(BeldavexLogo.Ensure());
                    t.Name = "EanLabelA8Mirenix";
                    // Source and Selection are replaced with new objects, so the preset does not
                    // keep the factory's source or selection settings.
                    t.Source = new SourceRef { Kind = "", PriceColumn = "" };
                    // The warehouse query is disabled, uses operation type list {1} and today's
                    // period, and takes copies from quantity.
                    t.Selection = new SelectionSettings { Warehouse = new WarehouseQuery { Enabled = false, OperTypes = new List<int> { 1 }, Period = PeriodKind.Today, CopiesFromQuantity = true } };
                    return t;
                }
            },
            new Preset
            {
                Name = "EanLabelA8White",
                Hint = "A8 landscape (74.25×52.5) on .etkt-recommended white paper: EAN-13 on top, piecemark_color, «Дата» / «Қабылдаған» / «Аш. күні» / «Етік өндірушi» structured rows. Empty fields drop with their rows.",
                Revision = 4,
                Build = () =>
                {
                    var t = TemplateSettings.TemplateWellaza();
                    t.Name = "EanLabelA8White";
                    t.Source = new SourceRef { Kind = "", PriceColumn = "" };
                    // This matches the Mirenix selection except that CopiesFromQuantity keeps its
                    // default.
                    t.Selection = new SelectionSettings { Warehouse = new WarehouseQuery { Enabled = false, OperTypes = new List<int> { 1 }, Period = PeriodKind.Today } };
                    return t;
                }
            },
            new Preset
            {
                Name = "EanLabelA8White_piecemark",
                Hint = "A8 landscape (74.25×52.5) on .etkt-recommended white paper — seed hull for the shared piecemark-label series (pc1, pc2, …): NOT sold directly — the stroke planner + pc1 SKU strokes stay unshipped in this SKU until licensed. Explicit `BarcodeNotSelectable` so the future-preset asymmetric test (if/when a piecemark preset ships) byte-matches this seed by construction, no hardcoded string list.",
                Revision = 1,
                Build = () =>
                {
                    var t = TemplateSettings.TemplateGalroza();
                    t.Name = "EanLabelA8White_piecemark";
                    t.Source = new SourceRef { Kind = "", PriceColumn = "" };
                    t.Selection = new SelectionSettings { Warehouse = new WarehouseQuery { Enabled = false, OperTypes = new List<int> { 1 }, Period = PeriodKind.Today } };
                    return t;
                }
            }
        };

        /// <summary>
        /// Matching is exact and case-sensitive, and null or blank names are not built-in.
        /// </summary>
        public static bool IsBuiltIn(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;
            foreach (var p in All)
                if (string.Equals(p.Name, name, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>
        /// Unlike the other lookups, this one does not test for blank names; null simply matches no
        /// preset and falls through to 0.
        /// </summary>
        public static int Revision(string name)
        {
            foreach (var p in All)
                if (string.Equals(p.Name, name, StringComparison.Ordinal)) return p.Revision;
            return 0;  // unknown/custom
        }

        // Returns a fresh instance stamped with the preset's revision.
        public static TemplateSettings Build(string name)
        {
            // Null or blank names return null rather than throwing, so callers must check the
            // result.
            if (string.IsNullOrWhiteSpace(name)) return null;
            foreach (var p in All)
                if (string.Equals(p.Name, name, StringComparison.Ordinal))
                {
                    var t = p.Build();
                    // This overwrites whatever PresetRevision the factory set, so the result
                    // matches the table: EanLabelA8White gets 4.
                    t.PresetRevision = p.Revision;
                    return t;
                }
            return null;
        }

        /// <summary>
        /// This uses the same exact-match lookup as Build and returns null for unknown or blank
        /// names.
        /// </summary>
        public static string HintFor(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            foreach (var p in All)
                if (string.Equals(p.Name, name, StringComparison.Ordinal)) return p.Hint;
            return null;
        }
    }
}
