using System.Collections.Generic;
using System.Linq;
using Sollavik.Models;

namespace Sollavik.Services;

/// <summary>Опашката за печат: по един елемент за всяко отпечатано копие.</summary>
public static class PrintQueue
{
    /// <summary>
    /// Всеки ред се повтаря copies пъти; copies = -1 взема броя копия на самия ред. Ред с 0 копия
    /// не се печата.
    /// </summary>
    public static List<LabelRow> Expand(IEnumerable<LabelRow> rows, int copies)
        => rows.SelectMany(r => Enumerable.Repeat(r, System.Math.Max(0, copies < 0 ? r.Copies : copies))).ToList();

    /// <summary>Колко етикета дава Expand(rows, -1).</summary>
    public static int Total(IEnumerable<LabelRow> rows) => rows.Sum(r => System.Math.Max(0, r.Copies));
}
