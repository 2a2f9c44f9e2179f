/*
 * Encodes a text as a row of Code 93 modules in the BarcodeBase buffer, then draws that row.
 * Encode93 clears the buffer and writes, in order, the start symbol, the one or two symbols each
 * character maps to through P_AscIItoCode93Sequence, two check symbols from P_GetCheckDigits, and
 * the stop symbol. P_GetBarSpace93 writes each symbol and returns the next free index, or 0 for a
 * bad symbol. i_LenBuf is set only after every step succeeds, so after a failed Encode93 the row
 * is empty and Draw93 draws nothing and returns 0.
 */
using System;
using System.Drawing;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Each module takes one buffer cell, 1 for a bar and 0 for a space. No cell gets the wide or
    /// tall flag, so every module draws iPenW pixels wide and to the same bottom.
    /// </summary>
    internal class Barcode93 : BarcodeBase
    {
        // struct
        //---
        private struct I3
        {
            public int iV;
            public int iFirst;
            public int iSecond;

            public I3(int i1, int i2, int i3)
            {
                iV = i1;
                iFirst = i2;
                iSecond = i3;
            }
        }

        // public
        //---
        public bool Encode93(string pszCode)
        {
            // P_GetBarSpace93 marks bars by incrementing cells, so it needs an all-zero buffer;
            // Clear supplies a fresh 4096-cell one and resets i_LenBuf to 0.
            Clear();

            int iLen = pszCode.Length;
            int k = 0;

            // Start *
            //---
            k = P_GetBarSpace93(k, 47);
            // The start symbol always moves k from 0 to 9, so a 0 here or later can only come from
            // an out-of-range symbol, which is why 0 works as the failure value.
            if (k == 0)
                return false;

            // PreData
            //---
            bool bRet;
            int j, iFirst, iSecond;
            iFirst = 0;
            iSecond = 0;
            // Every character is checked here before the check symbols are computed, so
            // P_GetCheckDigits can ignore the lookup's result.
            for (j = 0; j < iLen; j++)
            {
                bRet = P_AscIItoCode93Sequence(pszCode[j], ref iFirst, ref iSecond);
                if (!bRet)
                    return false;
                k = P_GetBarSpace93(k, iFirst);
                if (k == 0)
                    return false;
                // A two-symbol character writes 18 modules; -1 marks a one-symbol character.
                if (iSecond != -1)
                {
                    k = P_GetBarSpace93(k, iSecond);
                    if (k == 0)
                        return false;
                }
            }

            // check digits
            //---
            k = P_GetCheckDigits(k, pszCode);
            // The check symbols go between the data and the stop symbol and are computed over the
            // same text.
            if (k == 0)
                return false;

            // stop
            //---
            k = P_GetBarSpace93(k, 48);
            if (k == 0)
                return false;

            // The total comes to 9 × (data symbols + 3) + 10 modules. That fills the 4096 cells at
            // 451 data symbols; one more makes the stop symbol's write throw
            // IndexOutOfRangeException.
            i_LenBuf = k;

            return true;
        }
        /// <summary>
        /// Passing iY1 as both bottoms gives every module the same height. The return value is the
        /// drawn width in pixels, or 0 when nothing was encoded.
        /// </summary>
        public int Draw93(Graphics g, int iX, int iY0, int iY1,
            Color clrBar, Color clrSpace, int iPenW, int nWidth, int nAlignment)
        {
            return (DrawBarcode(g, iX, iY0, iY1, iY1, clrBar, clrSpace, iPenW, nWidth, nAlignment));
        }

        // private
        //---
        private int P_GetBarSpace93(int nIndex, int ch)
        {
            // An out-of-range symbol returns 0 before touching the buffer, and every caller reads
            // that as failure.
            if (ch < 0 || ch > 48)
                return 0;

            // The table is looked up by position, so its index is the symbol number from 0 to 48.
            BarcodeBase.IntString[] str93 = {
            new IntString ('\0', "bsssbsbss"),
            new IntString ('\u0001', "bsbssbsss"),
            new IntString ('\u0002', "bsbsssbss"),
            new IntString ('\u0003', "bsbssssbs"),
            new IntString ('\u0004', "bssbsbsss"),
            new IntString ('\u0005', "bssbssbss"),
            new IntString ('\u0006', "bssbsssbs"),
            new IntString ('\u0007', "bsbsbssss"),
            new IntString ('\u0008', "bsssbssbs"),
            new IntString ('\t', "bssssbsbs"),
            new IntString ('\n', "bbsbsbsss"),
            new IntString ('\u000B', "bbsbssbss"),
            new IntString ('\u000C', "bbsbsssbs"),
            new IntString ('\r', "bbssbsbss"),
            new IntString ('\u000E', "bbssbssbs"),
            new IntString ('\u000F', "bbsssbsbs"),
            new IntString ('\u0010', "bsbbsbsss"),
            new IntString ('\u0011', "bsbbssbss"),
            new IntString ('\u0012', "bsbbsssbs"),
            new IntString ('\u0013', "bssbbsbss"),
            new IntString ('\u0014', "bsssbbsbs"),
            new IntString ('\u0015', "bsbsbbsss"),
            new IntString ('\u0016', "bsbssbbss"),
            new IntString ('\u0017', "bsbsssbbs"),
            new IntString ('\u0018', "bssbsbbss"),
            new IntString ('\u0019', "bsssbsbbs"),
            new IntString ('\u001A', "bbsbbsbss"),
            new IntString ('\u001B', "bbsbbssbs"),
            new IntString ('\u001C', "bbsbsbbss"),
            new IntString ('\u001D', "bbsbssbbs"),
            new IntString ('\u001E', "bbssbsbbs"),
            new IntString ('\u001F', "bbssbbsbs"),
            new IntString (' ', "bsbbsbbss"),
            new IntString ('!', "bsbbssbbs"),
            new IntString ('"', "bssbbsbbs"),
            new IntString ('#', "bssbbbsbs"),
            new IntString ('$', "bssbsbbbs"),
            new IntString ('%', "bbbsbsbss"),
            new IntString ('&', "bbbsbssbs"),
            new IntString ('\'', "bbbssbsbs"),
            new IntString ('(', "bsbbsbbbs"),
            new IntString (')', "bsbbbsbbs"),
            new IntString ('*', "bbsbsbbbs"),
            new IntString ('+', "bssbssbbs"),
            new IntString (',', "bbbsbbsbs"),
            new IntString ('-', "bbbsbsbbs"),
            new IntString ('.', "bssbbssbs"),
            new IntString ('/', "bsbsbbbbs"),
            new IntString ('0', "bsbsbbbbsb") };

            BarcodeBase.IntString s = str93[ch];

            int i = 0;
            // Only the first nine pattern characters are read, whatever the symbol.
            for (i = 0; i < 9; i++)
            {
                if (s.psz[i] == 'b')
                {
                    this.ia_Buf[nIndex]++;
                }
                nIndex++;
            }
            // Symbol 48 gets one more bar module after its nine, so the row ends on a bar.
            if (ch == 48)
            {
                this.ia_Buf[nIndex]++;
                nIndex++;
            }
            return nIndex;
        }
        /// <summary>
        /// Sums the text's symbol values from right to left. The first check uses weights 1, 2, …
        /// that wrap from 20 back to 1. The second starts at weight 2, wraps from 15 to 1, and
        /// includes the first check value at weight 1. Example "A" (symbol 10): the first check is
        /// 10 % 47 = 10 and the second is (10 + 2 × 10) % 47 = 30. Returns the index after both, or
        /// 0 on failure.
        /// </summary>
        private int P_GetCheckDigits(int nIndex, string pszCode)
        {
            int i, iSum, iWeight;
            int iFirst, iSecond;
            iFirst = 0;
            iSecond = 0;
            iWeight = 1;
            iSum = 0;
            int l = pszCode.Length;
            i = l - 1;
            while (i > -1)
            {
                // The result is not checked, because Encode93 has already accepted every
                // character.
                P_AscIItoCode93Sequence(pszCode[i], ref iFirst, ref iSecond);
                // Read right to left, a two-symbol character's second symbol is the rightmost one,
                // so it takes the current weight before its first symbol does.
                if (iSecond != -1)
                {
                    iSum += iWeight * iSecond;
                    iWeight++;
                    if (iWeight > 20)
                    {
                        iWeight = 1;
                    }
                }
                iSum += iWeight * iFirst;
                iWeight++;
                if (iWeight > 20)
                {
                    iWeight = 1;
                }

                i--;
            }
            // Every symbol value in the table lies between 0 and 46, so the sum is non-negative
            // and its remainder is a valid symbol number.
            nIndex = P_GetBarSpace93(nIndex, iSum % 47);
            if (nIndex == 0)
                return 0;

            // 번들링 K
            //---
            iWeight = 2;
            // Seeding the sum with the first check value counts it at weight 1, as the item just
            // right of the text, before the data weights start at 2.
            iSum = iSum % 47;
            i = l - 1;
            while (i > -1)
            {
                P_AscIItoCode93Sequence(pszCode[i], ref iFirst, ref iSecond);
                if (iSecond != -1)
                {
                    iSum += iWeight * iSecond;
                    iWeight++;
                    if (iWeight > 15)
                    {
                        iWeight = 1;
                    }
                }
                iSum += iWeight * iFirst;
                iWeight++;
                if (iWeight > 15)
                {
                    iWeight = 1;
                }
                i--;
            }
            nIndex = P_GetBarSpace93(nIndex, iSum % 47);
            if (nIndex == 0)
                return 0;

            return nIndex;
        }
        /// <summary>
        /// Maps a character code from 0 to 127 to its one or two symbol numbers. Any code outside
        /// that range returns false and leaves iFirst and iSecond unchanged. Example: 'A' (65)
        /// gives 10 and -1.
        /// </summary>
        private bool P_AscIItoCode93Sequence(int iValue, ref int iFirst, ref int iSecond)
        {
            if (iValue < 0 || iValue > 127)
                return false;

            I3[] c93Struct = {
                // \0
                new I3 ( 0,	44,  30),
                new I3 ( 1,	43,	 10),
                new I3 ( 2,	43,  11),
                new I3 ( 3,	43,  12),
                new I3 ( 4,	43,  13),
                new I3 ( 5,	43,	 14),
                new I3 ( 6,	43,	 15),
                new I3 ( 7,	43,  16),
                new I3 ( 8,	43,	 17),
                new I3 ( 9,	43,	 18),
                new I3 (10,	43,	 19),
                new I3 (11,	43,	 20),
                new I3 (12,	43,	 21),
                new I3 (13,	43,	 22),
                new I3 (14,	43,	 23),
                new I3 (15,	43,	 24),
                new I3 (16,	43,	 25),
                new I3 (17,	43,	 26),
                new I3 (18,	43,	 27),
                new I3 (19,	43,	 28),
                new I3 (20,	43,	 29),
                new I3 (21,	43,	 30),
                new I3 (22,	43,	 31),
                new I3 (23,	43,	 32),
                new I3 (24,  43,	 33),
                new I3 (25,  43,	 34),
                new I3 (26,  43,	 35),

                new I3 (27,  44,  10),
                new I3 (28,  44,  11),
                new I3 (29,  44,  12),
                new I3 (30,  44,  13),
                new I3 (31,  44,  14),

                new I3 (32,  38,  -1),
                new I3 (33,  45,  10),
                new I3 (34,  45,  11),
                new I3 (35,  45,  12),
                new I3 (36,  39,  -1),
                new I3 (37,	42,	-1),
                new I3 (38,	45,	15),
                new I3 (39,	45,	16),
                new I3 (40,	45,	17),
                new I3 (41,	45,	18),
                new I3 (42,	45,	19),
                new I3 (43,	41,	-1),
                new I3 (44,	45,	21),
                new I3 (45,	36,	-1),
                new I3 (46,	37,	-1),
                new I3 (47,	40,	-1),

                new I3 (48,	0,	-1),
                new I3 (49,	1,	-1),
                new I3 (50,	2,	-1),
                new I3 (51,	3,	-1),
                new I3 (52,	4,	-1),
                new I3 (53,	5,	-1),
                new I3 (54,	6,	-1),
                new I3 (55,	7,	-1),
                new I3 (56,	8,	-1),
                new I3 (57,	9,	-1),

                new I3 (58,	45,	 35),
                new I3 (59,	44,	 15),
                new I3 (60,	44,	 16),
                new I3 (61,	44,	 17),
                new I3 (62,	44,	 18),
                new I3 (63,	44,	 19),
                new I3 (64,	44,	 31),

                new I3 (65,	10,	-1),
                new I3 (66,	11,	-1),
                new I3 (67,	12,	-1),
                new I3 (68,	13,	-1),
                new I3 (69,	14,	-1),
                new I3 (70,	15,	-1),
                new I3 (71,	16,	-1),
                new I3 (72,	17,	-1),
                new I3 (73,	18,	-1),
                new I3 (74,	19,	-1),
                new I3 (75,	20,	-1),
                new I3 (76,	21,	-1),
                new I3 (77,	22,	-1),
                new I3 (78,	23,	-1),
                new I3 (79,	24,	-1),
                new I3 (80,	25,	-1),
                new I3 (81,	26,	-1),
                new I3 (82,	27,	-1),
                new I3 (83,	28,	-1),
                new I3 (84,	29,	-1),
                new I3 (85,	30,	-1),
                new I3 (86,	31,	-1),
                new I3 (87,	32,	-1),
                new I3 (88,	33,	-1),
                new I3 (89,	34,	-1),
                new I3 (90,	35,	-1),

                new I3 ( 91,	44,	20),
                new I3 ( 92,	44,	21),
                new I3 ( 93,	44,	22),
                new I3 ( 94,	44,	23),
                new I3 ( 95,	44,	24),
                new I3 ( 96,	44,	32),
                new I3 ( 97,	46,	10),
                new I3 ( 98,	46,  11),
                new I3 ( 99,	46,  12),
                new I3 (100,	46,  13),
                new I3 (101,	46,  14),
                new I3 (102,	46,  15),
                new I3 (103,	46,  16),
                new I3 (104,	46,  17),
                new I3 (105,	46,  18),
                new I3 (106,	46,  19),
                new I3 (107,	46,  20),
                new I3 (108,	46,  21),
                new I3 (109,	46,  22),
                new I3 (110,	46,  23),
                new I3 (111,	46,  24),
                new I3 (112,	46,  25),
                new I3 (113,	46,  26),
                new I3 (114,	46,  27),
                new I3 (115,	46,  28),
                new I3 (116,	46,  29),
                new I3 (117,	46,  30),
                new I3 (118,	46,  31),
                new I3 (119,	46,  32),
                new I3 (120,	46,  33),
                new I3 (121,	46,  34),
                new I3 (122,	46,  35),
                new I3 (123,	44,  25),
                new I3 (124,	44,  26),
                new I3 (125,	44,  27),
                new I3 (126,	44,  28),
                new I3 (127,	44,  29)
            };

            // The table has one row per code from 0 to 127 in order, so the code itself is the
            // array index.
            I3 i3 = c93Struct[iValue];

            iFirst = i3.iFirst;
            iSecond = i3.iSecond;

            return true;
        }
    }
}
