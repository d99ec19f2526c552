/*
 * Defines the data that several parts of the program share. It covers the licence state shown at
 * start-up and the JSON licence file behind it, filter clauses and the "Warehouse" query that make
 * up a saved selection, a source reference, paper formats and the sheet layout used to place
 * labels on a page. Most of the logic is read-only: the properties and methods turn stored fields
 * into a printing decision, human-readable text or date bounds. Lists marked
 * ObjectCreationHandling.Replace are rebuilt on deserialization rather than appended to, so stored
 * OperTypes replace the default {1} instead of giving {1, …stored}.
 */
using System.Collections.Generic;
using System.Globalization;
using Sollavik.Services;
using Newtonsoft.Json;

namespace Sollavik.Models
{
    /// <summary>Состояние лицензии на момент запуска.</summary>
    public class LicenseInfo
    {
        /// <summary>
        /// Together with Build, this decides CanPrint. The remaining fields are mainly inputs for
        /// StatusText and display.
        /// </summary>
        public LicenseState State { get; set; }
        public long DaysRemaining { get; set; }
        public uint LabelsRemaining { get; set; }
        public uint LabelsPrinted { get; set; }
        public string HardwareId { get; set; } = oa.rp.f();
        public string LicenseKey { get; set; }
        public System.DateTime FirstRun { get; set; }
        /// <summary>Состояние билда, под который запущены.</summary>
        public BuildPhase Build { get; set; }
        public bool ClockRolledBack { get; set; }
        /// <summary>Можно ли печатать сейчас: действует лицензия (Trial/Active) и не истёк билд.</summary>
        public bool CanPrint
        {
            // Printing needs two checks to pass. The state must be Active or Trial, and
            // BuildLifetime.CanPrint must also accept the build phase. Expired, Blocked or any
            // other state refuses printing whatever the build allows.
            get { return (State == LicenseState.Active || State == LicenseState.Trial) && BuildLifetime.CanPrint(Build); }
        }
        public string StatusText
        {
            get
            {
                switch (State)
                {
                    case LicenseState.Active: return oa.rp.ll();
                    // Only the Trial text is formatted. DaysRemaining goes in as argument 0 and
                    // LabelsRemaining as argument 1; the other states return fixed text.
                    case LicenseState.Trial: return string.Format(oa.rp.lM(), DaysRemaining, LabelsRemaining);
                    case LicenseState.Expired: return oa.rp.lm();
                    case LicenseState.Blocked: return oa.rp.lN();
                    default: return oa.rp.f();
                }
            }
        }
    }


    /// <summary>Содержимое защищённого файла лицензии/trial (JSON).</summary>
    public class LicenseFile
    {
        /// <summary>
        /// The explicit JsonProperty names tie each key in the file to a fixed string, so renaming
        /// a C# property does not break files that already exist. Dates are kept as strings here
        /// and parsed by whoever reads them.
        /// </summary>
        [JsonProperty("FirstRun")] public string FirstRun { get; set; } = oa.rp.f();
        [JsonProperty("LabelsPrinted")] public uint LabelsPrinted { get; set; }
        [JsonProperty("LicenseKey")] public string LicenseKey { get; set; }
        [JsonProperty("HardwareId")] public string HardwareId { get; set; } = oa.rp.f();
        [JsonProperty("Signature")] public string Signature { get; set; } = oa.rp.f();

        /// <summary>Самая поздняя замеченная метка времени (UTC).</summary>
        [JsonProperty("HighWaterUtc")] public string HighWaterUtc { get; set; } = oa.rp.f();

        /// <summary>Внутренний срок билда (UTC).</summary>
        [JsonProperty("BuildExpiryUtc")] public string BuildExpiryUtc { get; set; } = oa.rp.f();
    }


    /// <summary>Условие выборки: «выбор из списка», «содержит текст», «в диапазоне», «пусто» или «не пусто».</summary>
    public sealed class FilterClause
    {
        /// <summary>Имя колонки.</summary>
        public string Column { get; set; } = oa.rp.f();
        /// <summary>Вид условия.</summary>
        public FilterOp Op { get; set; }
        /// <summary>Множество допустимых значений (режим «в списке»).</summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)] public List<string> Values { get; set; } = new List<string>();
        /// <summary>Подстрока (режим «содержит»).</summary>
        public string Text { get; set; } = oa.rp.f();
        /// <summary>Нижняя граница (режим «в диапазоне»).</summary>
        public string From { get; set; } = oa.rp.f();
        /// <summary>Верхняя граница (режим «в диапазоне»).</summary>
        public string To { get; set; } = oa.rp.f();

