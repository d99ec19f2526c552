/*
 * Represents a run of label text with its own style flags. The factory helpers build plain, bold,
 * and bold-underlined allergen runs.
 */
namespace Sollavik.Models
{
    public class TextSegment
    {
        public string Text { get; set; } = "";
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool Strike { get; set; }

        public static TextSegment Plain(string t) { return new TextSegment { Text = t }; }
        public static TextSegment Strong(string t) { return new TextSegment { Text = t, Bold = true }; }
        public static TextSegment Allergen(string t) { return new TextSegment { Text = t, Bold = true, Underline = true }; }
        /// <summary>
        /// This is false only when all four flags are off, which is the case for a run made by
        /// Plain.
        /// </summary>
        public bool HasStyle { get { return Bold || Italic || Underline || Strike; } }
    }
}
