using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;
using Sollavik.Models;

namespace Sollavik.Services;

/// <summary>
/// Печат на етикети през System.Drawing.Printing: по един етикет на страница или, при включен
/// лист, по един лист на страница чрез SheetRenderer.
/// </summary>
public class PrintService
{
    public static IEnumerable<string> GetPrinters() => PrinterSettings.InstalledPrinters.Cast<string>().ToList();

    /// <summary>Какво пречи на принтера да печата, или null когато е готов.</summary>
    public static string? PrinterProblem(string printer)
    {
        if (!GetPrinters().Contains(printer, StringComparer.OrdinalIgnoreCase)) return Strings.Printer_NotFound;
        return Environment.OSVersion.Platform == PlatformID.Win32NT ? SpoolerProblem(printer) : null;
    }

    public void Print(List<LabelRow> rows, TemplateSettings t, string printer, int copies, bool watermark, Action<string> warn)
    {
        var (w, h, pages) = Pages(PrintQueue.Expand(rows, copies), t, watermark);
        // Printing lengthwise feeds the label along its long side: the paper is the label turned,
        // and the landscape page turns the drawing back.
        bool turn = t.PrintLengthwise && !(t.Sheet?.Enabled ?? false);
        using var doc = new PrintDocument { DocumentName = t.Name ?? "" };
        doc.PrinterSettings.PrinterName = printer;
        doc.DefaultPageSettings.PaperSize = new PaperSize(nameof(PaperKind.Custom), Hundredths(turn ? h : w),
            Hundredths(turn ? w : h));
        doc.DefaultPageSettings.Landscape = turn;
        int next = 0;
        bool warned = false;
        doc.PrintPage += (_, e) =>
        {
            var bounds = e.PageSettings.Bounds;
            if (!warned && (bounds.Width * 0.254 + 1 < w || bounds.Height * 0.254 + 1 < h))
            {
                warned = true;
                warn?.Invoke(string.Format(Strings.Print_PaperSmaller, w, h, bounds.Width * 0.254, bounds.Height * 0.254));
            }
            var g = e.Graphics!;
            g.PageUnit = GraphicsUnit.Millimeter;
            // The printer's graphics start at its printable area; the labels are placed from the
            // paper's corner.
            g.TranslateTransform(-e.PageSettings.HardMarginX * 0.254f, -e.PageSettings.HardMarginY * 0.254f);
            pages[next++](g);
            e.HasMorePages = next < pages.Count;
        };
        doc.Print();
    }

    /// <summary>
    /// Страниците за печат и за PDF: размерът им в мм и как се чертае всяка — лист с етикети или
    /// един етикет.
    /// </summary>
    internal static (double w, double h, List<Action<Graphics>> pages) Pages(IList<LabelRow> items, TemplateSettings t, bool watermark)
    {
        if (items.Count == 0) throw new InvalidOperationException(Strings.Output_NoLabels);
        var sheet = t.Sheet;
        if (sheet == null || !sheet.Enabled)
            return (t.WidthMm, t.HeightMm, items.Select(r => (Action<Graphics>)(g => CardRenderer.Draw(g, r, t, watermark))).ToList());
        var split = SheetRenderer.Split(items, t, sheet);
        if (split.Count == 0) throw new InvalidOperationException(Strings.Output_SheetHoldsNone);
        return (sheet.SheetWidthMm, sheet.SheetHeightMm, split
            .Select(p => (Action<Graphics>)(g => SheetRenderer.DrawSheet(g, items, p.from, p.count, p.cellOffset, t, sheet, watermark)))
            .ToList());
    }

    private static int Hundredths(double mm) => (int)Math.Round(mm / 0.254);

    // Printer status from the Windows spooler (PRINTER_INFO_2).
    private static readonly (int bit, string text)[] StatusTexts =
    {
        (0x1, Strings.Printer_Paused), (0x2, Strings.Printer_Error), (0x8, Strings.Printer_PaperJam),
        (0x10, Strings.Printer_PaperOut), (0x80, Strings.Printer_Offline), (0x400000, Strings.Printer_DoorOpen),
    };

    private static string? SpoolerProblem(string printer)
    {
        if (!OpenPrinter(printer, out var handle, IntPtr.Zero)) return null;
        try
        {
            GetPrinter(handle, 2, IntPtr.Zero, 0, out int need);
            if (need <= 0) return null;
            var buf = Marshal.AllocHGlobal(need);
            try
            {
                if (!GetPrinter(handle, 2, buf, need, out need)) return null;
                // Thirteen pointers come first, then Attributes, Priority, DefaultPriority,
                // StartTime, UntilTime and Status.
                int attributes = Marshal.ReadInt32(buf, 13 * IntPtr.Size);
                int status = Marshal.ReadInt32(buf, 13 * IntPtr.Size + 5 * 4);
                // "Use printer offline" is an attribute, not a status bit.
                if ((attributes & 0x400) != 0) status |= 0x80;
                var texts = StatusTexts.Where(s => (status & s.bit) != 0).Select(s => s.text).ToList();
                return texts.Count == 0 ? null : string.Join(", ", texts);
            }
            finally { Marshal.FreeHGlobal(buf); }
        }
        finally { ClosePrinter(handle); }
    }

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool OpenPrinter(string name, out IntPtr handle, IntPtr defaults);

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetPrinter(IntPtr handle, int level, IntPtr buffer, int size, out int needed);

    [DllImport("winspool.drv")]
    private static extern bool ClosePrinter(IntPtr handle);
}