        /// <summary>Задано ли условие: у условия с пустыми параметрами — нет.</summary>
        [JsonIgnore]
        public bool IsSet
        {
            get
            {
                switch (Op)
                {
                    // For the parameterised ops, a clause with no usable parameter counts as not
                    // set. "In" needs at least one value, and "Contains" needs text that is not
                    // blank after trimming.
                    case FilterOp.In: return Values.Count > 0;
                    case FilterOp.Contains: return Text.Trim().Length > 0;
                    // One bound is enough for a range. A range with only From or only To is open
                    // on the missing side, and Describe relies on exactly this case split.
                    case FilterOp.Between: return From.Trim().Length > 0 || To.Trim().Length > 0;
                    default: return true; // Empty / NotEmpty работают без параметра
                }
            }
        }

        /// <summary>Короткая человекочитаемая запись условия.</summary>
        public string Describe()
        {
            switch (Op)
            {
                case FilterOp.Empty: return Column + oa.rp.ln();
                case FilterOp.NotEmpty: return Column + oa.rp.lO();
                case FilterOp.Between:
                    // When IsSet is false, both bounds are blank after trimming. Each later branch
                    // can therefore assume at least one bound is present.
                    if (!IsSet) return Column + oa.rp.lo();
                    // With only the upper bound given, the text uses the To-only form, for example
                    // "Price" plus the upper-bound marker plus "100".
                    if (From.Trim().Length == 0) return Column + oa.rp.lP() + To.Trim();
                    if (To.Trim().Length == 0) return Column + oa.rp.lp() + From.Trim();
                    return Column + oa.rp.HJ() + From.Trim() + oa.rp.lQ() + To.Trim();
                case FilterOp.Contains:
                    return Text.Trim().Length > 0 ? Column + oa.rp.lq() + Text.Trim() + oa.rp.Bk() : Column + oa.rp.lR();
                default: // In
                    if (Values.Count == 0) return Column + oa.rp.lr();
                    // Up to three values are listed in full. With more, the first two are shown
                    // and the rest are counted: with 5 values, the text shows the first two, then
                    // the marker, then "3".
                    string list = Values.Count <= 3 ? string.Join(oa.rp.Ce(), Values) : string.Join(oa.rp.Ce(), Values.GetRange(0, 2)) + oa.rp.lS() + (Values.Count - 2).ToString();
                    return Column + oa.rp.HJ() + list;
            }
        }
    }
    /// <summary>Настройки выборки «Склад»: какие документы берём и за какой период.</summary>
    public sealed class WarehouseQuery
    {
        /// <summary>Учитывать ли склад вообще.</summary>
        public bool Enabled { get; set; }
        /// <summary>Виды операций.</summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)] public List<int> OperTypes { get; set; } = new List<int> { 1 };
        /// <summary>Период.</summary>
        public PeriodKind Period { get; set; } = PeriodKind.Today;
        /// <summary>Число дней (для «Последние N дней»).</summary>
        public int Days { get; set; } = 7;
        /// <summary>Начало «за период» (для PeriodKind.Range).</summary>
        public System.DateTime? From { get; set; }
        /// <summary>Конец «за период» (для PeriodKind.Range): включительно до конца дня.</summary>
        public System.DateTime? To { get; set; }
        /// <summary>Номер документа.</summary>
        public string DocumentNo { get; set; } = oa.rp.f();
        /// <summary>Только операции с изменением цены.</summary>
        public bool OnlyChangedPrice { get; set; }
        /// <summary>Число копий этикеток по количеству.</summary>
        public bool CopiesFromQuantity { get; set; }
        /// <summary>По строке на позицию.</summary>
        public bool PerLine { get; set; }
        /// <summary>Разворачивает период в границы: [from; toExclusive).</summary>
        public void Resolve(System.DateTime today, out System.DateTime? from, out System.DateTime? toExclusive)
        {
            // Dropping the time of day makes every bound fall on midnight. The interval is
            // half-open, so an item at any time on the last day is still before toExclusive.
            today = today.Date;
            switch (Period)
            {
                case PeriodKind.Today: from = today; toExclusive = today.AddDays(1); break;
                case PeriodKind.Yesterday: from = today.AddDays(-1); toExclusive = today; break;
                // LastDays counts today as one of the N days. With Days=7 on day D, from is D−6
                // and toExclusive is D+1. With Days of 1, 0 or below, Math.Max clamps the shift to
                // 0, so from is today.
                case PeriodKind.LastDays: from = today.AddDays(-System.Math.Max(0, Days - 1)); toExclusive = today.AddDays(1); break;
                // Either bound of a custom range can be null, which means no limit on that side.
                // The end date is pushed one day forward so the whole To day is included.
                case PeriodKind.Range: from = From?.Date; toExclusive = To?.Date.AddDays(1); break;
                // For any other period kind, both bounds are null and no date filter applies.
                default: from = null; toExclusive = null; break;
            }
        }
        public string DescribePeriod()
        {
            switch (Period)
            {
                case PeriodKind.Today: return oa.rp.Cz();
                case PeriodKind.Yesterday: return oa.rp.cA();
                case PeriodKind.LastDays: return oa.rp.ls() + Days.ToString() + oa.rp.lT();
                // Both dates use the same format string and the invariant culture, so the text
                // does not change with the machine's locale. A missing bound is replaced by a
                // fixed placeholder rather than left empty.
                case PeriodKind.Range: return (From?.ToString(oa.rp.dq(), System.Globalization.CultureInfo.InvariantCulture) ?? oa.rp.lt()) + oa.rp.lQ() + (To?.ToString(oa.rp.dq(), System.Globalization.CultureInfo.InvariantCulture) ?? oa.rp.lt());
                default: return oa.rp.CZ();
            }
        }
    }
    /// <summary>
    /// Сохраняемые настройки выборки: условия отбора, настройки источника «Склад» и сортировка.
    /// </summary>
    public sealed class SelectionSettings
    {
        /// <summary>
        /// Warehouse has no initializer, so it stays null unless it is assigned or found in the
        /// stored settings.
        /// </summary>
        public WarehouseQuery Warehouse { get; set; }
        /// <summary>
        /// Replace makes stored clauses take the place of the list created by the initializer
        /// rather than being added to it.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)] public List<FilterClause> Clauses { get; set; } = new List<FilterClause>();
        /// <summary>Колонка сортировки сохранённой выборки.</summary>
        public string SortBy { get; set; }
        public bool SortDesc { get; set; }

    }
    /// <summary>Источник выборки.</summary>
    public sealed class SourceRef
    {
        /// <summary>
        /// Kind is a plain string and not an enum. Comparing it with File, App, Db or Smetaloto
        /// depends on the exact lowercase text.
        /// </summary>
        public const string File = "file";
        public const string App = "app";
        public const string Db = "db";
        public const string Smetaloto = "smetaloto";

