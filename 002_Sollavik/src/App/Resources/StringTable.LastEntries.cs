/*
 * Twenty static accessors, numbered 1471 through 1490, each return one string from the shared
 * Cache array of the StringTable partial class. Each reads its own slot and, only when that slot
 * is null, calls DecryptString with the same index and two integer literals, returning whatever
 * that call gives.
 */
namespace App.Resources
{
    internal partial class StringTable
    {
        /// <summary>
        /// Each accessor reads the Cache slot whose index matches the number in its name. Only a
        /// null slot falls through to DecryptString; an empty string already in the slot is returned
        /// as it is.
        /// </summary>
        public static string GetString1471()
        {
            // The second argument here, 45760, plus the third, 2, gives 45762, the second argument
            // of GetString1472. Every call in this file follows that chain: each second argument
            // equals the previous call's second plus third.
            return Cache[1471] ?? DecryptString(1471, 45760, 2);
        }

        public static string GetString1472()
        {
            return Cache[1472] ?? DecryptString(1472, 45762, 1);
        }

        public static string GetString1473()
        {
            return Cache[1473] ?? DecryptString(1473, 45763, 1);
        }

        public static string GetString1474()
        {
            return Cache[1474] ?? DecryptString(1474, 45764, 1);
        }

        public static string GetString1475()
        {
            return Cache[1475] ?? DecryptString(1475, 45765, 1);
        }

        public static string GetString1476()
        {
            // The chain takes a larger step here: 45766 plus 25 gives 45791, the second argument
            // used by GetString1477.
            return Cache[1476] ?? DecryptString(1476, 45766, 25);
        }

        public static string GetString1477()
        {
            return Cache[1477] ?? DecryptString(1477, 45791, 20);
        }

        public static string GetString1478()
        {
            return Cache[1478] ?? DecryptString(1478, 45811, 31);
        }

        public static string GetString1479()
        {
            return Cache[1479] ?? DecryptString(1479, 45842, 20);
        }

        public static string GetString1480()
        {
            return Cache[1480] ?? DecryptString(1480, 45862, 12);
        }

        public static string GetString1481()
        {
            return Cache[1481] ?? DecryptString(1481, 45874, 29);
        }

        public static string GetString1482()
        {
            return Cache[1482] ?? DecryptString(1482, 45903, 33);
        }

        public static string GetString1483()
        {
            // A third argument of 1 moves the chain by one, so 45936 here is followed by 45937 in
            // GetString1484.
            return Cache[1483] ?? DecryptString(1483, 45936, 1);
        }

        public static string GetString1484()
        {
            return Cache[1484] ?? DecryptString(1484, 45937, 18);
        }

        public static string GetString1485()
        {
            return Cache[1485] ?? DecryptString(1485, 45955, 25);
        }

        public static string GetString1486()
        {
            return Cache[1486] ?? DecryptString(1486, 45980, 38);
        }

        public static string GetString1487()
        {
            return Cache[1487] ?? DecryptString(1487, 46018, 35);
        }

        public static string GetString1488()
        {
            return Cache[1488] ?? DecryptString(1488, 46053, 58);
        }

        public static string GetString1489()
        {
            return Cache[1489] ?? DecryptString(1489, 46111, 16);
        }

        public static string GetString1490()
        {
            // This is the last accessor here, and its pair 46127 and 3 sums to 46130, a value no
            // later call in this file uses.
            return Cache[1490] ?? DecryptString(1490, 46127, 3);
        }
    }
}
