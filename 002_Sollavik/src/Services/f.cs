#pragma warning disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Sollavik.Models;
using Newtonsoft.Json;
namespace Sollavik.Services
{
    // ───────── DelimitedSheetReader — CSV/TXT ─────────
    internal static class DelimitedSheetReader
    {
        public static IEnumerable<ISheetLike> Read(string filePath)
        {
            string text = File.ReadAllText(filePath, DelimitedReader.DetectEncoding(filePath));
            // Ties keep the earlier candidate because the test is strictly greater, so the order ;
            // tab , | is the priority. Example: "a;b,c,d" gives ',' (2 against 1). A blank or
            // empty first line gives ';', since every count is 0 and ';' beats the starting -1.
            char delimiter = DetectDelimiter(text);
            var rows = ParseRows(text, delimiter);
            return new ISheetLike[] { new ArraySheet(System.IO.Path.GetFileNameWithoutExtension(filePath), rows) };
        }

        private static char DetectDelimiter(string text)
        {
            // Only the first non-blank line is counted, so delimiters that appear in quoted cells
            // there still count toward the choice.
            string firstLine = text.Split('\n').FirstOrDefault(l => l.Trim().Length > 0) ?? "";
            char best = ',';
            int bestCount = -1;
            foreach (char candidate in new[] { ';', '\t', ',', '|' })
            {
                int count = firstLine.Count(c => c == candidate);
                if (count > bestCount) { bestCount = count; best = candidate; }
            }
            return best;
        }

        private static List<IReadOnlyList<string>> ParseRows(string text, char delimiter)
        {
            var rows = new List<IReadOnlyList<string>>();
            var cur = new StringBuilder();
            var rowCells = new List<string>();
            bool inQuotes = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (inQuotes)
                {
                    if (ch == '"')
                    {
                        // A doubled quote inside quotes is one literal quote. A single quote ends
                        // quoting, and the following characters join the same cell.
                        if (i + 1 < text.Length && text[i + 1] == '"') { cur.Append('"'); i++; }
                        else inQuotes = false;
                    }
                    else cur.Append(ch);
                    // Inside quotes the delimiter, '\r' and '\n' stay in the cell, so a quoted
                    // value can span lines.
                    continue;
                }
                // A quote outside quotes only switches quoting on and is never copied, even in the
                // middle of a cell.
                if (ch == '"') { inQuotes = true; continue; }
                if (ch == delimiter)
                {
                    rowCells.Add(cur.ToString()); cur.Clear();
                }
                else if (ch == '\r') { /* ignore */ }
                else if (ch == '\n')
                {
                    rowCells.Add(cur.ToString()); cur.Clear();
                    AddRow(rows, rowCells);
                    rowCells = new List<string>();
                }
                else cur.Append(ch);
            }
            // A file ending in '\n' adds no extra row here. Text after the last newline, or a
            // trailing delimiter, still forms a final row.
            if (cur.Length > 0 || rowCells.Count > 0)
            {
                rowCells.Add(cur.ToString());
                AddRow(rows, rowCells);
            }
            return rows;
        }

