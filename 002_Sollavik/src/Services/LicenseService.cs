/*
 * Works out whether this machine runs a licensed copy, a trial or an expired trial, and keeps the
 * records behind that answer. The license record is JSON, encrypted with AES-GCM and stored as one
 * value under the current user's registry key. A second copy of the clock and expiry is kept in a
 * file encrypted with a key derived from the hardware id. GetStatus loads or creates the record
 * and pushes a high-water clock forward in both stores. It then accepts a license key through
 * LicenseCodec, or measures trial days and printed labels against fixed limits. Reset codes are
 * checked against a registry history before they restart the trial date and label count.
 */
using Microsoft.Win32;
using Sollavik.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Management;

namespace Sollavik.Services
{
    public class LicenseService
    {
        /// <summary>
        /// The trial runs for 15 whole days counted from FirstRun, measured against the clamped
        /// time from AdvanceClock.
        /// </summary>
        private const int TrialDays = 15;
        /// <summary>
        /// Trial label allowance. Once LabelsPrinted reaches 117, labelsLeft becomes 0 and
        /// GetStatus reports Expired even if days remain.
        /// </summary>
        private const uint TrialPrints = 117;
        /// <summary>
        /// Builds a 16-hex-character machine id by hashing the MAC addresses of active adapters and
        /// the volume serial of one fixed drive. Only adapters that are Up count, so the id can
        /// change when an adapter is enabled or disabled. Sorting by address keeps the joined
        /// string stable whatever order the adapters are enumerated in.
        /// </summary>
        public string GetHardwareId()
        {
            // Collect multiple hardware identifiers for better uniqueness
            var identifiers = new System.Collections.Generic.List<string>();

            // MAC address (excluding virtual/loopback adapters)
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                         && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                         && n.OperationalStatus == OperationalStatus.Up)
                .OrderBy(n => n.GetPhysicalAddress().ToString()))
            {
                var mac = nic.GetPhysicalAddress().ToString();
                // Skips adapters that report no address or an all-zero one, so they don't add
                // noise to the id.
                if (!string.IsNullOrEmpty(mac) && mac != "000000000000")
                {
                    identifiers.Add(mac);
                }
            }

