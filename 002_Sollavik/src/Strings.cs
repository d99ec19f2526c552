/*
 * Holds the program's fixed interface texts, format strings and identifiers as static members of a
 * partial class, grouped by the window or feature that shows them. Each member returns a literal,
 * except Culture and LineSeparator, which read the running environment. Many entries are fragments
 * built to be concatenated in a set order, such as a quote-opening prefix, a name and a
 * quote-closing suffix. Others are composite formats whose numbered placeholders the caller fills.
 */
namespace Sollavik
{
    /// <summary>Teksty programu.</summary>
    public static partial class Strings
    {
        // ----- Szablony kodu wagowego (WeightBarcodeTemplate) -----
        public static string DefaultTemplateName() => "Kod wagowy";
        /// <summary>
        /// EAN_13 and EAN_8 are the fixed-length 13- and 8-digit retail symbologies. CODE_128
        /// encodes arbitrary text, so it can carry a value that fits neither EAN length.
        /// </summary>
        public static string DefaultSymbology() => "EAN_13";
        public static string SevenDigitSymbology() => "EAN_8";
        public static string FallbackSymbology() => "CODE_128";
        /// <summary>Klucz pola wiersza z kodem towaru.</summary>
        public static string DefaultItemCodeKey() => "code";
        /// <summary>Klucz sekcji Custom, przekazywany do customLookup.</summary>
        public static string LookupSectionKey() => "lookup";
        /// <summary>
        /// Returns an empty string rather than null, so the result can be concatenated or measured
        /// without a null check.
        /// </summary>
        public static string NoValue() => "";
        /// <summary>
        /// Starts with a space so it reads correctly when placed straight after a name.
        /// </summary>
        public static string NoCheckDigitSuffix() => " (bez cyfry kontrolnej)";
        /// <summary>
        /// Each preset name spells out its digit layout. Prefix 2, code 5 and weight 5 add up to 12
        /// digits, and an EAN-13 check digit brings that to 13. The three-digit Elicom layout, 3 +
        /// 4 + 5, also totals 12.
        /// </summary>
        public static string DefaultPresetName() => "Waga: prefiks 2, kod 5, waga 5";
        /// <summary>
        /// Kept as text so it can be matched against the leading digits of a code character by
        /// character. Its length of 2 agrees with the prefix size written in DefaultPresetName.
        /// </summary>
        public static string DefaultPresetPrefix() => "21";
        public static string PricePresetName() => "Cena: prefiks 2, kod 5, cena 5";
        /// <summary>
        /// The weight and price presets share the 2-5-5 layout, so here their prefixes, 21 and 24,
        /// are the only thing that tells them apart.
        /// </summary>
        public static string PricePresetPrefix() => "24";
        public static string ElicomPresetName() => "Elicom: prefiks 3, kod 4, waga 5";
        /// <summary>
        /// Three digits, matching the three-digit prefix in ElicomPresetName. The alternate prefix
        /// differs from it only in the last digit.
        /// </summary>
        public static string ElicomPresetPrefix() => "220";
        public static string ElicomAlternatePrefix() => "221";

        // ----- Szablony z chmury -----
        /// <summary>Przedrostek nazw szablonów z chmury (CloudTemplates.IsCloud).</summary>
        public static string CloudPrefix => "☁ ";

