using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sollavik.Models;

namespace Sollavik.Services;

/// <summary>
/// Чертае един етикет по шаблона му, в милиметри, с начало в горния ляв ъгъл на етикета:
/// текстове, надписи, картинки, баркодове, линии, рамка и при нужда водния знак на пробната версия.
/// </summary>
public static class CardRenderer
{
    internal const string FontName = "Arial";
    internal static readonly FontFamily Family = new FontFamily(FontName);

    // Text is measured with pixel fonts on a pixel canvas and drawn as outlines: GDI+ and
    // libgdiplus then agree on sizes and apply every transform the same way.
    private const float MeasureEm = 100f;
    private static readonly Graphics Measurer = Graphics.FromImage(new Bitmap(1, 1));
    private static readonly Dictionary<FontStyle, Font> MeasureFonts = new();
    private static readonly StringFormat Typographic = TypographicFormat();

    public static void Draw(Graphics g, LabelRow row, TemplateSettings tmpl, bool watermark)
    {
        DrawWithBoxes(g, row, tmpl, watermark);
    }

    /// <summary>
    /// Чертае етикета и връща къде е застанало всяко начертано поле, в мм, с подредбата на потока
    /// (за дизайнера).
    /// </summary>
    public static List<(FieldSettings Field, RectangleF Box)> DrawWithBoxes(Graphics g, LabelRow row, TemplateSettings tmpl, bool watermark)
    {
        return new Card(g, row, tmpl).Draw(watermark).Select(p => (p.F, p.Box)).ToList();
    }

    /// <summary>Ширината на текста в мм при кегел em мм.</summary>
    internal static float Measure(string text, FontStyle style, float em)
    {
        lock (Measurer)
        {
            if (!MeasureFonts.TryGetValue(style, out var font))
                MeasureFonts[style] = font = new Font(Family, MeasureEm, style, GraphicsUnit.Pixel);
            return Measurer.MeasureString(text, font, PointF.Empty, Typographic).Width / MeasureEm * em;
        }
    }

    /// <summary>Запълва текста с горен ляв ъгъл (x, y) и кегел em, в единиците на страницата.</summary>
    internal static void FillText(Graphics g, Brush brush, string text, FontStyle style, float em, float x, float y)
    {
        using var path = new GraphicsPath();
        // The outline is built large and scaled down, so glyph positions are not rounded to whole
        // units.
        path.AddString(text, Family, (int)style, em * MeasureEm, PointF.Empty, Typographic);
        using var m = new Matrix(1 / MeasureEm, 0, 0, 1 / MeasureEm, x, y);
        path.Transform(m);
        g.FillPath(brush, path);
    }

    internal static float Ascent(FontStyle style, float em) => em * Family.GetCellAscent(style) / Family.GetEmHeight(style);
    private static float LineHeight(FontStyle style, float em) => em * Family.GetLineSpacing(style) / Family.GetEmHeight(style);

    private static StringFormat TypographicFormat()
    {
        var fmt = (StringFormat)StringFormat.GenericTypographic.Clone();
        fmt.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        return fmt;
    }

    /// <summary>Едно поле, готово за чертане: мястото му и съдържанието според вида.</summary>
    private sealed class Part
    {
        public FieldSettings F = null!;
        public RectangleF Box;
        public Color Color;
        public List<Line>? Lines;
        public string? Code, Format, Image;
        // In the flow a text field takes the height of its lines; every other field keeps its box.
        public float FlowHeight => Lines != null && F.RotationNorm == 0 ? Lines.Sum(l => l.Height) : Box.Height;
    }

    private sealed class Line
    {
        public readonly List<(string Text, FontStyle Style, float Em, float W)> Items = new();
        public float Width, Ascent, Height;
    }

    private sealed class Card
    {
        private static readonly Regex Pieces = new Regex(@"\n|[ \t]+|[^ \t\n]+");
        private static readonly string[] ImageExts = { "", ".png", ".jpg", ".jpeg", ".gif", ".bmp" };
        private const float MinPt = 3f;

        private readonly Graphics g;
        private readonly LabelRow row;
        private readonly TemplateSettings t;
        private readonly FieldExpressions expr;