            // Disk serial number
            try
            {
                foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed))
                {
                    // drive.Name has the form "C:\"; trimming the backslash gives "C:", which is
                    // the form DeviceID uses.
                    using var searcher = new ManagementObjectSearcher($"SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID = '{drive.Name.TrimEnd('\\')}'");
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var serial = obj["VolumeSerialNumber"]?.ToString();
                        if (!string.IsNullOrEmpty(serial))
                        {
                            identifiers.Add(serial);
                        }
                    }
                    // Leaves the loop after the first ready fixed drive, whether or not it
                    // returned a serial.
                    break; // Just use the first drive
                }
            }
            catch { }

            // Fallback if nothing found
            if (identifiers.Count == 0)
            {
                // Keeps the hash input non-empty. Every machine that yields neither MACs nor a
                // serial ends up with the same id.
                identifiers.Add("UNKNOWN_HARDWARE");
            }

            // Combine all identifiers and hash them
            var combined = string.Join("-", identifiers);
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(combined));
                // SHA-256 gives 32 bytes, which is 64 hex characters. Only the first 16 (8 bytes)
                // are kept, in upper case.
                return BitConverter.ToString(bytes).Replace("-", "").ToUpper().Substring(0, 16);
            }
        }

        private static readonly byte[] CodecKey = Convert.FromBase64String(International.HG);
        /// <summary>
        /// AES accepts only 16-, 24- or 32-byte keys, so the ASCII length of this text decides
        /// whether Encrypt and Decrypt can run at all.
        /// </summary>
        private static readonly byte[] StorageKey = System.Text.Encoding.ASCII.GetBytes(International.DF);
        private static readonly string RegistryPath = International.HI;
        private static readonly string LicenseValueName = International.Hi;
        private static readonly string ResetHistoryValueName = International.HJ;

        private string Encrypt(string plainText) { return Encrypt(plainText, StorageKey); }
        /// <summary>
        /// Produces base64(nonce ‖ ciphertext ‖ 16-byte tag). For example, a 10-byte plaintext
        /// gives 26 cipher bytes, 38 combined bytes and 52 base64 characters. Decrypt expects
        /// exactly this layout.
        /// </summary>
        private string Encrypt(string plainText, byte[] key)
        {
            byte[] plain = System.Text.Encoding.UTF8.GetBytes(plainText);
            byte[] nonce = new byte[12];
            // A new random nonce on every call means the same JSON encrypts differently each time
            // it is saved.
            new Org.BouncyCastle.Security.SecureRandom().NextBytes(nonce);
            var cipher = new Org.BouncyCastle.Crypto.Modes.GcmBlockCipher(new Org.BouncyCastle.Crypto.Engines.AesEngine());
            cipher.Init(true, new Org.BouncyCastle.Crypto.Parameters.AeadParameters(
                new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key), 128, nonce));

            byte[] output = new byte[cipher.GetOutputSize(plain.Length)];
            int length = cipher.ProcessBytes(plain, 0, plain.Length, output, 0);
            // DoFinal appends the 128-bit authentication tag after the ciphertext; GetOutputSize
            // above already counted those 16 bytes.
            cipher.DoFinal(output, length);

            byte[] combined = new byte[12 + output.Length];
            System.Array.Copy(nonce, 0, combined, 0, 12);
            System.Array.Copy(output, 0, combined, 12, output.Length);

            return Convert.ToBase64String(combined);
        }

        private string? Decrypt(string cipherText) { return Decrypt(cipherText, StorageKey); }
        /// <summary>
        /// Reverses Encrypt. Bad base64, a wrong key or altered bytes all fail the GCM tag check or
        /// parsing and return null, so callers treat them like a missing record.
        /// </summary>
        private string? Decrypt(string cipherText, byte[] key)
        {
            try
            {
                byte[] data = Convert.FromBase64String(cipherText);
                // Anything shorter than 28 bytes cannot hold the 12-byte nonce plus the 16-byte
                // tag.
                if (data.Length < 12 + 16) return null; // nonce + GCM tag

                byte[] nonce = new byte[12];
                byte[] body = new byte[data.Length - 12];
                System.Array.Copy(data, 0, nonce, 0, 12);
                System.Array.Copy(data, 12, body, 0, body.Length);

                var cipher = new Org.BouncyCastle.Crypto.Modes.GcmBlockCipher(new Org.BouncyCastle.Crypto.Engines.AesEngine());
                cipher.Init(false, new Org.BouncyCastle.Crypto.Parameters.AeadParameters(
                    new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key), 128, nonce));

                byte[] plain = new byte[cipher.GetOutputSize(body.Length)];
                int length = cipher.ProcessBytes(body, 0, body.Length, plain, 0);
                cipher.DoFinal(plain, length);

                return System.Text.Encoding.UTF8.GetString(plain);
            }
            catch { return null; }
        }
        private string? ReadStoredLicense()
        {
            // OpenSubKey returns null when the key doesn't exist yet, and the null-conditional
            // then yields null rather than throwing. The writers use CreateSubKey so the key
            // appears on first save.
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                return key?.GetValue(LicenseValueName) as string;
            }
        }
        private void WriteStoredLicense(string value)
        {
            using (RegistryKey? key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                key?.SetValue(LicenseValueName, value);
            }
        }
        private string? ReadResetHistory()
        {
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                return key?.GetValue(ResetHistoryValueName) as string;
            }
        }
        private void WriteResetHistory(string value)
        {
            using (RegistryKey? key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                key?.SetValue(ResetHistoryValueName, value);
            }
        }

        /// <summary>
        /// Returns null in three logged cases: no registry value, a value that doesn't decrypt, or
        /// JSON that fails to deserialize. Every public caller treats null as "no record yet".
        /// </summary>
        private LicenseFile? LoadLicense()
        {
            try
            {
                string? cipherText = ReadStoredLicense();
                if (cipherText == null)
                {
                    Logger.Log(International.Fw);
                    return null;
                }

                string? jsonContent = Decrypt(cipherText);
                if (jsonContent == null)
                {
                    Logger.Log(International.FX);
                    return null;
                }

                return JsonConvert.DeserializeObject<LicenseFile>(jsonContent);
            }
            catch (Exception ex)
            {
                Logger.Log(International.Fx, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Replaces the whole registry value each time, so every field of the passed object is
        /// persisted as it stands.
        /// </summary>
        private void SaveLicense(LicenseFile license)
        {
            string json = JsonConvert.SerializeObject(license);
            WriteStoredLicense(Encrypt(json));
        }

        // Trial record kept outside the registry, under ProgramData so every
        // account on the machine shares one trial.
        private static string MachineTrialPath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                  International.a(), International.FY);
        // Per-user location of the same trial record, read when the
        // ProgramData copy is missing.
        private static string UserTrialPath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                  International.Fz, International.Ga, International.Gb);

        /// <summary>
        /// SHA-256 of the hardware id plus a fixed suffix gives a 32-byte AES-256 key. A trial file
        /// copied to a machine with another id won't decrypt and reads as having no record.
        /// </summary>
        private byte[] TrialKey(string hwId)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(hwId + International.GC));
            }
        }

        /// <summary>
        /// Prefers the ProgramData file and falls back to the per-user one. A missing, unreadable
        /// or undecryptable file gives DateTime.MinValue for both times, which Later then ignores.
        /// </summary>
        private (DateTime HighWater, DateTime Expiry) ReadTrialRecord(string hwId)
        {
            try
            {
                string? path = File.Exists(MachineTrialPath()) ? MachineTrialPath() : File.Exists(UserTrialPath()) ? UserTrialPath() : null;
                if (path == null) return (DateTime.MinValue, DateTime.MinValue);
                string cipher = File.ReadAllText(path);
                string? json = Decrypt(cipher, TrialKey(hwId));
                if (json == null) return (DateTime.MinValue, DateTime.MinValue);
                LicenseFile? record = JsonConvert.DeserializeObject<LicenseFile>(json);
                return (ParseUtc(record?.HighWaterUtc), ParseUtc(record?.BuildExpiryUtc));
            }
            catch { return (DateTime.MinValue, DateTime.MinValue); }
        }

        /// <summary>
        /// Always writes the ProgramData copy. Failures are logged and swallowed, so GetStatus
        /// still works when that folder can't be written.
        /// </summary>
        private void WriteTrialRecord(string hwId, DateTime highWater, DateTime expiry)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(MachineTrialPath())!);
                LicenseFile record = new LicenseFile
                {
                    HighWaterUtc = highWater.ToString(International.Gd),
                    BuildExpiryUtc = expiry.ToString(International.Gd)
                };
                File.WriteAllText(MachineTrialPath(), Encrypt(JsonConvert.SerializeObject(record), TrialKey(hwId)));
                // The record now lives in ProgramData: drop the per-user copy.
                try { if (File.Exists(UserTrialPath())) File.Delete(UserTrialPath()); } catch { }
            }
            catch (Exception ex)
            {
                Logger.Log(International.Gf, ex.Message);
            }
        }

        /// <summary>
        /// RoundtripKind keeps the Kind written in the string, so a "Z" value stays UTC. Empty or
        /// unparseable text yields MinValue, the "no value" marker used by Later.
        /// </summary>
        private static DateTime ParseUtc(string? value)
        {
            if (string.IsNullOrEmpty(value)) return DateTime.MinValue;
            return DateTime.TryParse(value, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime parsed)
                ? parsed.ToUniversalTime() : DateTime.MinValue;
        }

        /// <summary>
        /// Takes the later of the wall clock and the two stored high-water marks, so moving the
        /// system clock back never shortens the elapsed trial. The result is written to both stores
        /// before the build phase is checked. Example: high water on day 10 and wall clock on day 5
        /// give an effective day 10, and since day 5 is before day 9, a rollback is reported.
        /// </summary>
        private DateTime AdvanceClock(LicenseFile file, string hwId, out bool clockRolledBack)
        {
            DateTime wall = DateTime.UtcNow;
            DateTime buildTtl = BuildLifetime.ExpiryUtc;
            DateTime machineHW = ReadTrialRecord(hwId).HighWater;
            DateTime fileHW = ParseUtc(file.HighWaterUtc);
            DateTime highWater = Later(fileHW, machineHW);
            DateTime effective = Later(wall, highWater);

            file.HighWaterUtc = effective.ToString(International.Gd);
            file.BuildExpiryUtc = buildTtl.ToString(International.Gd);
            SaveLicense(file);
            WriteTrialRecord(hwId, effective, buildTtl);

            var phase = BuildLifetime.Evaluate(effective);
            // For an expired build, the raw wall time is returned and no rollback is flagged, even
            // though the clamped value has already been saved.
            if (phase == BuildPhase.TrialExpiredBuild)
            {
                clockRolledBack = false;
                return wall;
            }

            // One day of tolerance. With a high water on day 10, a wall clock on day 9.5 isn't
            // flagged, while one on day 8 is.
            clockRolledBack = wall < highWater.AddDays(-1);
            return effective;
        }

        private static DateTime Later(DateTime first, DateTime second) => (first > second) ? first : second;

        /// <summary>
        /// Writes the record on every call, because AdvanceClock saves it, and creates one on first
        /// run. A valid license key returns Active straight away. Otherwise the trial limits decide
        /// between Trial and Expired.
        /// </summary>
        public LicenseInfo GetStatus()
        {
            string hwId = GetHardwareId();
            LicenseFile? license = LoadLicense();
            if (license == null)
            {
                Logger.Log(International.Ha, hwId);
                license = new LicenseFile { FirstRun = DateTime.UtcNow.ToString(International.Gd), LabelsPrinted = 0, HardwareId = hwId, Signature = International.f };
                SaveLicense(license);
            }

            DateTime now = AdvanceClock(license, hwId, out bool clockRolledBack);
            var phase = BuildLifetime.Evaluate(now);

            // A stored key that fails validation doesn't block the result; evaluation falls
            // through to the trial rules.
            if (!string.IsNullOrEmpty(license.LicenseKey))
            {
                Logger.Log(International.HB);
                if (IsValidLicense(license.LicenseKey, hwId))
                {
                    Logger.Log(International.Hb);
                    return new LicenseInfo
                    {
                        State = LicenseState.Active,
                        HardwareId = hwId,
                        LicenseKey = license.LicenseKey,
                        LabelsPrinted = license.LabelsPrinted,
                        Build = phase,
                        ClockRolledBack = clockRolledBack,
                    };
                }
                Logger.Log(International.HC);
            }

            DateTime firstRun = DateTime.Parse(license.FirstRun, null,
                System.Globalization.DateTimeStyles.RoundtripKind);
            double elapsedDays = (now - firstRun).TotalDays;
            // The cast truncates the fraction: 14.9 elapsed days gives 14 used and 1 left, and
            // 15.0 gives 0 left, which is Expired.
            long daysUsed = (long)elapsedDays;
            long daysLeft = TrialDays - daysUsed;
            // Comparing first avoids uint wrap-around when more than 117 labels have been
            // recorded.
            uint labelsLeft = (license.LabelsPrinted >= TrialPrints) ? 0 : TrialPrints - license.LabelsPrinted;

            if (daysLeft <= 0 || labelsLeft == 0)
            {
                return new LicenseInfo
                {
                    State = LicenseState.Expired,
                    HardwareId = hwId,
                    DaysRemaining = 0,
                    LabelsRemaining = 0,
                    LabelsPrinted = license.LabelsPrinted,
                    FirstRun = firstRun,
                    Build = phase,
                    ClockRolledBack = clockRolledBack,
                };
            }

            return new LicenseInfo
            {
                State = LicenseState.Trial,
                HardwareId = hwId,
                DaysRemaining = daysLeft,
                LabelsRemaining = labelsLeft,
                LabelsPrinted = license.LabelsPrinted,
                FirstRun = firstRun,
                Build = phase,
                ClockRolledBack = clockRolledBack,
            };
        }

        /// <summary>
        /// Adds to the stored count and saves. It returns false only when there is no record to
        /// update.
        /// </summary>
        public bool IncrementPrintCount(uint count = 1)
        {
            LicenseFile? license = LoadLicense();
            if (license == null) return false;

            license.LabelsPrinted += count;
            SaveLicense(license);
            return true;
        }

        public bool ActivateLicense(string licenseText)
        {
            string hwId = GetHardwareId();
            if (IsValidLicense(licenseText, hwId))
            {
                // An existing record keeps its FirstRun and label count; a record is created only
                // if none is stored.
                LicenseFile license = LoadLicense() ?? new LicenseFile { FirstRun = DateTime.UtcNow.ToString(International.Gd), HardwareId = hwId };
                license.LicenseKey = licenseText.Trim();
                SaveLicense(license);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts a key only if it decodes with CodecKey, is of kind License, names this hardware
        /// id (case-insensitive), and has not expired. A null ExpiryUtc means the key has no end
        /// date.
        /// </summary>
        private bool IsValidLicense(string licenseText, string hwId)
        {
            var decoded = Sollavik.Licensing.LicenseCodec.TryDecode(licenseText, CodecKey);
            if (decoded == null)
            {
                Logger.Log(International.Hc);
                return false;
            }
            if (decoded.Kind != Sollavik.Licensing.LicenseKind.License) return false;
            if (!string.Equals(decoded.HardwareId, hwId, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Log(International.HD);
                return false;
            }
            if (decoded.ExpiryUtc != null && decoded.ExpiryUtc.Value < DateTime.UtcNow)
            {
                Logger.Log(International.Hd, decoded.ExpiryUtc.Value);
                return false;
            }
            return true;
        }

        private System.Collections.Generic.List<string> LoadResetHistory()
        {
            string? cipherText = ReadResetHistory();
            if (string.IsNullOrEmpty(cipherText)) return new System.Collections.Generic.List<string>();
            // Entries are split on commas, so the separator RecordResetCode joins with has to be a
            // comma for entries to come back one by one.
            return new System.Collections.Generic.List<string>(cipherText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private void RecordResetCode(string record)
        {
            var history = LoadResetHistory();
            history.Add(record);
            WriteResetHistory(string.Join(International.HE, history));
        }

        /// <summary>
        /// Trims the input before hashing, so codes that differ only in surrounding whitespace give
        /// the same hash.
        /// </summary>
        private string HashText(string text) => Sha256Hex(System.Text.Encoding.UTF8.GetBytes(text.Trim()));

        private static string Sha256Hex(byte[] data)
        {
            using (var sha256 = SHA256.Create())
                return BitConverter.ToString(sha256.ComputeHash(data)).Replace(International.Dt, International.f).ToUpper();
        }

        public (bool Ok, string Message) UseResetCode(string inputCode)
        {
            // A reset code must decode as kind Reset, have ResetIndex and CustomerId of at least
            // 1, and match this hardware id. Each of these checks comes before any state changes.
            string hwId = GetHardwareId();
            string trimmed = inputCode.Trim();
            var decoded = Sollavik.Licensing.LicenseCodec.TryDecode(
                trimmed, CodecKey, out var payload);
            if (decoded == null || payload == null || decoded.Kind != Sollavik.Licensing.LicenseKind.Reset)
                return (false, International.Fe);
            if (decoded.ResetIndex < 1 || decoded.CustomerId < 1) return (false, International.Fe);
            if (!string.Equals(decoded.HardwareId, hwId, StringComparison.OrdinalIgnoreCase))
                return (false, International.Ff);

            string record = International.Better + Sha256Hex(payload);
            string? canonical = Sollavik.Licensing.LicenseCodec.CanonicalText(trimmed);
            var applied = LoadResetHistory();
            // A code counts as used if the history holds its payload record, the hash of the
            // trimmed text, or the hash of its canonical text. Only the payload record is added
            // when a code is applied.
            if (applied.Contains(record) || applied.Contains(HashText(trimmed))
                || (canonical != null && applied.Contains(HashText(canonical)))) return (false, International.Fg);

            // A genuinely fresh installation: the date restarts as well.
            var file = LoadLicense() ?? new LicenseFile { HardwareId = hwId };
            file.FirstRun = DateTime.UtcNow.ToString(International.Gd);
            file.LabelsPrinted = 0;
            // Clearing the key drops any activated license, and the machine returns to a fresh
            // trial with zero labels.
            file.LicenseKey = null;
            SaveLicense(file);
            RecordResetCode(record);

            return (true, International.Fh);
        }
    }
}
