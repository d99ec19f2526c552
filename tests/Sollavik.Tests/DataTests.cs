/*
 * These xUnit fixtures test the importers. FileRowsTests writes xlsx, CSV, JSON and XML files into
 * a temporary folder and checks the rows that ExcelService.LoadFile returns from them.
 * SmetalotoTests builds a small SQLite database and checks that SmetalotoSource.Load turns it into
 * a row, a weight layout and a picture file, leaving the database bytes unchanged. Each
 * constructor reads AppFolders.Data first, so the shared data folder exists before the code under
 * test logs or stores anything. Dispose removes what the test made: the folder, or the database
 * plus the extracted picture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Microsoft.Data.Sqlite;
using Sollavik.Models;
using Sollavik.Services;
using Xunit;

namespace Sollavik.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so every test gets its own GUID-named folder,
    /// and Dispose deletes it recursively with all the files the test wrote.
    /// </summary>
    public class FileRowsTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes. This keeps the folder name unique in
        /// practice when tests run in parallel.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sollavik-rows-" + Guid.NewGuid().ToString("N"));

        public FileRowsTests()
        {
            Directory.CreateDirectory(_dir);
            // Reading the getter creates the data folder as a side effect. Assert.NotNull is only
            // there to make the getter run.
            Assert.NotNull(AppFolders.Data);
        }

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void EachFileKindGivesRowsThroughSynonymsAndMapping()
        {
            var excel = new ExcelService();
            var xlsx = Path.Combine(_dir, "rows.xlsx");
            using (var wb = new XLWorkbook())
            {
                // The first sheet has a name header with a trailing colon, a column mapped by
                // hand, a column that no field claims, and a shelf-life column whose cells carry a
                // unit suffix. The third row has an empty name and a value only in the unclaimed
                // column.
                var ws = wb.AddWorksheet("Товары");
                ws.Cell(1, 1).Value = "Наименование:"; ws.Cell(1, 2).Value = "Мера"; ws.Cell(1, 3).Value = "Сорт"; ws.Cell(1, 4).Value = "Срок годности, суток";
                ws.Cell(2, 1).Value = "Хлеб"; ws.Cell(2, 2).Value = "шт"; ws.Cell(2, 3).Value = "высший"; ws.Cell(2, 4).Value = "3 сут.";
                ws.Cell(3, 1).Value = ""; ws.Cell(3, 3).Value = "только extra";
                // A second sheet that has only a name column checks that LoadFile reads every
                // worksheet and appends its rows after the first sheet's rows.
                wb.AddWorksheet("Ещё").Cell(1, 1).Value = "Наименование";
                wb.Worksheet("Ещё").Cell(2, 1).Value = "Сыр";
                wb.SaveAs(xlsx);
            }
            // The mapping sends the "Мера" column to Unit. The name and shelf-life columns are
            // found through header synonyms, and the colon on "Наименование:" does not stop the
            // match.
            var rows = excel.LoadFile(xlsx, new Dictionary<string, string> { ["Unit"] = "Мера" });
            // Exactly two names come back, so the row with an empty name yields nothing even
            // though it has a value in another column.
            Assert.Equal(new[] { "Хлеб", "Сыр" }, rows.Select(r => r.Name));
            var row = rows[0];
            Assert.Equal("Хлеб", row.Name);
            Assert.Equal("шт", row.Unit);
            // The cell "3 сут." reads as the number 3, with the suffix dropped.
            Assert.Equal(3, row.ShelfLifeDays);
            // A column that no field takes lands in Extras, keyed by its header text.
            Assert.Equal("высший", row.Extras["Сорт"]);
            // GetHeaders returns only the first sheet's headers, with the trailing colon trimmed
            // from "Наименование:".
            Assert.Equal(new[] { "Наименование", "Мера", "Сорт", "Срок годности, суток" }, excel.GetHeaders(xlsx));
            // "Не использовать": an empty mapping suppresses the synonym match.
            Assert.Empty(excel.LoadFile(xlsx, new Dictionary<string, string> { ["Name"] = "", ["ShelfLifeDays"] = "" }));

            // The .xls case reads a ready-made file from the Data folder beside the test assembly
            // instead of building one here.
            var xls = excel.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "rows.xls"));
            Assert.Equal(new[] { "Хлеб", "Сыр" }, xls.Select(r => r.Name));
            // Columns in the .xls file that no field takes also go to Extras, here on the second
            // row.
            Assert.Equal("B-2", xls[1].Extras["Артикул"]);

            var csv = Path.Combine(_dir, "rows.csv");
            // The file uses semicolons as separators and quotes a name that itself contains a
            // semicolon. Its price has a decimal comma.
            File.WriteAllText(csv, "Name;Price;Лот\n\"Мёд; липовый\";4,5;L1\n");
            // Assert.Single also shows that the header line is not returned as a data row.
            var c = Assert.Single(excel.LoadFile(csv));
            Assert.Equal("Мёд; липовый", c.Name);
            // The price stays as the text "4,5" exactly as written, so loading does no numeric
            // conversion.
            Assert.Equal("4,5", c.Price);
            // The header "Лот" is taken as a synonym for Batch.
            Assert.Equal("L1", c.Batch);

            var json = Path.Combine(_dir, "rows.json");
            // The rows sit in an array under "items". The second row's null price does not drop
            // that row.
            File.WriteAllText(json, "{\"items\":[{\"Название\":\"Чай\",\"Цена\":2},{\"Название\":\"Кофе\",\"Цена\":null}]}");
            Assert.Equal(new[] { "Чай", "Кофе" }, excel.LoadFile(json).Select(r => r.Name));

            var xml = Path.Combine(_dir, "rows.xml");
            // Values come from attributes as well as child elements. The second element has only
            // an attribute and still yields a row.
            File.WriteAllText(xml, "<goods><good Name=\"Соль\"><Price>1</Price></good><good Name=\"Сахар\"/></goods>");
            Assert.Equal(new[] { "Соль", "Сахар" }, excel.LoadFile(xml).Select(r => r.Name));
        }

        /// <summary>
        /// An empty file gives an empty list, not an error, while a path that does not exist throws
        /// FileNotFoundException.
        /// </summary>
        [Fact]
        public void EmptyAndMissingFiles()
        {
            var excel = new ExcelService();
            var empty = Path.Combine(_dir, "empty.csv");
            File.WriteAllText(empty, "");
            Assert.Empty(excel.LoadFile(empty));
            Assert.Throws<FileNotFoundException>(() => excel.LoadFile(Path.Combine(_dir, "missing.csv")));
        }
    }

    /// <summary>
    /// Builds a throwaway SQLite database with the tables and columns the source reads. Each
    /// instance gets a GUID-named file and a random product code, so parallel tests do not share
    /// files.
    /// </summary>
    public class SmetalotoTests : IDisposable
    {
        private readonly string _db = Path.Combine(Path.GetTempPath(), "smetaloto-" + Guid.NewGuid().ToString("N") + ".dat");
        /// <summary>
        /// The picture Load extracts is named after this code in the shared goods images folder. A
        /// random code keeps that file unique and lets Dispose delete exactly it.
        /// </summary>
        private readonly string _code = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public SmetalotoTests()
        {
            Assert.NotNull(AppFolders.Data);
            // This short blob goes into Artikuli for product 1. The test only checks that a
            // picture file is written for the product's code.
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0, 0, 0, 0, 1 };
            using (var con = new SqliteConnection("Data Source=" + _db))
            {
                con.Open();
                Exec(con, "CREATE TABLE VarMarchandise (GoodKey INTEGER, kod1 TEXT, Marchandise TEXT, TsenaAngaro INTEGER, bulstat TEXT, Nomgroup INTEGER, nomer INTEGER, is_delet TEXT)");
                Exec(con, "CREATE TABLE mgrupi (numvarsticker INTEGER, Nomgroup INTEGER, Imegroup TEXT, chasti INTEGER, enimage INTEGER)");
                Exec(con, "CREATE TABLE Nomenklaturi_group (nomenglaturngroup_key INTEGER, Imegroup TEXT, id_nomgroup INTEGER)");
                Exec(con, "CREATE TABLE n_mkind (id_num_mkind INTEGER, nomenklaturen_nivo TEXT)");
                Exec(con, "CREATE TABLE Masksticker (mask TEXT, nom_file TEXT, is_delet TEXT)");
                Exec(con, "CREATE TABLE Artikuli (GoodKey INTEGER, image BLOB, more TEXT)");
                // The product row points to mgrupi and Nomenklaturi_group through group 10 and to
                // n_mkind through level 7, with is_delet left NULL. Its stored price 1500000 is
                // expected to read back as "1.50".
                Exec(con, "INSERT INTO VarMarchandise VALUES (1, '" + _code + "', 'Хляб Добруджа', 1500000, 'бр', 10, 7, NULL)");
                Exec(con, "INSERT INTO mgrupi VALUES (1, 10, 'Хлебни', 1, 0)");
                Exec(con, "INSERT INTO Nomenklaturi_group VALUES (10, 'Хлебни изделия', 0)");
                Exec(con, "INSERT INTO n_mkind VALUES (7, 'Стока')");
                // Two masks are inserted, but Load is expected to yield exactly one weight
                // template from them.
                Exec(con, "INSERT INTO Masksticker VALUES ('21XXXXXWWWWWC', 'Vezni1', NULL)");
                Exec(con, "INSERT INTO Masksticker VALUES ('22XXXXXWWWWWC', 'Other', NULL)");
                using (var cmd = con.CreateCommand())
                {
                    // The blob is bound as a parameter because raw bytes cannot be spliced into
                    // SQL text the way the other inserts are.
                    cmd.CommandText = "INSERT INTO Artikuli VALUES (1, $img, NULL)";
                    cmd.Parameters.AddWithValue("$img", png);
                    cmd.ExecuteNonQuery();
                }
            }
            // Pooled connections keep the file open after Dispose. Clearing the pools releases it,
            // so Load and later File.Delete find the file free.
            SqliteConnection.ClearAllPools();
        }

        private static void Exec(SqliteConnection con, string sql)
        {
            using (var cmd = con.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
        }

        public void Dispose()
        {
            // Clearing the pools comes first for the same reason: a pooled connection would hold
            // the file and make File.Delete fail.
            SqliteConnection.ClearAllPools();
            File.Delete(_db);
            // The extracted picture lives outside the temporary database file, in
            // TemplateService.GoodsImagesDir, so it has to be removed separately.
            File.Delete(Path.Combine(TemplateService.GoodsImagesDir, _code + ".png"));
        }

        [Fact]
        public void LoadReadsRowsLayoutsAndPicturesReadOnly()
        {
            // This byte snapshot lets the test prove that Load opened the database without writing
            // to it.
            var before = File.ReadAllBytes(_db);
            var source = new SmetalotoSource { DbPath = _db };
            var row = Assert.Single(source.Load());
            // The pools are cleared before the byte comparison and the journal check, so no open
            // connection still holds the file.
            SqliteConnection.ClearAllPools();

            Assert.Equal("Хляб Добруджа", row.Name);
            Assert.Equal("1.50", row.Price);
            Assert.Equal("бр", row.Unit);
            // The code, the nomenclature level and the group come through as Extras under display
            // headers. The group text comes from Nomenklaturi_group, not from mgrupi's "Хлебни".
            Assert.Equal(_code, row.Extras["Код"]);
            Assert.Equal("Стока", row.Extras["Номенклатурно ниво"]);
            Assert.Equal("Хлебни изделия", row.Extras["Групирай етикети"]);
            var layout = Assert.Single(source.WeightTemplates);
            // The single accepted mask gives a payload of 12 characters.
            Assert.Equal(12, layout.PayloadLength);
            Assert.True(File.Exists(Path.Combine(TemplateService.GoodsImagesDir, _code + ".png")));
            Assert.Equal(before, File.ReadAllBytes(_db));
            // No rollback journal and no WAL file may appear. Together with the equal bytes, this
            // shows the database was opened read-only.
            Assert.False(File.Exists(_db + "-journal") || File.Exists(_db + "-wal"));
            Assert.Equal("База: " + Path.GetFileName(_db), source.Describe());
        }

        [Fact]
        public void MissingDatabaseIsReported()
        {
            // Appending ".none" gives a path that is not there. Load must throw instead of letting
            // SQLite create an empty database at that path.
            var source = new SmetalotoSource { DbPath = _db + ".none" };
            Assert.Throws<FileNotFoundException>(() => source.Load());
        }
    }
}
