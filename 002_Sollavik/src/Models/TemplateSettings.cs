/*
 * Describes one label template: the label canvas in millimetres, its border, an optional sheet for
 * printing many labels per page, flow-layout spacing, text markup markers, shelf-life and batch
 * defaults, and the list of fields drawn on the label. The static factories build preset templates
 * by pairing a canvas, and sometimes an A4 sheet, with a field-list builder. Those builders create
 * each FieldSettings directly or through small helpers. Some helpers return a new field and others
 * set one flag on a field and return it, so they nest. GetField then finds a field in the list by
 * Id.
 */
using System;
using System.Collections.Generic;
using Sollavik.Services;
using Newtonsoft.Json;

namespace Sollavik.Models
{
    /// <summary>
    /// Шаблон этикетки = холст этикетки + набор полей + настройки листа.
    /// </summary>
    public class TemplateSettings
    {
        /// <summary>
        /// Only TemplateC assigns Kind; the other factories leave it at the enum's default value.
        /// </summary>
        public TemplateKind Kind { get; set; }

        /// <summary>Название шаблона.</summary>
        public string Name { get; set; }

        // ----- Холст этикетки (мм) -----
        public double WidthMm { get; set; } = 74;
        /// <summary>
        /// The default 74 × 58 mm canvas is the same size TemplateC sets explicitly.
        /// </summary>
        public double HeightMm { get; set; } = 58;

        /// <summary>
        /// The border is on by default; TemplateGalroza is the only factory that switches it off.
        /// </summary>
        public bool ShowBorder { get; set; } = true;
        /// <summary>
        /// The 1 mm default width is kept by TemplateC; Beldavex and Wellaza set a thinner 0.25 mm
        /// line.
        /// </summary>
        public double BorderWidthMm { get; set; } = 1.0;
        /// <summary>Отступ рамки от края наклейки (мм): рамка рисуется внутри этикетки.</summary>
        public double BorderInsetMm { get; set; }

        /// <summary>
        /// TemplateC is the only preset that sets this to true.
        /// </summary>
        public bool PrintLengthwise { get; set; }

        /// <summary>Лист, на котором размещается много этикеток.</summary>
        public SheetSettings Sheet { get; set; }

        /// <summary>Источник данных для этикеток.</summary>
        public SourceRef Source { get; set; }

        /// <summary>
        /// No factory sets Source or Selection, so both stay null in every preset; Sheet is also
        /// left null by TemplateC and TemplateGalroza.
        /// </summary>
        public SelectionSettings Selection { get; set; }

        /// <summary>
        /// No factory assigns this, so presets carry the default of 0.
        /// </summary>
        public int PresetRevision { get; set; }

        /// <summary>
        /// Only TemplateC enables flow layout; the Flow* spacing values below keep their defaults
        /// there.
        /// </summary>
        public bool FlowLayout { get; set; }
        public double FlowGapMm { get; set; } = 1.4;
        /// <summary>Потолок межстрочного интервала в потоке.</summary>
        public double FlowGapMaxMm { get; set; } = 4.0;
        /// <summary>Верхний отступ первой строки в потоке.</summary>
        public double FlowTopMm { get; set; } = 3.0;

        /// <summary>
        /// Initialised to an empty list so GetField works on a freshly constructed instance;
        /// assigning null here would make GetField throw.
        /// </summary>
        public List<FieldSettings> Fields { get; set; } = new List<FieldSettings>();

        // ----- Мини-разметка текста -----
        public string BoldMark { get; set; } = "**";
        /// <summary>
        /// The italic marker is a single asterisk, the same character the bold marker doubles; the
        /// strike marker likewise doubles a tilde.
        /// </summary>
        public string ItalicMark { get; set; } = "*";
        public string UnderlineMark { get; set; } = "_";
        public string StrikeMark { get; set; } = "~~";
        public string AllergenMark { get; set; } = "al";

