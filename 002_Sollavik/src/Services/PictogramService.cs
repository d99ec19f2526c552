using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sollavik.Services;

/// <summary>Пиктограмите, които потребителят слага в папката на програмата и добавя към етикета.</summary>
public static class PictogramService
{
    private static readonly string[] Exts = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };

    /// <summary>Папката с пиктограмите; създава се при първото поискване, за да може да се отвори.</summary>
    public static string Folder
    {
        get
        {
            string dir = Path.Combine(TemplateService.DataDir, "Pictograms");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>Пълните пътища на картинките в папката, по име.</summary>
    public static IEnumerable<string> List()
        => Directory.GetFiles(Folder)
            .Where(p => Exts.Contains(Path.GetExtension(p), StringComparer.OrdinalIgnoreCase))
            .OrderBy(p => Path.GetFileName(p), StringComparer.CurrentCultureIgnoreCase)
            .ToList();
}
