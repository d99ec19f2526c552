using System;
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Sollavik.Licensing
{
    /// <summary>
    /// Three parts that tell this installation apart: the main board's serial (WMI), Windows'
    /// machine GUID (registry) and the installation id. Each is kept only as 16 hex characters of
    /// its SHA-256; a part that cannot be read stays empty.
    /// </summary>
    public sealed class MachineFingerprint
    {
        public string Board16 { get; private set; } = "";
        public string Machine16 { get; private set; } = "";
        public string Install16 { get; private set; } = "";

        /// <summary>How many parts could be read (0 to 3).</summary>
        public int Available => (Board16.Length > 0 ? 1 : 0) + (Machine16.Length > 0 ? 1 : 0) + (Install16.Length > 0 ? 1 : 0);

        public static MachineFingerprint Collect(Func<string> installId)
        {
            return new MachineFingerprint
            {
                Board16 = Hash16("board", Read(BoardSerial)),
                Machine16 = Hash16("machine", Read(MachineGuid)),
                Install16 = Hash16("install", Read(installId)),
            };
        }

        /// <summary>A source that throws (no WMI, no access) counts as unreadable.</summary>
        private static string Read(Func<string> source)
        {
            try { return source()?.Trim() ?? ""; }
            catch { return ""; }
        }

        private static string BoardSerial()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    string serial = obj["SerialNumber"]?.ToString()?.Trim();
                    if (!string.IsNullOrEmpty(serial)) return serial;
                }
            }
            return "";
        }

        private static string MachineGuid()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                return key?.GetValue("MachineGuid") as string ?? "";
        }

        /// <summary>The part's name goes into the hash, so equal source values of two parts still
        /// give different parts.</summary>
        private static string Hash16(string part, string value)
        {
            if (value.Length == 0) return "";
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(part + ":" + value));
                return BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
        }
    }

    /// <summary>What the licence calls send about this installation.</summary>
    public sealed class LicenseTelemetry
    {
        public string InstallId { get; set; }
        public MachineFingerprint Fingerprint { get; set; }
        public string AppVersion { get; set; }
        public string OsVersion { get; set; }
        public long? DiskFreeBytes { get; set; }
    }
}
