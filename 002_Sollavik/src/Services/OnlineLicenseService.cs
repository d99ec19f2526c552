/*
 * Keeps the online licence state for this installation, all under the shared ProgramData folder:
 * the server-issued licence file, a local state file and an install-id file. Refresh is where the
 * licence file is verified and loaded. It then loads local state with the voucher key from the
 * licence payload and recomputes Status through LicenseEvaluator. Governs, RenewIfDue and
 * ApplyVoucher act on what the last Refresh loaded. Activate and RenewIfDue send telemetry to
 * LicenseApi, write a successful raw response to disk and call Refresh again. ApplyVoucher checks
 * an offline code, records it in local state, and refreshes.
 */
using Sollavik.Licensing;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Sollavik.Services
{
    /// <summary>
    /// Online licence state: the verified licence file and the local state file,
    /// both kept under ProgramData.</summary>
    public class OnlineLicenseService
    {
        /// <summary>
        /// Passed to OfflineVoucher.Verify together with the voucher key and the machine value.
        /// </summary>
        public const int ProductCode = 2;

        /// <summary>
        /// Same ProgramData subfolder that LicenseService uses for its trial record.
        /// </summary>
        private static readonly string DataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            International.a());

        private static string LicensePath() => Path.Combine(DataDir, International.HA);
        private static string StatePath() => Path.Combine(DataDir, International.HB);
        private static string InstallIdPath() => Path.Combine(DataDir, International.HC);

        /// <summary>A random id for this installation, kept in its own file and
        /// created on first use.</summary>
        public static string InstallId()
        {
            // A file holding only whitespace counts as absent and gets a new GUID. If reading or
            // writing fails, the fallback value is returned without being stored, so later calls
            // try again.
            try
            {
                if (File.Exists(InstallIdPath()))
                {
                    string existing = File.ReadAllText(InstallIdPath(), System.Text.Encoding.UTF8).Trim();
                    if (existing.Length > 0) return existing;
                }
                Directory.CreateDirectory(DataDir);
                string id = Guid.NewGuid().ToString(International.HD);
                // Written without a byte-order mark. The trimmed read above returns the same text
                // on later calls.
                File.WriteAllText(InstallIdPath(), id, new System.Text.UTF8Encoding(false));
                return id;
            }
            catch { return International.f; }
        }

        private MachineFingerprint? fingerprint;
        /// <summary>
        /// Collected once per instance and cached. InstallId is passed as a method so the
        /// fingerprint can include the install id.
        /// </summary>
        private MachineFingerprint GetFingerprint() => fingerprint ??= MachineFingerprint.Collect(InstallId);

        public LicenseStatus Status { get; private set; } = new LicenseStatus { Level = LicenseLevel.NoLicense };
        /// <summary>
        /// Depends on the ordering of LicenseLevel: any level at or above Governed counts, and only
        /// with a verified payload.
        /// </summary>
        public bool Governs => licenseFile?.Payload != null && Status.Level >= LicenseLevel.Governed;
        /// <summary>
        /// Also true when a file exists but failed verification with a problem message. A file
        /// rejected as BadJson sets neither field, so it counts as no file.
        /// </summary>
        public bool HasLicenseFile => licenseFile?.Payload != null || !string.IsNullOrEmpty(licenseProblem);
        public string? LicenseNo => licenseFile?.Payload?.LicenseNo;

        private LicenseTelemetry BuildTelemetry()
        {
            return new LicenseTelemetry
            {
                InstallId = InstallId(),
                Fingerprint = GetFingerprint(),
                AppVersion = AppVersion,
                OsVersion = Environment.OSVersion.VersionString,
                DiskFreeBytes = FreeDiskSpace(),
            };
        }

        /// <summary>The same telemetry the licence calls send.</summary>
        public LicenseTelemetry TelemetryForCloud() => BuildTelemetry();

        private LicenseLocalState localState = new LicenseLocalState();

        public static string AppVersion
        {
            get
            {
                Version? v = Assembly.GetExecutingAssembly().GetName().Version;
                return v?.ToString() ?? International.f;
            }
        }

        /// <summary>
        /// Both fields are reset and filled only by Refresh.
        /// </summary>
        private Sollavik.Licensing.LicenseFileJson? licenseFile;
        private string? licenseProblem;

        private static long? FreeDiskSpace()
        {
            // Measures the drive that holds DataDir. Null means the size couldn't be read.
            try { return new DriveInfo(Path.GetPathRoot(DataDir) ?? International.HE).AvailableFreeSpace; }
            catch { return null; }
        }

        /// <summary>Read and verify both files, update the local state. Never throws: a
        /// damaged file is the same thing as an absent one for the purpose of gating.</summary>
        public LicenseStatus Refresh()
        {
            // Cleared first, so a licence file deleted since the last call stops counting.
            licenseFile = null;
            licenseProblem = null;

            try
            {
                if (File.Exists(LicensePath()))
                {
                    // There are three outcomes. A verified payload is kept, bad JSON is only
                    // logged, and any other result becomes a user-facing problem text that
                    // Evaluate receives.
                    VerifyResult result = LicenseVerifier.VerifyLicense(File.ReadAllText(LicensePath(), System.Text.Encoding.UTF8), out var file, International.Fv);
                    if (result == VerifyResult.Ok && file?.Payload != null) licenseFile = file;
                    else if (result == VerifyResult.BadJson)
                        Logger.Log(International.HF, LicensePath());
                    else licenseProblem = LicenseApi.Explain(result);
                }
            }
            catch (Exception ex) { licenseProblem = International.HG + ex.Message; }

            // The state file is read with the voucher key from the current payload, which is null
            // when no licence is loaded.
            localState = LicenseLocalState.Load(StatePath(), CurrentVoucherKey);
            Status = LicenseEvaluator.Evaluate(licenseFile, licenseProblem, GetFingerprint(), localState, DateTime.UtcNow, BuildLifetime.PublishedUtc);

            TouchLastSeen();

            return Status;
        }

        private byte[]? CurrentVoucherKey => SigningContract.DecodeVoucherKey(licenseFile?.Payload?.VoucherKey);

        private void TouchLastSeen()
        {
            if (licenseFile?.Payload == null) return;
            DateTime now = DateTime.UtcNow;
            DateTime? seen = localState.LastSeen;

            // A stored last-seen time later than the current clock is kept rather than
            // overwritten.
            if (seen != null && seen.Value > now) return;

            localState.LastSeenUtc = LicenseDates.Iso(now);
            localState.Save(StatePath(), CurrentVoucherKey!);
        }

        /// <summary>Bind this installation to a licence number. The second item of the
        /// result is the message to show for the outcome.</summary>
        public (bool Ok, string Message) Activate(string licenseNo)
        {
            string? problem = LicenseNumber.Describe(licenseNo);
            if (problem != null) return (false, problem);

            // Activation needs at least two fingerprint parts to be available.
            if (GetFingerprint().Available < 2)
                return (false, International.HH);

            LicenseApiResult result = LicenseApi.Activate(licenseNo, BuildTelemetry(), null);
            return ApplyResult(result, International.Fz);
        }

        /// <summary>Renew when the last renewal attempt is older than twenty hours.</summary>
        public bool RenewIfDue()
        {
            if (licenseFile?.Payload == null) return false;

            DateTime? last = localState.LastRenew;
            // Gated on the last attempt, not the last success. Example: 19 hours after any
            // attempt, nothing is sent; after 21 hours, a renewal goes out.
            if (last != null && (DateTime.UtcNow - last.Value).TotalHours < 20) return false;

            string? licenseNo = licenseFile.Payload.LicenseNo;
            if (string.IsNullOrEmpty(licenseNo)) return false;

            LicenseApiResult r = LicenseApi.Renew(licenseNo, BuildTelemetry(), null);

            // The attempt and its outcome are saved before the result is used, so a failed renewal
            // also waits another 20 hours.
            localState.LastRenewUtc = LicenseDates.Iso(DateTime.UtcNow);
            localState.LastRenewOk = r.Ok;
            localState.LastRenewMessage = r.Ok ? null : (r.Error ?? International.Fu);
            localState.Save(StatePath(), CurrentVoucherKey!);

            if (!r.Ok)
            {
                Logger.Log(International.HH, r.Error ?? International.Fx);
                return false;
            }

            ApplyResult(r, International.f);
            return true;
        }

        /// <summary>Shared tail of Activate and RenewIfDue: only a successful
        /// response is written to disk, and the outcome message travels back to
        /// the caller.</summary>
        private (bool Ok, string Message) ApplyResult(LicenseApiResult result, string message)
        {
            // On failure the hint is appended to the error. When the server was not reached, a
            // fixed message replaces both.
            if (!result.Ok || result.RawJson == null)
            {
                string error = result.Error ?? International.HI;
                if (!string.IsNullOrEmpty(result.Hint)) error += International.Le + result.Hint;
                if (!result.Reached) error = International.HJ;
                return (false, error);
            }

            try
            {
                Directory.CreateDirectory(DataDir);
                // The response is stored as received; verification happens in the Refresh that
                // follows.
                File.WriteAllText(LicensePath(), result.RawJson, new System.Text.UTF8Encoding(false));
            }
            catch (Exception ex) { return (false, International.HK + ex.Message); }

            Refresh();

            // A licence file that was written and verified can still fail here if the evaluator
            // says it belongs to another machine.
            if (Status.Level == LicenseLevel.WrongMachine)
                return (false, Status.Message + International.Le + Status.Detail);

            return (true, message);
        }

        /// <summary>Apply an offline voucher to extend the licence. Everything that
        /// can be refused offline is refused here.</summary>
        public (bool Ok, string Message) ApplyVoucher(string code)
        {
            // Needs a loaded licence payload with a usable voucher key, and gives the same refusal
            // message when either is missing.
            LicensePayloadJson? payload = licenseFile?.Payload;
            if (payload == null) return (false, International.HL);

            byte[]? voucherKey = CurrentVoucherKey;
            if (voucherKey == null) return (false, International.HL);

            // The machine value comes from the fingerprint fields stored in the licence payload,
            // not from a fresh fingerprint collection.
            int mac24 = OfflineVoucher.Machine24(payload.FpBoard16, payload.FpMachine16, payload.FpInstall16);
            string normalized = OfflineVoucher.Normalize(code);

            // The callback lets Verify ask the local state whether a voucher index or normalized
            // code has already been applied.
            VoucherResult result = OfflineVoucher.Verify(code, voucherKey, ProductCode, mac24,
                                                          index => localState.IsVoucherUsed(index, normalized),
                                                          out VoucherData? data);
            if (result != VoucherResult.Ok || data == null) return (false, VoucherMessage(result));

            // From the current end of term, or from today when that has passed.
            DateTime today = DateTime.Today;
            DateTime ends = Status.ValidUntil ?? today;
            // Days are added from the later of today and the current end of term. A term ending in
            // 10 days extended by a 30-day voucher runs from that end; an expired term extends
            // from today.
            if (ends < today) ends = today;

            localState.Vouchers.Add(new AppliedVoucher
            {
                Code = normalized,
                Index = data.Index,
                Days = data.Days,
                From = ends.ToString(International.GB, CultureInfo.InvariantCulture),
                AppliedUtc = LicenseDates.Iso(DateTime.UtcNow),
            });
            // Saved before Refresh so the evaluator sees the new voucher. The shown date falls
            // back to the computed start if ValidUntil stays empty.
            localState.Save(StatePath(), voucherKey);

            Refresh();
            string valid = Status.ValidUntil.GetValueOrDefault(ends)
                .ToString(International.D, CultureInfo.InvariantCulture);
            return (true, International.HM + valid + International.I);
        }

        private static string VoucherMessage(VoucherResult result)
        {
            switch (result)
            {
                case VoucherResult.BadLength: return International.Hh;
                case VoucherResult.BadCharacter: return International.HN;
                case VoucherResult.BadCheckDigit: return International.Hi;
                case VoucherResult.BadPayload: return International.HO;
                case VoucherResult.BadMac: return International.Hj;
                case VoucherResult.WrongProduct: return International.HP;
                case VoucherResult.WrongMachine: return International.Hk;
                case VoucherResult.AlreadyUsed: return International.HQ;
                // Any result not listed, Ok included, gets the generic message.
                default: return International.Hl;
            }
        }

        /// <summary>Report a demo installation. Returns the licence number attached
        /// to it, or null when the server was not reached.</summary>
        public string? DemoPing(DateTime? demoExpiry)
        {
            // Returns null when the call throws or the server was not reached. A reached response
            // may still carry no licence number.
            try
            {
                DemoPingResult result = LicenseApi.DemoPing(BuildTelemetry(), demoExpiry?.ToString(International.GB, CultureInfo.InvariantCulture), AppVersion, LicenseDates.Iso(BuildLifetime.PublishedUtc), null);
                return result.Reached ? result.LicenseNo : null;
            }
            catch { return null; }
        }

        public string FingerprintText()
        {
            MachineFingerprint f = GetFingerprint();
            // The three 16-part fingerprint values are joined with a fixed separator; the Replace
            // is skipped when its search text is empty.
            string text = f.Board16 + International.HR + f.Machine16 + International.HR + f.Install16;
            return International.HS.Length == 0 ? text : text.Replace(International.HS, International.HT);
        }
    }
}
