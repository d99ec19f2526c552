/*
 * Holds the application's saved preferences with their defaults, and works out the production date
 * for a template session. ApplyTo uses the template's own date mode when it has one, and otherwise
 * the app-wide mode. It takes the fixed date from the same source and stores the date that Resolve
 * computes on the template.
 */
using System;

namespace Sollavik.Models
{
    public class AppSettings
    {
        public string LastExcelPath { get; set; } = "";
        public string WarehouseDb { get; set; } = "";
        public string EulaAcceptedVersion { get; set; } = "";
        public string ExternalDb { get; set; } = "";
        public string DefaultPrinter { get; set; } = "";
        public bool SearchAllWords { get; set; } = true;
        public bool ScanAddsCopy { get; set; } = true;
        public string DefaultTemplate { get; set; } = "";
        public string WarehousePriceColumn { get; set; } = "Fiyatı";
        public ProductionDateMode ProductionDateMode { get; set; } = ProductionDateMode.Today;
        public string FixedProductionDate { get; set; } = "";
        public string UpdateHighWater { get; set; }
        // Адреса манифеста обновлений и облачного сервиса шаблонов; пусто — не заданы.
        public string UpdateManifestUrl { get; set; } = "";
        public string CloudTemplatesUrl { get; set; } = "";

        public void ApplyTo(TemplateSettings t)
        {
            // The override decides both the mode and the fixed date string, so a template override
            // is never paired with the app-wide fixed date.
            var mode = t.ProductionDateOverride ?? ProductionDateMode;
            var fixedOv = t.ProductionDateOverride.HasValue
                ? t.FixedProductionDate : FixedProductionDate;
            t.SessionProductionDate = Resolve(mode, fixedOv);
        }

        private static DateTime NextWeekday(DayOfWeek d)
        {
            // The search starts from tomorrow, so today never matches. On a Monday, NextMonday
            // gives the Monday seven days later, and NextTuesday gives the next day.
            var x = DateTime.Today.AddDays(1);
            while (x.DayOfWeek != d) x = x.AddDays(1);
            return x;
        }

        private static DateTime Resolve(ProductionDateMode m, string fixedDate)
        {
            switch (m)
            {
                case ProductionDateMode.Tomorrow:         return DateTime.Today.AddDays(1);
                case ProductionDateMode.DayAfterTomorrow: return DateTime.Today.AddDays(2);
                case ProductionDateMode.NextMonday:       return NextWeekday(DayOfWeek.Monday);
                case ProductionDateMode.NextTuesday:      return NextWeekday(DayOfWeek.Tuesday);
                case ProductionDateMode.NextWednesday:    return NextWeekday(DayOfWeek.Wednesday);
                case ProductionDateMode.NextThursday:     return NextWeekday(DayOfWeek.Thursday);
                case ProductionDateMode.NextFriday:       return NextWeekday(DayOfWeek.Friday);
                case ProductionDateMode.NextSaturday:     return NextWeekday(DayOfWeek.Saturday);
                case ProductionDateMode.NextSunday:       return NextWeekday(DayOfWeek.Sunday);
                case ProductionDateMode.Fixed:
                    DateTime f;
                    // An empty or unparsable string falls back to today, and the time of day is
                    // dropped from a parsed date.
                    return DateTime.TryParse(fixedDate, out f) ? f.Date : DateTime.Today;
                default:
                    // This covers Today and any mode not listed above.
                    return DateTime.Today;
            }
        }
    }
}
