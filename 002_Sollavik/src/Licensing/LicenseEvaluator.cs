using System;
using System.Globalization;
using Sollavik.Services;

namespace Sollavik.Licensing
{
    /// <summary>Turns the verified licence file and the local state into a LicenseStatus.</summary>
    public static class LicenseEvaluator
    {
        /// <summary>Days before the end that warn; days after it until design, then output, locks.</summary>
        private const int WarnDays = 14, DesignLockDays = 7, ExportLockDays = 30;

        public static LicenseStatus Evaluate(LicenseFileJson file, string problem, MachineFingerprint fp,
                                             LicenseLocalState state, DateTime nowUtc, DateTime publishedUtc)
        {
            LicensePayloadJson p = file?.Payload;
            if (p == null)
            {
                return string.IsNullOrEmpty(problem)
                    ? new LicenseStatus { Level = LicenseLevel.NoLicense, Message = "Brak licencji" }
                    : new LicenseStatus { Level = LicenseLevel.NoLicense, Message = "Plik licencji jest nieważny", Detail = problem };
            }

            var status = new LicenseStatus { LicenseNo = p.LicenseNo, ClientName = p.ClientName, Plan = p.Plan };
            // Two of the three fingerprint parts must match the ones the licence was issued to, so
            // one replaced part (a new board, a reinstalled Windows) does not lose the licence.
            int same = Same(p.FpBoard16, fp?.Board16) + Same(p.FpMachine16, fp?.Machine16) + Same(p.FpInstall16, fp?.Install16);
            if (same < 2)
            {
                status.Level = LicenseLevel.WrongMachine;
                status.Message = "Licencja należy do innego komputera";
                status.Detail = "Aktywuj licencję ponownie na tym komputerze.";
                return status;
            }

            status.ValidUntil = ValidUntil(p, state);
            // A failed renewal is told even while the licence is fine.
            string renewNote = state != null && state.LastRenew != null && !state.LastRenewOk && !string.IsNullOrEmpty(state.LastRenewMessage)
                ? "Ostatnie odnowienie nie powiodło się: " + state.LastRenewMessage : null;
            if (status.ValidUntil == null)
            {
                status.Level = LicenseLevel.Ok;
                status.Message = "Licencja bezterminowa";
                status.Detail = renewNote;
                return status;
            }

            // The clock cannot be set back behind the build's publication or the last start seen
            // under this licence.
            DateTime now = Later(Later(nowUtc, publishedUtc), state?.LastSeen ?? DateTime.MinValue);
            int left = (status.ValidUntil.Value.Date - now.ToLocalTime().Date).Days;
            string end = status.ValidUntil.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            if (left > WarnDays)
            {
                status.Level = LicenseLevel.Ok;
                status.Message = "Licencja ważna do " + end;
                status.Detail = renewNote;
            }
            else if (left >= 0)
            {
                status.Level = LicenseLevel.ExpiringSoon;
                status.Message = "Licencja wygasa " + end + (left == 0 ? " (dziś)" : left == 1 ? " (jutro)" : " (za " + left + " dni)");
                status.Detail = renewNote ?? "Odnów licencję lub wprowadź kod przedłużenia.";
            }
            else if (-left <= DesignLockDays)
            {
                status.Level = LicenseLevel.Expired;
                status.Message = "Licencja wygasła " + end;
                status.Detail = "Po " + DesignLockDays + " dniach od końca licencji edycja szablonów zostanie zablokowana.";
            }
            else if (-left <= ExportLockDays)
            {
                status.Level = LicenseLevel.DesignLocked;
                status.Message = "Licencja wygasła " + end + ": edycja szablonów jest zablokowana";
                status.Detail = "Po " + ExportLockDays + " dniach od końca licencji wydruk i eksport zostaną zablokowane.";
            }
            else
            {
                status.Level = LicenseLevel.ExportLocked;
                status.Message = "Licencja wygasła " + end + ": wydruk i eksport są zablokowane";
                status.Detail = "Odnów licencję.";
            }
            return status;
        }

        /// <summary>
        /// The licence's own end, moved on by each applied voucher: a voucher runs its days from
        /// its From date (the end of term when it was applied, or that day if later).
        /// </summary>
        private static DateTime? ValidUntil(LicensePayloadJson p, LicenseLocalState state)
        {
            if (string.IsNullOrEmpty(p.ValidUntil)) return null;
            // An end that cannot be read counts as long past.
            if (!DateTime.TryParseExact(p.ValidUntil, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime until))
                until = DateTime.MinValue;
            foreach (AppliedVoucher v in state?.Vouchers ?? new System.Collections.Generic.List<AppliedVoucher>())
            {
                if (v.Days > 0 && DateTime.TryParseExact(v.From, International.GB, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime from))
                    until = Later(until, from.Date.AddDays(v.Days));
            }
            return until;
        }

        private static int Same(string a, string b) => !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase) ? 1 : 0;

        private static DateTime Later(DateTime first, DateTime second) => first > second ? first : second;
    }
}
