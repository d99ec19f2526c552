/*
 * Constant texts, .NET date formats and regular-expression patterns for reading and building the
 * lines of a label row: dates, composition with allergen marks, weights, units, field prefixes and
 * row warnings. Every member is a const string, so no pattern carries RegexOptions of its own, and
 * each is case-sensitive unless the caller passes options. Each pattern and its replacement share
 * a number, as in CompositionPattern6 and CompositionReplacement6.
 */
namespace Sollavik.Models
{
    /// <summary>Тексты, форматы и шаблоны разбора строк этикетки (LabelRow).</summary>
    public static class SollavikText
    {
        // ----- Даты: первый формат — канонический -----
        public const string CanonicalDate = "dd.MM.yyyy";
        public const string DateFormat2 = "d.M.yyyy";
        /// <summary>
        /// The yy formats take the century from the culture calendar's TwoDigitYearMax, so the same
        /// two digits can land in a different century under another setting.
        /// </summary>
        public const string DateFormat3 = "dd.MM.yy";
        public const string DateFormat4 = "d.M.yy";
        public const string DateFormat5 = "yyyy-MM-dd";
        /// <summary>
        /// In a .NET format string a / stands for the culture's date separator, so DateFormat6 and
        /// DateFormat7 read literal slashes only under a culture whose separator is /, such as the
        /// invariant culture.
        /// </summary>
        public const string DateFormat6 = "dd/MM/yyyy";
        public const string DateFormat7 = "d/M/yyyy";
        public const string DateFormat8 = "dd-MM-yyyy";
        /// <summary>Суффикс года после даты: «г.» (два знака) и «г» (один знак).</summary>
        public const string TSuffixUpper = "г.";
        public const string TSuffixLower = "г";

        // ----- Состав: шаблоны замен (текст уже в нижнем регистре) -----
        public const string LatinBeta = "ß";
        /// <summary>
        /// Matches one run of any mix of whitespace, U+00A0 no-break space, U+2007 figure space and
        /// U+202F narrow no-break space, so a space followed by a no-break space counts as a single
        /// match.
        /// </summary>
        public const string SpaceVariants = @"[\s\u00A0\u2007\u202F]+";
        public const string NbspEntity = " ";
        /// <summary>Варианты записи маркера аллергена: [al], {al}.</summary>
        public const string InnerVariants = @"[\[\{]al[\]\}]";
        public const string DefaultAllergenMark = "al";
        /// <summary>
        /// Matches one of U+2024 one dot leader, U+2027 hyphenation point or U+00B7 middle dot.
        /// </summary>
        public const string DotVariants = @"[\u2024\u2027\u00B7]";
        /// <summary>
        /// Matches a semicolon or comma with any surrounding whitespace; in «мука ;соль» the text «
        /// ;» is one match.
        /// </summary>
        public const string ParenVariants = @"\s*[;,]\s*";
        public const string ListSeparator = ", ";
        /// <summary>Без пробела перед знаками препинания.</summary>
        public const string CompositionPattern6 = @"\s+([,.:])";
        /// <summary>
        /// $1 puts back the captured mark, so «соль , перец» becomes «соль, перец».
        /// </summary>
        public const string CompositionReplacement6 = "$1";
        /// <summary>Без пробелов внутри скобок.</summary>
        public const string CompositionPattern7 = @"\(\s+|\s+\)";
        public const string CompositionReplacement7 = "";
        /// <summary>
        /// Matches letters of any script and hyphens, so «арахис-пекан» is one match, while a digit
        /// or space ends a word.
        /// </summary>
        public const string AllergenWordPattern = @"[\p{L}\-]+";
        public const string Terminator = ".";
        public const string PrefixSeparator = ": ";

        // ----- Вес -----
        public const string LeadingNumber = @"^\d+(?:[.,]\d+)?";
        /// <summary>
        /// The lookahead rejects a letter right after the unit, so «кг» matches in «500кг.» and «5
        /// кг» but not in «кгс».
        /// </summary>
        public const string KgBoundary = @"(?:кг|kg)(?!\p{L})";
        public const string MlBoundary = @"(?:мл|ml)(?!\p{L})";
        public const string DecimalNumber = @"\d+(?:[.,]\d+)?";
        public const string QuantityGr = " г";
        /// <summary>
        /// This is a custom .NET format with up to three decimals and trailing zeros dropped, so
        /// 2.0 prints «2» and 1.5000 prints «1.5». The point prints as the culture's decimal
        /// separator.
        /// </summary>
        public const string QuantityCompact = "0.###";

