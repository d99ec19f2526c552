namespace Sollavik
{
    /// <summary>Текстове на склада и на полетата (MainWindow.Helpers).</summary>
    public static class Lang
    {
        /// <summary>Празна стойност: етикет по подразбиране и цвят „по подразбиране“ (ColorItem).</summary>
        public const string DefaultText = "";
        public const string FieldKiMark = "КИ марка";
        public const string FieldProduct = "Стока";
        /// <summary>Следва номерът на операцията.</summary>
        public const string Operation = "Операция ";
        public const string LicenseRenewFailed = "Лицензът не беше подновен: {0}";
    }
}
