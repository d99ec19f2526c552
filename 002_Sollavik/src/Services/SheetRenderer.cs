/*
 * Lays a run of label rows out onto one printed or previewed sheet and works out how a whole list
 * splits into sheets. Split turns the rows into (from, count, cellOffset) triples, and each triple
 * feeds one DrawSheet call. DrawSheet gets cell positions from SheetLayout, draws each card in its
 * cell through CardRenderer.Draw, then adds separators and cut marks on top. All coordinates are
 * in millimetres.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sollavik.Models;

namespace Sollavik.Services;

/// <summary>
/// Подрежда много етикети върху един лист — за PrintDocument или за екранен
/// преглед. Всеки етикет се чертае с CardRenderer.Draw в своята клетка, в милиметри.
/// </summary>
public static class SheetRenderer
{
    public static int DrawSheet(Graphics g, IList<LabelRow> rows, int from, int count, int cellOffset,
                                TemplateSettings tmpl, SheetSettings sheet, bool watermark)
    {
        // The cell positions and template sizes below are millimetres, so the page unit must be
        // set before any drawing.
        g.PageUnit = GraphicsUnit.Millimeter;

        var cells = SheetLayout.Cells(sheet, tmpl.WidthMm, tmpl.HeightMm);
        if (cells.Count == 0) return 0;

        int done = 0;
        // Stops at whichever runs out first: cells, the requested count or the rows. For example,
        // 10 cells, cellOffset 8 and count 5 draw only 2 cards.
        for (int c = cellOffset, i = 0; c < cells.Count && i < count && from + i < rows.Count; i++, c++)
        {
            var cell = cells[c];
            var row = rows[from + i];
            // Save and Restore keep one card's translation and clip from carrying into the next,
            // and finally restores them even if Draw throws.
            var saved = g.Save();
            try
            {
                g.TranslateTransform((float)cell.XMm, (float)cell.YMm);
                // Clipping to the template size keeps a card from painting over its neighbours.
                g.SetClip(new RectangleF(0, 0, (float)tmpl.WidthMm, (float)tmpl.HeightMm));
                CardRenderer.Draw(g, row, tmpl, watermark);
            }
            finally { g.Restore(saved); }
            done++;
        }

        if (sheet.SeparatorLines) DrawSeparators(g, sheet, cells, tmpl);
        // Cut marks go only on cells that got a card, cellOffset through cellOffset + done - 1.
        if (sheet.CutMarks) DrawCutMarks(g, cells, tmpl, cellOffset, done);
        return done;
    }

    /// <summary>
    /// Тънки сиви линии през средата на всяка междина между етикетите — по цялата
    /// решетка от колони и редове.
    /// </summary>
    public static void DrawSeparators(Graphics g, SheetSettings sheet, IList<SheetCell> cells, TemplateSettings tmpl)
    {
        if (cells.Count == 0) return;
        var (cols, rows) = SheetLayout.Grid(sheet, tmpl.WidthMm, tmpl.HeightMm);
        if (cols <= 0 || rows <= 0) return;

        float W = (float)tmpl.WidthMm, H = (float)tmpl.HeightMm;
        float x0 = (float)cells[0].XMm, y0 = (float)cells[0].YMm;
        float gx = (float)sheet.GapXMm, gy = (float)sheet.GapYMm;
        // Outer edge of the grid. With 3 columns, W 50 and gx 2, right is x0 + 154.
        float right = x0 + cols * W + (cols - 1) * gx;
        float bottom = y0 + rows * H + (rows - 1) * gy;

        // The width is floored at 0.05 mm, so a zero or negative setting still draws a visible
        // line.
        using var pen = new Pen(Color.FromArgb(150, 150, 150), (float)System.Math.Max(0.05, sheet.SeparatorWidthMm));
        if (sheet.SeparatorDashed)
        {
            pen.DashStyle = DashStyle.Dash;
            pen.DashPattern = new float[] { 6, 3 };
        }
        for (int i = 1; i < cols; i++)
        {
            // Middle of the gap after column i. With i 1, W 50 and gx 2, this gives x0 + 51.
            float xm = x0 + i * W + (i - 1) * gx + gx / 2;
            g.DrawLine(pen, xm, y0, xm, bottom);
        }
        for (int i = 1; i < rows; i++)
        {
            float ym = y0 + i * H + (i - 1) * gy + gy / 2;
            g.DrawLine(pen, x0, ym, right, ym);
        }
    }

    /// <summary>
    /// Малки кръстчета при ъглите на всеки етикет — за точно изрязване.
    /// </summary>
    private static void DrawCutMarks(Graphics g, IList<SheetCell> cells, TemplateSettings tmpl,
                                     int offset, int done)
    {
        using var pen = new Pen(Color.FromArgb(120, 120, 120), 0.1f);
        float w = (float)tmpl.WidthMm, h = (float)tmpl.HeightMm;
        // Each arm runs from 0.4 mm off the corner out to 2.5 mm, so the marks never touch the
        // card edge.
        float arm = 2.5f;
        for (int i = offset; i < offset + done && i < cells.Count; i++)
        {
            float x = (float)cells[i].XMm, y = (float)cells[i].YMm;
            // горен ляв, горен десен, долен ляв, долен десен
            g.DrawLine(pen, x - arm, y, x - 0.4f, y); g.DrawLine(pen, x, y - arm, x, y - 0.4f);
            g.DrawLine(pen, x + w + 0.4f, y, x + w + arm, y); g.DrawLine(pen, x + w, y - arm, x + w, y - 0.4f);
            g.DrawLine(pen, x - arm, y + h, x - 0.4f, y + h); g.DrawLine(pen, x, y + h + 0.4f, x, y + h + arm);
            g.DrawLine(pen, x + w + 0.4f, y + h, x + w + arm, y + h); g.DrawLine(pen, x + w, y + h + 0.4f, x + w, y + h + arm);
        }
    }

    /// <summary>
    /// Разпределя <paramref name="rows"/> в списък от листове — първият започва
    /// от клетка StartCell - 1, следващите от нулата. Всеки резултат е
    /// (fromRow, count, cellOffset) за една DrawSheet-страница.
    /// </summary>
    public static List<(int from, int count, int cellOffset)> Split(
        IList<LabelRow> rows, TemplateSettings tmpl, SheetSettings sheet)
    {
        var pages = new List<(int, int, int)>();
        int perSheet = SheetLayout.PerSheet(sheet, tmpl.WidthMm, tmpl.HeightMm);
        if (perSheet <= 0 || rows.Count == 0) return pages;

        // StartCell is 1-based. It is clamped so 0 or less starts at the first cell and anything
        // past the sheet starts at the last cell.
        int offset = System.Math.Max(0, System.Math.Min(perSheet - 1, sheet.StartCell - 1));
        // With 12 cells per sheet, StartCell 5 and 20 rows, the pages are (0, 8, 4) and (8, 12,
        // 0).
        int count = System.Math.Min(perSheet - offset, rows.Count);
        pages.Add((0, count, offset));

        int done = count;
        while (done < rows.Count)
        {
            count = System.Math.Min(perSheet, rows.Count - done);
            pages.Add((done, count, 0));
            done += count;
        }
        return pages;
    }
}
