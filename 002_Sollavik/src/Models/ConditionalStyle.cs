namespace Sollavik.Models;

using System.Collections.Generic;

/// <summary>
/// One rule that overrides a field's visual style based on the row's
/// data. Blank override properties (the <see cref="bool?"/> /
/// <see cref="float?"/> ones) leave that aspect of the field untouched,
/// so a rule can change a single aspect without touching everything else.
/// </summary>
public class ConditionalStyle
{
    /// <summary>
    /// Condition expression deciding whether the rule applies.
    /// </summary>
    public string? When { get; set; }

    // ── Style overrides — null means "don't touch this field" ──

    public bool?  Bold       { get; set; }
    public bool?  Italic     { get; set; }
    public bool?  Underline  { get; set; }
    public float? FontSize   { get; set; }
    public bool?  Hide       { get; set; }
    public bool?  Uppercase  { get; set; }
    /// <summary>Hex like "#DC2626" — overrides the field's text color.</summary>
    public string? Color     { get; set; }

    /// <summary>
    /// Plain-text summary of what this rule changes, for the rule
    /// list UI.
    /// </summary>
    public string Describe()
    {
        var bits = new List<string>();
        // The parts are listed in a fixed order, so the same rule always reads the same in the
        // rule list.
        if (Hide == true)        bits.Add(SollavikStrings.Get("Designer.Cond.PartHide"));
        if (!string.IsNullOrEmpty(Color)) bits.Add(SollavikStrings.Get("Designer.Cond.PartColor") + TextColors.LabelFor(Color));
        if (Bold == true)        bits.Add(SollavikStrings.Get("Designer.Cond.Bold"));
        // Bold is the only override whose false value is also described, because a rule can turn
        // bold off explicitly; Italic, Underline, Uppercase or Hide set to false add nothing to
        // the text.
        if (Bold == false)       bits.Add(SollavikStrings.Get("Designer.Cond.NoBold"));
        if (Italic == true)      bits.Add(SollavikStrings.Get("Designer.Cond.Italic"));
        if (Underline == true)   bits.Add(SollavikStrings.Get("Designer.Cond.Underline"));
        if (Uppercase == true)   bits.Add(SollavikStrings.Get("Designer.Cond.Uppercase"));
        // FontSize is filled into the format string's placeholder as a float, so a value like 12.5
        // shows its decimals.
        if (FontSize != null)    bits.Add(string.Format(SollavikStrings.Get("Designer.Cond.PartSize"), FontSize));
        // A rule with no overrides set gets a "no effect" text instead of an empty string.
        return bits.Count == 0 ? SollavikStrings.Get("Designer.Cond.NoEffect") : string.Join(SollavikStrings.Get("Designer.Cond.Separator"), bits);
    }
}