        // ----- Срок годности и номер партии -----
        public bool AutoShelfLife { get; set; } = true;
        /// <summary>
        /// With AutoShelfLife on by default, the default shelf life is one day.
        /// </summary>
        public int ShelfLifeDays { get; set; } = 1;

        /// <summary>
        /// BatchFormat is a composite format string; with a DateTime as argument 0, String.Format
        /// renders it as a six-digit two-digit-year, month, day string.
        /// </summary>
        public bool AutoBatch { get; set; } = true;
        /// <summary>Шаблон номера партии.</summary>
        public string BatchFormat { get; set; } = "{0:yyMMdd}";

        /// <summary>
        /// These text defaults are empty strings rather than null.
        /// </summary>
        public string CompanyAddress { get; set; } = "";
        public string DefaultManufacturer { get; set; } = "";
        public string DefaultTechDoc { get; set; } = "";

        /// <summary>
        /// Starts empty; the default Dictionary comparer makes key lookups ordinal and
        /// case-sensitive.
        /// </summary>
        public Dictionary<string, string> ColumnMapping { get; set; }
            = new Dictionary<string, string>();

        public string DefaultConsumption { get; set; } = "";

        /// <summary>
        /// Nullable, so null is a separate state from every ProductionDateMode value;
        /// FixedProductionDate is kept as text.
        /// </summary>
        public ProductionDateMode? ProductionDateOverride { get; set; }
        public string FixedProductionDate { get; set; } = "";

        /// <summary>Дата производства текущей сессии: в профиль не сохраняется.</summary>
        [JsonIgnore]
        public DateTime? SessionProductionDate { get; set; }

        /// <summary>
        /// Builds a single-label 74 × 58 mm template with flow layout and lengthwise printing, and
        /// no sheet.
        /// </summary>
        public static TemplateSettings TemplateC()
        {
            return new TemplateSettings
            {
                Kind = TemplateKind.C,
                WidthMm = 74,
                HeightMm = 58,
                ShowBorder = true,
                PrintLengthwise = true,
                FlowLayout = true,
                Fields = DefaultFieldsC()
            };
        }

        /// <summary>
        /// Every field made here is visible. Center is set only when the id equals
        /// FieldNames.ProductName, so other fields need the Centered wrapper to be centred.
        /// </summary>
        private static FieldSettings DefaultField(string id, string label, double x, double y,
            double w, double h, float fontSize, bool bold, bool wordWrap)
        {
            return new FieldSettings
            {
                Id = id,
                Label = label,
                Visible = true,
                XMm = x,
                YMm = y,
                WidthMm = w,
                HeightMm = h,
                FontSize = fontSize,
                Bold = bold,
                WordWrap = wordWrap,
                Center = id == FieldNames.ProductName
            };
        }

        /// <summary>
        /// With x = 4 and width 66 on the 74 mm canvas, each text field leaves 4 mm on both sides
        /// (4 + 66 = 70). The Rule at x = 6, width 62, leaves 6 mm. The y values climb by one per
        /// entry in list order.
        /// </summary>
        public static List<FieldSettings> DefaultFieldsC()
        {
            // Three of these constants are 8.5 pt; Ingredients and the AgronomistText field use
            // the literals 8 and 7 instead.
            const float nat = 8.5f, productName = 16f, article = 8.5f, prod = 8.5f;
            return new List<FieldSettings>
            {
                // название: самый крупный, по центру, по ширине
                FitWidth(Centered(DefaultField(FieldNames.ProductName, "Название", 4, 1, 66, 6, productName, true, false))),
                Rule(6, 2, 62),
                DefaultField(FieldNames.Article, "Арт.", 4, 3, 66, 4, article, false, false), // одна строка
                DefaultField(FieldNames.ProductionDate, "Дата производства: ", 4, 4, 66, 14, prod, false, true),
                DefaultField(FieldNames.ProductionDateQr, "QR производства", 4, 5, 66, 4, nat, false, true),
                DefaultField(FieldNames.EnergyValue, "Энерг. ценность:", 4, 6, 66, 5, nat, false, true),
                DefaultField(FieldNames.Ingredients, "Ингридиенты:", 4, 7, 66, 12, 8f, false, true),
                Centered(AnchoredBottom(DefaultField("AgronomistText", "Агрономист-технолог", 4, 8, 66, 5, 7f, false, true)))
            };
        }

