namespace Sollavik.Models;

using System.Collections.Generic;

/// <summary>
/// Per-field configuration of a label. The Designer edits these and
/// the renderers read them at render time.
/// </summary>
public class FieldSettings
{
    /// <summary>Field identity.</summary>
    public string Id { get; set; } = "";

    /// <summary>Field label.</summary>
    public string Label { get; set; } = "";

    /// <summary>Whether the field is rendered on the label.</summary>
    public bool Visible { get; set; } = true;

    /// <summary>X position relative to card's left edge (against content margin), mm.</summary>
    public double XMm { get; set; }
    /// <summary>Y position relative to card's top edge (against content margin), mm.</summary>
    public double YMm { get; set; }
    /// <summary>Available width for sizing/wrapping, mm.</summary>
    public double WidthMm { get; set; }
    /// <summary>Available height for sizing/wrapping, mm.</summary>
    public double HeightMm { get; set; }

    /// <summary>Font size in points.</summary>
    public float FontSize { get; set; } = 10;
    /// <summary>Bold typeface.</summary>
    public bool Bold { get; set; }
    /// <summary>Center text horizontally inside the available X strip.</summary>
    public bool Center { get; set; }
    /// <summary>Right-align text inside the available X strip.</summary>
    public bool RightAlign { get; set; }

    /// <summary>
    /// Rotation in degrees. <see cref="RotationNorm"/> gives the value
    /// snapped to {0, 90, 180, 270}.
    /// </summary>
    public int Rotation { get; set; }

    /// <summary>Static suffix appended after the rendered value (e.g. " antal").</summary>
    public string? Suffix { get; set; }

    /// <summary>Scale factor for the suffix font size relative to the field's font size.</summary>
    public float SuffixScale { get; set; } = 0.45f;

    /// <summary>For Image-type fields: fill the strip height while staying proportional.</summary>
    public bool ImageFill { get; set; }

    /// <summary>
    /// For Text fields: fit the text to the width of the field.
    /// </summary>
    public bool FitWidth { get; set; }

    /// <summary>Pin drawn text to the strip's bottom edge.</summary>
    public bool AnchorBottom { get; set; }

    /// <summary>
    /// Shrink the text so that it fits inside the field.
    /// </summary>
    public bool AutoShrink { get; set; } = true;

    /// <summary>
    /// Allow this field to wrap onto extra lines instead of staying on
    /// one line.
    /// </summary>
    public bool WordWrap { get; set; }

    /// <summary>Render the text in upper case.</summary>
    public bool UppercaseAll { get; set; }

    /// <summary>Hex color like "#000000" — null/empty resolves to black.</summary>
    public string? Color { get; set; }

    /// <summary>
    /// How this field is rendered.
    /// </summary>
    public FieldType FieldType { get; set; } = FieldType.Text;

    /// <summary>
    /// Path to a shared image used by the field.
    /// </summary>
    public string? ImagePath { get; set; }

    /// <summary>
    /// Folder holding per-product images.
    /// </summary>
    public string? ImageFolder { get; set; }

    /// <summary>Weight-barcode template layout.</summary>
    public WeightBarcodeTemplate? WeightBarcode { get; set; }

    /// <summary>Text fields: which data slug to render.</summary>
    public string? Binding { get; set; }

    /// <summary>Optional literal text for the field.</summary>
    public string? StaticText { get; set; }

    /// <summary>
    /// Barcode rendering mode.
    /// </summary>
    public string? BarcodeFormat { get; set; }

    /// <summary>Barcode fields: whether to show the encoded digits under the bars.</summary>
    public bool BarcodeShowText { get; set; } = true;

    /// <summary>Expression-bound text fields: the computed expression.</summary>
    public string? Expression { get; set; }

    /// <summary>Conditional styles applied after the base look.</summary>
    public List<ConditionalStyle> Conditions { get; set; } = new();

    /// <summary>Rotation snapped to a legal value (anything but 90, 180 or 270 falls back to 0).</summary>
    [Newtonsoft.Json.JsonIgnore]
    public int RotationNorm
    {
        get
        {
            // The double modulo keeps negative angles positive; -90 becomes 270 and 450 becomes
            // 90.
            var snapped = ((Rotation % 360) + 360) % 360;
            // Angles off the quarter turns, such as 45, fall back to 0 instead of rounding to the
            // nearest quarter turn.
            return snapped is 90 or 180 or 270 ? snapped : 0;
        }
    }

    /// <summary>
    /// This field with its font size multiplied by <paramref name="s"/>,
    /// every other setting kept.
    /// </summary>
    public FieldSettings WithFontScale(float s)
    {
        // Every property is copied explicitly, so a property added to this class must also be
        // added here or the scaled copy silently resets it to its default.
        return new()
        {
            Id            = Id,
            Label         = Label,
            Visible       = Visible,
            XMm           = XMm,
            YMm           = YMm,
            WidthMm       = WidthMm,
            HeightMm      = HeightMm,
            FontSize      = FontSize * s,
            Bold          = Bold,
            Center        = Center,
            RightAlign    = RightAlign,
            Rotation      = Rotation,
            Suffix        = Suffix,
            SuffixScale   = SuffixScale,
            ImageFill     = ImageFill,
            FitWidth      = FitWidth,
            AnchorBottom  = AnchorBottom,
            AutoShrink    = AutoShrink,
            WordWrap      = WordWrap,
            UppercaseAll  = UppercaseAll,
            FieldType     = FieldType,
            ImagePath     = ImagePath,
            ImageFolder   = ImageFolder,
            Color         = Color,
            WeightBarcode = WeightBarcode,
            Binding       = Binding,
            StaticText    = StaticText,
            BarcodeFormat = BarcodeFormat,
            BarcodeShowText = BarcodeShowText,
            Expression    = Expression,
            Conditions    = Conditions,
        };
    }
}