        // ----- Okna „O programie”, „Aktywacja licencji” (AboutDialog, ActivationDialog) -----
        public static string VersionLabel() => "Wersja ";
        /// <summary>
        /// Three composite-format slots joined by dots: arguments 2, 4 and 1 give 2.4.1. Any
        /// further argument is ignored by string.Format, so a fourth version part would not appear.
        /// </summary>
        public static string VersionFormat() => "{0}.{1}.{2}";
        /// <summary>
        /// A visible word rather than an empty string, so an unknown value still leaves readable
        /// text in the dialog.
        /// </summary>
        public static string NotAvailable() => "brak";
        /// <summary>Logo programu (zasób aplikacji); bez niego okno pokazuje puste miejsce.</summary>
        public static string LogoUri() => "pack://application:,,,/Sollavik;component/Assets/logo.png";
        /// <summary>
        /// Both status prefixes end in a colon and space, and ClientNameSeparator is an em dash
        /// padded with spaces. This lets status, detail and client name be joined by plain
        /// concatenation.
        /// </summary>
        public static string LicenseActivePrefix() => "Licencja aktywna: ";
        public static string LicenseInvalidPrefix() => "Licencja nieważna: ";
        public static string ClientNameSeparator() => " — ";
        /// <summary>Plan licencji bez końca, tak jak podaje go serwer licencji.</summary>
        public static string PerpetualPlan() => "perpetual";
        /// <summary>
        /// The user-facing counterpart of PerpetualPlan. That one stays in the server's lower-case
        /// wording, while this one is what gets displayed.
        /// </summary>
        public static string PerpetualText() => "Licencja bezterminowa";
        public static string PlanPrefix() => "Plan: ";
        /// <summary>
        /// In a custom date format the dots are literal characters, so the result reads
        /// day.month.year with two-digit day and month whatever the current culture's date
        /// separator is.
        /// </summary>
        public static string ValidUntilFormat() => "Ważna do {0:dd.MM.yyyy}";
        /// <summary>
        /// DetailSeparator joins details on one line, while LineSeparator uses the platform
        /// newline, which is CR LF on Windows. DetailSuffix is empty, so nothing trails the last
        /// detail.
        /// </summary>
        public static string DetailSeparator() => " · ";
        public static string LineSeparator() => System.Environment.NewLine;
        public static string DetailSuffix() => "";
        public static string TrialStateText() => "Okres próbny";
        /// <summary>
        /// {0} takes the remaining days and {1} the remaining labels. TrialDetailSuffix begins with
        /// a space so it can follow this sentence's closing full stop.
        /// </summary>
        public static string TrialDetailFormat() => "Pozostało dni: {0}, etykiet do wydruku: {1}.";
        public static string TrialDetailSuffix() => " Po okresie próbnym drukowanie wymaga licencji.";
        public static string ActiveStateText() => "Licencja aktywna";
        /// <summary>
        /// {0} takes the number of labels printed so far.
        /// </summary>
        public static string ActiveDetailFormat() => "Wydrukowano etykiet: {0}.";
        public static string InactiveDetailText() => "Drukowanie wymaga licencji. Aktywuj licencję, aby dalej drukować etykiety.";
        public static string HardwareIdCopied() => "Identyfikator sprzętu skopiowano do schowka.";
        /// <summary>Wpis dziennika; {0} — opis błędu.</summary>
        public static string OpenLinkFailed() => "Nie udało się otworzyć odnośnika: {0}";
        /// <summary>
        /// The hint counts digits only: a number typed in groups separated by spaces or hyphens
        /// must still add up to twelve digits.
        /// </summary>
        public static string CodeHint() => "Wpisz 12-cyfrowy numer licencji (spacje i myślniki są dozwolone).";
        public static string CodeAccepted() => "Numer licencji jest poprawny.";
        /// <summary>
        /// Both prefixes end in a space so a message can follow directly, for example Błąd:
        /// followed by the error text.
        /// </summary>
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

        // ----- Етикет, печат и PDF -----
        public static string Label_TrialWatermark => "ПРОБНА ВЕРСИЯ";
        /// <summary>
        /// The label, print and PDF texts are properties rather than methods, so callers read them
        /// without parentheses.
        /// </summary>
        public static string Output_NoLabels => "Няма етикети за отпечатване.";
        public static string Output_SheetHoldsNone => "Етикетът не се побира на листа: проверете размера на листа, полетата и отстъпите.";
        /// <summary>
        /// The placeholders run out of order: {2} and {3} hold the paper size, shown first, and {0}
        /// and {1} the page size. The 0.# pattern keeps at most one decimal, so 209.97 shows as 210
        /// and 101.6 as 101.6.
        /// </summary>
        public static string Print_PaperSmaller => "Хартията в принтера ({2:0.#} × {3:0.#} мм) е по-малка от страницата ({0:0.#} × {1:0.#} мм): част от етикета може да не се отпечата.";
        /// <summary>
        /// The printer state words are lower-case fragments without a full stop, suited to a slot
        /// after a colon such as {1} in Print_PrinterProblem.
        /// </summary>
        public static string Printer_NotFound => "принтерът не е намерен";
        public static string Printer_Paused => "на пауза";
        public static string Printer_Error => "в грешка";
        public static string Printer_PaperJam => "заседнала хартия";
        public static string Printer_PaperOut => "няма хартия";
        public static string Printer_Offline => "не е на линия";
        public static string Printer_DoorOpen => "отворен капак";

