namespace Sollavik.Models;

using System.Collections.Generic;

/// <summary>
/// Pure geometry of an A4 (or any) sheet of föremålslappar.
///
/// All dimensions in millimetres. Coordinates are top-left origin.
///
/// Auto-fit rule, including the gaps between cells:
///     columns = floor((usableW + gapX) / (labelW + gapX))
///     rows    = floor((usableH + gapY) / (labelH + gapY))
/// When the user sets an explicit Rows/Columns override, the smaller
/// of the override and the auto calc wins.
///
/// Starting cell: how many cells on the first sheet are already used,
/// counted from the top-left. It reduces the capacity of the first sheet.
/// </summary>
public static class SheetLayout
{
    /// <summary>
    /// Compute how many columns and rows fit on one sheet for the
    /// given label dimensions.
    /// </summary>
    public static (int cols, int rows) AutoFit(SheetSettings s, double labelWMm, double labelHMm)
    {
        // Zero or negative label sizes yield an empty grid instead of dividing by zero or
        // producing a negative count.
        if (labelWMm <= 0 || labelHMm <= 0) return (0, 0);

        double usableW = s.SheetWidthMm  - s.MarginLeftMm - s.MarginRightMm;
        double usableH = s.SheetHeightMm - s.MarginTopMm  - s.MarginBottomMm;

        // Account for inter-cell gaps: total = n*W + (n-1)*gap. Solve for n:
        //   n = floor((usableW + gap) / (W + gap))
        int cols = (int)System.Math.Floor((usableW + s.GapXMm) / (labelWMm + s.GapXMm) + 1e-9);
        // The 1e-9 nudge keeps an exact fit from being lost to rounding; with usable 190, gap 2
        // and label 62 the ratio is exactly 3.0 and must give 3 columns, not 2.
        int rows = (int)System.Math.Floor((usableH + s.GapYMm) / (labelHMm + s.GapYMm) + 1e-9);

        // Margins wider than the sheet make the usable size negative, so the count is clamped at
        // zero.
        return (System.Math.Max(0, cols), System.Math.Max(0, rows));
    }

    /// <summary>
    /// Effective grid, applying user overrides if positive.
    /// </summary>
    public static (int cols, int rows) Grid(SheetSettings s, double labelWMm, double labelHMm)
    {
        var (autoCols, autoRows) = AutoFit(s, labelWMm, labelHMm);
        // An override can only shrink the grid; asking for 5 columns when 3 fit still gives 3, so
        // labels never run off the sheet.
        int cols = s.Columns > 0 ? System.Math.Min(s.Columns, autoCols) : autoCols;
        int rows = s.Rows    > 0 ? System.Math.Min(s.Rows,    autoRows) : autoRows;
        return (cols, rows);
    }

    /// <summary>Total cells available on a sheet (after overrides).</summary>
    public static int PerSheet(SheetSettings s, double labelWMm, double labelHMm)
    {
        var (cols, rows) = Grid(s, labelWMm, labelHMm);
        return cols * rows;
    }

    /// <summary>
    /// Compute the list of (xMm, yMm) cell positions on one sheet, in
    /// the order labels are filled (respecting FillOrder). All cells
    /// of the grid are included.
    /// </summary>
    public static List<SheetCell> Cells(SheetSettings s, double labelWMm, double labelHMm)
    {
        var list = new List<SheetCell>();
        var (cols, rows) = Grid(s, labelWMm, labelHMm);
        if (cols <= 0 || rows <= 0) return list;

        double pitchX = labelWMm + s.GapXMm;
        double pitchY = labelHMm + s.GapYMm;

        // Enumerate all cells in fill order.
        if (s.FillOrder == SheetFillOrder.RowMajor)
        {
            for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
                list.Add(new SheetCell(
                    xMm: s.MarginLeftMm + c * pitchX,
                    yMm: s.MarginTopMm  + r * pitchY,
                    row: r, col: c));
        }
        else
        {
            // Column-major fills down each column before moving right; positions are the same as
            // row-major and only the list order differs.
            for (int c = 0; c < cols; c++)
            for (int r = 0; r < rows; r++)
                list.Add(new SheetCell(
                    xMm: s.MarginLeftMm + c * pitchX,
                    yMm: s.MarginTopMm  + r * pitchY,
                    row: r, col: c));
        }
        return list;
    }

    /// <summary>How many sheets are needed for the given item count.</summary>
    public static int SheetCount(SheetSettings s, double labelWMm, double labelHMm, int count)
    {
        if (count <= 0) return 0;
        int perSheet = PerSheet(s, labelWMm, labelHMm);
        if (perSheet <= 0) return 0;
        // StartCell is 1-based and is clamped so at least one cell stays free on the first sheet;
        // StartCell 0 or 1 means nothing is used.
        int startCell = System.Math.Max(0, System.Math.Min(perSheet - 1, s.StartCell - 1));
        // Worked example: 24 per sheet and StartCell 5 leave 20 cells on the first sheet.
        int firstPage = perSheet - startCell;
        if (count <= firstPage) return 1;
        int rest = count - firstPage;
        // Continuing that example, 50 labels need 1 sheet for 20, then ceil(30 / 24) = 2 more,
        // giving 3 sheets.
        return 1 + (int)System.Math.Ceiling(rest / (double)perSheet);
    }
}
