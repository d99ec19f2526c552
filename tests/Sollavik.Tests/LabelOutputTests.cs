/*
 * These tests render labels and sheets into bitmaps at ten pixels per millimetre, then count dark
 * pixels inside rectangles given in millimetres. Each assertion therefore checks that ink appears
 * where a field stands and nowhere else. Canvas sets the bitmap resolution to match that scale, so
 * the renderers' millimetre positions fall on the pixels that Ink reads back. Further tests check
 * PdfService page counts, copy expansion in PrintQueue and the message for a printer that is not
 * found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using PdfSharp.Pdf.IO;
using Sollavik.Models;
using Sollavik.Services;
using Xunit;

namespace Sollavik.Tests
{
    // The window runs the licence checks before it prints or exports; these tests start behind them.
    public class LabelOutputTests
    {
        /// <summary>
        /// Both the bitmap size and its resolution derive from this scale. Ten pixels per
        /// millimetre is 254 DPI.
        /// </summary>
        private const int PxPerMm = 10;

        private static Bitmap Canvas(double wMm, double hMm, Action<Graphics> draw)
        {
            // A 60 × 40 mm label becomes a 600 × 400 pixel bitmap, truncated to whole pixels.
            var bmp = new Bitmap((int)(wMm * PxPerMm), (int)(hMm * PxPerMm));
            // At 25.4 mm per inch, 25.4 × 10 gives 254 DPI. Drawing that scales by the bitmap's
            // DPI then puts one millimetre on ten pixels.
            bmp.SetResolution(25.4f * PxPerMm, 25.4f * PxPerMm);
            using (var g = Graphics.FromImage(bmp))
            {
                // The white background means every pixel darker than the threshold in Ink counts
                // as ink.
                g.Clear(Color.White);
                draw(g);
            }
            return bmp;
        }

        /// <summary>Pixels that are not white inside a rectangle given in millimetres.</summary>
        private static int Ink(Bitmap bmp, double x, double y, double w, double h)
        {
            // The rectangle is half-open and its edges truncate to pixels, so x = 5.5 mm starts at
            // pixel 55. Pixels with brightness of 0.95 or more are ignored, which keeps pale
            // anti-aliased fringes out of the count.
            int n = 0;
            for (int px = (int)(x * PxPerMm); px < (int)((x + w) * PxPerMm); px++)
                for (int py = (int)(y * PxPerMm); py < (int)((y + h) * PxPerMm); py++)
                    if (bmp.GetPixel(px, py).GetBrightness() < 0.95f) n++;
            return n;
        }

        /// <summary>
        /// The Id joins x and y, so fields at different corners get different Ids. Every field uses
        /// font size 14.
        /// </summary>
        private static FieldSettings Field(FieldType type, double x, double y, double w, double h)
            => new FieldSettings { Id = "f" + x + y, FieldType = type, XMm = x, YMm = y, WidthMm = w, HeightMm = h, FontSize = 14 };

        /// <summary>
        /// The 60 × 40 mm label has its border off, so any ink comes from the fields alone.
        /// </summary>
        private static TemplateSettings Template(params FieldSettings[] fields)
            => new TemplateSettings { Name = "t", WidthMm = 60, HeightMm = 40, ShowBorder = false, Fields = new List<FieldSettings>(fields) };

        [Fact]
        public void LabelCarriesInkOnlyWhereItsFieldsStand()
        {
            var text = Field(FieldType.StaticText, 2, 2, 30, 8);
            text.StaticText = "ЕТИКЕТ";
            var code = Field(FieldType.Barcode, 2, 14, 40, 14);
            // The linear barcode uses the default symbology and reads its digits from
            // Extras["Код"].
            code.BarcodeFormat = BarcodeService.DefaultFormat;
            code.Binding = "Код";
            var line = Field(FieldType.Line, 2, 34, 56, 1);
            // A QR code with no binding shows its sample text; a weight code builds its digits.
            var qr = Field(FieldType.Barcode, 46, 2, 12, 12);
            // The QR field has no binding, so it shows its StaticText as sample content.
            qr.BarcodeFormat = "QR_CODE";
            qr.StaticText = "Sollavik";
            // This weight barcode uses the default template, taking the code from Extras["Код"]
            // and the weight from the row.
            var weight = Field(FieldType.Barcode, 44, 16, 15, 12);
            weight.Binding = "Код";
            weight.WeightBarcode = WeightBarcodeTemplate.Default();
            var tmpl = Template(text, code, line, qr, weight);
            // The weight is written with a decimal comma, as the row would hold it from a file.
            var row = new LabelRow { Weight = "0,45" };
            row.Extras["Код"] = "590123412345";

            using var plain = Canvas(60, 40, g => CardRenderer.Draw(g, row, tmpl, false));
            // The thresholds are loose lower bounds. They prove each field drew something without
            // pinning exact pixels.
            Assert.True(Ink(plain, 2, 2, 30, 8) > 100);
            Assert.True(Ink(plain, 2, 14, 40, 14) > 1000);
            Assert.True(Ink(plain, 2, 34, 56, 1) > 500);
            Assert.True(Ink(plain, 46, 2, 12, 12) > 3000);
            Assert.True(Ink(plain, 44, 16, 15, 12) > 1000);
            // The gap between the text and the QR code, and the band from 29 to 33.5 mm between
            // the barcode (ending at 28) and the line (starting at 34), must stay pure white. This
            // shows that no field draws outside its box.
            Assert.Equal(0, Ink(plain, 33, 2, 12, 11) + Ink(plain, 0, 29, 60, 4.5));

            using var marked = Canvas(60, 40, g => CardRenderer.Draw(g, row, tmpl, true));
            // Passing true makes Draw add ink beyond the fields, so the marked label has strictly
            // more dark pixels.
            Assert.True(Ink(marked, 0, 0, 60, 40) > Ink(plain, 0, 0, 60, 40));

            // A code the symbology rejects draws nothing rather than failing the label.
            row.Extras["Код"] = "not digits";
            // Only the barcode's rectangle is checked. The other fields keep drawing.
            using var bad = Canvas(60, 40, g => CardRenderer.Draw(g, row, tmpl, false));
            Assert.Equal(0, Ink(bad, 2, 14, 40, 14));
        }

        [Fact]
        public void FlowCollapsesEmptyFieldsAndConditionsHide()
        {
            // The name field is bound to the row name, which is empty in the first and third
            // cases.
            var name = Field(FieldType.Text, 2, 1, 56, 8);
            name.Binding = "name";
            var note = Field(FieldType.StaticText, 2, 2, 56, 8);
            note.StaticText = "Бележка";
            // The condition hides the note when the price is above 10.
            note.Conditions.Add(new ConditionalStyle { When = "{price} > 10", Hide = true });
            var tmpl = Template(name, note);
            // With FlowLayout on, fields stack from FlowTopMm downward instead of using their own
            // Y. An empty field takes no height.
            tmpl.FlowLayout = true;
            tmpl.FlowTopMm = 3;

            // The empty name takes no room, so the note moves up to the top of the flow.
            using var up = Canvas(60, 40, g => CardRenderer.Draw(g, new LabelRow { Price = "5" }, tmpl, false));
            // The note starts at the flow top of 3 mm, not at its own Y of 2 mm, because the empty
            // name above it collapsed.
            Assert.True(Ink(up, 2, 3, 56, 6) > 50);
            // Nothing may reach below 12 mm, so the note is not drawn a second time further down.
            Assert.Equal(0, Ink(up, 0, 12, 60, 28));

            using var both = Canvas(60, 40, g => CardRenderer.Draw(g, new LabelRow { Name = "Хляб", Price = "5" }, tmpl, false));
            Assert.True(Ink(both, 2, 3, 56, 6) > 50);
            // With a name present, the name takes the top slot and the note is pushed below 12 mm.
            Assert.True(Ink(both, 2, 12, 56, 20) > 50);

            // A price of 15 hides the note and the name is empty, so the whole label must be
            // blank.
            using var hidden = Canvas(60, 40, g => CardRenderer.Draw(g, new LabelRow { Price = "15" }, tmpl, false));
            Assert.Equal(0, Ink(hidden, 0, 0, 60, 40));
        }

        [Fact]
        public void SheetPlacesLabelsInLayoutCells()
        {
            // A single line field almost fills the 40 × 20 mm label.
            var tmpl = Template(Field(FieldType.Line, 1, 1, 38, 18));
            tmpl.WidthMm = 40;
            tmpl.HeightMm = 20;
            var sheet = new SheetSettings
            {
                Enabled = true, PaperWidthMm = 100, PaperHeightMm = 60, MarginLeftMm = 5, MarginRightMm = 5,
                MarginTopMm = 5, MarginBottomMm = 5, GapXMm = 2, GapYMm = 2, FillOrder = SheetFillOrder.ColumnMajor,
            };
            // Usable width is 100 − 5 − 5 = 90 and height is 60 − 5 − 5 = 50. With 2 mm gaps, (90
            // + 2) / (40 + 2) gives 2 columns and (50 + 2) / (20 + 2) gives 2 rows, so there are 4
            // cells.
            var cells = SheetLayout.Cells(sheet, 40, 20);
            Assert.Equal(4, cells.Count);
            var rows = new List<LabelRow> { new LabelRow(), new LabelRow(), new LabelRow() };

            int done = 0;
            // DrawSheet returns how many labels it placed. Three rows are expected to take three
            // cells.
            using var bmp = Canvas(100, 60, g => done = SheetRenderer.DrawSheet(g, rows, 0, 3, 0, tmpl, sheet, false));
            Assert.Equal(3, done);
            // A 10 × 10 mm square inside each cell must have ink for the first three cells and be
            // blank for the fourth.
            for (int i = 0; i < 4; i++)
                Assert.Equal(i < 3, Ink(bmp, cells[i].XMm + 15, cells[i].YMm + 5, 10, 10) > 0);
            // Column-major: the second label goes below the first, the last cell stays empty.
            Assert.Equal(cells[0].XMm, cells[1].XMm);
            // The top margin up to 5.5 mm and a 3 mm strip at 44.5–47.5 mm must be empty. The
            // strip covers the gap between the column ending at 45 and the one starting at 47 (5 +
            // 40 + 2).
            Assert.Equal(0, Ink(bmp, 0, 0, 100, 5.5) + Ink(bmp, 44.5, 0, 3, 60));
        }

        [Fact]
        public void PdfHasOnePagePerCopyOrPerSheetAndReportsErrors()
        {
            // A private folder per run, removed in finally even when an assertion fails.
            var dir = Path.Combine(Path.GetTempPath(), "sollavik-pdf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var text = Field(FieldType.Text, 2, 2, 56, 10);
                text.Binding = "name";
                var tmpl = Template(text);
                // The copy counts are 2, 1 and 0, so a label-per-page export gives 2 + 1 = 3
                // pages. The zero-copy row contributes nothing.
                var rows = new List<LabelRow> { new LabelRow { Name = "А", Copies = 2 }, new LabelRow { Name = "Б", Copies = 1 }, new LabelRow { Name = "В", Copies = 0 } };
                var pdf = new PdfService();

                string labels = Path.Combine(dir, "labels.pdf");
                // With no sheet enabled, each copy is its own page, sized to the 60 mm label
                // width.
                pdf.ExportToPdf(rows, tmpl, labels, false);
                using (var doc = PdfReader.Open(labels, PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(3, doc.PageCount);
                    Assert.Equal(60, doc.Pages[0].Width.Millimeter, 0);
                }

                // 2 × 1 labels of 60 × 40 fit an A4-sized sheet 3 × 6 = 18 times; 3 copies and a
                // start at cell 17 need 2 sheets.
                tmpl.Sheet = new SheetSettings { Enabled = true, StartCell = 17 };
                string sheets = Path.Combine(dir, "sheets.pdf");
                // The same three copies go through the enabled sheet starting at cell 17, so the
                // labels spill onto a second sheet.
                pdf.ExportToPdf(rows, tmpl, sheets, true);
                using (var doc = PdfReader.Open(sheets, PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(2, doc.PageCount);
                    // The second page keeps the sheet's default 297 mm height, not the label
                    // height.
                    Assert.Equal(297, doc.Pages[1].Height.Millimeter, 0);
                }

                // When no row has copies, nothing can be printed. The export throws
                // InvalidOperationException and creates no file.
                Assert.Throws<InvalidOperationException>(() => pdf.ExportToPdf(new List<LabelRow> { new LabelRow { Copies = 0 } }, tmpl, Path.Combine(dir, "none.pdf"), false));
                Assert.False(File.Exists(Path.Combine(dir, "none.pdf")));
                // A target in a folder that does not exist surfaces as an IOException. ThrowsAny
                // also accepts subclasses such as DirectoryNotFoundException.
                Assert.ThrowsAny<IOException>(() => pdf.ExportToPdf(rows, tmpl, Path.Combine(dir, "missing", "x.pdf"), false));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void QueueExpandsCopiesAndMissingPrinterIsAProblem()
        {
            var a = new LabelRow { Name = "a", Copies = 2 };
            var b = new LabelRow { Name = "b", Copies = 0 };
            var c = new LabelRow { Name = "c", Copies = 3 };
            // With -1, each row repeats Copies times and zero-copy rows drop out (a, a, c, c, c).
            // With 1, each row appears once, including b with zero copies.
            Assert.Equal(new[] { a, a, c, c, c }, PrintQueue.Expand(new[] { a, b, c }, -1));
            Assert.Equal(new[] { a, b, c }, PrintQueue.Expand(new[] { a, b, c }, 1));
            // Total sums the copy counts: 2 + 0 + 3 = 5.
            Assert.Equal(5, PrintQueue.Total(new[] { a, b, c }));

            // A GUID in the name keeps it from matching an installed printer, and the next line
            // confirms it is absent.
            string printer = "Sollavik-no-such-printer-" + Guid.NewGuid().ToString("N");
            Assert.DoesNotContain(printer, PrintService.GetPrinters());
            // For an unknown printer, PrinterProblem returns the Strings.Printer_NotFound message.
            Assert.Equal(Strings.Printer_NotFound, PrintService.PrinterProblem(printer));
        }
    }
}
