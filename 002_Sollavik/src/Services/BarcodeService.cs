namespace Sollavik.Services
{
    /// <summary>Штрихкоды этикеток.</summary>
    public static class BarcodeService
    {
        /// <summary>Контрольная цифра EAN/UPC (mod 10, веса 3 и 1 справа налево) для кода без неё.</summary>
        public static int Checksum(string payload)
        {
            int sum = 0;
            bool three = true;
            for (int i = payload.Length - 1; i >= 0; i--)
            {
                int digit = payload[i] - '0';
                sum += three ? digit * 3 : digit;
                three = !three;
            }
            return (10 - sum % 10) % 10;
        }
    }
}
