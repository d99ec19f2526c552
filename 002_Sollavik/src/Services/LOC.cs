namespace Sollavik.Services
{
    /// <summary>Служебные тексты и имена файлов сервисов.</summary>
    public static class LOC
    {
        /// <summary>Пустое значение: нет ячейки, нет поля.</summary>
        public const string PRAZAN = "";
        public const string CYKL = "Циклическая ссылка: ";
        public const string KRAJ = " ссылается сам на себя.";
        public const string GRESKA = ": ошибка выражения: ";
        public const string STRELICA_STABLO = " → ";
        /// <summary>Префикс «форматированного» значения поля: {@Поле}.</summary>
        public const string FORMATTED_PREFIX = "@";
        /// <summary>Папка данных программы в ProgramData — единственная, открытая на запись всем.</summary>
        public const string FOLDER_APP = "Sollavik";
        public const string FOLDER_SHARED = "Shared";
        public const string GALIN_LOGO_FILE = "logo.png";
        public const string TXT_EXT = ".txt";
        public const string GALIN_LOGO_FONT = "Arial";
        public const string GALIN_LOGO_TEXT = "BELDAVEX";
        public const string GALIN_LOGO_LABEL = "логотип-заместитель";
        public const string GALIN_LOGO_GENERATE_FAIL = "Логотип не создан: {0}";
    }
}
