/*
 * Draws a barcode stored as a buffer of per-module bytes. Bit 0 marks a bar or a space, bit 1
 * marks a wide module drawn i_Ratio pen widths across, and bit 2 picks the far end of the line.
 * Clear resets the buffer to 4096 zero bytes and a length of zero. DrawBarcode first measures the
 * whole width, then shifts the start for alignment, then draws one vertical line per pen width.
 */
using System.Drawing;

namespace RalvoBex.ReportMax
{
    internal class BarcodeBase
    {
        internal int          i_LenBuf;
        internal byte[]       ia_Buf = new byte[4096];
        internal int          i_Ratio = 3;

        public BarcodeBase() { Clear(); }
        public void           Clear()
        {
            ia_Buf = null;
            ia_Buf = new byte[4096];
            i_LenBuf = 0;
        }
        /// <summary>
        /// Gives the total width in narrow units: each module counts one and each wide module adds
        /// i_Ratio - 1 more, so with ratio 3 a wide bar plus a narrow space give 4.
        /// </summary>
        private int           GetEncodeLength()
        {
            int          i;
            int          c = 0;
            int          len;

            len = 0;
            for (i = 0; i < i_LenBuf; i++)
            {
                if ((ia_Buf[c] & 2) != 0)
                    len += (i_Ratio - 1);
                c++;
            }

            return (len + i_LenBuf);
        }
        private int           GetBufferLength()       { return i_LenBuf; }
        private byte          GetAt(int i)               { return ia_Buf[i]; }
        private int           GetRatio()              { return i_Ratio; }
        /// <summary>
        /// Keeps the ratio at least 1, so zero or negative input becomes 1 and a wide module is
        /// never narrower than a narrow one.
        /// </summary>
        private int           SetRatio(int iRatio)    
        {
            i_Ratio = iRatio;
            if (i_Ratio <= 0)
                i_Ratio = 1;
            return i_Ratio;
        }

        /// <summary>
        /// Returns the drawn width in pixels, which is the sum of the module widths times iPenW;
        /// with ratio 3 and pen 2, a wide bar plus a narrow space give 8.
        /// </summary>
        internal int          DrawBarcode(Graphics g, int iX, int iY0, int iY10, int iY11, Color clrBar, Color clrSpace, int iPenW, int nWidth, int nAlignment)
        {
            Pen           l_penBar   = new Pen(clrBar, iPenW);
            Pen           l_penSpace = new Pen(clrSpace, iPenW);
            int          c = 0;
            int          i, k, j;
            byte          flag;
            const int     step = 1;
            int           nDrawWidth = 0;

            k = 0;
            for (i = 0; i < i_LenBuf; i++)
            {
                k = (ia_Buf[c] & 2) != 0 ? i_Ratio * step : step;
                for ( j=0; j< k; j++)
                    nDrawWidth += iPenW;
                c++;
            }

            c = 0;

            // Center adds half the spare width (nWidth 20 and a drawn width of 8 give a shift of
            // 6), right puts the last line's end at iX + nWidth, and any other value keeps iX as
            // the left edge.
            switch (nAlignment)
            {
                case (int)ReportMaxViewer.ddControlAlignType.ddCAlignCenter:
                    iX += (nWidth - nDrawWidth) / 2;
                    break;
                case (int)ReportMaxViewer.ddControlAlignType.ddCAlignRight:
                    iX = iX + nWidth - nDrawWidth;
                    break;
            }

            for (i = 0; i < i_LenBuf; i++)
            {
                flag = (byte)(ia_Buf[c] & 1);
                k = (ia_Buf[c] & 2) != 0 ? i_Ratio * step : step;
                // Bit 2 chooses iY11 instead of iY10 as the far end of the line, so marked modules
                // can differ in length from the rest.
                j = (ia_Buf[c] & 4) != 0 ? iY11 : iY10;
                for (int w = 0; w < k; w++)
                {
                    if (flag != 0)
                        g.DrawLine(l_penBar, new Point(iX, iY0), new Point(iX, j));
                    else
                        g.DrawLine(l_penSpace, new Point(iX, iY0), new Point(iX, j));
                    iX += iPenW;
                }

                c++;
            }
            l_penSpace.Dispose();
            l_penSpace = null;
            l_penBar.Dispose();
            l_penBar = null;
            return nDrawWidth;
        }
        
        public struct IntString
        {
            public char     ch;
            public string   psz;

            public IntString(char c, string z) { ch = c; psz = z; }
        }
    }
}
