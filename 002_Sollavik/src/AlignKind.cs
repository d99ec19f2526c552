namespace Sollavik
{
    /// <summary>Where the field menu's Align items put a field on the label.</summary>
    public enum AlignKind { Left, CenterH, Right, Top, CenterV, Bottom }
}
