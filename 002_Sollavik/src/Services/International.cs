// Hidden strings of the licence services. They read through the stand-in decoder (App/Resources/StringTable).
using App.Resources;

namespace Sollavik.Services
{
    /// <summary>
    /// Expression-bodied properties keep no backing field, so each read calls StringTable.Hidden()
    /// again.
    /// </summary>
    internal static class International
    {
        /// <summary>
        /// The only method here: callers write a(), while every other member is read as a property.
        /// </summary>
        internal static string a() => StringTable.Hidden();
        internal static string Better => StringTable.Hidden();
        internal static string D => StringTable.Hidden();
        internal static string DF => StringTable.Hidden();
        internal static string Dt => StringTable.Hidden();
        internal static string FX => StringTable.Hidden();
        internal static string FY => StringTable.Hidden();
        internal static string Fe => StringTable.Hidden();
        internal static string Ff => StringTable.Hidden();
        internal static string Fg => StringTable.Hidden();
        internal static string Fh => StringTable.Hidden();
        internal static string Fu => StringTable.Hidden();
        internal static string Fv => StringTable.Hidden();
        internal static string Fw => StringTable.Hidden();
        internal static string Fx => StringTable.Hidden();
        internal static string Fz => StringTable.Hidden();
        /// <summary>
        /// Pairs such as GB and Gb, or HA and Ha, differ only in case. C# keeps them distinct, so
        /// the case must match exactly.
        /// </summary>
        internal static string GB => StringTable.Hidden();
        internal static string GC => StringTable.Hidden();
        internal static string Ga => StringTable.Hidden();
        internal static string Gb => StringTable.Hidden();
        internal static string Gd => StringTable.Hidden();
        internal static string Gf => StringTable.Hidden();
        internal static string HA => StringTable.Hidden();
        internal static string HB => StringTable.Hidden();
        internal static string HC => StringTable.Hidden();
        internal static string HD => StringTable.Hidden();
        internal static string HE => StringTable.Hidden();
        internal static string HF => StringTable.Hidden();
        internal static string HG => StringTable.Hidden();
        internal static string HH => StringTable.Hidden();
        internal static string HI => StringTable.Hidden();
        /// <summary>
        /// Not the same member as oa.rp.HJ(), which is a method in another class.
        /// </summary>
        internal static string HJ => StringTable.Hidden();
        internal static string HK => StringTable.Hidden();
        internal static string HL => StringTable.Hidden();
        internal static string HM => StringTable.Hidden();
        internal static string HN => StringTable.Hidden();
        internal static string HO => StringTable.Hidden();
        internal static string HP => StringTable.Hidden();
        internal static string HQ => StringTable.Hidden();
        internal static string HR => StringTable.Hidden();
        internal static string HS => StringTable.Hidden();
        internal static string HT => StringTable.Hidden();
        internal static string Ha => StringTable.Hidden();
        internal static string Hb => StringTable.Hidden();
        internal static string Hc => StringTable.Hidden();
        internal static string Hd => StringTable.Hidden();
        internal static string Hh => StringTable.Hidden();
        internal static string Hi => StringTable.Hidden();
        internal static string Hj => StringTable.Hidden();
        internal static string Hk => StringTable.Hidden();
        internal static string Hl => StringTable.Hidden();
        internal static string I => StringTable.Hidden();
        internal static string Le => StringTable.Hidden();
        /// <summary>
        /// f is a property here but a method in oa.rp; the two are unrelated members.
        /// </summary>
        internal static string f => StringTable.Hidden();
    }
}
