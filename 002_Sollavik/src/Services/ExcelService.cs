/*
 * Reads a data file's sheets into LabelRow objects by matching each column header against a fixed
 * table of known columns. OpenSheets picks a reader by file extension and yields ISheetLike
 * sheets. ParseSheets turns the optional column mapping into overrides and suppressed keys, then
 * ParseSheet uses each sheet's first used row as headers and sends every column either to a
 * LabelRow setter or to Extras. GetHeaders walks the same sheets to list header names for the
 * mapping dialog, and the static synonym map is built once from Targets and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Sollavik.Models;

namespace Sollavik.Services
{
    public class ExcelService
    {
        /// <summary>
        /// Колонки, распознаваемые в файле данных, и синонимы их заголовков.
        /// </summary>
        public static readonly IReadOnlyList<ColumnTarget> Targets = new[]
        {
            new ColumnTarget("Name", "Наименование", (r, v) => r.Name = v,
                new[] { "Наименование", "Товар", "Продукт", "Название", "Продукция", "Name", "Название позиции" }),
            new ColumnTarget("Weight", "Состав/Вес", (r, v) => r.Weight = v,
                new[] { "Состав", "Вес", "Вес, кг", "Масса", "Weight", "Unit" }),
            new ColumnTarget("Price", "Цена", (r, v) => r.Price = v,
                new[] { "Цена", "Price", "EUR", "Стоимость" }),
            new ColumnTarget("Unit", "Ед. измерения", (r, v) => r.Unit = v,
                new[] { "Ед", "Ед.", "Ед. измерения", "Ед. изм", "ед изм", "Единица измерения", "Ед.изм" }),
            new ColumnTarget("Composition", "Состав (подробно)", (r, v) => r.Composition = v,
                new[] { "Состав (доп)", "Состав доп", "Доп состав", "Composition", "Состав подробно" }),
            new ColumnTarget("Storage", "Условия хранения", (r, v) => r.Storage = v,
                new[] { "Условия хранения", "Условия", "Хранение", "Storage" }),
            new ColumnTarget("ProductionDate", "Дата производства", (r, v) => r.ProductionDate = v,
                new[] { "Дата производства", "ProductionDate", "Произведено", "Дата изготовления" }),
            new ColumnTarget("ShelfLife", "Срок годности (текст)", (r, v) => r.ShelfLife = v,
                new[] { "Срок годности", "Годен", "Срок хранения", "ShelfLife" }),
            new ColumnTarget("ShelfLifeDays", "Срок годности, суток", (r, v) => r.ShelfLifeDays = ParseDays(v),
                new[] { "Срок годности, суток", "Срок в сутках", "Срок суток", "Суток", "Days" }),
            new ColumnTarget("Manufacturer", "Производитель/Импортер", (r, v) => r.Manufacturer = v,
                new[] { "Производитель", "Manufacturer" }),
            new ColumnTarget("CompanyInfo", "Данные компании", (r, v) => r.CompanyInfo = v,
                new[] { "Данные компании", "CompanyInfo", "Компания (примечание)" }),
            new ColumnTarget("Address", "Адрес", (r, v) => r.Address = v,
                new[] { "Адрес", "Address" }),
            new ColumnTarget("TechDoc", "Тех. документ", (r, v) => r.TechDoc = v,
                new[] { "Тех. документ", "ТД", "ТУ" }),
            new ColumnTarget("Consumption", "Потреб. свойства", (r, v) => r.Consumption = v,
                new[] { "Потреб. свойства", "Потребительские свойства", "Назначение", "Применение" }),
            new ColumnTarget("Batch", "Партия", (r, v) => r.Batch = v,
                new[] { "Партия", "Номер партии", "Batch", "Лот" }),
        };

        /// <summary>
        /// Static field initializers run in textual order, so Targets is already set when
        /// BuildSynonymMap runs; placing this field above Targets would leave Targets null during
        /// the build.
        /// </summary>
        private static readonly Dictionary<string, ColumnTarget> _synonyms = BuildSynonymMap();

        /// <summary>
        /// Карта "синоним → колонка" (синонимы нормализованы, сравнение без учёта регистра).
        /// </summary>
        private static Dictionary<string, ColumnTarget> BuildSynonymMap()
        {
            // OrdinalIgnoreCase lets a header "name" or "NAME" match the synonym "Name".
            var dictionary = new Dictionary<string, ColumnTarget>(StringComparer.OrdinalIgnoreCase);
            foreach (ColumnTarget target in Targets)
            {
                // Keys are normalized synonyms, so "Ед" and "Ед." collapse to the same key "Ед".
                // If two targets ever share a normalized synonym, the target listed later in
                // Targets overwrites the earlier one.
                foreach (string synonym in target.Synonyms)
                    dictionary[Normalize(synonym)] = target;
            }
            return dictionary;
        }

        private static ColumnTarget FindTargetByKey(string key)
        {
            foreach (ColumnTarget target in Targets)
            {
                // The key comparison is exact and case-sensitive, so a mapping key "price" finds
                // nothing, and ParseSheets then ignores that entry.
                if (target.Key == key)
                    return target;
            }
            return null;
        }

        /// <summary>
        /// Читает первый целочисленный фрагмент строки — например из "10 сут." получится 10.
        /// </summary>
        private static int? ParseDays(string value)
        {
            // Takes only the first run of digits, so "10 сут." gives "10" and "abc" or null gives
            // no match and returns null.
            Match match = Regex.Match(value ?? "", @"\d+");
            // Values outside 0..3649, or digit runs too long for int, give null rather than a
            // number.
            if (match.Success && int.TryParse(match.Value, out int days) && days >= 0 && days < 3650)
                return days;
            return null;
        }

        /// <summary>
        /// Есть ли хоть одно непустое значение в колонке для строк, начинающихся <paramref name="firstDataRow"/>.
        /// Используется, чтобы отличить «реально используемую колонку без заголовка» (попадёт в шаблоны
        /// как extra_colN) от случайных пустых ячеек справа.
        /// </summary>
        private static bool ColumnHasData(ISheetLike sheet, int col, int firstDataRow, int lastRow)
        {
            // Scans top to bottom and stops at the first non-blank cell, so a single filled cell
            // anywhere below the header is enough for true.
            for (int row = firstDataRow; row <= lastRow; row++)
            {
                if (!string.IsNullOrWhiteSpace(sheet.Cell(row, col)))
                    return true;
            }
            return false;
        }

        /// <summary>Нормализует заголовок/синоним: обрезка пробелов и конечных ':' и '.', схлопывание пробелов.</summary>
        private static string Normalize(string s)
        {
            // Null becomes an empty string, so every caller can test Length without a null check.
            string t = (s ?? "").Trim();
            // TrimEnd strips any run of trailing ':' and '.', then Trim removes spaces that stood
            // before them: "  Срок   годности. " becomes "Срок   годности" here and "Срок
            // годности" after the next line.
            t = t.TrimEnd(':', '.').Trim();
            return Regex.Replace(t, @"\s+", " ");
        }

        /// <summary>Возвращает буквенный заголовок Excel-колонки по её номеру (1 → A, 27 → AA, …).</summary>
        private static string ColumnLetter(int col)
        {
            var sb = new StringBuilder();
            while (col > 0)
            {
                // Works in bijective base 26 with no zero digit. For 28: rem = 27 % 26 = 1 gives
                // 'B', col = 27 / 26 = 1; then rem = 0 gives 'A', col = 0; the result is "AB".
                int rem = (col - 1) % 26;
                sb.Insert(0, (char)('A' + rem));
                col = (col - 1) / 26;
            }
            // For col of 0 or less the loop never runs, and the number itself is returned as text,
            // for example "0".
            return sb.Length > 0 ? sb.ToString() : col.ToString();
        }

        /// <summary>
        /// Чтение файла данных в список строк.
        /// <para>
        /// Параметр <paramref name="mapping"/> (ключ <see cref="ColumnTarget.Key"/> → имя колонки в файле
        /// или пустое значение) переопределяет/дополняет авторазбор: это настройка из диалога «Колонки».
        /// </para>
        /// </summary>
        public List<LabelRow> LoadFile(string path, IDictionary<string, string> mapping = null)
        {
            // ParseSheets enumerates the sheets lazily. An error while opening the file surfaces
            // here and reaches the caller, because the per-sheet try block only wraps the parsing
            // of each sheet.
            return ParseSheets(OpenSheets(path), mapping);
        }

        /// <summary>
        /// Заголовки всех листов книги — для диалога настройки колонок.
        /// </summary>
        public List<string> GetHeaders(string path)
        {
            var headers = new List<string>();
            foreach (ISheetLike sheet in OpenSheets(path))
            {
                for (int c = sheet.FirstCol; c <= sheet.LastCol; c++)
                {
                    // Headers come only from each sheet's first used row, the same row that
                    // ParseSheet treats as the header row.
                    string header = Normalize(sheet.Cell(sheet.FirstRow, c));
                    // Empty headers are skipped, and duplicates across sheets are dropped by a
                    // case-sensitive check, so the list keeps the order in which headers are first
                    // seen.
                    if (header.Length > 0 && !headers.Contains(header))
                        headers.Add(header);
                }
            }
            return headers;
        }

        /// <summary>
        /// Открывает листы файла данных: часть форматов читается через <see cref="ExcelFacade"/>,
        /// остальные — через ClosedXML.
        /// </summary>
        private static IEnumerable<ISheetLike> OpenSheets(string path)
        {
            // A path with no extension yields "", which falls through to ClosedXML at the end.
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".xlsx" || ext == ".xlsm" || ext == ".xltx")
                return ReadSheetsClosedXml(path);
            if (ext == ".xls")
                return ExcelFacade.ReadXls(path);
            if (ext == ".csv")
                return ExcelFacade.ReadCsv(path);
            if (ext == ".xml")
                return XmlSheetReader.Read(path);
            if (ext == ".json")
                return JsonSheetReader.Read(path);

            // Any extension not listed above is tried as a ClosedXML workbook.
            return ReadSheetsClosedXml(path);
        }

        /// <summary>
        /// Все листы книги через ClosedXML.
        /// </summary>
        private static IEnumerable<ISheetLike> ReadSheetsClosedXml(string path)
        {
            // As an iterator, this opens the workbook only when enumeration starts and disposes it
            // when enumeration ends. Each yielded sheet must therefore be read before the loop
            // moves on, which ParseSheets and GetHeaders both do.
            using (var wb = new XLWorkbook(path))
            {
                foreach (IXLWorksheet ws in wb.Worksheets)
                    yield return new ClosedXmlSheet(ws);
            }
        }

        private sealed class ClosedXmlSheet : ISheetLike
        {
            private readonly IXLWorksheet _ws;
            private readonly int _fr, _lr, _fc, _lc;

            public ClosedXmlSheet(IXLWorksheet ws)
            {
                _ws = ws;
                // RangeUsed returns null for a sheet with no used cells. The zero bounds set below
                // then make ParseSheet return no rows.
                var used = ws.RangeUsed();
                if (used == null)
                {
                    _fr = _lr = _fc = _lc = 0;
                }
                else
                {
                    _fr = used.FirstRow().RowNumber();
                    _lr = used.LastRow().RowNumber();
                    _fc = used.FirstColumn().ColumnNumber();
                    _lc = used.LastColumn().ColumnNumber();
                }
            }

            public string Name => _ws.Name;
            public int FirstRow => _fr;
            public int LastRow => _lr;
            public int FirstCol => _fc;
            public int LastCol => _lc;

            public string Cell(int row, int col)
            {
                // Every cell value passes through FormatCell, so dates and numbers reach the
                // templates already formatted as text.
                return FormatCell(_ws.Cell(row, col));
            }
        }

        /// <summary>
        /// Склейка всех листов: в одном файле могут быть данные в любом из листов (например, «Дата» и товары).
        /// </summary>
        private List<LabelRow> ParseSheets(IEnumerable<ISheetLike> sheets, IDictionary<string, string> mapping)
        {
            var result = new List<LabelRow>();
            // Сопоставление из диалога «Колонки» накладывается поверх авторазбора.
            // Пустое значение означает «Не использовать»: авторазбор для этого ключа подавляется.
            var overrides = new Dictionary<string, ColumnTarget>(StringComparer.OrdinalIgnoreCase);
            var suppressed = new HashSet<string>(StringComparer.Ordinal);
            if (mapping != null)
            {
                foreach (var pair in mapping)
                {
                    // A null or empty value means "do not use": the key is only suppressed and
                    // never gets an override.
                    if (string.IsNullOrEmpty(pair.Value))
                    {
                        suppressed.Add(pair.Key);
                        continue;
                    }
                    ColumnTarget target = FindTargetByKey(pair.Key);
                    if (target != null)
                        overrides[Normalize(pair.Value)] = target;
                }
            }

            foreach (ISheetLike sheet in sheets)
            {
                // A sheet that throws is logged and skipped, and rows already collected from other
                // sheets are kept.
                try { result.AddRange(ParseSheet(sheet, overrides, suppressed)); }
                catch (Exception ex) { Logger.Log("Ошибка чтения листа {0}: {1}", sheet.Name, ex.Message); }
            }
            return result;
        }

        /// <summary>
        /// Строка-заголовок — первая непустая. Колонки без распознанного имени сохраняются в <see cref="LabelRow.Extras"/>
        /// с синтетическим ключом <c>extra_col{N}</c> (N — буквенный заголовок колонки), чтобы появляться в шаблонах,
        /// в PDF и в предпросмотре.
        /// </summary>
        private List<LabelRow> ParseSheet(ISheetLike sheet,
                                          Dictionary<string, ColumnTarget> overrides,
                                          HashSet<string> suppressed)
        {
            var result = new List<LabelRow>();

            int firstRow = sheet.FirstRow;
            int lastRow = sheet.LastRow;
            int firstCol = sheet.FirstCol;
            int lastCol = sheet.LastCol;
            // Rejects empty sheets, including the all-zero bounds that ClosedXmlSheet reports.
            if (lastRow < 1 || lastCol < 1 || lastRow < firstRow || lastCol < firstCol)
                return result;

            var knownMap = new Dictionary<int, Action<LabelRow, string>>();
            var extraMap = new Dictionary<int, string>();
            for (int c = firstCol; c <= lastCol; c++)
            {
                string name = Normalize(sheet.Cell(firstRow, c));
                if (name.Length == 0)
                {
                    // A blank header gets a synthetic key only if some data row below it is
                    // filled, so trailing empty columns are dropped.
                    if (ColumnHasData(sheet, c, firstRow + 1, lastRow))
                        extraMap[c] = "extra_col" + ColumnLetter(c);
                    continue;
                }
                ColumnTarget target = null;
                // A dialog override takes precedence over synonyms. Suppression blocks only the
                // synonym match, so a suppressed key can still be filled through an override for
                // another header.
                if (overrides.TryGetValue(name, out var fromDialog)) target = fromDialog;
                else if (_synonyms.TryGetValue(name, out var auto) && !suppressed.Contains(auto.Key)) target = auto;
                // A recognized column stores its setter. Any other named column goes to Extras
                // under its normalized header text, for example a "Примечание" header becomes the
                // Extras key "Примечание".
                if (target != null) knownMap[c] = target.Set;
                else extraMap[c] = name;
            }

            if (extraMap.Count > 0)
                Logger.Log("Лист «{0}» — неизвестные колонки (будут в Extras): {1}", sheet.Name, string.Join(", ", extraMap.Values));

            // Without at least one known column the sheet yields no rows, even if it has extra
            // columns.
            if (knownMap.Count == 0)
            {
                Logger.Log("Лист «{0}» — нет распознанных колонок (добавьте их через «Настройки → Колонки…», подходящие: Наименование, Вес, Состав, Цена, Дата, Срок, Производитель…)", sheet.Name);
                return result;
            }

            for (int r = firstRow + 1; r <= lastRow; r++)
            {
                var row = new LabelRow();
                foreach (var kv in knownMap)
                    kv.Value(row, sheet.Cell(r, kv.Key));
                // Emptiness is judged before this method adds any Extras value, so a row whose
                // only data sits in unknown columns is dropped.
                if (row.IsEmpty()) continue;

                foreach (var kv in extraMap)
                {
                    string v = sheet.Cell(r, kv.Key);
                    // Blank extra cells leave no key in Extras, and filled ones are stored
                    // trimmed.
                    if (!string.IsNullOrWhiteSpace(v)) row.Extras[kv.Value] = v.Trim();
                }
                result.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Преобразует значение ячейки в строку для шаблона: даты без времени в формате <c>dd.MM.yyyy</c>,
        /// остальные типы — строковый или числовой вид с учетом локали.
        /// </summary>
        private static string FormatCell(IXLCell cell)
        {
            try
            {
                // Cells typed as DateTime are formatted with the shared canonical date format,
                // which drops the time part.
                if (cell.DataType == XLDataType.DateTime)
                {
                    DateTime d = cell.GetDateTime();
                    return d.ToString(SollavikText.CanonicalDate);
                }
                if (cell.DataType == XLDataType.Number && IsDateCell(cell))
                {
                    // A number carrying a date format is read as an OLE Automation date serial and
                    // converted to a DateTime.
                    DateTime d = DateTime.FromOADate(cell.GetDouble());
                    return d.ToString(SollavikText.CanonicalDate);
                }
                if (cell.DataType == XLDataType.Number)
                    return cell.GetDouble().ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
            catch { }
            // Text cells, and any cell whose typed read threw an exception, fall back to the
            // cell's string value, trimmed.
            return cell.GetString().Trim();
        }

        /// <summary>
        /// Проверка, что ячейка хранит дату.
        /// </summary>
        private static bool IsDateCell(IXLCell cell)
        {
            IXLNumberFormat nf = cell.Style.NumberFormat;
            int id = nf.NumberFormatId;

            // These ranges of built-in format ids are treated as date formats without looking at
            // the format string.
            if ((id >= 14 && id <= 22) || (id >= 27 && id <= 36) || (id >= 45 && id <= 47) || (id >= 50 && id <= 58))
                return true;

            string fmt = nf.Format;
            if (string.IsNullOrEmpty(fmt))
                return false;

            fmt = fmt.ToLowerInvariant();
            // A 'y' or Cyrillic 'г' is enough to count as a date, while 'm' needs a 'd' as well.
            // For example "dd.mm.yyyy" and "d mmm" give true, and "0.00" gives false.
            return fmt.IndexOf('y') >= 0 || fmt.IndexOf('г') >= 0 || (fmt.IndexOf('d') >= 0 && fmt.IndexOf('m') >= 0);
        }
    }
}
