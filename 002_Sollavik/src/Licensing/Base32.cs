namespace Sollavik.Licensing
{
    /// <summary>
    /// Crockford's Base32 alphabet (no I, L, O, U), used by the typed codes: offline keys, reset
    /// codes and vouchers. Five bits per character, most significant bit first.
    /// </summary>
    internal static class Base32
    {
        internal const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

        /// <summary>Null when a character is outside the alphabet. Trailing bits that do not fill
        /// a byte are dropped.</summary>
        internal static byte[] Decode(string text)
        {
            var bytes = new byte[text.Length * 5 / 8];
            int buffer = 0, bits = 0, n = 0;
            foreach (char c in text)
            {
                int v = Alphabet.IndexOf(c);
                if (v < 0) return null;
                buffer = (buffer << 5) | v;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes[n++] = (byte)(buffer >> bits);
                    buffer &= (1 << bits) - 1;
                }
            }
            return bytes;
        }

        /// <summary>Typed codes are read without case, spaces or dashes.</summary>
        internal static string Strip(string text)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in text ?? "")
                if (!char.IsWhiteSpace(c) && c != '-') sb.Append(char.ToUpperInvariant(c));
            return sb.ToString();
        }

        /// <summary>Constant-time comparison of the first <paramref name="length"/> bytes, so a
        /// forged tag cannot be found byte by byte.</summary>
        internal static bool SameBytes(byte[] a, int aOffset, byte[] b, int length)
        {
            int diff = 0;
            for (int i = 0; i < length; i++) diff |= a[aOffset + i] ^ b[i];
            return diff == 0;
        }
    }
}