        // ----- Okno «Kolumny» -----
        public static string ColumnAuto() => "(automatycznie)";
        /// <summary>
        /// The parentheses set these two choices apart from real column names listed alongside
        /// them.
        /// </summary>
        public static string ColumnUnused() => "(nie używaj)";

        // ----- Edytor pola kodu kreskowego (FieldBuilder; karty pól okna głównego są po bułgarsku) -----
        public static string Barcode_Value_Hint => "Кодът се взема от колоната на полето; ако е празна — от постоянния текст.";
        /// <summary>
        /// Weight_Layout ends in a space because a layout description follows it on the same line.
        /// The two labels below end in a colon instead.
        /// </summary>
        public static string Weight_Layout => "Структура: ";
        public static string Weight_Prefix => "Префикс:";
        public static string Weight_ItemCodeKey => "Колона с кода на стоката:";

        // ----- Okno główne: lista do druku, zestawy, szablony (MainWindow) -----
        public static string AddedToListFmt => "Добавени {0} ({1}); в списъка за печат: {2} етикета, {3} реда.";
        public static string AllLabels => "всички редове";
        public static string BatchCleared => "Списъкът за печат е изчистен.";
        public static string BatchEmpty => "Списъкът за печат е празен.";
        /// <summary>
        /// Same words as BatchEmpty without the closing full stop, for use where the text is not a
        /// full sentence.
        /// </summary>
        public static string BatchEmptyCount => "Списъкът за печат е празен";
        public static string BatchPopupEmpty => "Списъкът за печат е празен.";
        public static string BatchPopupHeaderFormat => "Списък за печат: {0} етикета, {1} реда";
        /// <summary>
        /// A single cross glyph used as button content. Its meaning for screen readers and hover
        /// comes from the separate tooltip text.
        /// </summary>
        public static string BatchPopupRemoveContent => "✕";
        public static string BatchPopupRemoveTooltip => "Премахване от списъка";
        /// <summary>
        /// {2} sits directly after реда with no space, so whatever fills it must bring its own
        /// leading separator, as ParseCopiesPrefix and ToSheetsPrefix do. With 12, 4 and an empty
        /// string the text ends right after реда. GenerateConfirmFormat uses the same slot.
        /// </summary>
        public static string BatchSummaryFormat => "{0} етикета от {1} реда{2}";
        public static string CheckPresetUpdates => "Провери за нови шаблони";
        public static string CheckingTemplateUpdates => "Проверка за нови шаблони...";
        public static string ClearBatchAfterPrintAsk => "Да се изчисти ли списъкът за печат?";
        public static string ClearBatchButton => "Изчисти";
        public static string ClearBatchConfirm => "Да се изчисти ли списъкът за печат ({0} етикета)?";
        public static string ClearBatchTitle => "Списък за печат";
        public static string CountPrefix => "× ";
        public static string DefaultSettings => "Етикет";
        public static string EditSetAsTemplate => "Шаблон...";
        public static string ErrorPrefix => "Грешка: ";
        public static string ExprClear => "✕";
        public static string ExprClearEmptyTip => "Изчистване на израза (при празно поле: показва или скрива списъка)";
        public static string ExprLabel => "Израз";
        public static string ExprTip => "Изразът изчислява текста на полето от колоните и другите полета.";
        public static string GenerateConfirmFormat => "Да се отпечатат ли {0} етикета от {1} реда{2}?";
        public static string GenerateConfirmTitle => "Печат на списъка";
        /// <summary>
        /// The default extension keeps its leading dot. The filter follows the file-dialog pattern
        /// of display text, a bar and a pattern, so a second choice would need another
        /// bar-separated pair.
        /// </summary>
        public static string GenerateDefaultExt => ".pdf";
        public static string GenerateDefaultFile => "Етикети.pdf";
        public static string GenerateFilter => "PDF файлове (*.pdf)|*.pdf";
        public static string GeneratedLabelsFormat => "{0} етикета от списъка ({1} реда)";
        public static string ImportDefaultName => "import_";
        public static string InvalidCodesTitle => "Редове без код";
        public static string LabelsCount => " реда";
        public static string LoadFromFile => "Зареждане на шаблон от файл...";
        /// <summary>
        /// Two filter pairs. By default a file dialog selects the first pair, template files, with
        /// all files as the alternative.
        /// </summary>
        public static string LoadTemplateFilter => "Шаблони (*.etpk)|*.etpk|Всички файлове (*.*)|*.*";
        public static string LoadTemplateReplace => "Да се замени ли текущият шаблон с шаблон от файл?";
        public static string LoadTemplateTitle => "Шаблон";
        public static string LogExportingPdf => "PDF: {0} реда -> {1}";
        public static string NothingNewAdded => "Нищо ново не е добавено: редовете вече са в списъка.";
        public static string OpenSetConfirm => "В списъка за печат вече има {0} етикета.";
        public static string OpenSetHint => " Списъкът е готов за печат.";
        /// <summary>
        /// OpenSetLoad ends with the opening quote „ and OpenSetQ starts with the closing quote “,
        /// so a set name goes between them to form the question.
        /// </summary>
        public static string OpenSetLoad => "Да се зареди ли „";
        public static string OpenSetLoaded => "Зареден списък „{0}“: {1} етикета, {2} реда";
        public static string OpenSetNoTemplateNote => "; {0} реда не са намерени в таблицата";
        public static string OpenSetQ => "“?";
        public static string OpenSetYesNoHint => "Да: замяна на списъка. Не: добавяне към него. Отказ: без промяна.";
        /// <summary>
        /// The ParseCopies and ToSheets suffixes choose лист for one and листа for more. Each
        /// starts with a space because the caller places the number right before it.
        /// </summary>
        public static string ParseCopiesManySuffix => " листа";
        public static string ParseCopiesNone => "";
        public static string ParseCopiesOneSuffix => " лист";
        public static string ParseCopiesPrefix => " · ";
        public static string PickLabelRowFirst => "Първо маркирайте ред.";
        public static string PresetUpdateFailed => "Проверката за нови шаблони не успя: ";
        public static string PresetUpdatesSkippedOffline => "Проверката за нови шаблони е пропусната: няма лиценз за облака.";
        public static string PresetsUpToDate => "Шаблоните от облака са актуални.";
        public static string PresetsUpdatedFormat => "Обновени шаблони от облака: {0}.";
        public static string SaveAsTemplate => "Запис на шаблона във файл...";
        public static string SavePdfDialogTitle => "Запис в PDF";
        public static string SaveTemplatePrompt => "Име на шаблона:";
        public static string SaveTemplateTitle => "Износ на шаблон";
        /// <summary>
        /// SavedCloudUpdateHintA opens the quote around a template name and B closes it. A starts
        /// with a space so the hint can follow an earlier sentence.
        /// </summary>
        public static string SavedCloudUpdateHintA => " Шаблонът „";
        public static string SavedCloudUpdateHintB => "“ има нова версия в облака; нулирането я зарежда.";
        public static string SavedLabelsPdf => "PDF е записан: ";
        public static string SetBadName => "Невалидно име.";
        public static string SetBatchEmpty => "Списъкът за печат е празен: няма какво да се запише.";
        /// <summary>
        /// SetDeleteConfirm and SetQuotePrefix open the quote, and SetDeletedSuffix, SetNotExist,
        /// SetQuestionMark and SetReplaceB close it. A set name therefore goes between any opener
        /// and closer.
        /// </summary>
        public static string SetDeleteConfirm => "Да се изтрие ли списъкът „";
        public static string SetDeletedSuffix => "“ е изтрит.";
        public static string SetEmpty => "(няма записани списъци)";
        public static string SetNotExist => "“ не съществува или е празен.";
        public static string SetQuestionMark => "“?";
        public static string SetQuotePrefix => "„";
        public static string SetReplaceB => "“ вече съществува. Да се замени ли?";
        /// <summary>
        /// These error texts end in a newline, so the detail added after them begins on its own
        /// line.
        /// </summary>
        public static string SetSaveError => "Списъкът не може да бъде записан:\n";
        /// <summary>
        /// {0} takes the label count and {1} the row count, the same order as SetSaved's {1} and
        /// {2}.
        /// </summary>
        public static string SetSavePrompt => "Име на списъка ({0} етикета, {1} реда):";
        public static string SetSaveTitle => "Записани списъци";
        public static string SetSaved => "Записан списък „{0}“: {1} етикета, {2} реда.";
        public static string TemplateFileDefaultExt => ".etpk";
        public static string TemplateFileFilter => "Шаблони (*.etpk)|*.etpk";
        public static string TemplateLoadError => "Шаблонът не може да бъде зареден:\n";
        /// <summary>
        /// {0} takes the template name and {1} its version.
        /// </summary>
        public static string TemplateLoadedFmt => "Зареден шаблон „{0}“ (версия {1}).";
        public static string TemplateSaveError => "Шаблонът не може да бъде записан:\n";
        public static string TemplateSaved => "Шаблонът е записан: ";
        public static string ToSheetsManySuffix => " листа";
        public static string ToSheetsOneSuffix => " лист";
        public static string ToSheetsPrefix => " на {0}";
        public static string TplNameImportedSuffix => " (внесен)";

