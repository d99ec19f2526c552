using System;

namespace Sollavik.Licensing
{
    /// <summary>
    /// How the online licence stands. The order matters: from Governed on, a verified licence of
    /// this machine decides (OnlineLicenseService.Governs); the levels after Ok are ever harder
    /// steps once the term has run out.
    /// </summary>
    public enum LicenseLevel { NoLicense, WrongMachine, Governed, Ok, ExpiringSoon, Expired, DesignLocked, ExportLocked }

    public sealed class LicenseStatus
    {
        public LicenseLevel Level { get; set; }
        public string Message { get; set; }
        public string Detail { get; set; }
        /// <summary>Last day of the term (vouchers included); null for a licence without end.</summary>
        public DateTime? ValidUntil { get; set; }
        public string ClientName { get; set; }
        public string LicenseNo { get; set; }
        public string Plan { get; set; }

        /// <summary>Within its term.</summary>
        public bool HasUsableLicense => Level == LicenseLevel.Ok || Level == LicenseLevel.ExpiringSoon;
        public bool ShowBanner => Level != LicenseLevel.Ok;
        /// <summary>Just after the term, everything still works; then design is locked, then output.</summary>
        public bool CanEditDesign => HasUsableLicense || Level == LicenseLevel.Expired;
        public bool CanPrint => CanEditDesign || Level == LicenseLevel.DesignLocked;
        public bool CanExport => CanPrint;
    }
}