        /// <summary>
        /// A 50 × 35 mm label on A4 with 5 mm side margins leaves 200 mm, exactly four columns with
        /// zero gaps. The 8.5 mm top and bottom margins leave 280 mm, exactly eight rows, so 32
        /// labels per sheet.
        /// </summary>
        public static TemplateSettings TemplateBeldavex(string logoPath)
        {
            var sheet = new SheetSettings
            {
                Enabled = true,
                PaperName = "A4",
                PaperWidthMm = 210,
                PaperHeightMm = 297,
                MarginLeftMm = 5,
                MarginRightMm = 5,
                MarginTopMm = 8.5,
                MarginBottomMm = 8.5,
                GapXMm = 0,
                GapYMm = 0,
                StartCell = 1
            };
            // Kind is not set here. The thin border is drawn 0.65 mm inside the label edge.
            return new TemplateSettings
            {
                WidthMm = 50,
                HeightMm = 35,
                ShowBorder = true,
                BorderWidthMm = 0.25,
                BorderInsetMm = 0.65,
                PrintLengthwise = false,
                FlowLayout = false,
                Sheet = sheet,
                Fields = BeldavexFields(logoPath)
            };
        }

        /// <summary>
        /// logoPath goes unchanged into the Logo field's ImagePath. SideText is a 3.8 × 32 mm strip
        /// rotated 270°, so its text runs along the left edge. Weight shows its expression with a "
        /// кг" suffix scaled to 0.45 of the main font.
        /// </summary>
        public static List<FieldSettings> BeldavexFields(string logoPath)
        {
            return new List<FieldSettings>
            {
                // вертикальная строка у левого края
                new FieldSettings { Id = "SideText", Label = "Боковой текст", Visible = true,
                    XMm = 1.4, YMm = 1.5, WidthMm = 3.8, HeightMm = 32, Rotation = 270, FontSize = 7,
                    Expression = "{Текст}" },
                new FieldSettings { Id = "Logo", Label = "Логотип", Visible = true,
                    FieldType = FieldType.Image, ImagePath = logoPath, ImageFill = false,
                    XMm = 6.3, YMm = 1.7, WidthMm = 42.2, HeightMm = 11.2 },
                new FieldSettings { Id = "Name", Label = "Название", Visible = true,
                    XMm = 5.8, YMm = 13.4, WidthMm = 42.8, HeightMm = 9, FontSize = 8, Bold = false,
                    Center = true, WordWrap = true, UppercaseAll = false, AutoShrink = true,
                    Binding = FieldNames.ProductName },
                new FieldSettings { Id = "Weight", Label = "Вес", Visible = true,
                    XMm = 5.8, YMm = 22.8, WidthMm = 42, HeightMm = 10.4, FontSize = 19, Bold = true,
                    RightAlign = true, AutoShrink = true, Expression = "{Вес}", Suffix = " кг", SuffixScale = 0.45f }
            };
        }

        /// <summary>
        /// In DefaultFieldsC this is applied only to the AgronomistText field, the last entry in
        /// the list.
        /// </summary>
        private static FieldSettings AnchoredBottom(FieldSettings field)
        {
            // The helpers Centered, FitWidth and AnchoredBottom change the given field in place
            // and return that same object, so they can be nested around a DefaultField call in any
            // order.
            field.AnchorBottom = true;
            return field;
        }

        private static FieldSettings Centered(FieldSettings field)
        {
            field.Center = true;
            return field;
        }