        public Card(Graphics g, LabelRow row, TemplateSettings t)
        {
            this.g = g;
            this.row = row;
            this.t = t;
            expr = new FieldExpressions(row, t);
        }

        public List<Part> Draw(bool watermark)
        {
            g.PageUnit = GraphicsUnit.Millimeter;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var parts = Parts();
            foreach (var p in parts) Paint(p);
            if (t.ShowBorder && t.BorderWidthMm > 0)
            {
                // The border stays inside the label: its outer edge sits BorderInsetMm from the edge.
                float bw = (float)t.BorderWidthMm, i = (float)t.BorderInsetMm + bw / 2;
                using var pen = new Pen(Color.Black, bw);
                g.DrawRectangle(pen, i, i, (float)t.WidthMm - 2 * i, (float)t.HeightMm - 2 * i);
            }
            if (watermark) Watermark();
            return parts;
        }

        /// <summary>Полетата, които се чертаят, на местата им (потокът е приложен).</summary>
        private List<Part> Parts()
        {
            var parts = t.Fields.Where(f => f.Visible).Select(Prepare).Where(p => p != null).Select(p => p!).ToList();
            if (t.FlowLayout) Flow(parts);
            return parts;
        }

        /// <summary>Прилага условните стилове и подготвя съдържанието; null — полето не се чертае.</summary>
        private Part? Prepare(FieldSettings f)
        {
            var p = new Part { F = f, Box = new RectangleF((float)f.XMm, (float)f.YMm, (float)f.WidthMm, (float)f.HeightMm) };
            bool bold = f.Bold, italic = false, underline = false, upper = f.UppercaseAll;
            float size = f.FontSize;
            string? color = f.Color;
            // Rules apply in order, so a later matching rule overrides an earlier one.
            foreach (var c in f.Conditions ?? new List<ConditionalStyle>())
            {
                if (!expr.Test(c.When)) continue;
                if (c.Hide == true) return null;
                bold = c.Bold ?? bold;
                italic = c.Italic ?? italic;
                underline = c.Underline ?? underline;
                size = c.FontSize ?? size;
                upper |= c.Uppercase == true;
                if (!string.IsNullOrEmpty(c.Color)) color = c.Color;
            }
            p.Color = TextColors.TryParse(color, out var r, out var gr, out var b) ? Color.FromArgb(r, gr, b) : Color.Black;

            switch (f.FieldType)
            {
                case FieldType.Line:
                    return p;
                case FieldType.Image:
                    p.Image = ImageOf(f);
                    return p.Image == null ? null : p;
                case FieldType.Barcode:
                    string text = expr.TextOf(f).Trim();
                    if (text.Length == 0) text = f.StaticText ?? "";
                    var wb = f.WeightBarcode;
                    p.Format = wb?.Symbology ?? f.BarcodeFormat;
                    // A weight barcode takes the item code from the field's own value, else from the
                    // template's item-code column.
                    p.Code = wb == null ? text : wb.Build(Number(row.WeightGrams()) ?? 0,
                        text.Length > 0 ? text : row.GetFieldText(wb.ItemCodeKey, t), Number(row.Price),
                        customLookup: k => row.GetFieldText(k, t));
                    return string.IsNullOrEmpty(p.Code) ? null : p;
            }

            var segs = string.IsNullOrWhiteSpace(f.Expression)
                ? row.GetFieldSegments(f, t)
                : LabelRow.ParseStyled(expr.TextOf(f), t);
            var style = (bold ? FontStyle.Bold : 0) | (italic ? FontStyle.Italic : 0) | (underline ? FontStyle.Underline : 0);
            var toks = Tokens(segs, style, upper, 1f);
            // An empty field draws nothing, and in the flow it takes no room.
            if (toks.Count == 0) return null;
            if (!string.IsNullOrEmpty(f.Suffix))
                toks.AddRange(Tokens(new[] { TextSegment.Plain(f.Suffix!) }, style, upper, f.SuffixScale));
            bool turned = f.RotationNorm is 90 or 270;
            float w = turned ? p.Box.Height : p.Box.Width, h = turned ? p.Box.Width : p.Box.Height;
            p.Lines = Layout(toks, size, w, f.WordWrap);
            // AutoShrink steps the size down until the lines fit the box; FitWidth handles the
            // width by condensing each line when it is drawn.
            while (f.AutoShrink && size > MinPt
                   && (p.Lines.Sum(l => l.Height) > h + 0.01f || (!f.FitWidth && p.Lines.Max(l => l.Width) > w + 0.01f)))
                p.Lines = Layout(toks, size *= 0.92f, w, f.WordWrap);
            return p;
        }

