// Stand-in for the missing decoder of the hidden strings. The encoded data it would read is not
// part of the source, so it decodes nothing: every hidden string reads as an empty string.
namespace App.Resources
{
    internal partial class StringTable
    {
        internal static readonly string[] Cache = new string[1491];

        internal static string DecryptString(int index, int start, int length)
        {
            return string.Empty;
        }

        /// <summary>A hidden string of a holder class (oa.rp, International, OwnerResources).</summary>
        internal static string Hidden()
        {
            return DecryptString(0, 0, 0);
        }

        public static string F()
        {
            return Hidden();
        }
    }
}
