using System;
using System.Security.Cryptography;

namespace Sollavik.Licensing
{
    public enum LicenseKind { License, Reset }

    /// <summary>What an offline key or reset code carries.</summary>
    public sealed class LicenseCodeData
    {
        public LicenseKind Kind { get; set; }
        /// <summary>The 16-hex-character machine id (LicenseService.GetHardwareId) the code is for.</summary>
        public string HardwareId { get; set; }
        /// <summary>Null: the key never expires.</summary>
        public DateTime? ExpiryUtc { get; set; }
        public int ResetIndex { get; set; }
        public int CustomerId { get; set; }
    }

    /// <summary>
    /// Offline licence keys and reset codes. A code is 48 Base32 characters (30 bytes), shown in
    /// groups of six: an 18-byte payload followed by the first 12 bytes of its HMAC-SHA256 under
    /// the program's codec key. Payload: version (1), kind (0 licence, 1 reset), machine id
    /// (8 bytes), expiry as days since 2000-01-01 UTC (2 bytes, 0 = none), reset index (2 bytes),
    /// customer id (4 bytes), all big-endian. Codes are issued by the vendor, who holds the key.
    /// </summary>
    public static class LicenseCodec
    {
        private const int PayloadLength = 18, TagLength = 12, GroupLength = 6;
        private const byte Version = 1;
        private static readonly DateTime Epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static LicenseCodeData TryDecode(string text, byte[] key) => TryDecode(text, key, out _);

        /// <summary>
        /// Null when the text is not a code, the tag does not match or the payload is not one this
        /// version reads. The payload is handed out only for a code whose tag matched.
        /// </summary>
        public static LicenseCodeData TryDecode(string text, byte[] key, out byte[] payload)
        {
            payload = null;
            // Without a key of real length nothing can be verified, and nothing is accepted.
            if (key == null || key.Length < 16) return null;
            string canonical = CanonicalText(text);
            if (canonical == null) return null;
            byte[] raw = Base32.Decode(canonical.Replace("-", ""));
            if (raw == null || raw.Length != PayloadLength + TagLength) return null;

            byte[] body = new byte[PayloadLength];
            Array.Copy(raw, body, PayloadLength);
            byte[] tag;
            using (var hmac = new HMACSHA256(key)) tag = hmac.ComputeHash(body);
            if (!Base32.SameBytes(raw, PayloadLength, tag, TagLength)) return null;
            if (body[0] != Version || body[1] > (byte)LicenseKind.Reset) return null;

            int days = (body[10] << 8) | body[11];
            payload = body;
            return new LicenseCodeData
            {
                Kind = (LicenseKind)body[1],
                HardwareId = BitConverter.ToString(body, 2, 8).Replace("-", ""),
                ExpiryUtc = days == 0 ? (DateTime?)null : Epoch.AddDays(days),
                ResetIndex = (body[12] << 8) | body[13],
                CustomerId = (body[14] << 24) | (body[15] << 16) | (body[16] << 8) | body[17],
            };
        }

        /// <summary>
        /// The one spelling of a code: upper case, no spaces, dashes between groups of six. Null
        /// when the text holds a character that no code has.
        /// </summary>
        public static string CanonicalText(string text)
        {
            string plain = Base32.Strip(text);
            if (plain.Length == 0) return null;
            foreach (char c in plain)
                if (Base32.Alphabet.IndexOf(c) < 0) return null;
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < plain.Length; i += GroupLength)
            {
                if (i > 0) sb.Append('-');
                sb.Append(plain, i, Math.Min(GroupLength, plain.Length - i));
            }
            return sb.ToString();
        }
    }
}
