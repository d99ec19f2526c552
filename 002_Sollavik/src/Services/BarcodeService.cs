using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using ZXing;
using ZXing.Common;

namespace Sollavik.Services
{
    /// <summary>Штрихкоды этикеток.</summary>
    public static class BarcodeService
    {
        /// <summary>Виды кодов для полей: id — имя ZXing.BarcodeFormat, label — для списка.</summary>
        public static IEnumerable<(string id, string label)> Symbologies { get; } = new[]
        {
            ("EAN_13", "EAN-13"), ("EAN_8", "EAN-8"), ("CODE_128", "Code 128"), ("QR_CODE", "QR код"),
        };

        public static string DefaultFormat => Strings.DefaultSymbology();

        private static readonly Dictionary<EncodeHintType, object> Hints = new Dictionary<EncodeHintType, object>
        {
            // Тихая зона — забота поля на этикетке, UTF-8 — для кириллицы в QR.
            [EncodeHintType.MARGIN] = 0,
            [EncodeHintType.CHARACTER_SET] = "UTF-8",
        };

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

        /// <summary>
        /// Рисует код в прямоугольнике r (единицы страницы): линейный — штрихи на всю ширину и
        /// при showText цифры под ними, двумерный — квадрат по центру. Содержимое, которое
        /// формат не принимает, не рисуется.
        /// </summary>
        public static void Draw(Graphics g, string content, string? format, RectangleF r, bool showText, Color color)
        {
            if (string.IsNullOrEmpty(content) || !Enum.TryParse(format ?? DefaultFormat, out BarcodeFormat kind)) return;
            BitMatrix m;
            try { m = new MultiFormatWriter().encode(content, kind, 0, 0, Hints); }
            catch (Exception) { return; }

            var smoothing = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.None;
            using var brush = new SolidBrush(color);
            if (m.Height > 1)
            {
                float module = Math.Min(r.Width, r.Height) / Math.Max(m.Width, m.Height);
                float x0 = r.X + (r.Width - m.Width * module) / 2, y0 = r.Y + (r.Height - m.Height * module) / 2;
                for (int y = 0; y < m.Height; y++)
                    Runs(m, y, (x, n) => g.FillRectangle(brush, x0 + x * module, y0 + y * module, n * module, module));
            }
            else
            {
                // Цифры занимают пятую часть высоты, но не шире кода.
                float text = showText ? Math.Min(r.Height / 5, r.Width / Math.Max(1, content.Length) * 1.6f) : 0;
                float module = r.Width / m.Width, bars = r.Height - text * 1.1f;
                Runs(m, 0, (x, n) => g.FillRectangle(brush, r.X + x * module, r.Y, n * module, bars));
                // EAN given without its check digit is shown with the digit the writer added.
                if ((kind == BarcodeFormat.EAN_13 && content.Length == 12) || (kind == BarcodeFormat.EAN_8 && content.Length == 7))
                    content += Checksum(content).ToString(CultureInfo.InvariantCulture);
                if (text > 0)
                    CardRenderer.FillText(g, brush, content, FontStyle.Regular, text,
                        r.X + (r.Width - CardRenderer.Measure(content, FontStyle.Regular, text)) / 2,
                        r.Bottom - CardRenderer.Ascent(FontStyle.Regular, text));
            }
            g.SmoothingMode = smoothing;
        }

        /// <summary>Непрерывные тёмные отрезки строки y: начало и длина в модулях.</summary>
        private static void Runs(BitMatrix m, int y, Action<int, int> run)
        {
            for (int x = 0; x < m.Width; x++)
            {
                if (!m[x, y]) continue;
                int start = x;
                while (x < m.Width && m[x, y]) x++;
                run(start, x - start);
            }
        }
    }
}
