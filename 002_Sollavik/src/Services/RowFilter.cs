using System;
using System.Collections.Generic;
using System.Globalization;
using Sollavik.Models;

namespace Sollavik.Services;

/// <summary>
/// Филтриране, сортиране и извличане на колоните на CSV/Excel умно.
/// </summary>
public static class RowFilter
{
    public const string UnitColumn = "Мярка";
    public const string PriceColumn = "Цена";
    public const string NameColumn = "Наименование";

    /// <summary>Стойността на колона за ред — специалните колони оттук, останалите из Extras.</summary>
    public static string Value(LabelRow r, string column)
    {
        if (column == UnitColumn) return r.Unit.Trim();
        if (column == PriceColumn) return r.Price.Trim();
        if (column == NameColumn) return r.Name.Trim();
        // A column missing from a row reads as empty, so it counts as empty for filters and
        // sorting.
        return r.Extras.TryGetValue(column, out string? v) ? v.Trim() : "";
    }

    /// <summary>Стойността като число — първият числов вид (8.08, 1,23, -5); иначе не дава.</summary>
    public static bool TryNumber(string s, out double d)
    {
        d = 0;
        if (string.IsNullOrWhiteSpace(s)) return false;
        var num = new System.Text.StringBuilder();
        bool dot = false;
        // Only the first decimal separator counts; "1.234,5" yields 1.234, since a second
        // separator ends the number.
        foreach (char c in s.Trim())
        {
            // A minus is kept only before any digit; parsing stops at the first other character
            // after digits, so "12 kg 3" gives 12.
            if (char.IsDigit(c)) num.Append(c);
            else if ((c is ',' or '.') && !dot) { num.Append('.'); dot = true; }
            else if (c == '-' && num.Length == 0) num.Append('-');
            else if (num.Length > 0) break;
        }
        return double.TryParse(num.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d);
    }

    /// <summary>
    /// Редовете, подредени по колона — празните винаги най-отдолу при всяка посока,
    /// иначе по азбучен ред, числово ако колоната е числова.
    /// </summary>
    public static List<LabelRow> Sort(IEnumerable<LabelRow> rows, string? sortBy, bool desc)
    {
        var list = new List<LabelRow>(rows);
        if (string.IsNullOrWhiteSpace(sortBy)) return list;
        // The column is numeric only if every non-empty value parses; one text value switches the
        // whole sort to culture string order.
        bool numeric = true;
        foreach (LabelRow r in list)
            if (Value(r, sortBy!).Length > 0 && !TryNumber(Value(r, sortBy!), out _))
            { numeric = false; break; }
        var keyed = new List<KeyValuePair<LabelRow, int>>(list.Count);
        for (int i = 0; i < list.Count; i++) keyed.Add(new(list[i], i));
        keyed.Sort((a, b) =>
        {
            string va = Value(a.Key, sortBy!), vb = Value(b.Key, sortBy!);
            bool ea = va.Length == 0, eb = vb.Length == 0;
            // Empty values are compared before direction is applied, so they stay at the bottom
            // even when desc is true.
            if (ea != eb) return ea ? 1 : -1;                 // празните отдолу, на всяка посока
            int cmp;
            if (ea) cmp = 0;
            else if (numeric)
            {
                // Both values parse here, because numeric was proven over all non-empty values of
                // the column.
                TryNumber(va, out double x); TryNumber(vb, out double y);
                cmp = x.CompareTo(y);
            }
            else cmp = string.Compare(va, vb, StringComparison.CurrentCultureIgnoreCase);
            // The original index breaks ties, so equal keys keep their input order in both
            // directions; List.Sort alone is not stable.
            return (desc ? -cmp : cmp) == 0 ? a.Value.CompareTo(b.Value)   // при равенство — старият ред
                   : (desc ? -cmp : cmp);
        });
        var result = new List<LabelRow>(keyed.Count);
        foreach (var kv in keyed) result.Add(kv.Key);
        return result;
    }