        // ----- Единицы измерения (нижний регистр, пробелы нормализованы) -----
        public const string Unit1 = "шт";
        public const string Unit1Alt1 = "штук";
        public const string Unit1Alt2 = "штука";
        public const string Unit1Alt3 = "штуки";
        public const string Unit1Alt4 = "pcs";
        public const string Unit1Alt5 = "pc";
        public const string Unit1Alt6 = "ед";
        public const string Unit1Alt7 = "единица";
        public const string Unit1Alt8 = "единиц";
        public const string Unit1Alt9 = "бр";
        public const string Unit2 = "компл";
        public const string Unit2Alt1 = "комплект";
        public const string Unit2Alt2 = "комплекта";
        public const string Unit2Alt3 = "к-т";
        public const string Unit2Alt4 = "set";
        public const string Unit3 = "г";
        public const string Unit3Alt1 = "гр";
        public const string Unit3Alt2 = "грамм";
        public const string Unit3Alt3 = "грамма";
        public const string Unit4 = "л";
        public const string Unit4Alt1 = "литр";
        public const string Unit4Alt2 = "литра";
        public const string Unit4Alt3 = "литров";
        public const string Unit4Alt4 = "lt";
        public const string Unit5 = "кг";
        public const string Unit5Alt1 = "kg";
        public const string Unit5Alt2 = "килограмм";
        public const string Unit5Alt3 = "килограмма";
        public const string Unit6 = "м";
        public const string Unit6Alt1 = "метр";
        public const string Unit6Alt2 = "метра";
        public const string Unit6Alt3 = "метров";
        public const string Unit7 = "мл";
        public const string Unit7Alt1 = "ml";
        public const string Unit7Alt2 = "миллилитр";
        public const string Unit7Alt3 = "миллилитров";
        public const string Unit8 = "уп";
        public const string Unit8Alt1 = "упак";
        public const string Unit8Alt2 = "упаковка";
        public const string Unit8Alt3 = "упаковки";
        public const string Unit8Alt4 = "pack";
        public const string Unit9 = "пара";
        public const string Unit9Alt1 = "пар";
        public const string Unit9Alt2 = "pair";
        public const string Unit10 = "кор";
        public const string Unit10Alt1 = "короб";
        public const string Unit10Alt2 = "коробка";
        public const string Unit10Alt3 = "box";
        public const string Unit11 = "см";
        public const string Unit11Alt1 = "сантиметр";
        public const string Unit11Alt2 = "cm";

        // ----- Ключевые слова (префиксы полей и названия в списке полей) -----
        public const string CompositionKeyword = "Состав";
        public const string StorageKeyword = "Условия хранения";
        public const string ConsumptionKeyword = "Условия потребления";
        public const string BatchKeyword = "Партия";
        public const string TechDocKeyword = "Изготовлено по";
        public const string ManufacturerKeyword = "Изготовитель";
        public const string AddressKeyword = "Адрес";

        // ----- Вводные части и разделители -----
        public const string CompositionLead = "Состав: ";
        public const string WeightLead = "Вес: ";
        public const string PriceLead = "Цена: ";
        public const string PriceGap = "   ";
        public const string ProductionLead = "Дата изготовления: ";
        public const string ExpiryGap = ", годен до ";
        public const string ExpiryLead = "Годен до: ";
        public const string BatchLead = "Партия: ";
        public const string TechDocLead = "Изготовлено по: ";
        /// <summary>
        /// A bare \n. CardRenderer's Tokens turns \r\n into \n, and its Layout starts a new line at
        /// each \n piece.
        /// </summary>
        public const string FieldBreak = "\n";
        /// <summary>
        /// \b keeps short forms from matching inside longer ones: in «оао ромашка» only «оао»
        /// matches, not its tail «ао». Without IgnoreCase the upper-case «ООО» does not match.
        /// </summary>
        public const string LegalEntity = @"\b(?:ооо|оао|зао|пао|ао|ип|llc|ltd)\b";
        public const string Empty = "";

        // ----- Предупреждения проверки строки -----
        public const string EmptyNameWarning = "Не указано наименование.";
        /// <summary>
        /// BadDatePrefix opens the quotes and BadDateSuffix closes them, so the rejected text sits
        /// between « and ».
        /// </summary>
        public const string BadDatePrefix = "Дата изготовления «";
        public const string BadDateSuffix = "» не распознана.";
        public const string AbsentReleaseFormWarning = "Указаны условия потребления, но нет условий хранения.";
        public const string SameShelfLifeWarning = "Срок годности совпадает с датой изготовления.";
        public const string MissingBatchWarning = "Не указан номер партии.";
    }
}
