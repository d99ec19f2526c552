/*
 * Keeps a shared logo PNG in the machine-wide application data folder and draws a placeholder when
 * no usable image is there. A text sidecar next to the image, holding a marker string, tells a
 * generated placeholder apart from a logo placed there by other means. Ensure leaves an image that
 * has no sidecar alone, reuses a placeholder whose sidecar starts with the marker, and otherwise
 * redraws the image and rewrites the sidecar. Render draws three layers: spaced lettering, a
 * filled wavy band under it, and a small label in the lower right corner.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace Sollavik.Services
{
    public static class BeldavexLogo
    {
        /// <summary>
        /// Written into the sidecar after rendering; Ensure compares the sidecar's start against it
        /// ordinally, so a sidecar holding other text causes a redraw.
        /// </summary>
        private const string Marker = "заместител v2";

        public static string Path => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            LOC.FOLDER_APP, LOC.FOLDER_SHARED, LOC.GALIN_LOGO_FILE);

        /// <summary>
        /// True when the image and its sidecar both exist; the sidecar's text is not read here, and
        /// any exception from the checks gives false.
        /// </summary>
        public static bool IsPlaceholder
        {
            get
            {
                try
                {
                    var sidecar = System.IO.Path.ChangeExtension(Path, LOC.TXT_EXT);
                    return File.Exists(Path) && File.Exists(sidecar);
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Returns the logo path even after a logged failure, so the caller may get a path whose
        /// file does not exist.
        /// </summary>
        public static string Ensure()
        {
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
                var sidecar = System.IO.Path.ChangeExtension(Path, LOC.TXT_EXT);
                if (File.Exists(Path))
                {
                    // An existing image with no sidecar is treated as supplied from elsewhere and
                    // is not overwritten.
                    if (!File.Exists(sidecar))
                        return Path;
                    if (File.Exists(sidecar) &&
                        File.ReadAllText(sidecar).StartsWith(Marker, StringComparison.Ordinal))
                        return Path;
                }

                // Reached when there is no image, or when the sidecar's text does not start with
                // the marker. The image is saved before the marker is written, so a failed render
                // leaves no fresh marker.
                Render(Path);
                File.WriteAllText(sidecar, Marker);
            }
            catch (Exception ex)
            {
                Logger.Log(LOC.GALIN_LOGO_GENERATE_FAIL, ex.Message);
            }
            return Path;
        }

        private static void Render(string path)
        {
            using (var bmp = new Bitmap(900, 260, PixelFormat.Format32bppArgb))
            {
                bmp.SetResolution(300f, 300f);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                    var ink = Color.FromArgb(88, 88, 88);

                    using (var font = new Font(LOC.GALIN_LOGO_FONT, 160f, FontStyle.Bold, GraphicsUnit.Pixel))
                    using (var brush = new SolidBrush(ink))
                    {
                        var glyphWidths = new float[LOC.GALIN_LOGO_TEXT.Length];
                        float glyphTotal = 0f;
                        for (int i = 0; i < LOC.GALIN_LOGO_TEXT.Length; i++)
                        {
                            glyphWidths[i] = g.MeasureString(
                                LOC.GALIN_LOGO_TEXT[i].ToString(), font,
                                PointF.Empty, StringFormat.GenericTypographic).Width;
                            glyphTotal += glyphWidths[i];
                        }

                        // Shares the free width between the gaps, with a 15 px margin on each
                        // side. For example, five letters measuring 600 px in total give (870 −
                        // 600) / 4 = 67.5 px gaps, and the last letter ends at x 885.
                        var pitch = (900f - 30f - glyphTotal) / (LOC.GALIN_LOGO_TEXT.Length - 1);
                        var x = 15f;

                        for (int i = 0; i < LOC.GALIN_LOGO_TEXT.Length; i++)
                        {
                            g.DrawString(LOC.GALIN_LOGO_TEXT[i].ToString(), font, brush,
                                x, 0f, StringFormat.GenericTypographic);
                            x += glyphWidths[i] + pitch;
                        }
                    }

                    using (var tail = new GraphicsPath())
                    using (var tailBrush = new SolidBrush(ink))
                    {
                        var top = 176f;
                        var wag = 14f;

                        // The upper and lower Bézier edges run from x 12 to 888 around y 176, with
                        // the lower edge about 20–24 px below. Closing the figure makes them one
                        // filled wavy band.
                        tail.AddBezier(12f, top + wag,
                                       270f, top - wag,
                                       558f, top + wag * 1.4f,
                                       888f, top - wag * 0.4f);
                        tail.AddLine(888f, top - wag * 0.4f + 20f, 888f, top - wag * 0.4f);
                        tail.AddBezier(888f, top - wag * 0.4f + 20f,
                                       558f, top + wag * 1.4f + 24f,
                                       270f, top - wag + 24f,
                                       12f, top + wag + 20f);
                        tail.CloseFigure();

                        g.FillPath(tailBrush, tail);
                    }

                    using (var small = new Font(LOC.GALIN_LOGO_FONT, 34f, FontStyle.Regular, GraphicsUnit.Pixel))
                    using (var sb = new SolidBrush(ink))
                    {
                        var text = LOC.GALIN_LOGO_LABEL;
                        var size = g.MeasureString(text, small);
                        // The label is placed 14 px from the right edge and 2 px from the bottom,
                        // using its measured size.
                        g.DrawString(text, small, sb,
                            900f - size.Width - 14f,
                            260f - size.Height - 2f);
                    }
                }

                bmp.Save(path, ImageFormat.Png);
            }
        }
    }
}
