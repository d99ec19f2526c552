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

        // ----- [E] Szablony z chmury -----
        /// <summary>Przedrostek nazw szablonów z chmury (CloudTemplates.IsCloud).</summary>
        public static string CloudPrefix => "☁ ";

        // ----- [G] Okno «Kolumny» -----
        public static string ColumnAuto() => "(automatycznie)";
        public static string ColumnUnused() => "(nie używaj)";

        // ----- [G] Edytor pola kodu kreskowego (FieldBuilder; okno główne jest po węgiersku) -----
        public static string Barcode_Value_Hint => "A kód értéke a mező oszlopából jön; ha az üres, az állandó szövegből.";
        public static string Weight_Layout => "Felépítés: ";
        public static string Weight_Prefix => "Előtag:";
        public static string Weight_ItemCodeKey => "Cikkszám oszlopa:";
    }
}
