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

        // ----- [C] Okna „O programie”, „Aktywacja licencji” (AboutDialog, ActivationDialog) -----
        public static string VersionLabel() => "Wersja ";
        public static string VersionFormat() => "{0}.{1}.{2}";
        public static string NotAvailable() => "brak";
        /// <summary>Logo programu (zasób aplikacji); bez niego okno pokazuje puste miejsce.</summary>
        public static string LogoUri() => "pack://application:,,,/Sollavik;component/Assets/logo.png";
        public static string LicenseActivePrefix() => "Licencja aktywna: ";
        public static string LicenseInvalidPrefix() => "Licencja nieważna: ";
        public static string ClientNameSeparator() => " — ";
        /// <summary>Plan licencji bez końca, tak jak podaje go serwer licencji.</summary>
        public static string PerpetualPlan() => "perpetual";
        public static string PerpetualText() => "Licencja bezterminowa";
        public static string PlanPrefix() => "Plan: ";
        public static string ValidUntilFormat() => "Ważna do {0:dd.MM.yyyy}";
        public static string DetailSeparator() => " · ";
        public static string LineSeparator() => System.Environment.NewLine;
        public static string DetailSuffix() => "";
        public static string TrialStateText() => "Okres próbny";
        public static string TrialDetailFormat() => "Pozostało dni: {0}, etykiet do wydruku: {1}.";
        public static string TrialDetailSuffix() => " Po okresie próbnym drukowanie wymaga licencji.";
        public static string ActiveStateText() => "Licencja aktywna";
        public static string ActiveDetailFormat() => "Wydrukowano etykiet: {0}.";
        public static string InactiveDetailText() => "Drukowanie wymaga licencji. Aktywuj licencję, aby dalej drukować etykiety.";
        public static string HardwareIdCopied() => "Identyfikator sprzętu skopiowano do schowka.";
        /// <summary>Wpis dziennika; {0} — opis błędu.</summary>
        public static string OpenLinkFailed() => "Nie udało się otworzyć odnośnika: {0}";
        public static string CodeHint() => "Wpisz 12-cyfrowy numer licencji (spacje i myślniki są dozwolone).";
        public static string CodeAccepted() => "Numer licencji jest poprawny.";
        public static string SuccessPrefix() => "Gotowe. ";
        public static string FailurePrefix() => "Błąd: ";
        public static string ActivatedMessage() => "Licencja została aktywowana.";
        public static string FingerprintCopied() => "Odcisk komputera skopiowano do schowka.";
        public static string CopyFailed() => "Nie udało się skopiować odcisku komputera.";
        public static string NoLicenseFile() => "Brak pliku licencji: najpierw aktywuj licencję online.";
        /// <summary>{0} — numer licencji, {1} — ostatni dzień ważności.</summary>
        public static string LicenseStatusFormat() => "Licencja {0} ważna do {1:dd.MM.yyyy}.";
        public static string HardwareIdCopiedMessage() => "Identyfikator sprzętu skopiowano do schowka.";
        public static string HardwareIdCopyFailed() => "Nie udało się skopiować identyfikatora sprzętu.";
        public static string EnterActivationCode() => "Wpisz kod aktywacyjny.";
        public static string LocalActivationSucceeded() => "Licencja została aktywowana.";
        public static string LocalActivationFailed() => "Kod aktywacyjny jest nieprawidłowy albo nie pasuje do tego komputera.";
        public static string EnterResetCode() => "Wpisz kod resetu.";
        public static string PleaseWait() => "Proszę czekać...";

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

        // ----- [G] Okno «Kolumny» -----
        public static string ColumnAuto() => "(automatycznie)";
        public static string ColumnUnused() => "(nie używaj)";

        // ----- [G] Edytor pola kodu kreskowego (FieldBuilder; karty pól okna głównego są po bułgarsku) -----
        public static string Barcode_Value_Hint => "Кодът се взема от колоната на полето; ако е празна — от постоянния текст.";
        public static string Weight_Layout => "Структура: ";
        public static string Weight_Prefix => "Префикс:";
        public static string Weight_ItemCodeKey => "Колона с кода на стоката:";
    }
}
