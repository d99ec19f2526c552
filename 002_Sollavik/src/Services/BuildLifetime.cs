using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Sollavik.Models;

namespace Sollavik.Services
{
    /// <summary>
    /// Срок жизни самого билда. Дата публикации записывается сборкой в метаданные сборки
    /// (BuildPublishedUtc); срок билда отсчитывается от неё. Без даты билд считается мёртвым.
    /// </summary>
    public static class BuildLifetime
    {
        /// <summary>Сколько дней билд работает без предупреждений и предупреждает перед концом.</summary>
        private const int LifetimeDays = 365, WarningDays = 30;
        /// <summary>После срока: отсрочка, затем «истёк» (печать ещё работает), затем билд мёртв.</summary>
        private const int GraceDays = 14, ExpiredDays = 60;
        /// <summary>Через год после смерти билда пробный учёт времени больше не ведётся.</summary>
        private const int TrialEndDays = 365;

        public static DateTime PublishedUtc { get; } = ReadPublished();

        public static DateTime ExpiryUtc => PublishedUtc == DateTime.MinValue ? DateTime.MinValue : PublishedUtc.AddDays(LifetimeDays);

        public static BuildPhase Evaluate(DateTime effectiveUtc)
        {
            DateTime expiry = ExpiryUtc;
            if (effectiveUtc >= expiry.AddDays(GraceDays + ExpiredDays + TrialEndDays)) return BuildPhase.TrialExpiredBuild;
            if (effectiveUtc >= expiry.AddDays(GraceDays + ExpiredDays)) return BuildPhase.Dead;
            if (effectiveUtc >= expiry.AddDays(GraceDays)) return BuildPhase.Expired;
            if (effectiveUtc >= expiry) return BuildPhase.Grace;
            if (effectiveUtc >= expiry.AddDays(-WarningDays)) return BuildPhase.Warning;
            return BuildPhase.Normal;
        }

        /// <summary>Мёртвый билд не печатает и не выгружает PDF.</summary>
        public static bool CanPrint(BuildPhase phase) => phase != BuildPhase.Dead && phase != BuildPhase.TrialExpiredBuild;

        /// <summary>Дата окончания срока билда, для сообщения.</summary>
        public static string ExpiryText => ExpiryUtc.ToLocalTime().ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

        /// <summary>До какого дня длится отсрочка.</summary>
        public static string GraceText => ExpiryUtc.AddDays(GraceDays).ToLocalTime().ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

        private static DateTime ReadPublished()
        {
            string value = typeof(BuildLifetime).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "BuildPublishedUtc")?.Value;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime published)
                ? published : DateTime.MinValue;
        }
    }
}