        public string Kind { get; set; } = oa.rp.f();
        public string Path { get; set; } = oa.rp.f();
        /// <summary>Какую колонку выборки брать ценой.</summary>
        public string PriceColumn { get; set; } = oa.rp.f();

    }
    /// <summary>Формат бумаги: ширина×высота, мм (книжная ориентация).</summary>
    public class PaperFormat
    {
        /// <summary>
        /// The defaults match the first Known entry: 210×297 mm under the same name.
        /// </summary>
        [JsonProperty("name")] public string Name { get; set; } = oa.rp.cI();
        [JsonProperty("wMm")] public double WidthMm { get; set; } = 210;
        [JsonProperty("hMm")] public double HeightMm { get; set; } = 297;

        /// <summary>
        /// The parameterless constructor lets Json.NET create an instance with the defaults before
        /// it applies the stored values.
        /// </summary>
        public PaperFormat() { }
        public PaperFormat(string name, double w, double h) { Name = name; WidthMm = w; HeightMm = h; }
        public override string ToString() { return string.Format(oa.rp.lU(), Name, WidthMm, HeightMm); }

        /// <summary>Известные форматы.</summary>
        public static readonly PaperFormat[] Known = new[]
        {
            new PaperFormat(oa.rp.cI(), 210, 297),
            new PaperFormat(oa.rp.lu(), 148, 210),
            new PaperFormat(oa.rp.lV(), 105, 148),
            new PaperFormat(oa.rp.lv(), 215.9, 279.4),
            new PaperFormat(oa.rp.lW(), 215.9, 355.6),
        };