        /// <summary>
        /// Rows are kept with their own cell count, so rows in one sheet can have different
        /// lengths.
        /// </summary>
        private static void AddRow(List<IReadOnlyList<string>> rows, List<string> cells)
        {
            // Skip fully-empty rows.
            if (cells.Any(c => !string.IsNullOrWhiteSpace(c)))
                rows.Add(cells);
        }
    }

    // ───────── XmlSheetReader ─────────
    internal static class XmlSheetReader
    {
        public static IEnumerable<ISheetLike> Read(string filePath)
        {
            var doc = System.Xml.Linq.XDocument.Load(filePath);
            if (doc.Root == null) return Array.Empty<ISheetLike>();
            var records = GetRecords(doc.Root);
            if (records.Count == 0) return Array.Empty<ISheetLike>();

            // Headers are the union over all records in first-seen order: attributes first, then
            // child elements. Records lacking a column get "".
            var headers = new List<string>();
            foreach (var rec in records)
                foreach (var name in DirectChildNames(rec))
                    if (!headers.Contains(name)) headers.Add(name);

            // The header list is row 0, so every following row lines up with it by index.
            var rows = new List<IReadOnlyList<string>> { headers };
            foreach (var rec in records)
                rows.Add(headers.Select(h => GetColumnValue(rec, h)).ToList());

            return new ISheetLike[] { new ArraySheet(System.IO.Path.GetFileNameWithoutExtension(filePath), rows) };
        }

        private static List<System.Xml.Linq.XElement> GetRecords(System.Xml.Linq.XElement root)
        {
            var top = GroupRecords(root);
            // A record set needs at least two same-named elements. Otherwise it searches one level
            // down and takes the first child that holds such a group. If none does, the root's own
            // group is used, which may hold a single element or none.
            if (top.Count >= 2) return top;
            foreach (var child in root.Elements())
            {
                var repeated = GroupRecords(child);
                if (repeated.Count >= 2) return repeated;
            }
            return top;
        }

        internal static List<System.Xml.Linq.XElement> GroupRecords(System.Xml.Linq.XElement parent)
        {
            // The most frequent local name wins. OrderByDescending is stable, so on a tie the name
            // that appears first wins. Namespaces are ignored.
            var group = parent.Elements().GroupBy(e => e.Name.LocalName).OrderByDescending(g => g.Count()).FirstOrDefault();
            return group?.ToList() ?? new List<System.Xml.Linq.XElement>();
        }

        private static IEnumerable<string> DirectChildNames(System.Xml.Linq.XElement parent)
        {
            foreach (var attr in parent.Attributes()) yield return attr.Name.LocalName;
            foreach (var child in parent.Elements()) yield return child.Name.LocalName;
        }

        private static string GetColumnValue(System.Xml.Linq.XElement record, string column)
        {
            // A child element takes precedence over an attribute of the same name. Value joins all
            // nested text, so nested structure is flattened.
            var match = record.Elements().FirstOrDefault(e => e.Name.LocalName == column);
            if (match != null) return match.Value.Trim();
            return record.Attributes().FirstOrDefault(a => a.Name.LocalName == column)?.Value.Trim() ?? "";
        }
    }

    // ───────── JsonSheetReader ─────────
    internal static class JsonSheetReader
    {
        public static IEnumerable<ISheetLike> Read(string filePath)
        {
            var root = Newtonsoft.Json.Linq.JToken.Parse(File.ReadAllText(filePath, DelimitedReader.DetectEncoding(filePath)));
            var array = FindRecordArray(root);
            // Non-object items in the array are dropped rather than becoming empty rows.
            var records = array?.OfType<Newtonsoft.Json.Linq.JObject>().ToList() ?? new List<Newtonsoft.Json.Linq.JObject>();
            if (records.Count == 0) return Array.Empty<ISheetLike>();

            var headers = new List<string>();
            foreach (var rec in records)
                foreach (var prop in rec.Properties())
                    if (!headers.Contains(prop.Name)) headers.Add(prop.Name);

            var rows = new List<IReadOnlyList<string>> { headers };
            foreach (var rec in records)
                rows.Add(headers.Select(h => rec[h] != null && rec[h].Type != Newtonsoft.Json.Linq.JTokenType.Null ? rec[h].ToString() : "").ToList());

            return new ISheetLike[] { new ArraySheet(System.IO.Path.GetFileNameWithoutExtension(filePath), rows) };
        }

        private static Newtonsoft.Json.Linq.JArray FindRecordArray(Newtonsoft.Json.Linq.JToken root)
        {
            // A top-level array is used as is. Otherwise the first property whose array holds at
            // least one object is used, and only direct properties are searched.
            if (root is Newtonsoft.Json.Linq.JArray arr) return arr;
            if (root is Newtonsoft.Json.Linq.JObject obj)
            {
                foreach (var prop in obj.Properties())
                {
                    if (prop.Value is Newtonsoft.Json.Linq.JArray inner && inner.OfType<Newtonsoft.Json.Linq.JObject>().Any())
                        return inner;
                }
            }
            return null;
        }
    }

    internal static class DelimitedReader
    {
        public static Encoding DetectEncoding(string path)
        {
            // Without a BOM this reports UTF-8, so BOM-less files in other code pages are read as
            // UTF-8.
            using var sr = new System.IO.StreamReader(path, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            // CurrentEncoding only reflects the BOM after the first read, which Peek triggers.
            sr.Peek();                  // force BOM detection
            return sr.CurrentEncoding;
        }
    }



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
        private const string MetaEntry = "meta.json";
        private const string TemplateEntry = "template.json";
        private const string ImagesDir = "images/";

        public sealed class Meta
        {
            [JsonProperty("product")] public string Product { get; set; } = "";
            [JsonProperty("name")] public string Name { get; set; } = "";
            [JsonProperty("version")] public int Version { get; set; } = 1;
            [JsonProperty("builtUtc")] public string BuiltUtc { get; set; } = "";
            [JsonProperty("app")] public string App { get; set; } = "";
        }

        public static void Export(TemplateSettings template, string name, int version, string etpkPath)
        {
            // Deep clone through JSON so the caller's template stays untouched.
            var clone = JsonConvert.DeserializeObject<TemplateSettings>(
                            JsonConvert.SerializeObject(template))
                        ?? template;
            clone.Name = name;
            clone.PresetRevision = version;

            var images = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); // bundled filename → source path
            foreach (var fs in clone.Fields)
            {
                // Fields whose image file is absent keep their original path unchanged in the
                // package.
                if (!string.IsNullOrEmpty(fs.ImagePath) && File.Exists(fs.ImagePath))
                {
                    string file = Path.GetFileName(fs.ImagePath);
                    // Different source files that share a name get numbered copies. n starts at 1,
                    // so the first rename is "logo_2.png", then "logo_3.png". The same source path
                    // used again maps to the same bundled entry, so each image is stored only
                    // once.
                    string bundled = file;
                    int n = 1;
                    while (images.TryGetValue(bundled, out string existing) &&
                           !string.Equals(existing, fs.ImagePath, StringComparison.OrdinalIgnoreCase))
                        bundled = Path.GetFileNameWithoutExtension(file) + "_" + (++n) + Path.GetExtension(file);
                    images[bundled] = fs.ImagePath;
                    fs.ImagePath = ImagesDir + bundled;   // portable zip-relative ref
                }
            }

            var meta = new Meta
            {
                Name = name,
                Version = version,
                BuiltUtc = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                App = UpdateService.CurrentVersion
            };

            // Create mode cannot open an existing file, so any previous package at that path is
            // removed first.
            if (System.IO.File.Exists(etpkPath)) System.IO.File.Delete(etpkPath);
            using (var zip = System.IO.Compression.ZipFile.Open(etpkPath, System.IO.Compression.ZipArchiveMode.Create))
            {
                WriteJson(zip, MetaEntry, JsonConvert.SerializeObject(meta, Formatting.Indented));
                WriteJson(zip, TemplateEntry, JsonConvert.SerializeObject(clone, Formatting.Indented));
                foreach (var img in images)
                    System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(zip, img.Value, ImagesDir + img.Key, System.IO.Compression.CompressionLevel.Optimal);
            }
        }

        private static void WriteJson(System.IO.Compression.ZipArchive zip, string entry, string json)
        {
            using var stream = zip.CreateEntry(entry, System.IO.Compression.CompressionLevel.Optimal).Open();
            // UTF-8 without a BOM, so the entry holds plain JSON text.
            var bytes = new UTF8Encoding(false).GetBytes(json);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Import: extracts images (prefixed) into imagesDir and returns the settings + meta.</summary>
        public static TemplateSettings Import(string etpkPath, string imagesDir, string imagePrefix, out Meta meta)
        {
            System.IO.Directory.CreateDirectory(imagesDir);
            using (var zip = System.IO.Compression.ZipFile.OpenRead(etpkPath))
            {
                // A missing meta.json is tolerated and yields default Meta. A missing
                // template.json is not.
                meta = ReadEntry<Meta>(zip, MetaEntry) ?? new Meta();
                var settings = ReadEntry<TemplateSettings>(zip, TemplateEntry)
                             ?? throw new InvalidOperationException("Invalid package: missing template.json");
                foreach (var fs in settings.Fields)
                {
                    // Only zip-relative "images/" paths are rewritten. Any other path passes
                    // through as stored.
                    if (!string.IsNullOrEmpty(fs.ImagePath) &&
                        fs.ImagePath.StartsWith(ImagesDir, StringComparison.OrdinalIgnoreCase))
                    {
                        // Entry names inside the zip use '/', so backslashes in the stored path
                        // are normalised first.
                        var entry = zip.GetEntry(fs.ImagePath.Replace('\\', '/'));
                        // The prefix keeps images from different imports from overwriting each
                        // other under the same name. An existing file with the prefixed name is
                        // overwritten.
                        string dest = System.IO.Path.Combine(imagesDir, imagePrefix + System.IO.Path.GetFileName(fs.ImagePath));
                        if (entry != null) System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, dest, overwrite: true);
                        // The path is rewritten even when the entry is absent, so it may point at
                        // a file that does not exist.
                        fs.ImagePath = dest;
                    }
                }
                return settings;
            }
        }

        private static T ReadEntry<T>(System.IO.Compression.ZipArchive zip, string entry) where T : class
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
            /// <summary>
            /// Name is matched ordinally and case-sensitively by every lookup below. Names must
            /// therefore be unique, or the first match wins.
            /// </summary>
            public string Name = "";
            public string Hint = "";
            public int Revision = 1;
            /// <summary>
            /// The default builder is used only by a Preset that sets no Build of its own.
            /// </summary>
            public Func<TemplateSettings> Build = () => TemplateSettings.TemplateC();
        }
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
                    var t = TemplateSettings.TemplateBeldavex(BeldavexLogo.Ensure());
                    t.Name = "EanLabelA8Mirenix";
                    // Empty Kind and PriceColumn leave the preset with no bound data source.
                    t.Source = new SourceRef { Kind = "", PriceColumn = "" };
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

        public static bool IsBuiltIn(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;
            foreach (var p in All)
                if (string.Equals(p.Name, name, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>
        /// Unknown names, including null, give 0. Real presets start at revision 1, so 0 marks a
        /// custom template.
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
            // Blank names return null instead of throwing, and so do unknown names below.
            if (string.IsNullOrWhiteSpace(name)) return null;
            foreach (var p in All)
                if (string.Equals(p.Name, name, StringComparison.Ordinal))
                {
                    // Each call runs the builder again, so the caller owns the result and can
                    // change it.
                    var t = p.Build();
                    // The revision is stamped after Build, so it replaces any PresetRevision the
                    // builder may have set.
                    t.PresetRevision = p.Revision;
                    return t;
                }
            return null;
        }

        public static string HintFor(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            foreach (var p in All)
                if (string.Equals(p.Name, name, StringComparison.Ordinal)) return p.Hint;
            return null;
        }
    }
}
