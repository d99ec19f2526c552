/*
 * Draws three textile-care symbols as 100×100 transparent PNG files in the shared folder under the
 * program's CommonApplicationData folder. Ensure creates that folder and hands each symbol's
 * drawing steps to Draw. Draw prepares the bitmap, antialiasing and a 5-pixel black pen, then
 * saves the file only when it does not exist yet. PathOf gives callers the file for each constant.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Sollavik.Services
{
    /// <summary>
    /// Символы ухода за текстилем для шаблона Galroza: рисуются один раз в общую папку данных,
    /// как логотип BeldavexLogo.
    /// </summary>
    public static class TextileCare
    {
        /// <summary>Стирка при 30 °C.</summary>
        public const string Wash30 = "care-wash-30.png";
        /// <summary>Глажка при низкой температуре.</summary>
        public const string IronLow = "care-iron-1.png";
        /// <summary>Не отбеливать.</summary>
        public const string NoBleach = "care-no-bleach.png";

        /// <summary>
        /// All three constants resolve into the same folder, so creating the folder from Wash30's
        /// path serves every symbol.
        /// </summary>
        public static string PathOf(string file) => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            LOC.FOLDER_APP, LOC.FOLDER_SHARED, file);

        /// <summary>Создаёт недостающие картинки; ошибки только пишутся в лог.</summary>
        public static void Ensure()
        {
            // A single try covers all three symbols. A failure skips the ones after it but leaves
            // files already written; a later call retries only the files that are still missing.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PathOf(Wash30)));
                // Coordinates are pixels on the 100×100 canvas; stroke ends near the edges stay
                // inside it even with the 5-pixel pen width.
                Draw(Wash30, (g, pen) =>
                {
                    // корыто с волной и температурой
                    g.DrawLines(pen, new[] { new PointF(10, 30), new PointF(20, 85), new PointF(80, 85), new PointF(90, 30) });
                    g.DrawBezier(pen, 10, 30, 30, 18, 45, 42, 60, 30);
                    g.DrawBezier(pen, 60, 30, 72, 20, 82, 38, 90, 30);
                    using (var font = new Font(FontFamily.GenericSansSerif, 26f, FontStyle.Bold, GraphicsUnit.Pixel))
                        g.DrawString("30", font, Brushes.Black, 32, 44);
                });
                Draw(IronLow, (g, pen) =>
                {
                    // утюг с одной точкой
                    g.DrawLines(pen, new[] { new PointF(12, 78), new PointF(88, 78), new PointF(88, 40), new PointF(40, 40), new PointF(12, 78) });
                    g.DrawLine(pen, 50, 40, 58, 26);
                    g.DrawLine(pen, 58, 26, 88, 26);
                    g.FillEllipse(Brushes.Black, 58, 54, 10, 10);
                });
                Draw(NoBleach, (g, pen) =>
                {
                    // перечёркнутый треугольник
                    g.DrawPolygon(pen, new[] { new PointF(50, 12), new PointF(90, 84), new PointF(10, 84) });
                    g.DrawLine(pen, 18, 12, 82, 88);
                    g.DrawLine(pen, 82, 12, 18, 88);
                });
            }
            catch (Exception ex)
            {
                Logger.Log("Символы ухода не созданы: {0}", ex.Message);
            }
        }

        private static void Draw(string file, Action<Graphics, Pen> draw)
        {
            string path = PathOf(file);
            // An existing file is kept as it is, so a change to the drawing steps does not replace
            // symbols already on disk.
            if (File.Exists(path)) return;
            using (var bmp = new Bitmap(100, 100, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp))
                using (var pen = new Pen(Color.Black, 5f))
                {
                    // A transparent clear on the 32-bit ARGB bitmap leaves everything outside the
                    // strokes transparent in the saved PNG.
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    draw(g, pen);
                }
                bmp.Save(path, ImageFormat.Png);
            }
        }
    }
}
