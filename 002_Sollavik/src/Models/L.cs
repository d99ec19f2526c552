/*
 * Holds the string keys that label fields are bound to or named by. L pairs 21 binding IDs with 14
 * display titles. FieldNames and the two other *FieldNames classes hold field IDs, and
 * BarcodeFieldValues holds a symbology name. Several FieldNames entries reuse L's IDs, so changing
 * one of those IDs in L changes both.
 */
namespace Sollavik.Models
{
    /// <summary>Привязки полей макета: ID (совпадают с ветками LabelRow.GetFieldText) и названия.</summary>
    public static class L
    {
        /// <summary>
        /// NAME and NAME_RAW differ only in their titles: the first is titled as the upper-case
        /// name and the second as the plain name.
        /// </summary>
        public const string BINDING_NAME_ID = "name";
        public const string BINDING_NAME_RAW_ID = "name_raw";
        public const string BINDING_WEIGHT_PRICE_ID = "weight_price";
        public const string BINDING_WEIGHT_ID = "weight";
        public const string BINDING_WEIGHT_KG_ID = "weight_kg";
        public const string BINDING_WEIGHT_GR_ID = "weight_gr";
        public const string BINDING_PRICE_ID = "price";
        public const string BINDING_UNIT_ID = "unit";
        public const string BINDING_COMPOSITION_ID = "composition";
        public const string BINDING_STORAGE_ID = "storage";
        public const string BINDING_CONSUMPTION_ID = "consumption";
        public const string BINDING_DATES_ID = "dates";
        public const string BINDING_PRODUCTION_DATE_ID = "production_date";
        public const string BINDING_SHELF_LIFE_ID = "shelf_life";
        public const string BINDING_BATCH_ID = "batch";
        public const string BINDING_TECHDOC_ID = "techdoc";
        public const string BINDING_DETAILS_ID = "details";
        public const string BINDING_MANUFACTURER_ID = "manufacturer";
        public const string BINDING_ADDRESS_ID = "address";
        public const string BINDING_COMPANY_INFO_ID = "company_info";
        public const string BINDING_PRODUCER_ID = "producer";

        /// <summary>
        /// Titles exist for 14 of the 21 IDs; composition, storage, consumption, batch, techdoc,
        /// manufacturer and address have no title here.
        /// </summary>
        public const string BINDING_NAME_TITLE = "Наименование (заглавными)";
        public const string BINDING_NAME_RAW_TITLE = "Наименование";
        public const string BINDING_WEIGHT_PRICE_TITLE = "Вес и цена";
        public const string BINDING_WEIGHT_TITLE = "Вес";
        public const string BINDING_WEIGHT_KG_TITLE = "Вес, кг";
        public const string BINDING_WEIGHT_GR_TITLE = "Вес, г";
        public const string BINDING_PRICE_TITLE = "Цена";
        public const string BINDING_UNIT_TITLE = "Ед. измерения";
        public const string BINDING_DATES_TITLE = "Даты изготовления и годности";
        public const string BINDING_PRODUCTION_DATE_TITLE = "Дата изготовления";
        public const string BINDING_SHELF_LIFE_TITLE = "Срок годности";
        public const string BINDING_DETAILS_TITLE = "Сведения (даты, партия, документ)";
        public const string BINDING_COMPANY_INFO_TITLE = "Данные компании";
        public const string BINDING_PRODUCER_TITLE = "Изготовитель и адрес";
    }

    /// <summary>Водяной знак пробной версии: символ-метка в названиях, не показывается.</summary>
    public static class IkarusWatermark
    {
        /// <summary>
        /// U+2060 is the Unicode word joiner, which has no width and no glyph, so a name carrying
        /// it looks unchanged while a plain string search still finds it.
        /// </summary>
        public const string TielCharacter = "\u2060";
    }

    /// <summary>ID полей встроенных шаблонов.</summary>
    public static class FieldNames
    {
        /// <summary>Это и привязка: наименование товара.</summary>
        public const string ProductName = L.BINDING_NAME_RAW_ID;
        /// <summary>
        /// Article, ProductionDateQr and EnergyValue are Russian text with dots and spaces rather
        /// than binding IDs, unlike ProductName, ProductionDate and Ingredients.
        /// </summary>
        public const string Article = "Арт.";
        public const string ProductionDate = L.BINDING_DETAILS_ID;
        public const string ProductionDateQr = "QR производства";
        public const string EnergyValue = "Энерг. ценность";
        public const string Ingredients = L.BINDING_COMPOSITION_ID;
    }

    /// <summary>
    /// Each value repeats its member name exactly. ProductName here and in GalrozaFieldNames is the
    /// same string, so a comparison by ID cannot tell the two apart.
    /// </summary>
    public static class WellazaFieldNames
    {
        public const string Rule = "Rule";
        public const string NatLabel = "NatLabel";
        public const string Article = "Article";
        public const string ProductName = "ProductName";
        public const string Weight = "Weight";
    }

    public static class GalrozaFieldNames
    {
        public const string ProductName = "ProductName";
        public const string Composition = "Composition";
        public const string CareTempWash = "CareTempWash";
        public const string CareIron = "CareIron";
        public const string CareWater = "CareWater";
        public const string Barcode = "Barcode";
        public const string PostponeDate = "PostponeDate";
    }

    public static class BarcodeFieldValues
    {
        /// <summary>
        /// This is the same text as the EAN_13 entry of BarcodeService.Symbologies.
        /// BarcodeService.Draw turns a format with Enum.TryParse into ZXing's BarcodeFormat, so the
        /// spelling must match that member exactly, including the underscore and case.
        /// </summary>
        public const string Ean13 = "EAN_13";
    }
}
