namespace Sollavik
{
    /// <summary>Teksty programu.</summary>
    public static partial class Strings
    {
        // ----- Szablony kodu wagowego (WeightBarcodeTemplate) -----
        public static string DefaultTemplateName() => "Kod wagowy";
        public static string DefaultSymbology() => "EAN_13";
        public static string SevenDigitSymbology() => "EAN_8";
        public static string FallbackSymbology() => "CODE_128";
        /// <summary>Klucz pola wiersza z kodem towaru.</summary>
        public static string DefaultItemCodeKey() => "code";
        /// <summary>Klucz sekcji Custom, przekazywany do customLookup.</summary>
        public static string LookupSectionKey() => "lookup";
        public static string NoValue() => "";
        public static string NoCheckDigitSuffix() => " (bez cyfry kontrolnej)";
        public static string DefaultPresetName() => "Waga: prefiks 2, kod 5, waga 5";
        public static string DefaultPresetPrefix() => "21";
        public static string PricePresetName() => "Cena: prefiks 2, kod 5, cena 5";
        public static string PricePresetPrefix() => "24";
        public static string ElicomPresetName() => "Elicom: prefiks 3, kod 4, waga 5";
        public static string ElicomPresetPrefix() => "220";
        public static string ElicomAlternatePrefix() => "221";

        // ----- [D] Етикет, печат и PDF -----
        public static string Label_TrialWatermark => "ПРОБНА ВЕРСИЯ";
        public static string Output_NoLabels => "Няма етикети за отпечатване.";
        public static string Output_SheetHoldsNone => "Етикетът не се побира на листа: проверете размера на листа, полетата и отстъпите.";
        public static string Print_PaperSmaller => "Хартията в принтера ({2:0.#} × {3:0.#} мм) е по-малка от страницата ({0:0.#} × {1:0.#} мм): част от етикета може да не се отпечата.";
        public static string Printer_NotFound => "принтерът не е намерен";
        public static string Printer_Paused => "на пауза";
        public static string Printer_Error => "в грешка";
        public static string Printer_PaperJam => "заседнала хартия";
        public static string Printer_PaperOut => "няма хартия";
        public static string Printer_Offline => "не е на линия";
        public static string Printer_DoorOpen => "отворен капак";
    }
}
