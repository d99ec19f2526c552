namespace Sollavik.Models
{
    // JSON stores these as numbers: the order of the members is part of the file formats.

    /// <summary>Состояние лицензии. Не заполненное состояние (0) — истёкшее: по нему не печатают.</summary>
    public enum LicenseState { Expired, Trial, Active, Blocked }

    /// <summary>Фаза жизни билда (см. BuildLifetime); по умолчанию — без предупреждений.</summary>
    public enum BuildPhase { Normal, Warning, Grace, Expired, Dead, TrialExpiredBuild }

    /// <summary>Период выборки «Склад».</summary>
    public enum PeriodKind { Today, Yesterday, LastDays, Range }

    /// <summary>Вид условия отбора; по умолчанию — «выбор из списка».</summary>
    public enum FilterOp { In, Contains, Between, Empty, NotEmpty }

    /// <summary>Вид поля шаблона.</summary>
    public enum FieldType { Text, StaticText, Image, Barcode, Line }

    /// <summary>Вид шаблона: встроенный шаблон C помечается, остальные остаются Custom.</summary>
    public enum TemplateKind { Custom, C }

    /// <summary>Вид секции весового штрихкода.</summary>
    public enum BarcodeSectionType { Fixed, ItemCode, Weight, Price, Quantity, Custom }

    /// <summary>Дата производства; по умолчанию — «по шаблону» (без замены).</summary>
    public enum ProductionDateMode
    {
        UsePattern, Today, Tomorrow, DayAfterTomorrow,
        NextMonday, NextTuesday, NextWednesday, NextThursday, NextFriday, NextSaturday, NextSunday,
        Fixed
    }

    /// <summary>Порядок заполнения ячеек листа: по строкам или по колонкам.</summary>
    public enum SheetFillOrder { RowMajor, ColumnMajor }
}
