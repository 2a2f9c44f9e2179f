/*
 * Small helpers: a logical (unsigned) right shift for signed ints, and invariant-culture
 * case-insensitive string comparison.
 */
using System.Globalization;

namespace System.util
{
    class Util
    {
        public static int USR(int op1, int op2)
        {
            if (op2 < 1)
            {
                return op1;
            }
            // Treats op1 as unsigned, so USR(-8, 28) gives 15. Counts below 1 return op1
            // unchanged.
            return (int)((uint)op1 >> op2);
        }

        public static bool EqualsIgnoreCase(string s1, string s2)
        {
            return (CultureInfo.InvariantCulture.CompareInfo.Compare(s1, s2, CompareOptions.IgnoreCase) == 0);
        }
        public static int CompareToIgnoreCase(string s1, string s2)
        {
            return CultureInfo.InvariantCulture.CompareInfo.Compare(s1, s2, CompareOptions.IgnoreCase);
        }
    }
}
