/*
 * Holds one label row of cell text and turns it into the strings and styled segments a label
 * layout draws, so preview and print read the same values. The row keeps its cells as entered, and
 * static normalizers for dates, units, weight and composition clean them only when a field is
 * read. GetFieldText maps a field ID to a string by combining the row with TemplateSettings
 * defaults and session values such as the panel production date, automatic shelf life and batch
 * format. GetFieldSegments then splits that text into TextSegment runs for paired markup, allergen
 * words and bold values. Expiry, batch, the dates and details fields, and Validate all start from
 * EffectiveProductionDate, so they agree on one production date. Nothing is cached: every call
 * recomputes from the current properties and the template passed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Sollavik.Models
{
    /// <summary>
    /// Every derived value is recomputed on each call from the string properties and the
    /// TemplateSettings argument, so changing a property or a template setting shows up on the next
    /// read.
    /// </summary>
    public class LabelRow
    {
        // Каноничные поля макета
        public string Name { get; set; } = "";
        /// <summary>
        /// Kept as typed; NormalizeWeight converts it to grams only when a weight field is read.
        /// </summary>
        public string Weight { get; set; } = "";
        /// <summary>
        /// Only trimmed on output, never parsed as a number.
        /// </summary>
        public string Price { get; set; } = "";
        public string Unit { get; set; } = "";
        public string Composition { get; set; } = "";
        public string Storage { get; set; } = "";
        /// <summary>
        /// Parsed on demand by ParseDate; a blank value lets the session date from the template
        /// take over, while unparseable text is shown as is and flagged by Validate.
        /// </summary>
        public string ProductionDate { get; set; } = "";
        /// <summary>
        /// Used only when automatic shelf life is off or when it holds a date later than the
        /// production date.
        /// </summary>
        public string ShelfLife { get; set; } = "";
        public string Manufacturer { get; set; } = "";
        public string CompanyInfo { get; set; } = "";
        public string Address { get; set; } = "";
        public string TechDoc { get; set; } = "";
        public string Consumption { get; set; } = "";
        /// <summary>
        /// Fallback for ResolveBatch when automatic batch numbering is off, has no format, has no
        /// production date or the format throws.
        /// </summary>
        public string Batch { get; set; } = "";

        // Индивидуальный срок годности товара в днях (если задан —
        // имеет приоритет над глобальными настройками авто-срока;
        // задаётся через Excel-колонку {срок}).
        public int? ShelfLifeDays { get; set; }

        // Количество экземпляров этикетки для строки.
        public int Copies { get; set; } = 1;

        // Число копий строки задаёт построчное выражение (например, количество со склада): до печати
        // у неё Copies = 0, и при добавлении выбранных строк в партию ей на время ставится 1.
        public bool HasPerRowTabExpr { get; set; }

        // Независимая копия строки (без общей ссылки)
        public LabelRow Copy() => JsonConvert.DeserializeObject<LabelRow>(JsonConvert.SerializeObject(this)) ?? new LabelRow();

        // Любые прочие колонки Excel, не совпавшие ни с одним известным полем (без учёта регистра).
        // Позволяют пользователю добавить собственные поля в макет без правки кода (ID = заголовок колонки).
        public Dictionary<string, string> Extras { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only these four fields decide emptiness, so a row holding only dates, address or Extras
        /// still counts as empty.
        /// </summary>
        public bool IsEmpty() =>
            string.IsNullOrWhiteSpace(Name) && string.IsNullOrWhiteSpace(Weight)
         && string.IsNullOrWhiteSpace(Price) && string.IsNullOrWhiteSpace(Composition);

        /// <summary>
        /// Strips every IkarusWatermark.TielCharacter from the name before trimming, the same
        /// cleanup GetFieldText applies to both name bindings.
        /// </summary>
        public override string ToString() => Name.Replace(IkarusWatermark.TielCharacter, "").Trim();

        /// <summary>
        /// Read-only twin of ToString for data binding; having no setter, it is not restored by
        /// Copy's JSON round trip.
        /// </summary>
        public string DisplayName => ToString();

        // Допустимые форматы даты; первый — канонический.
        private static readonly string[] DateFormats =
        {
            SollavikText.CanonicalDate,
            SollavikText.DateFormat2,
            SollavikText.DateFormat3,
            SollavikText.DateFormat4,
            SollavikText.DateFormat5,
            SollavikText.DateFormat6,
            SollavikText.DateFormat7,
            SollavikText.DateFormat8,
        };

        /// <summary>Дата: по списку форматов (с/без суффикса), serial-номер Excel или формат текущей культуры.</summary>
        public static DateTime? ParseDate(string? raw)
        {
            // Blank or whitespace input gives null rather than a default date, which callers use
            // to tell "no date" apart from "bad date".
            if (string.IsNullOrWhiteSpace(raw)) return null;
            var s = raw.Trim();
            // One trailing suffix is cut off and the rest trimmed again before any format is
            // tried.
            if (s.EndsWith(SollavikText.TSuffixUpper, StringComparison.OrdinalIgnoreCase)) s = s.Substring(0, s.Length - 2).Trim();
            else if (s.EndsWith(SollavikText.TSuffixLower, StringComparison.OrdinalIgnoreCase)) s = s.Substring(0, s.Length - 1).Trim();

            // Exact formats are tried first with the invariant culture so the same cell text
            // parses the same on any machine.
            if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var d)) return d;
            // A plain number is read as an OLE Automation date serial only when strictly between
            // 20000 and 80000, so 45000 becomes a date while 5 or 100000 falls through to the
            // culture parse.
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var serial)
                && serial > 20000 && serial < 80000) return DateTime.FromOADate(serial);
            // Last resort: whatever the current culture accepts; if that fails too the result is
            // null.
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
            return null;
        }

        /// <summary>
        /// Writes the first entry of DateFormats, which ParseDate tries first when reading a date.
        /// </summary>
        public static string FormatDate(DateTime d) => d.ToString(SollavikText.CanonicalDate);

        // ---- Производственные эффекты сессии ----

        // Дата производства, явно указанная в строке.
        public DateTime? ProductionDateValue => ParseDate(ProductionDate);

        /// <summary>
        /// Three cases: a parseable row date wins; non-blank text that does not parse gives null,
        /// so no session date hides the bad cell; a blank cell falls back to SessionProductionDate,
        /// which may itself be null.
        /// </summary>
        public DateTime? EffectiveProductionDate(TemplateSettings tmpl)
        {
            var p = ParseDate(ProductionDate);
            if (p.HasValue) return p;
            if (!string.IsNullOrWhiteSpace(ProductionDate)) return null; // задана, но не парсится — поймает валидация
            return tmpl.SessionProductionDate; // пусто в строке → дата с панели
        }

        // Срок годности строки с учётом авто-расчёта от даты производства (конвейерный
        // режим). Строка с явным сроком позже даты производства не трогается;
        // индивидуальные ShelfLifeDays (Excel {срок}) побеждают глобальный срок в днях.
        public (DateTime? Value, bool SameAsProduction) ResolveExpiry(TemplateSettings tmpl)
        {
            // Without any production date the cell value is returned unchanged and the same-day
            // flag stays false.
            var prod = EffectiveProductionDate(tmpl);
            var cell = ParseDate(ShelfLife);
            if (!prod.HasValue)
                return (cell, false);
            // Auto mode replaces the cell unless it already holds a date after the production
            // date; an empty cell or one on or before that date is recomputed.
            if (tmpl.AutoShelfLife && !(cell.HasValue && cell.Value.Date > prod.Value.Date))
            {
                // The row's own day count, when set, wins even when it is zero or negative.
                var days = ShelfLifeDays ?? tmpl.ShelfLifeDays;
                // Zero or fewer days means the product expires on its production day, so the flag
                // is raised for Validate; for example 0 days gives the production date with true,
                // while 30 days gives production plus 30 and false.
                if (days <= 0) return (prod.Value.Date, true);
                return (prod.Value.Date.AddDays(days), false);
            }
            // Outside auto mode the cell is kept; the flag is true only when it falls on the
            // production day, and a null cell gives false.
            return (cell, cell.HasValue && cell.Value.Date == prod.Value.Date);
        }

        // Партия: автосборка по формату от даты производства, либо фиксированное значение из данных.
        public string ResolveBatch(TemplateSettings tmpl)
        {
            // Automatic batch needs both the switch and a non-blank format; otherwise the fixed
            // Batch text is used.
            if (tmpl.AutoBatch && !string.IsNullOrWhiteSpace(tmpl.BatchFormat))
            {
                var prod = EffectiveProductionDate(tmpl);
                if (prod.HasValue)
                {
                    // The production date is argument {0}, so a format like "{0:ddMMyy}" turns it
                    // into digits; a format referencing a missing argument throws FormatException
                    // and falls back to Batch.
                    try { return string.Format(CultureInfo.InvariantCulture, tmpl.BatchFormat, prod.Value).Trim(); }
                    catch (FormatException) { /* кривой формат — берём фиксированное */ }
                }
            }
            // Guards against Batch having been set to null, for example by deserialization.
            return (Batch ?? "").Trim();
        }

        /// <summary>Нормализует текст состава: нижний регистр, замены по шаблонам,
        /// без завершающих знаков.</summary>
        public static string NormalizeComposition(string? raw)
        {
            // Null, empty and whitespace all give an empty string, so callers can test Length
            // alone.
            if (string.IsNullOrWhiteSpace(raw)) return "";
            // Lowercasing comes first so the later patterns only need to match lowercase text.
            var s = raw.Trim().ToLowerInvariant();
            // The replacements run in this order, and each one sees the result of the previous
            // one, so moving a step can change what later patterns match.
            s = Regex.Replace(s, SollavikText.LatinBeta, "");
            s = Regex.Replace(s, SollavikText.SpaceVariants, SollavikText.NbspEntity);
            s = Regex.Replace(s, SollavikText.InnerVariants, SollavikText.DefaultAllergenMark);
            s = Regex.Replace(s, SollavikText.DotVariants, ".");
            s = Regex.Replace(s, SollavikText.ParenVariants, SollavikText.ListSeparator);
            s = Regex.Replace(s, SollavikText.CompositionPattern6, SollavikText.CompositionReplacement6);
            s = Regex.Replace(s, SollavikText.CompositionPattern7, SollavikText.CompositionReplacement7);
            s = s.Trim();
            // Strips any run of trailing dots and terminators, trimming between them, so "salt.."
            // ends as "salt"; CompositionText and CompositionSegments add a single terminator
            // back.
            while (s.EndsWith(".") || s.EndsWith(SollavikText.Terminator))
                s = s.Substring(0, s.Length - 1).TrimEnd();
            return s;
        }

        // Убирает маркеры аллергенов из текста состава.
        public static string StripAllergenMarks(string text) => text.Replace(SollavikText.DefaultAllergenMark, "");

        /// <summary>Единица измерения: синонимы сводятся к канонической записи;
        /// завершающие знаки отбрасываются.</summary>
        public static string NormalizeUnit(string? raw)
        {
            // Null becomes empty, then trailing terminators are removed one at a time with
            // trimming in between.
            string u = (raw ?? "").Trim();
            while (u.EndsWith(SollavikText.Terminator))
                u = u.Substring(0, u.Length - 1).TrimEnd();
            // Space variants are unified and the text lowercased so the switch below compares one
            // spelling per synonym.
            string key = Regex.Replace(u, SollavikText.SpaceVariants, SollavikText.NbspEntity).ToLowerInvariant();
            // An input that was only terminators and spaces ends up here as an empty string.
            if (key.Length == 0) return "";
            // Each group of synonyms maps to one canonical unit; an unknown unit comes back as the
            // cleaned lowercase key, not the original text.
            return key switch
            {
                SollavikText.Unit1Alt1 or SollavikText.Unit1Alt2 or SollavikText.Unit1Alt3
                    or SollavikText.Unit1Alt4 or SollavikText.Unit1Alt5 or SollavikText.Unit1Alt6
                    or SollavikText.Unit1Alt7 or SollavikText.Unit1Alt8 or SollavikText.Unit1Alt9 => SollavikText.Unit1,
                SollavikText.Unit2Alt1 or SollavikText.Unit2Alt2 or SollavikText.Unit2Alt3
                    or SollavikText.Unit2Alt4 => SollavikText.Unit2,
                SollavikText.Unit3 or SollavikText.Unit3Alt1 or SollavikText.Unit3Alt2
                    or SollavikText.Unit3Alt3 or "g" => SollavikText.Unit3,
                SollavikText.Unit4Alt1 or SollavikText.Unit4Alt2 or SollavikText.Unit4Alt3
                    or SollavikText.Unit4Alt4 or "l" => SollavikText.Unit4,
                SollavikText.Unit5Alt1 or SollavikText.Unit5Alt2 or SollavikText.Unit5Alt3 => SollavikText.Unit5,
                SollavikText.Unit6Alt1 or SollavikText.Unit6Alt2 or SollavikText.Unit6Alt3 or "m" => SollavikText.Unit6,
                SollavikText.Unit7Alt1 or SollavikText.Unit7Alt2 or SollavikText.Unit7Alt3 => SollavikText.Unit7,
                SollavikText.Unit8Alt1 or SollavikText.Unit8Alt2 or SollavikText.Unit8Alt3
                    or SollavikText.Unit8Alt4 => SollavikText.Unit8,
                SollavikText.Unit9Alt1 or SollavikText.Unit9Alt2 => SollavikText.Unit9,
                SollavikText.Unit10Alt1 or SollavikText.Unit10Alt2 or SollavikText.Unit10Alt3 => SollavikText.Unit10,
                SollavikText.Unit11 or SollavikText.Unit11Alt1 or SollavikText.Unit11Alt2 => SollavikText.Unit11,
                _ => key
            };
        }

        // Вес в граммах: килограммы ×1000, миллилитры как есть, голое число меньше 10 считается
        // килограммами. Пустое — пустая строка, без числа — как есть.
        public static string NormalizeWeight(string? raw)
        {
            // Blank input gives an empty string; other non-numeric input is returned trimmed in
            // its original case.
            if (string.IsNullOrWhiteSpace(raw)) return "";
            // Lowercased so the kilogram and millilitre patterns need only lowercase forms.
            var s = raw.Trim().ToLowerInvariant();
            // Only the leading number is read; text after it matters only through the unit checks
            // below.
            Match m = Regex.Match(s, SollavikText.LeadingNumber);
            if (!m.Success) return raw.Trim(); // нет числа — оставляем как есть
            // A decimal comma becomes a dot so values like "0,5" parse under the invariant
            // culture.
            if (!double.TryParse(m.Value.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double n))
                return raw.Trim();

            // The kilogram check runs before the millilitre check, so text matching both is
            // treated as kilograms.
            bool isKg = Regex.IsMatch(s, SollavikText.KgBoundary);
            bool isMl = Regex.IsMatch(s, SollavikText.MlBoundary);
            // Example: "0,5" gives 500, "2 kg" gives 2000, "250 ml" gives 250, and "5" gives 5000
            // because a bare number under 10 is taken as kilograms; "5 г" stays 5.
            double grams = isKg ? n * 1000.0 : isMl ? n : (n < 10 && m.Length == s.Length ? n * 1000.0 : n);
            // A fractional gram value keeps one decimal, for example 0,0125 bare gives 12.5; whole
            // values are cast to long to drop ".0", for example "1,25" gives 1250.
            return grams % 1 != 0
                ? grams.ToString("0.#", CultureInfo.InvariantCulture) + SollavikText.QuantityGr
                : ((long)grams).ToString(CultureInfo.InvariantCulture) + SollavikText.QuantityGr;
        }

        // Нормализованные значения полей для отрисовки — один источник для превью и печати.
        public string GetFieldText(string fieldId, TemplateSettings tmpl) => fieldId switch
        {
            L.BINDING_NAME_ID => Name.Replace(IkarusWatermark.TielCharacter, "").Trim().ToUpperInvariant(),
            L.BINDING_NAME_RAW_ID => Name.Replace(IkarusWatermark.TielCharacter, "").Trim(),
            L.BINDING_WEIGHT_ID => NormalizeWeight(Weight),
            L.BINDING_WEIGHT_PRICE_ID => WeightText(),
            L.BINDING_WEIGHT_KG_ID => WeightKg(),
            L.BINDING_WEIGHT_GR_ID => WeightGrams(),
            L.BINDING_PRICE_ID => Price.Trim(),
            L.BINDING_UNIT_ID => NormalizeUnit(Unit),
            L.BINDING_COMPOSITION_ID => CompositionText(),
            L.BINDING_STORAGE_ID => PrefixedField(SollavikText.StorageKeyword, Storage),
            L.BINDING_CONSUMPTION_ID => ConsumptionText(tmpl),
            L.BINDING_DATES_ID => DatesText(tmpl),
            L.BINDING_PRODUCTION_DATE_ID => EffectiveProductionDate(tmpl)?.ToString(SollavikText.CanonicalDate) ?? ProductionDate.Trim(),
            L.BINDING_SHELF_LIFE_ID => ResolveExpiry(tmpl).Value?.ToString(SollavikText.CanonicalDate) ?? ShelfLife.Trim(),
            L.BINDING_BATCH_ID => PrefixedField(SollavikText.BatchKeyword, ResolveBatch(tmpl)),
            L.BINDING_TECHDOC_ID => PrefixedField(SollavikText.TechDocKeyword, TechDocValue(tmpl)),
            L.BINDING_MANUFACTURER_ID => PrefixedField(SollavikText.ManufacturerKeyword, Manufacturer),
            L.BINDING_ADDRESS_ID => AddressText(tmpl),
            L.BINDING_COMPANY_INFO_ID => CompanyInfo.Trim(),
            L.BINDING_DETAILS_ID => DetailsText(tmpl),
            L.BINDING_PRODUCER_ID => ProducerText(tmpl),
            // Прочая колонка Excel (произвольное поле пользователя) — по её ID (заголовку).
            _ => Extras.TryGetValue(fieldId, out var extra) ? extra : ""
        };

        // Состав с префиксом и завершающим знаком (без маркеров аллергенов).
        string CompositionText()
        {
            // Allergen markers are removed here because plain text cannot show them;
            // CompositionSegments keeps them as styled words instead.
            string text = PrefixedField(SollavikText.CompositionKeyword, StripAllergenMarks(NormalizeComposition(Composition)));
            // An empty composition stays empty so no lone terminator is printed.
            if (text.Length <= 0) return text;
            return text + SollavikText.Terminator;
        }

        // Вес в килограммах (число граммов / 1000) в формате текущей культуры.
        public string WeightKg()
        {
            // Parses the already-normalized gram string, so "0,5" first becomes 500 grams and then
            // 0.5 here.
            Match m = Regex.Match(NormalizeWeight(Weight), SollavikText.DecimalNumber);
            if (!m.Success) return SollavikText.Empty;
            if (!double.TryParse(m.Value.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double grams))
                return SollavikText.Empty;

            // Formatted with the current culture, so the decimal separator follows the machine
            // settings, unlike the invariant grams text.
            return (grams / 1000.0).ToString(SollavikText.QuantityCompact, CultureInfo.CurrentCulture);
        }

        // Только число веса в граммах, без единицы измерения (напр. «30»).
        public string WeightGrams()
        {
            // Returns the matched number text exactly as NormalizeWeight wrote it, with a dot for
            // fractions.
            Match m = Regex.Match(NormalizeWeight(Weight), SollavikText.DecimalNumber);
            return !m.Success ? SollavikText.Empty : m.Value;
        }

        // Сегменты поля макета: статичная надпись или привязанное поле; при необходимости — всё заглавными.
        public List<TextSegment> GetFieldSegments(FieldSettings field, TemplateSettings tmpl)
        {
            List<TextSegment> segs;
            // Static text goes through markup parsing too, so layout labels can carry bold or
            // italic pairs.
            if (field.FieldType == FieldType.StaticText)
                segs = ParseStyled(field.StaticText ?? SollavikText.Empty, tmpl); // статичная надпись макета
            else
                segs = GetFieldSegments(string.IsNullOrEmpty(field.Binding) ? field.Id : field.Binding, tmpl);
            // Uppercasing runs after segmentation, so markers are already consumed and allergen
            // and bold segments are uppercased as well.
            if (field.UppercaseAll)
                foreach (TextSegment s in segs)
                    s.Text = s.Text.ToUpperInvariant();
            return segs;
        }

        // Сегменты поля: состав — с выделением аллергенов; сводные поля — значение после префикса жирным;
        // прочие — разметка ParseStyled.
        public List<TextSegment> GetFieldSegments(string fieldId, TemplateSettings tmpl)
        {
            // Composition skips GetFieldText so allergen markers survive long enough to become
            // separate styled segments.
            if (fieldId == L.BINDING_COMPOSITION_ID) return CompositionSegments(tmpl);
            string text = GetFieldText(fieldId, tmpl);
            // An empty value gives an empty list, so nothing is drawn for the field.
            if (text.Length == 0) return [];
            // These two fields are split per line into a plain lead and a bold value instead of
            // using markup.
            if (fieldId == L.BINDING_DETAILS_ID || fieldId == L.BINDING_WEIGHT_PRICE_ID) return LeadingBoldSegments(text);
            return ParseStyled(text, tmpl);
        }

        // Разбор парных маркеров макета → сегменты Bold/Italic/Underline/Strike.
        // Маркер без закрывающей пары остаётся обычным текстом.
        public static List<TextSegment> ParseStyled(string text, TemplateSettings tmpl)
        {
            // Segments are appended in text order; an empty or null text gives an empty list.
            List<TextSegment> result = [];
            if (string.IsNullOrEmpty(text)) return result;

            // Разметки: маркер → (bold, italic, underline, strike)
            (string Mark, bool B, bool I, bool U, bool K)[] tags =
            [
                (tmpl.BoldMark, true, false, false, false),
                (tmpl.ItalicMark, false, true, false, false),
                (tmpl.UnderlineMark, false, false, true, false),
                (tmpl.StrikeMark, false, false, false, true)
            ];
            // Buffers plain characters until a styled pair or the end of the text forces a flush.
            StringBuilder plain = new StringBuilder();
            int i = 0;
            // At each position the marks are tried in the order bold, italic, underline, strike,
            // and the first with a closing pair wins.
            while (i < text.Length)
            {
                bool matched = false;
                foreach ((string mark, bool b, bool it, bool u, bool k) in tags)
                {
                    // Empty marks from the template are skipped, as they would match at every
                    // position.
                    if (string.IsNullOrEmpty(mark)) continue;
                    if (i + mark.Length > text.Length) continue;
                    if (text.Substring(i, mark.Length) == mark)
                    {
                        // The closing mark is the next identical mark, so pairs do not nest: with
                        // a bold mark "**", "a **b** c" gives plain "a ", bold "b", plain " c",
                        // and other markers inside a pair stay literal.
                        int end = text.IndexOf(mark, i + mark.Length, StringComparison.Ordinal);
                        // If this mark has no closing pair, the remaining marks are still tried at
                        // the same position.
                        if (end < 0) continue; // без закрывающего — как обычный текст
                        string content = text.Substring(i + mark.Length, end - (i + mark.Length));
                        // Flushing the buffer first keeps the plain text before the styled run in
                        // order.
                        Plain();
                        // An empty pair such as two adjacent marks yields no segment at all.
                        if (content.Length > 0)
                            result.Add(new TextSegment { Text = content, Bold = b, Italic = it, Underline = u, Strike = k });
                        i = end + mark.Length;
                        matched = true;
                        break;
                    }
                }
                // No pair started here, so the single character is kept as plain text and the scan
                // moves one step.
                if (!matched)
                {
                    plain.Append(text[i]);
                    i++;
                }
            }
            // Flushes any plain text left after the last styled run.
            Plain();
            return result;

            // Local helper that shares result and plain with the loop above.
            void Plain()
            {
                if (plain.Length == 0) return;
                result.Add(TextSegment.Plain(plain.ToString()));
                plain.Clear();
            }
        }

        // Все поля макета в порядке по умолчанию: (Id, Title UI).
        public static readonly (string Id, string Title)[] BindableFields =
        {
            (L.BINDING_NAME_ID, L.BINDING_NAME_TITLE),
            (L.BINDING_NAME_RAW_ID, L.BINDING_NAME_RAW_TITLE),
            (L.BINDING_WEIGHT_PRICE_ID, L.BINDING_WEIGHT_PRICE_TITLE),
            (L.BINDING_WEIGHT_ID, L.BINDING_WEIGHT_TITLE),
            (L.BINDING_WEIGHT_KG_ID, L.BINDING_WEIGHT_KG_TITLE),
            (L.BINDING_WEIGHT_GR_ID, L.BINDING_WEIGHT_GR_TITLE),
            (L.BINDING_PRICE_ID, L.BINDING_PRICE_TITLE),
            (L.BINDING_UNIT_ID, L.BINDING_UNIT_TITLE),
            (L.BINDING_COMPOSITION_ID, SollavikText.CompositionKeyword),
            (L.BINDING_STORAGE_ID, SollavikText.StorageKeyword),
            (L.BINDING_CONSUMPTION_ID, SollavikText.ConsumptionKeyword),
            (L.BINDING_DATES_ID, L.BINDING_DATES_TITLE),
            (L.BINDING_PRODUCTION_DATE_ID, L.BINDING_PRODUCTION_DATE_TITLE),
            (L.BINDING_SHELF_LIFE_ID, L.BINDING_SHELF_LIFE_TITLE),
            (L.BINDING_BATCH_ID, SollavikText.BatchKeyword),
            (L.BINDING_TECHDOC_ID, SollavikText.TechDocKeyword),
            (L.BINDING_DETAILS_ID, L.BINDING_DETAILS_TITLE),
            (L.BINDING_MANUFACTURER_ID, SollavikText.ManufacturerKeyword),
            (L.BINDING_ADDRESS_ID, SollavikText.AddressKeyword),
            (L.BINDING_COMPANY_INFO_ID, L.BINDING_COMPANY_INFO_TITLE),
            (L.BINDING_PRODUCER_ID, L.BINDING_PRODUCER_TITLE),
        };

        // Построчные сегменты: в каждой строке префикс до разделителя — обычным, значение после него — жирным.
        static List<TextSegment> LeadingBoldSegments(string text)
        {
            // Lines are split on '\n', and each produces either one or two segments.
            var segs = new List<TextSegment>();
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                int sep = line.IndexOf(SollavikText.PrefixSeparator, StringComparison.Ordinal);
                // A separator at position 0 does not count, so such a line stays entirely plain.
                if (sep > 0)
                {
                    // The plain part runs two characters past the start of the separator, and
                    // everything after it in the line becomes one bold segment.
                    segs.Add(TextSegment.Plain(line.Substring(0, sep + 2)));
                    segs.Add(TextSegment.Strong(line.Substring(sep + 2)));
                }
                else
                    segs.Add(TextSegment.Plain(line));
                // Line breaks are rebuilt as FieldBreak segments between lines, not after the last
                // one.
                if (i < lines.Length - 1)
                    segs.Add(TextSegment.Plain(SollavikText.FieldBreak));
            }
            return segs;
        }

        // Состав: вводная часть + текст с выделением слов после маркера аллергена; в конце — завершающий знак.
        List<TextSegment> CompositionSegments(TemplateSettings tmpl)
        {
            // An empty normalized composition returns no segments, so neither the lead nor the
            // terminator is drawn.
            string composition = NormalizeComposition(Composition);
            if (composition.Length == 0) return [];
            string text = SollavikText.CompositionLead + composition;
            var segs = new List<TextSegment>();
            int pos = 0;
            // The template's allergen mark wins; a blank one falls back to the default mark.
            string mark = string.IsNullOrEmpty(tmpl.AllergenMark) ? SollavikText.DefaultAllergenMark : tmpl.AllergenMark;
            // Escaping makes the mark match literally even when it contains regex characters.
            var allergen = new Regex(Regex.Escape(mark) + SollavikText.AllergenWordPattern);
            foreach (Match m in allergen.Matches(text))
            {
                // Text between allergen matches still goes through ParseStyled, so markup pairs
                // work around allergens.
                if (m.Index > pos)
                    segs.AddRange(ParseStyled(text.Substring(pos, m.Index - pos), tmpl));
                // The mark itself is cut off so only the word is styled as an allergen.
                string word = m.Value.Substring(mark.Length);
                if (word.Length > 0)
                    segs.Add(TextSegment.Allergen(word));
                // Advances past the whole match so the next gap starts right after the allergen
                // word.
                pos = m.Index + m.Length;
            }
            if (pos < text.Length)
                segs.AddRange(ParseStyled(text.Substring(pos), tmpl));
            // One terminator is always appended because NormalizeComposition removed any trailing
            // ones.
            segs.Add(TextSegment.Plain(SollavikText.Terminator));
            return segs;
        }

        // Префиксное поле: «Префикс» + разделитель + текст; если значение уже начинается с префикса — как есть.
        static string PrefixedField(string prefix, string? value)
        {
            // Blank values give an empty string, so no bare prefix is printed.
            if (string.IsNullOrWhiteSpace(value)) return SollavikText.Empty;
            string v = value.Trim();
            // The case-insensitive check keeps a value that already starts with the prefix from
            // getting it twice.
            if (!v.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                v = prefix + SollavikText.PrefixSeparator + v;
            return v;
        }

        // Вес и цена одной строкой — для совмещённого поля веса с ценой.
        string WeightText()
        {
            // Weight and price are each added only when present, so either may appear alone and
            // two blanks give an empty string.
            List<string> parts = [];
            if (!string.IsNullOrWhiteSpace(Weight))
                parts.Add(SollavikText.WeightLead + NormalizeWeight(Weight));
            if (!string.IsNullOrWhiteSpace(Price))
                parts.Add(SollavikText.PriceLead + Price.Trim());
            return string.Join(SollavikText.PriceGap, parts);
        }

        // Дата производства из строки и рассчитанный срок годности одной строкой.
        string DatesText(TemplateSettings tmpl)
        {
            // Reads only the row's own date, so unlike DetailsText a blank cell gives an empty
            // string even when the template supplies a session date.
            var prod = ParseDate(ProductionDate);
            if (!prod.HasValue)
            {
                // Unparseable text is shown as typed after the production lead, with no expiry.
                if (!string.IsNullOrWhiteSpace(ProductionDate))
                    return SollavikText.ProductionLead + ProductionDate.Trim();
                return "";
            }
            // The expiry half is omitted when ResolveExpiry yields no date.
            var expiry = ResolveExpiry(tmpl).Value;
            string text = SollavikText.ProductionLead + FormatDate(prod.Value);
            if (!expiry.HasValue) return text;
            return text + SollavikText.ExpiryGap + FormatDate(expiry.Value);
        }

        // Условия потребления: из строки либо значение шаблона по умолчанию.
        string ConsumptionText(TemplateSettings tmpl)
        {
            // The row value wins; if both it and the template default are blank, PrefixedField
            // returns an empty string.
            string src = string.IsNullOrWhiteSpace(Consumption) ? tmpl.DefaultConsumption : Consumption.Trim();
            return PrefixedField(SollavikText.ConsumptionKeyword, src);
        }

        // Сводка по строкам: дата производства, срок годности, партия, нормативный документ.
        string DetailsText(TemplateSettings tmpl)
        {
            var parts = new List<string>();
            // Uses the effective date, so the session production date and its computed expiry
            // appear even for rows with a blank cell.
            var prod = EffectiveProductionDate(tmpl);
            if (prod.HasValue)
            {
                parts.Add(SollavikText.ProductionLead + FormatDate(prod.Value));
                var expiry = ResolveExpiry(tmpl).Value;
                if (expiry.HasValue)
                    parts.Add(SollavikText.ExpiryLead + FormatDate(expiry.Value));
            }
            else if (!string.IsNullOrWhiteSpace(ProductionDate))
                parts.Add(SollavikText.ProductionLead + ProductionDate.Trim());
            string batch = ResolveBatch(tmpl);
            if (!string.IsNullOrWhiteSpace(batch))
                parts.Add(SollavikText.BatchLead + batch);
            string techDoc = TechDocValue(tmpl);
            if (!string.IsNullOrWhiteSpace(techDoc))
                parts.Add(SollavikText.TechDocLead + techDoc);
            // Missing parts are skipped rather than left as empty lines; GetFieldSegments later
            // splits this text per line for the bold values.
            return string.Join(SollavikText.FieldBreak, parts);
        }

        // Нормативный документ: из строки либо значение шаблона по умолчанию.
        string TechDocValue(TemplateSettings tmpl)
        {
            // The row value wins over the template default; both are trimmed.
            if (!string.IsNullOrWhiteSpace(TechDoc)) return TechDoc.Trim();
            return tmpl.DefaultTechDoc.Trim();
        }

        // Производитель, адрес и сведения о компании — по строкам.
        string ProducerText(TemplateSettings tmpl)
        {
            List<string> parts = [];
            // The template manufacturer is used only when the row's is blank.
            string man = string.IsNullOrWhiteSpace(Manufacturer) ? tmpl.DefaultManufacturer : Manufacturer.Trim();
            if (!string.IsNullOrWhiteSpace(man))
                parts.Add(man.Trim());
            // The row address falls back to the company address, and its comma parts are reordered
            // before being joined again.
            List<string> addrLines = AddressLines(string.IsNullOrWhiteSpace(Address) ? tmpl.CompanyAddress : Address.Trim());
            if (addrLines.Count > 0)
                parts.Add(string.Join(SollavikText.ListSeparator, addrLines));
            // Company info has no template fallback and appears only when the row has it.
            if (!string.IsNullOrWhiteSpace(CompanyInfo))
                parts.Add(CompanyInfo.Trim());
            // Each present part is its own line; an all-blank row gives an empty string.
            return string.Join(SollavikText.FieldBreak, parts);
        }

        // Части адреса через запятую: сначала части с указанием юрлица, затем остальные.
        static List<string> AddressLines(string? raw)
        {
            var lines = new List<string>();
            // Null or blank input gives an empty list.
            if (string.IsNullOrWhiteSpace(raw)) return lines;
            var locality = new List<string>();
            var entity = new List<string>();
            // Blank pieces such as those from ",," or a trailing comma are dropped.
            foreach (var seg in raw.Split(','))
            {
                var s = seg.Trim();
                if (s.Length == 0) continue;
                // Legal-entity pieces are moved first, keeping their relative order: with "A, B,
                // C" where only C matches, the result is C, A, B.
                if (Regex.IsMatch(s, SollavikText.LegalEntity, RegexOptions.IgnoreCase)) entity.Add(s);
                else locality.Add(s);
            }
            lines.AddRange(entity);
            lines.AddRange(locality);
            return lines;
        }

        // Адрес: из строки либо адрес компании из шаблона.
        string AddressText(TemplateSettings tmpl)
        {
            // Same fallback as in ProducerText, but the whole address is prefixed instead of
            // reordered.
            string src = string.IsNullOrWhiteSpace(Address) ? tmpl.CompanyAddress : Address.Trim();
            return PrefixedField(SollavikText.AddressKeyword, src);
        }

        // Валидация данных одной строки: предупреждения, не блокировки.
        public List<string> Validate(TemplateSettings tmpl)
        {
            // Warnings come in a fixed order, and an empty list means nothing to report.
            var w = new List<string>();
            if (string.IsNullOrWhiteSpace(Name)) w.Add(SollavikText.EmptyNameWarning);
            // Only non-blank text that ParseDate rejects is flagged; a blank date is allowed
            // because the session date covers it.
            if (!string.IsNullOrWhiteSpace(ProductionDate) && ParseDate(ProductionDate) == null)
                w.Add(SollavikText.BadDatePrefix + ProductionDate.Trim() + SollavikText.BadDateSuffix);
            // Consumption text that differs from the template default, ignoring case and spaces,
            // needs a storage value beside it.
            if (!string.IsNullOrWhiteSpace(Consumption)
                && !string.Equals(Consumption.Trim(), tmpl.DefaultConsumption.Trim(), StringComparison.OrdinalIgnoreCase)
                && string.IsNullOrWhiteSpace(Storage))
                w.Add(SollavikText.AbsentReleaseFormWarning);
            // Raised when the resolved expiry falls on the production day, including auto mode
            // with zero or fewer days.
            if (ResolveExpiry(tmpl).SameAsProduction)
                w.Add(SollavikText.SameShelfLifeWarning);
            // Uses the resolved batch, so an automatic batch built from a production date
            // satisfies the check even with an empty Batch cell.
            if (string.IsNullOrWhiteSpace(ResolveBatch(tmpl)))
                w.Add(SollavikText.MissingBatchWarning);
            return w;
        }
    }
}
