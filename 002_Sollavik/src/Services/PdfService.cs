using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Sollavik.Models;

namespace Sollavik.Services;

/// <summary>
/// Износ на етикети в PDF (PDFsharp): страниците са същите като при печат — по един етикет за всяко
/// копие или по един лист, — начертани от CardRenderer/SheetRenderer в картина с 300 dpi.
/// </summary>
public class PdfService
{
    private const int Dpi = 300;

    public void ExportToPdf(IList<LabelRow> rows, TemplateSettings t, string path, bool watermark)
    {
        var (w, h, pages) = PrintService.Pages(PrintQueue.Expand(rows, -1), t, watermark);
        using var doc = new PdfDocument();
        foreach (var draw in pages)
        {
            var page = doc.AddPage();
            page.Width = XUnit.FromMillimeter(w);
            page.Height = XUnit.FromMillimeter(h);
            using var bmp = new Bitmap((int)Math.Ceiling(w / 25.4 * Dpi), (int)Math.Ceiling(h / 25.4 * Dpi), PixelFormat.Format24bppRgb);
            bmp.SetResolution(Dpi, Dpi);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                draw(g);
            }
            using var png = new MemoryStream();
            bmp.Save(png, ImageFormat.Png);
            png.Position = 0;
            using var image = XImage.FromStream(png);
            using var xg = XGraphics.FromPdfPage(page);
            xg.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
        }
        doc.Save(path);
    }
}
