using System;
using System.Security.Cryptography;

namespace Sollavik.Licensing
{
    public enum VoucherResult { Ok, BadLength, BadCharacter, BadCheckDigit, BadPayload, BadMac, WrongProduct, WrongMachine, AlreadyUsed }

    public sealed class VoucherData
    {
        /// <summary>The voucher's serial number for this licence; each is applied once.</summary>
        public int Index { get; set; }
        /// <summary>Days the voucher adds to the term.</summary>
        public int Days { get; set; }
    }

    /// <summary>
    /// Offline vouchers that extend a licence without the server. A voucher is 25 Base32
    /// characters (usually typed in groups of five): 24 carry 15 bytes, the 25th is a Luhn mod 32
    /// check character over them that catches typing errors. The 15 bytes are an 8-byte payload
    /// (product, machine value of 24 bits, index and days, big-endian) and the first 7 bytes of its
    /// HMAC-SHA256 under the licence's voucher key.
    /// </summary>
    public static class OfflineVoucher
    {
        private const int Length = 25, PayloadLength = 8, MacLength = 7;

        /// <summary>24 bits of the licence's fingerprint parts: a voucher works only on that machine.</summary>
        public static int Machine24(string board16, string machine16, string install16)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(board16 + "|" + machine16 + "|" + install16));
                return (hash[0] << 16) | (hash[1] << 8) | hash[2];
            }
        }

        /// <summary>Upper case, without spaces and dashes.</summary>
        public static string Normalize(string code) => Base32.Strip(code);

        /// <summary>The checks run from the cheapest to the ones that need the key; data is set only for Ok.</summary>
        public static VoucherResult Verify(string code, byte[] key, int productCode, int machine24,
                                           Func<int, bool> isUsed, out VoucherData data)
        {
            data = null;
            string text = Normalize(code);
            if (text.Length != Length) return VoucherResult.BadLength;
            foreach (char c in text)
                if (Base32.Alphabet.IndexOf(c) < 0) return VoucherResult.BadCharacter;
            if (Base32.Alphabet[CheckValue(text.Substring(0, Length - 1))] != text[Length - 1]) return VoucherResult.BadCheckDigit;

            byte[] raw = Base32.Decode(text.Substring(0, Length - 1));
            byte[] payload = new byte[PayloadLength];
            Array.Copy(raw, payload, PayloadLength);
            int product = payload[0];
            int machine = (payload[1] << 16) | (payload[2] << 8) | payload[3];
            int index = (payload[4] << 8) | payload[5];
            int days = (payload[6] << 8) | payload[7];
            if (index < 1 || days < 1) return VoucherResult.BadPayload;

            // An empty key would let anyone compute the tag, so it verifies nothing.
            if (key == null || key.Length == 0) return VoucherResult.BadMac;
            byte[] mac;
            using (var hmac = new HMACSHA256(key)) mac = hmac.ComputeHash(payload);
            if (!Base32.SameBytes(raw, PayloadLength, mac, MacLength)) return VoucherResult.BadMac;

            if (product != productCode) return VoucherResult.WrongProduct;
            if (machine != machine24) return VoucherResult.WrongMachine;
            if (isUsed(index)) return VoucherResult.AlreadyUsed;

            data = new VoucherData { Index = index, Days = days };
            return VoucherResult.Ok;
        }

        /// <summary>Luhn mod 32: every second value from the right is doubled and folded.</summary>
        private static int CheckValue(string body)
        {
            int sum = 0, factor = 2;
            for (int i = body.Length - 1; i >= 0; i--)
            {
                int addend = factor * Base32.Alphabet.IndexOf(body[i]);
                sum += addend / 32 + addend % 32;
                factor = 3 - factor;
            }
            return (32 - sum % 32) % 32;
        }
    }
}
