using System;

namespace Sollavik.Models;

/// <summary>
/// Preset text colors shared by the Designer (font color ComboBox) and
/// the conditional-styles editor. The first entry ("Standard") is the
/// inherit sentinel with a null hex.
/// </summary>
public static class TextColors
{
    /// <summary>
    /// Display name for a preset's hex; unknown/custom hex passes
    /// through unchanged.
    /// </summary>
    public static string LabelFor(string? hex)
    {
        // Null or empty hex means "inherit", shown with the same Standard label as the first
        // palette entry.
        if (string.IsNullOrEmpty(hex)) return SollavikStrings.Get(SollavikStrings.App_Common_Standard);
        foreach (var (h, label) in Palette)
        {
            // The null sentinel entry is skipped, and hex case is ignored, so "#dc2626" still maps
            // to its preset name.
            if (h is not null && string.Equals(h, hex, StringComparison.OrdinalIgnoreCase))
                return label;
        }
        // A custom hex outside the palette is shown as the raw hex string.
        return hex;
    }

    /// <summary>
    /// Parse a 6-digit hex string ("#RRGGBB" or "RRGGBB") into byte
    /// components. Returns false on shape mismatch.
    /// </summary>
    public static bool TryParse(string? hex, out byte r, out byte g, out byte b)
    {
        // The outputs are zeroed first because out parameters must be assigned even when parsing
        // fails.
        r = g = b = 0;
        if (string.IsNullOrEmpty(hex)) return false;
        // Surrounding whitespace and any number of leading '#' are removed, so " ##DC2626" still
        // parses.
        string s = hex.Trim().TrimStart('#');
        // Only the six-digit form is accepted; shorthand like "#FFF" and eight-digit alpha forms
        // return false.
        if (s.Length != 6) return false;
        try
        {
            r = Convert.ToByte(s.Substring(0, 2), 16);
            g = Convert.ToByte(s.Substring(2, 2), 16);
            b = Convert.ToByte(s.Substring(4, 2), 16);
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Curated list of preset colors offered in the ComboBox.
    /// </summary>
    public static readonly (string Hex, string Label)[] Palette =
    {
        (Hex: null!, Label: SollavikStrings.Get(SollavikStrings.App_Common_Standard)),
        (Hex: "#000000", Label: SollavikStrings.Get(SollavikStrings.Models_TextColors_Black)),
        (Hex: "#475569", Label: SollavikStrings.Get(SollavikStrings.Models_TextColors_Gray700)),
        (Hex: "#DC2626", Label: SollavikStrings.Get(SollavikStrings.Models_TextColors_Crimson)),
        (Hex: "#D97706", Label: SollavikStrings.Get(SollavikStrings.Models_TextColors_Amber)),
        (Hex: "#16A34A", Label: SollavikStrings.Get(SollavikStrings.Models_TextColors_Green)),
        (Hex: "#2563EB", Label: SollavikStrings.Get(SollavikStrings.Models_TextColors_Blue)),
    };
}