        /// <summary>
        /// Used in DefaultFieldsC only around the product-name field.
        /// </summary>
        private static FieldSettings FitWidth(FieldSettings field)
        {
            field.FitWidth = true;
            return field;
        }

        /// <summary>
        /// A 65 × 40 mm label on A4 with 7.5 mm side margins leaves 195 mm, three columns. The 280
        /// mm height fits seven rows, so 21 labels per sheet. Separator lines are off, though their
        /// width and dash style are preset.
        /// </summary>
        public static TemplateSettings TemplateWellaza()
        {
            var sheet = new SheetSettings
            {
                Enabled = true,
                PaperName = "A4",
                PaperWidthMm = 210,
                PaperHeightMm = 297,
                MarginLeftMm = 7.5,
                MarginRightMm = 7.5,
                MarginTopMm = 8.5,
                MarginBottomMm = 8.5,
                GapXMm = 0,
                GapYMm = 0,
                StartCell = 1,
                SeparatorLines = false,
                SeparatorWidthMm = 0.2,
                SeparatorDashed = true
            };
            return new TemplateSettings
            {
                WidthMm = 65,
                HeightMm = 40,
                ShowBorder = true,
                BorderWidthMm = 0.25,
                BorderInsetMm = 1.0,
                PrintLengthwise = false,
                FlowLayout = false,
                Sheet = sheet,
                Fields = WellazaFields()
            };
        }

        /// <summary>
        /// NatLabel spans x 3.5 to 11.5, where the Article field begins, so the two sit side by
        /// side. The Weight expression multiplies {Вес} by 1000 and appends " грамм" at 0.55 scale.
        /// </summary>
        public static List<FieldSettings> WellazaFields()
        {
            const float productName = 12.5f, kg = 14f;
            return new List<FieldSettings>
            {
                new FieldSettings { Id = "ElvirenHeader", Label = "Заголовок", Visible = true,
                    FieldType = FieldType.StaticText, StaticText = "НИКОНЕЛЬ НО", XMm = 2.5, YMm = 2.2,
                    WidthMm = 60, HeightMm = 5, FontSize = 10, Bold = true, Center = true, AutoShrink = true },
                new FieldSettings { Id = WellazaFieldNames.Rule, Label = "Линия", Visible = true,
                    FieldType = FieldType.Line, XMm = 2.5, YMm = 7.6, WidthMm = 60, HeightMm = 0.3 },
                new FieldSettings { Id = WellazaFieldNames.NatLabel, Label = "Наименование:", Visible = true,
                    FieldType = FieldType.StaticText, StaticText = "Наименование:", XMm = 3.5, YMm = 9.2,
                    WidthMm = 8, HeightMm = 4.6, FontSize = 7.5f, Bold = false },
                new FieldSettings { Id = WellazaFieldNames.Article, Label = "Арт.", Visible = true,
                    XMm = 11.5, YMm = 8.6, WidthMm = 30, HeightMm = 5.4, FontSize = 10, Bold = true,
                    Binding = "Арт." },
                new FieldSettings { Id = WellazaFieldNames.ProductName, Label = "Название", Visible = true,
                    XMm = 2.5, YMm = 14.4, WidthMm = 60, HeightMm = 13.5, FontSize = productName, Bold = true,
                    Center = true, WordWrap = true, UppercaseAll = false, AutoShrink = true,
                    Binding = FieldNames.ProductName },
                new FieldSettings { Id = WellazaFieldNames.Weight, Label = "Вес", Visible = true,
                    XMm = 2.5, YMm = 29.2, WidthMm = 60, HeightMm = 8.5, FontSize = kg, Bold = true,
                    Center = true, AutoShrink = true, Expression = "{Вес}*1000", Suffix = " грамм", SuffixScale = 0.55f }
            };
        }

        /// <summary>
        /// A standalone 59 × 43 mm label with no border and no sheet.
        /// </summary>
        public static TemplateSettings TemplateGalroza()
        {
            return new TemplateSettings
            {
                WidthMm = 59,
                HeightMm = 43,
                ShowBorder = false,
                PrintLengthwise = false,
                FlowLayout = false,
                Fields = GalrozaFields()
            };
        }

