/*
 * Builds label rows from a local SQLite product database opened read-only. It also collects
 * weighing-scale barcode templates and writes product images to disk. Load is the only public
 * entry point. It resolves the database path, reads lookup tables first, then reads the goods
 * table, and finally writes images for the rows it kept, all on one open connection.
 * WeightTemplates is instance state that each Load clears and refills, and a copy of it is also
 * published to a static property on WeightBarcodeTemplate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Sollavik.Models;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace Sollavik.Services;
public sealed class SmetalotoSource
{
    public const string DisplayName = "Сметалото";
    /// <summary>
    /// Initializes the native SQLite provider once per process, before any connection is opened. A
    /// failure is only logged, so it shows up later when Load opens the connection.
    /// </summary>
    static SmetalotoSource()
    {
        try
        {
            SQLitePCL.Batteries_V2.Init();
        }
        catch (Exception ex)
        {
            Logger.Log("Провайдер SQLite не зареден: {0}", ex.Message);
        }
    }

    public static string DataRoot
    {
        get
        {
            // A non-blank environment variable overrides the per-machine common application data
            // folder.
            string serverRoot = Environment.GetEnvironmentVariable("SMETALOTO_ROOT");
            if (!string.IsNullOrWhiteSpace(serverRoot))
                return serverRoot;
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Smetaloto", "Program");
        }
    }

    public static string DefaultDbPath()
    {
        // A link file in DataRoot can point elsewhere, but only a non-empty rooted path is
        // accepted. Relative text, a missing file or any read error falls back to the default file
        // name.
        try
        {
            string linkFile = Path.Combine(DataRoot, "dbreference.fil");
            if (File.Exists(linkFile))
            {
                string target = File.ReadAllText(linkFile).Trim();
                if (target.Length > 0 && Path.IsPathRooted(target))
                    return target;
            }
        }
        catch { }
        return Path.Combine(DataRoot, "smetaloto.dat");
    }

    /// <summary>
    /// Re-resolves the path and checks the disk on every access.
    /// </summary>
    public static bool IsInstalled => File.Exists(DefaultDbPath());

    /// <summary>
    /// Null or blank means DefaultDbPath is used.
    /// </summary>
    public string? DbPath { get; set; }
    public List<WeightBarcodeTemplate> WeightTemplates { get; } = new List<WeightBarcodeTemplate>();

    public string Describe()
    {
        return "База: " + Path.GetFileName(string.IsNullOrEmpty(DbPath) ? DefaultDbPath() : DbPath);
    }

    public List<LabelRow> Load()
    {
        // Throws FileNotFoundException before touching SQLite, so a missing database never creates
        // an empty file.
        string path = string.IsNullOrWhiteSpace(DbPath) ? DefaultDbPath() : DbPath!;
        if (!File.Exists(path))
            throw new FileNotFoundException("Не е намерена база данни от Сметалото: " + path);

        var rows = new List<LabelRow>();
        // Cleared here and refilled by LoadWeightTemplates, so templates always match the last
        // Load, even if it fails partway.
        WeightTemplates.Clear();
        var builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly };
        using (var con = new SqliteConnection(builder.ToString()))
        {
            con.Open();
            // The lookups run before the main reader opens. This keeps only one reader active on
            // the connection at a time.
            HashSet<string> groupCols = Columns(con, "mgrupi");
            Dictionary<long, string> mkinds = VidoveMarchandise(con);
            Dictionary<long, string> stickerGroups = RgroupNaimenovanieByVar(con);
            LoadWeightTemplates(con);
            var keptByGoodKey = new Dictionary<long, LabelRow>();
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "SELECT GoodKey, kod1, Marchandise, TsenaAngaro, bulstat, Nomgroup, nomer, is_delet FROM VarMarchandise";
                using (var r = cmd.ExecuteReader())
                {
                    int ordKey = r.GetOrdinal("GoodKey");
                    int ordCode = r.GetOrdinal("kod1");
                    int ordName = r.GetOrdinal("Marchandise");
                    int ordPrice = r.GetOrdinal("TsenaAngaro");
                    int ordUnit = r.GetOrdinal("bulstat");
                    int ordNum = r.GetOrdinal("nomer");
                    // These columns are optional and depend on the mgrupi schema. An ordinal of -1
                    // marks a column as absent, and Field then returns an empty string.
                    // Only a column the reader holds is looked up.
                    int Optional(string name) => groupCols.Contains(name) && Enumerable.Range(0, r.FieldCount).Any(i => r.GetName(i) == name) ? r.GetOrdinal(name) : -1;
                    int ordGroupName = Optional("Imegroup");
                    int ordArticle = Optional("chasti");
                    int ordImage = Optional("enimage");
                    int ordSticker = Optional("numvarsticker");
                    // Rows are skipped when enimage is present and non-zero, or when the row has
                    // no name, unit or price according to IsEmpty.
                    while (r.Read())
                    {
                        if (ordImage >= 0 && !r.IsDBNull(ordImage) && r.GetInt64(ordImage) != 0)
                            continue;
                        long goodKey = r.GetInt64(ordKey);
                        string code = Field(r, ordCode);
                        string goodName = Field(r, ordName);
                        string groupName = Field(r, ordGroupName);
                        // When a group name exists it becomes the label name, and the goods name
                        // is then kept in Extras only if it differs.
                        string name = groupName.Length > 0 ? groupName : goodName;
                        var row = new LabelRow
                        {
                            Name = name,
                            Unit = Field(r, ordUnit),
                            Price = r.IsDBNull(ordPrice)
                                ? string.Empty
                                : (r.GetInt64(ordPrice) / 1_000_000m).ToString("0.00", CultureInfo.InvariantCulture)
                        };
                        if (row.IsEmpty())
                            continue;
                        if (code.Length > 0)
                            row.Extras["Код"] = code;
                        if (goodName.Length > 0 && goodName != row.Name)
                            row.Extras["Име"] = goodName;
                        if (!r.IsDBNull(ordNum) && mkinds.TryGetValue(r.GetInt64(ordNum), out string? kind))
                            row.Extras["Номенклатурно ниво"] = kind;
                        if (stickerGroups.TryGetValue(goodKey, out string? sticker))
                            row.Extras["Групирай етикети"] = sticker;
                        if (ordArticle >= 0)
                            row.Extras["Артикул"] = r.IsDBNull(ordArticle) || r.GetInt64(ordArticle) == 0
                                ? "в наличност" : "артикул";
                        string stickerJson = Field(r, ordSticker);
                        if (stickerJson.Length > 0)
                        {
                            try
                            {
                                // Each JSON property with a non-blank trimmed name and value is
                                // copied into Extras and may overwrite a key set above. Malformed
                                // JSON is ignored and the row is still kept.
                                foreach (JProperty property in JObject.Parse(stickerJson).Properties())
                                {
                                    string value = property.Value?.Type == JTokenType.Null ? string.Empty : property.Value?.ToString() ?? string.Empty;
                                    if (property.Name.Trim().Length > 0 && value.Trim().Length > 0)
                                        row.Extras[property.Name.Trim()] = value.Trim();
                                }
                            }
                            catch { }
                        }
                        // For a duplicate GoodKey the dictionary keeps the last row, while rows
                        // keeps both, so images go only to the last one.
                        keptByGoodKey[goodKey] = row;
                        rows.Add(row);
                    }
                }
            }
            // Runs after the main reader is disposed, while the connection is still open.
            StampArtikuliImages(con, keptByGoodKey);
        }
        Logger.Log("Заредени {0} етикета от {1}, {2} макета за везни.", rows.Count, path, WeightTemplates.Count);
        return rows;
    }

    private static string Field(SqliteDataReader reader, int ordinal)
    {
        // A negative ordinal means the column is absent, and both that case and NULL give an empty
        // string.
        return ordinal < 0 || reader.IsDBNull(ordinal)
            ? string.Empty
            : Convert.ToString(reader.GetValue(ordinal), CultureInfo.InvariantCulture).Trim();
    }

    private static HashSet<string> Columns(SqliteConnection con, string table)
    {
        var found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var cmd = con.CreateCommand())
        {
            cmd.CommandText = "PRAGMA table_info(" + table + ")";
            using (var r = cmd.ExecuteReader())
            {
                while (r.Read())
                    found.Add(Convert.ToString(r["name"]) ?? string.Empty);
            }
        }
        return found;
    }

    private static Dictionary<long, string> VidoveMarchandise(SqliteConnection con)
    {
        var map = new Dictionary<long, string>();
        // The tables are tried in order, and the first query that runs fully wins. On an error the
        // partial map is cleared and the next table is tried. If both fail, the map is empty.
        // Duplicate ids keep the last name read.
        foreach (string query in new[]
        {
            "SELECT id_num_mkind, nomenklaturen_nivo FROM n_mkind",
            "SELECT id_num_mkind, nomenklaturen_nivo FROM mkind"
        })
        {
            try
            {
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = query;
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                            map[r.GetInt64(0)] = r.IsDBNull(1) ? string.Empty : r.GetString(1).Trim();
                    }
                }
                return map;
            }
            catch
            {
                map.Clear();
            }
        }
        return map;
    }

    private static Dictionary<long, string> RgroupNaimenovanieByVar(SqliteConnection con)
    {
        // Keyed by numvarsticker and holds one group name per key.
        var best = new Dictionary<long, (string Name, long OwnGroupId)>();
        try
        {
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText =
                    "SELECT m.numvarsticker, m.Nomgroup, COALESCE(g.Imegroup,''), COALESCE(g.id_nomgroup,0) "
                    + "FROM mgrupi m LEFT JOIN Nomenklaturi_group g ON g.nomenglaturngroup_key = m.Nomgroup";
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        long key = r.GetInt64(0);
                        string groupName = r.IsDBNull(2) ? string.Empty : r.GetString(2).Trim();
                        long ownGroupId = r.IsDBNull(3) ? 0 : r.GetInt64(3);
                        // Rows with no joined group name are ignored.
                        if (groupName.Length == 0)
                            continue;
                        // The first row for a key is kept unless a later row has group id 0 while
                        // the kept one does not. For example, (A,3), (B,0), (C,0) keeps B.
                        if (!best.TryGetValue(key, out var cur) || (cur.OwnGroupId != 0 && ownGroupId == 0))
                            best[key] = (groupName, ownGroupId);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log("Групирани етикети (Сметалото): {0}", ex.Message);
        }
        var output = new Dictionary<long, string>();
        foreach (var entry in best)
            output[entry.Key] = entry.Value.Name;
        return output;
    }

    private void LoadWeightTemplates(SqliteConnection con)
    {
        try
        {
            using (var cmd = con.CreateCommand())
            {
                // Reads masks from non-deleted rows whose nom_file contains the given text. A NULL
                // mask is passed on as an empty string.
                cmd.CommandText = "SELECT mask FROM Masksticker WHERE nom_file LIKE '%Vezni%' AND (is_delet IS NULL OR is_delet='')";
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        var template = WeightBarcodeTemplate.FromMask(r.IsDBNull(0) ? string.Empty : r.GetString(0).Trim());
                        // Masks that FromMask cannot turn into a template are dropped.
                        if (template != null)
                            WeightTemplates.Add(template);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log("Макети за везни: {0}", ex.Message);
        }
        // Runs even after an error, publishing a separate copy so that a later Clear does not
        // empty the static list.
        WeightBarcodeTemplate.FromSource = new List<WeightBarcodeTemplate>(WeightTemplates);
    }

    /// <summary>
    /// Writes image blobs for kept rows that have a code into the goods image folder, naming each
    /// file after the code. Any exception ends the whole pass, and files already written stay on
    /// disk.
    /// </summary>
    private static void StampArtikuliImages(SqliteConnection con, Dictionary<long, LabelRow> rows)
    {
        int stamped = 0;
        try
        {
            Directory.CreateDirectory(TemplateService.GoodsImagesDir);
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = "SELECT GoodKey, image, more FROM Artikuli";
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        if (!rows.TryGetValue(r.GetInt64(0), out LabelRow? row)) continue;
                        if (!row.Extras.TryGetValue("Код", out string? code)) continue;
                        if (r.IsDBNull(1)) continue;
                        byte[] image = (byte[])r.GetValue(1);
                        // Blobs shorter than 8 bytes are skipped. This also guarantees that
                        // Extension can index its first bytes.
                        if (image.Length < 8) continue;
                        DateTime? changedUtc = null;
                        // The more column is parsed as a UTC timestamp. Unparsable text counts as
                        // no timestamp.
                        if (!r.IsDBNull(2) && DateTime.TryParse(r.GetString(2), CultureInfo.InvariantCulture,
                                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsed))
                            changedUtc = parsed;
                        // The same code with a different image format gives a second file rather
                        // than replacing the first.
                        string path = Path.Combine(TemplateService.GoodsImagesDir, Sanitize(code) + Extension(image));
                        // An existing file is rewritten only when the stored timestamp is newer
                        // than the file's last write time. Without a timestamp an existing file is
                        // never overwritten.
                        if (File.Exists(path) && (!changedUtc.HasValue || File.GetLastWriteTimeUtc(path) >= changedUtc.Value))
                            continue;
                        File.WriteAllBytes(path, image);
                        stamped++;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log("Снимки от Сметалото: {0}", ex.Message);
        }
        if (stamped > 0) Logger.Log("Отпечатани {0} снимки от Сметалото в {1}", stamped, TemplateService.GoodsImagesDir);
    }

    /// <summary>
    /// Replaces every character the platform forbids in file names with an underscore, so "A/B"
    /// becomes "A_B". It is internal so other code can build the same file name.
    /// </summary>
    internal static string Sanitize(string code)
    {
        foreach (char ch in Path.GetInvalidFileNameChars())
            code = code.Replace(ch, '_');
        return code;
    }

    /// <summary>
    /// Chooses the extension by comparing the leading bytes with known image signatures. Anything
    /// unrecognised falls back to ".jpg".
    /// </summary>
    private static string Extension(byte[] data)
    {
        if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47) return ".png";
        if (data[0] == 0xFF && data[1] == 0xD8) return ".jpg";
        if (data[0] == 0x47 && data[1] == 0x49 && data[2] == 0x46) return ".gif";
        if (data[0] == 0x42 && data[1] == 0x4D) return ".bmp";
        return ".jpg";
    }
}