        private static List<(string Text, FontStyle Style, float K)> Tokens(IEnumerable<TextSegment> segs, FontStyle style, bool upper, float k)
        {
            return segs.SelectMany(s => Pieces.Matches((upper ? s.Text.ToUpperInvariant() : s.Text).Replace("\r\n", "\n")).Cast<Match>()
                .Select(m => (m.Value, style | (s.Bold ? FontStyle.Bold : 0) | (s.Italic ? FontStyle.Italic : 0)
                    | (s.Underline ? FontStyle.Underline : 0) | (s.Strike ? FontStyle.Strikeout : 0), k))).ToList();
        }

        /// <summary>Разбива думите на редове с ширина до width; без wrap редове дава само "\n".</summary>
        private static List<Line> Layout(List<(string Text, FontStyle Style, float K)> toks, float size, float width, bool wrap)
        {
            var lines = new List<Line> { new Line() };
            foreach (var (text, style, k) in toks)
            {
                var line = lines[lines.Count - 1];
                if (text == "\n") { lines.Add(new Line()); continue; }
                float em = Math.Max(size * k, 0.5f) * 25.4f / 72f;
                float w = Measure(text, style, em);
                bool blank = text[0] == ' ' || text[0] == '\t';
                if (wrap && line.Items.Count > 0 && line.Width + w > width + 0.01f)
                {
                    // A space at a break is dropped rather than starting the next line.
                    if (blank) continue;
                    Trim(line);
                    lines.Add(line = new Line());
                }
                line.Items.Add((text, style, em, w));
                line.Width += w;
                line.Ascent = Math.Max(line.Ascent, Ascent(style, em));
                line.Height = Math.Max(line.Height, LineHeight(style, em));
            }
            foreach (var l in lines)
            {
                Trim(l);
                if (l.Items.Count > 0) continue;
                float em = Math.Max(size, 0.5f) * 25.4f / 72f;
                l.Ascent = Ascent(FontStyle.Regular, em);
                l.Height = LineHeight(FontStyle.Regular, em);
            }
            return lines;
        }

        private static void Trim(Line l)
        {
            while (l.Items.Count > 0 && l.Items[l.Items.Count - 1].Text[0] is ' ' or '\t')
            {
                l.Width -= l.Items[l.Items.Count - 1].W;
                l.Items.RemoveAt(l.Items.Count - 1);
            }
        }

        /// <summary>
        /// Поток: полетата се редят отгоре надолу по реда на YMm, от FlowTopMm, с разстояние между
        /// FlowGapMm и FlowGapMaxMm; полетата с AnchorBottom застават долу.
        /// </summary>
        private void Flow(List<Part> parts)
        {
            float H = (float)t.HeightMm, top = (float)t.FlowTopMm;
            var stack = parts.Where(p => !p.F.AnchorBottom).OrderBy(p => p.F.YMm).ToList();
            float bottom = H - top - parts.Where(p => p.F.AnchorBottom).Sum(p => p.FlowHeight);
            float free = bottom - top - stack.Sum(p => p.FlowHeight);
            float gap = stack.Count > 1
                ? Math.Max((float)t.FlowGapMm, Math.Min((float)t.FlowGapMaxMm, free / (stack.Count - 1)))
                : 0;
            float y = top;
            foreach (var p in stack)
            {
                p.Box.Height = p.FlowHeight;
                p.Box.Y = y;
                y += p.Box.Height + gap;
            }
            y = H - top;
            foreach (var p in parts.Where(p => p.F.AnchorBottom).Reverse())
            {
                p.Box.Height = p.FlowHeight;
                p.Box.Y = y -= p.Box.Height;
            }
        }