    /// <summary>Колонките за сортиране — Наименование и Цена първи, после всички останали.</summary>
    public static List<string> SortColumns(IEnumerable<LabelRow> rows)
    {
        var cols = new List<string> { NameColumn, PriceColumn };
        foreach (string c in Columns(rows))
            if (!cols.Contains(c)) cols.Add(c);
        return cols;
    }

    /// <summary>Колоните за филтриране — Мярка и Цена са си колони като всяка друга.</summary>
    public static List<string> Columns(IEnumerable<LabelRow> rows)
    {
        var cols = new List<string>();
        bool anyUnit = false, anyPrice = false;
        foreach (var r in rows)
        {
            foreach (var k in r.Extras.Keys)
                if (!cols.Contains(k)) cols.Add(k);
            if (r.Unit.Trim().Length > 0) anyUnit = true;
            if (r.Price.Trim().Length > 0) anyPrice = true;
        }
        // Unit and Price are added after all Extras keys, and only when some row has them
        // non-empty.
        if (anyUnit) cols.Add(UnitColumn);
        if (anyPrice) cols.Add(PriceColumn);
        return cols;
    }

    /// <summary>Отговаря ли редът на едно условие.</summary>
    public static bool Matches(LabelRow r, FilterClause c)
    {
        string v = Value(r, c.Column);
        switch (c.Op)
        {
            case FilterOp.Empty: return v.Length == 0;
            case FilterOp.NotEmpty: return v.Length > 0;
            case FilterOp.Between:
            {
                // A Between clause with no bounds keeps every row, even empty or non-numeric ones.
                if (!c.IsSet) return true;
                // Once a range is set, a value that is not a number fails the clause, empty values
                // included.
                if (!TryNumber(v, out double x)) return false;
                // The 1e-9 tolerance makes inclusive bounds survive floating rounding; an
                // unparsable From or To leaves that side open.
                if (TryNumber(c.From, out double from) && x < from - 1e-9) return false;
                if (TryNumber(c.To, out double to) && x > to + 1e-9) return false;
                return true;
            }
            case FilterOp.Contains:
            {
                string t = c.Text.Trim();
                // An empty search text matches every row.
                return t.Length == 0 || v.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            default: // изброяване
                // An enumeration with no chosen values keeps every row, as if the clause were off.
                if (c.Values.Count == 0) return true;
                foreach (string s in c.Values)
                    if (string.Equals(s.Trim(), v, StringComparison.OrdinalIgnoreCase)) return true;
                return false;
        }
    }

    /// <summary>
    /// Редовете след условията до upTo (изключено) — всяка стъпка вижда резултата
    /// от предишните. Отрицателно upTo — след всички.
    /// </summary>
    public static List<LabelRow> Apply(IEnumerable<LabelRow> rows, IList<FilterClause> clauses, int upTo = -1)
    {
        // Negative upTo means all clauses; a value past the count is clamped.
        int count = upTo < 0 ? clauses.Count : Math.Min(upTo, clauses.Count);
        var result = new List<LabelRow>();
        foreach (var r in rows)
        {
            bool keep = true;
            // Clauses are ANDed and evaluation stops at the first failure.
            for (int i = 0; i < count && keep; i++) keep = Matches(r, clauses[i]);
            if (keep) result.Add(r);
        }
        return result;
    }

    /// <summary>Различните стойности на колоната на условието index — върху резултата от предишните.</summary>
    public static List<string> Values(IEnumerable<LabelRow> rows, IList<FilterClause> clauses, int index)
    {
        string column = clauses[index].Column;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var vals = new List<string>();
        // Only clauses before index filter the rows, so the choices offered for a clause never
        // depend on the clause itself.
        foreach (var r in Apply(rows, clauses, index))
        {
            string v = Value(r, column);
            // Values are deduplicated case-insensitively; the first spelling seen is kept.
            if (v.Length > 0 && seen.Add(v)) vals.Add(v);
        }
        return vals;
    }

    /// <summary>Колко различни непразни стойности има колоната — за избор филтър ли да е.</summary>
    public static int DistinctCount(IEnumerable<LabelRow> rows, string column)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in rows)
        {
            string v = Value(r, column);
            if (v.Length > 0) seen.Add(v);
        }
        return seen.Count;
    }
}
