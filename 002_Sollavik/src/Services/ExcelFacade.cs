using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ExcelDataReader;
using Sollavik.Models;

namespace Sollavik.Services
{
    /// <summary>Чтение файлов данных в листы: .xls и .csv.</summary>
    public static class ExcelFacade
    {
        /// <summary>Все листы книги .xls (Excel 97–2003).</summary>
        public static IEnumerable<ISheetLike> ReadXls(string path)
        {
            var sheets = new List<ISheetLike>();
            // FileShare.ReadWrite lets the file be read while another program still has it open
            // for writing.
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = ExcelReaderFactory.CreateBinaryReader(stream))
            {
                // The first sheet is current before any NextResult call, hence the do-while. An
                // empty sheet is still added, with no rows.
                do
                {
                    var rows = new List<IReadOnlyList<string>>();
                    while (reader.Read())
                    {
                        var cells = new List<string>();
                        for (int c = 0; c < reader.FieldCount; c++)
                            cells.Add(FormatValue(reader.GetValue(c)));
                        rows.Add(cells);
                    }
                    sheets.Add(new ArraySheet(reader.Name, rows));
                } while (reader.NextResult());
            }
            return sheets;
        }

        public static IEnumerable<ISheetLike> ReadCsv(string path)
        {
            return DelimitedSheetReader.Read(path);
        }

        /// <summary>Как ячейки ClosedXML: даты — dd.MM.yyyy, числа — в культуре пользователя.</summary>
        private static string FormatValue(object value)
        {
            switch (value)
            {
                case null: return "";
                case DateTime d: return d.ToString(SollavikText.CanonicalDate);
                // Depends on the culture: 0.5 becomes "0,5" under a comma-decimal culture.
                case double n: return n.ToString(CultureInfo.CurrentCulture);
                // Only this branch trims, so text cells lose their surrounding spaces.
                default: return Convert.ToString(value, CultureInfo.CurrentCulture).Trim();
            }
        }
    }
}