        private void Paint(Part p)
        {
            var f = p.F;
            var b = p.Box;
            var state = g.Save();
            try
            {
                int rot = f.RotationNorm;
                if (rot != 0)
                {
                    // The box turns about its centre; at 90 and 270 its sides swap.
                    g.TranslateTransform(b.X + b.Width / 2, b.Y + b.Height / 2);
                    g.RotateTransform(rot);
                    b = rot == 180
                        ? new RectangleF(-b.Width / 2, -b.Height / 2, b.Width, b.Height)
                        : new RectangleF(-b.Height / 2, -b.Width / 2, b.Height, b.Width);
                }
                using var brush = new SolidBrush(p.Color);
                if (f.FieldType == FieldType.Line) g.FillRectangle(brush, b);
                else if (p.Image != null) DrawImage(p.Image, b, f.ImageFill);
                else if (p.Code != null) BarcodeService.Draw(g, p.Code, p.Format, b, f.BarcodeShowText, p.Color);
                else if (p.Lines != null) DrawText(p.Lines, b, f, brush);
            }
            finally { g.Restore(state); }
        }

        private void DrawText(List<Line> lines, RectangleF b, FieldSettings f, Brush brush)
        {
            float y = f.AnchorBottom ? b.Bottom - lines.Sum(l => l.Height) : b.Y;
            foreach (var l in lines)
            {
                float k = f.FitWidth && l.Width > b.Width ? b.Width / l.Width : 1f;
                float x = f.Center ? b.X + (b.Width - l.Width * k) / 2 : f.RightAlign ? b.Right - l.Width * k : b.X;
                var state = g.Save();
                g.TranslateTransform(x, y);
                g.ScaleTransform(k, 1);
                float cx = 0;
                // Pieces of different sizes share the line's baseline.
                foreach (var (text, style, em, w) in l.Items)
                {
                    FillText(g, brush, text, style, em, cx, l.Ascent - Ascent(style, em));
                    cx += w;
                }
                g.Restore(state);
                y += l.Height;
            }
        }

        /// <summary>
        /// Без привързване — неподвижният файл (ImagePath, спрямо папката с картинки); с привързване —
        /// снимката на стоката: файлът с името на стойността в ImageFolder или в папката на Сметалото.
        /// </summary>
        private string? ImageOf(FieldSettings f)
        {
            if (string.IsNullOrEmpty(f.Binding))
            {
                if (string.IsNullOrEmpty(f.ImagePath)) return null;
                string path = Path.Combine(TemplateService.ImagesDir, f.ImagePath);
                return File.Exists(path) ? path : null;
            }
            string name = expr.TextOf(f).Trim();
            if (name.Length == 0) return null;
            // Named the way SmetalotoSource saves the pictures.
            name = SmetalotoSource.Sanitize(name);
            string dir = string.IsNullOrWhiteSpace(f.ImageFolder) ? TemplateService.GoodsImagesDir : f.ImageFolder!;
            return ImageExts.Select(e => Path.Combine(dir, name + e)).FirstOrDefault(File.Exists);
        }

        private void DrawImage(string path, RectangleF b, bool fill)
        {
            using var ms = new MemoryStream(File.ReadAllBytes(path));
            using var img = Image.FromStream(ms);
            // ImageFill fills the box height; otherwise the whole picture fits the box. Either way
            // it keeps its proportions and is centred.
            float s = fill ? b.Height / img.Height : Math.Min(b.Width / img.Width, b.Height / img.Height);
            float w = img.Width * s, h = img.Height * s;
            g.DrawImage(img, b.X + (b.Width - w) / 2, b.Y + (b.Height - h) / 2, w, h);
        }

        private void Watermark()
        {
            float W = (float)t.WidthMm, H = (float)t.HeightMm;
            string text = Strings.Label_TrialWatermark;
            // The text runs corner to corner over four fifths of the diagonal.
            float unit = Measure(text, FontStyle.Bold, 1f), em = 0.8f * (float)Math.Sqrt(W * W + H * H) / unit;
            var state = g.Save();
            g.TranslateTransform(W / 2, H / 2);
            g.RotateTransform((float)(-Math.Atan2(H, W) * 180 / Math.PI));
            using var brush = new SolidBrush(Color.FromArgb(90, 128, 128, 128));
            FillText(g, brush, text, FontStyle.Bold, em, -em * unit / 2, -LineHeight(FontStyle.Bold, em) / 2);
            g.Restore(state);
        }

        private static double? Number(string s) => RowFilter.TryNumber(s, out double d) ? d : null;
    }
}
