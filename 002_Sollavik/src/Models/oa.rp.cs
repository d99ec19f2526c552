// Hidden strings of the models. They read through the stand-in decoder (App/Resources/StringTable).
using App.Resources;

namespace oa
{
    /// <summary>
    /// All 31 methods share one body. Each takes no arguments and returns the result of
    /// StringTable.Hidden() at the moment of the call, with no field or cache in between, so the
    /// text a caller receives depends on StringTable alone.
    /// </summary>
    internal static class rp
    {
        /// <summary>
        /// Being internal, these methods are reachable only from inside this assembly.
        /// </summary>
        internal static string Bk() => StringTable.Hidden();
        /// <summary>
        /// CZ and Cz, like lM and lm further down, differ only in letter case. C# treats them as
        /// separate members, so each call site must keep its exact spelling.
        /// </summary>
        internal static string CZ() => StringTable.Hidden();
        internal static string Ce() => StringTable.Hidden();
        internal static string Cz() => StringTable.Hidden();
        internal static string HJ() => StringTable.Hidden();
        internal static string cA() => StringTable.Hidden();
        internal static string cI() => StringTable.Hidden();
        internal static string dq() => StringTable.Hidden();
        internal static string f() => StringTable.Hidden();
        internal static string lM() => StringTable.Hidden();
        internal static string lN() => StringTable.Hidden();
        internal static string lO() => StringTable.Hidden();
        internal static string lP() => StringTable.Hidden();
        internal static string lQ() => StringTable.Hidden();
        internal static string lR() => StringTable.Hidden();
        internal static string lS() => StringTable.Hidden();
        internal static string lT() => StringTable.Hidden();
        internal static string lU() => StringTable.Hidden();
        internal static string lV() => StringTable.Hidden();
        internal static string lW() => StringTable.Hidden();
        /// <summary>
        /// ll is its own member, distinct from the lM to lW and lm to lv runs around it.
        /// </summary>
        internal static string ll() => StringTable.Hidden();
        internal static string lm() => StringTable.Hidden();
        internal static string ln() => StringTable.Hidden();
        internal static string lo() => StringTable.Hidden();
        internal static string lp() => StringTable.Hidden();
        internal static string lq() => StringTable.Hidden();
        internal static string lr() => StringTable.Hidden();
        internal static string ls() => StringTable.Hidden();
        internal static string lt() => StringTable.Hidden();
        internal static string lu() => StringTable.Hidden();
        internal static string lv() => StringTable.Hidden();
    }
}