        // ----- Okno główne: pola, druk i PDF (MainWindow.EditorAndPrint) -----
        /// <summary>Kultura liczb w polach edycji (wartości są zapisywane w Number_Format).</summary>
        public static System.Globalization.CultureInfo Culture => System.Globalization.CultureInfo.CurrentCulture;
        /// <summary>
        /// Written in the same upper-case underscore style as the symbology names earlier in the
        /// file.
        /// </summary>
        public static string Barcode_Format_QrCode => "QR_CODE";
        /// <summary>
        /// Both id prefixes end in an underscore so a suffix can be appended. Images get a prefix
        /// separate from other new fields.
        /// </summary>
        public static string Common_Id_Image => "img_";
        public static string Common_Id_New => "field_";
        public static string Common_Replace_Image => "Смяна на картинката";
        public static string Dialog_AppTitle => "Етикатор";
        /// <summary>
        /// Edit_Locked ends in colon-space and Edit_Locked_Detail starts with a full stop, so a
        /// reason such as Edit_Locked_Default goes between them and the three read as one sentence.
        /// </summary>
        public static string Edit_Locked => "Шаблоните са заключени: ";
        public static string Edit_Locked_Default => "лицензът не позволява промени";
        public static string Edit_Locked_Detail => ". Печатът остава възможен.";
        public static string Export_Expired => "Тази версия е изтекла и вече не записва PDF. Инсталирайте новата версия.";
        public static string Export_Failed => "Грешка при запис в PDF:\n";
        public static string Export_NoEntries => "Няма редове за запис в PDF.";
        public static string Export_Prompt => "Записът в PDF изисква валиден лиценз или пробен период.";
        public static string Field_BarcodeTemplate => "Кантарен код:";
        public static string Field_BarcodeTemplate_Custom => " (собствен)";
        public static string Field_BarcodeTemplate_None => "Няма";
        public static string Field_Bold => "Получер";
        public static string Field_Color => "Цвят:";
        public static string Field_Color_Tooltip => "Цвят на текста";
        public static string Field_FontSize => "Размер:";
        public static string Field_Height => "В";
        /// <summary>
        /// The leading comma and space let the unit be appended to a field caption.
        /// </summary>
        public static string Field_Mm => ", мм";
        public static string Field_Name_Barcode => "Баркод";
        public static string Field_Name_Image => "Картинка";
        public static string Field_Name_Line => "Линия";
        public static string Field_Name_Qr => "QR код";
        public static string Field_Name_Static => "Бележка";
        public static string Field_Name_Text => "Текст";
        public static string Field_ShowText => "Текст под кода";
        public static string Field_Static_Tooltip => "Постоянен текст вместо колона";
        public static string Field_Type => "Вид:";
        public static string Field_Width => "Ш";
        public static string Field_WordWrap => "Пренасяне";
        public static string Field_X => "X";
        public static string Field_Y => "Y";
        public static string Info_FieldAdded => "Добавено поле „{0}“.";
        public static string Info_FieldRemoved => "Премахнато поле „{0}“.";
        public static string Info_PictogramAdded => "Добавена пиктограма „{0}“.";
        public static string Info_Print_Title => "Принтер";
        public static string Info_Printed => "Отпечатано: ";
        public static string Info_SentToPrinter => " -> ";
        public static string License_NotValid => "Лицензът не е валиден.";
        public static string License_PromptServer => "Проверете лиценза (За програмата, Активиране).";
        public static string Log_App_Export => "PDF: {0} реда -> {1}";
        public static string Log_App_ExportDone => "PDF е готов";
        public static string Log_App_ExportFailed => "Грешка при запис в PDF: {0}";
        public static string Menu_Add_Barcode => "Баркод";
        public static string Menu_Add_Image => "Картинка";
        public static string Menu_Add_Line => "Линия";
        public static string Menu_Add_QR => "QR код";
        public static string Menu_Add_Static => "Постоянен текст";
        public static string Menu_Add_Text => "Текстово поле";
        public static string Menu_Add_Text_Field => "name";
        /// <summary>
        /// The 0.## pattern shows at most two decimals and drops trailing zeros: 12.5 stays 12.5,
        /// 3.456 becomes 3.46 and 7.0 becomes 7. The decimal mark comes from Culture.
        /// </summary>
        public static string Number_Format => "0.##";
        public static string Open_Folder_Failed => "Папката не може да бъде отворена: {0}";
        public static string Picker_Color_Default => "По подразбиране";
        /// <summary>
        /// A lower-case English marker, kept separate from the display text Picker_Color_None_Ok
        /// that the user sees for the same choice.
        /// </summary>
        public static string Picker_Color_None => "none";
        public static string Picker_Color_None_Ok => "Стандартен";
        /// <summary>
        /// One filter pair whose pattern lists five extensions joined by semicolons, so every
        /// listed image type shows under a single choice.
        /// </summary>
        public static string Picker_Image_Filter => "Картинки (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
        public static string Picker_Image_Title => "Избор на картинка";
        public static string Picker_Pdf_Extension => ".pdf";
        public static string Picker_Pdf_Filter => "PDF файлове (*.pdf)|*.pdf";
        public static string Preview_Error => "Картинката не може да бъде добавена:\n";
        /// <summary>
        /// {0} takes the total labels and {1} the rows that carry a count.
        /// </summary>
        public static string Print_Confirm => "Да се отпечатат ли {0} етикета ({1} реда с бройки)?";
        public static string Print_Failed => "Грешка при печат: ";
        public static string Print_Failed_Title => "Грешка при печат";
        /// <summary>
        /// {0} takes the printer name and {1} the state text. The blank line made by the two
        /// newlines separates the report from the question.
        /// </summary>
        public static string Print_PrinterProblem => "Принтерът „{0}“ съобщава: {1}\n\nДа се печата ли все пак?";
        public static string Print_PrinterProblem_Decline => "Печатът е отказан: {0}";
        public static string Print_Title => "Печат";
        public static string Queue_Empty => "Маркирайте редове за печат.";
        public static string Queue_Empty_Data => "Няма редове с бройки за печат.";
        public static string Queue_Empty_Label => "Няма етикети за печат.";
        public static string Queue_SelectPrinter => "Изберете принтер.";
        /// <summary>
        /// Executable name without a path, which Windows resolves through its search path when the
        /// program is started.
        /// </summary>
        public static string Shell_Explorer => "explorer.exe";
        /// <summary>
        /// Status_Batch and Status_CurrentRecord both take labels in {0} and rows in {1}.
        /// Status_OneLabel takes a name in {0} and a count in {1}.
        /// </summary>
        public static string Status_Batch => "{0} етикета от {1} реда с бройки";
        public static string Status_CurrentRecord => "{0} етикета от {1} реда";
        public static string Status_OneLabel => "„{0}“, {1} бр.";
        public static string Status_PdfSaved => "PDF е записан: ";
        public static string Template_Barcode_Sample_Qr => "https://example.com";
        public static string Template_Name_Labels => "Етикети";
        /// <summary>
        /// Default text for a new note field. It matches Field_Name_Static, so a fresh note shows
        /// its own type name until edited.
        /// </summary>
        public static string Template_Note_DefaultText => "Бележка";
    }
}