        /// <summary>
        /// Ensure runs first, before any Img call below resolves an icon path through
        /// TextileCare.PathOf. The three care icons sit left of the barcode, which spans x 25 to 56
        /// of the 59 mm width.
        /// </summary>
        public static List<FieldSettings> GalrozaFields()
        {
            TextileCare.Ensure();
            return new List<FieldSettings>
            {
                new FieldSettings { Id = GalrozaFieldNames.ProductName, Label = "Заголовок", Visible = true,
                    FieldType = FieldType.StaticText, StaticText = "Реквизиты продукта",
                    XMm = 2, YMm = 2, WidthMm = 55, HeightMm = 7,
                    FontSize = 15, Bold = true, Center = true, AutoShrink = true },
                // состав — привязка к колонке
                new FieldSettings { Id = GalrozaFieldNames.Composition, Label = "Состав", Visible = true,
                    XMm = 2, YMm = 9.2, WidthMm = 55, HeightMm = 6,
                    FontSize = 6.5f, Center = true, WordWrap = true, AutoShrink = true,
                    Binding = FieldNames.Ingredients },
                Img(GalrozaFieldNames.CareTempWash, "Стирка", TextileCare.Wash30, 3.5, 17),
                Img(GalrozaFieldNames.CareIron, "Глажка", TextileCare.IronLow, 13.5, 17),
                Img(GalrozaFieldNames.CareWater, "Вода", TextileCare.NoBleach, 8.5, 25.5),
                new FieldSettings { Id = GalrozaFieldNames.Barcode, Label = "Штрихкод", Visible = true,
                    FieldType = FieldType.Barcode, BarcodeFormat = BarcodeFieldValues.Ean13,
                    BarcodeShowText = true, Binding = "Штрихкод",
                    XMm = 25, YMm = 15.5, WidthMm = 31, HeightMm = 17 },
                new FieldSettings { Id = GalrozaFieldNames.PostponeDate, Label = "Вес", Visible = true,
                    XMm = 3, YMm = 33.5, WidthMm = 53, HeightMm = 8, FontSize = 17, Bold = true,
                    AutoShrink = true, Expression = "{Срок годности}", Suffix = "", SuffixScale = 0.4f }
            };
        }

        /// <summary>
        /// Every rule gets the fixed Id "Separator", so a list holding two rules would make
        /// GetField return only the first.
        /// </summary>
        private static FieldSettings Rule(double x, double y, double w)
        {
            return new FieldSettings
            {
                Id = "Separator", Label = "Линия", Visible = true,
                FieldType = FieldType.Line, XMm = x, YMm = y, WidthMm = w, HeightMm = 0.25
            };
        }

        /// <summary>
        /// Every image made here has a fixed 8 × 7 mm box; the file name is turned into a path by
        /// TextileCare.PathOf.
        /// </summary>
        internal static FieldSettings Img(string name, string label, string file, double x, double y)
        {
            return new FieldSettings
            {
                Id = name, Label = label, Visible = true, FieldType = FieldType.Image,
                ImagePath = TextileCare.PathOf(file),
                XMm = x, YMm = y, WidthMm = 8, HeightMm = 7
            };
        }

        /// <summary>
        /// List.Find returns the first field whose Id matches by ordinal, case-sensitive string
        /// equality, or null when none does.
        /// </summary>
        public FieldSettings GetField(string id)
        {
            return Fields.Find(f => f.Id == id);
        }
    }

    /// <summary>
    /// With the defaults a section has Length 5, zero Decimals and PadZeros on.
    /// </summary>
    public class BarcodeSection
    {
        public BarcodeSectionType Type { get; set; }
        public string Value { get; set; }
        public int Length { get; set; } = 5;
        public int Decimals { get; set; }
        public bool PadZeros { get; set; } = true;
    }
}
