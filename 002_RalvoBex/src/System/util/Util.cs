using System;

namespace System.util
{
	/**
	* General utilities for .Net conversion. Includes methods to
	* substitute .Net methods for some methods in java.util, but
	* to conserve code they used only where required.
	**/

    internal class Util
    {
		/// <summary>
		/// Unsigned right shift: USR(-8, 1) is 2147483644. Counts below 1 return op1. C# keeps only
		/// the count's low five bits, so 32 shifts by 0.
		/// </summary>
		public static int USR(int op1, int op2)
		{
			if (op2 < 1) 
				return op1;

			return (int)((uint)op1 >> op2);
		}

        public static bool EqualsIgnoreCase(String s1, String s2)
        {
            return System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Compare(
                s1, s2, System.Globalization.CompareOptions.IgnoreCase) == 0;
        }

        public static int CompareToIgnoreCase(String s1, String s2)
        {
            return System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Compare(
                s1, s2, System.Globalization.CompareOptions.IgnoreCase);
        }
    }
}
