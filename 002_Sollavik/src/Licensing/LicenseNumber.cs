namespace Sollavik.Licensing
{
    /// <summary>
    /// Licence numbers: 12 digits, the last a Luhn check digit, written with any spaces or dashes
    /// (e.g. 1234-5678-9012).
    /// </summary>
    public static class LicenseNumber
    {
        private const int Digits = 12;

        /// <summary>Only the digits.</summary>
        public static string Normalize(string text)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in text ?? "")
                if (c >= '0' && c <= '9') sb.Append(c);
            return sb.ToString();
        }

        /// <summary>Null for a well-formed number, else what is wrong with it.</summary>
        public static string Describe(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return "Wpisz numer licencji.";
            foreach (char c in text)
                if (!(c >= '0' && c <= '9') && c != '-' && !char.IsWhiteSpace(c))
                    return "Numer licencji może zawierać tylko cyfry, spacje i myślniki.";
            string digits = Normalize(text);
            if (digits.Length != Digits) return "Numer licencji ma " + Digits + " cyfr (wpisano " + digits.Length + ").";
            if (!LuhnValid(digits)) return "Numer licencji jest błędny: cyfra kontrolna się nie zgadza.";
            return null;
        }

        private static bool LuhnValid(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                int d = digits[digits.Length - 1 - i] - '0';
                if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
                sum += d;
            }
            return sum % 10 == 0;
        }
    }
}