        /// <summary>
        /// Names are matched without regard to case. A new object is returned, so changes made by
        /// the caller never alter the shared Known array.
        /// </summary>
        public static PaperFormat ByName(string name)
        {
            foreach (var f in Known)
                if (string.Equals(f.Name, name, System.StringComparison.OrdinalIgnoreCase)) return new PaperFormat(f.Name, f.WidthMm, f.HeightMm);
            // A null or unrecognised name falls back to the 210×297 default rather than failing.
            return new PaperFormat(oa.rp.cI(), 210, 297); // дефолт для неизвестного имени
        }
    }
    /// <summary>Настройки печати на листе бумаги (раскладка этикеток по ячейкам).</summary>
    public class SheetSettings
    {
        [JsonProperty("enabled")] public bool Enabled { get; set; }
        [JsonProperty("paper")] public string PaperName { get; set; } = oa.rp.cI();
        [JsonProperty("paperW")] public double PaperWidthMm { get; set; } = 210;
        [JsonProperty("paperH")] public double PaperHeightMm { get; set; } = 297;
        [JsonProperty("landscape")] public bool Landscape { get; set; }
        [JsonProperty("mTop")] public double MarginTopMm { get; set; } = 10;
        [JsonProperty("mLeft")] public double MarginLeftMm { get; set; } = 8;
        [JsonProperty("mRight")] public double MarginRightMm { get; set; } = 8;
        [JsonProperty("mBottom")] public double MarginBottomMm { get; set; } = 10;
        [JsonProperty("gapX")] public double GapXMm { get; set; } = 2;
        [JsonProperty("gapY")] public double GapYMm { get; set; } = 2;
        /// <summary>
        /// Columns and Rows start at 0, so the layout has no cells until they are set. StartCell
        /// starts at 1.
        /// </summary>
        [JsonProperty("cols")] public int Columns { get; set; }
        [JsonProperty("rows")] public int Rows { get; set; }
        [JsonProperty("startCell")] public int StartCell { get; set; } = 1;
        [JsonProperty("fill")] public SheetFillOrder FillOrder { get; set; }
        [JsonProperty("cutMarks")] public bool CutMarks { get; set; }
        [JsonProperty("sepLines")] public bool SeparatorLines { get; set; }
        [JsonProperty("sepWidth")] public double SeparatorWidthMm { get; set; } = 0.2;
        [JsonProperty("sepDashed")] public bool SeparatorDashed { get; set; } = true;

        /// <summary>
        /// MemberwiseClone gives a full independent copy here, because every field is a value type
        /// or an immutable string.
        /// </summary>
        public SheetSettings Clone() { return (SheetSettings)MemberwiseClone(); }

        // Альбомная ориентация меняет местами ширину и высоту листа.
        [JsonIgnore] public double SheetWidthMm { get { return Landscape ? PaperHeightMm : PaperWidthMm; } }
        /// <summary>
        /// These properties are computed and kept out of JSON. For 210×297 paper with Landscape on,
        /// the sheet is 297 mm wide and 210 mm high.
        /// </summary>
        [JsonIgnore] public double SheetHeightMm { get { return Landscape ? PaperWidthMm : PaperHeightMm; } }
    }
    /// <summary>Ячейка листа с раскладкой: левый верхний угол этикетки.</summary>
    public struct SheetCell
    {
        /// <summary>
        /// SheetCell is a struct, so each cell is copied by value. XMm and YMm are the label's
        /// top-left corner in millimetres, with Row and Col giving its grid position.
        /// </summary>
        public double XMm, YMm; public int Row, Col;
        public SheetCell(double xMm, double yMm, int row, int col) { XMm = xMm; YMm = yMm; Row = row; Col = col; }
    }
}
