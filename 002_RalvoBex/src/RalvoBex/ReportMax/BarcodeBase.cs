/*
 * Holds a barcode as a row of module cells and draws it with GDI+. Encoders fill ia_Buf with one
 * cell per module and set i_LenBuf. DrawBarcode measures the row, shifts it for alignment and
 * draws each module as vertical lines iPenW pixels apart. In each cell, bit 0 picks the bar or
 * space colour, bit 1 widens the module to i_Ratio lines, and bit 2 picks the second bottom edge.
 */
using System;
using System.Drawing;

namespace RalvoBex.ReportMax
{
    internal class BarcodeBase
    {
        /// <summary>
        /// The number of cells in use; GetEncodeLength and DrawBarcode read only this many.
        /// </summary>
        internal int i_LenBuf;
        internal byte[] ia_Buf = new byte[4096];
        internal int i_Ratio = 3;

        public BarcodeBase()
        {
            // constructor
            //---
            Clear();
        }

        /// <summary>
        /// The buffer is replaced rather than zeroed, and encoders that increment cells rely on it
        /// starting all zero.
        /// </summary>
        public void Clear()
        {
            ia_Buf = null;
            ia_Buf = new byte[4096];
            i_LenBuf = 0;
        }

        /// <summary>
        /// Counts modules with wide cells as i_Ratio each. Example: cells 3, 0, 1 with ratio 3 give
        /// 2 extra + 3 = 5.
        /// </summary>
        private int GetEncodeLength()
        {
            int i = 0;
            int j;
            int iLen = 0;

            for (j = 0; j < this.i_LenBuf; j++)
            {
                if ((this.ia_Buf[i] & 2) != 0)
                {
                    iLen += i_Ratio - 1;
                }
                i++;
            }
            return (iLen + this.i_LenBuf);
        }
        private int GetBufferLength()
        {
            return this.i_LenBuf;
        }
        private byte GetAt(int i)
        {
            return this.ia_Buf[i];
        }
        private int GetRatio()
        {
            return this.i_Ratio;
        }
        /// <summary>
        /// A ratio of 0 or less is stored as 1.
        /// </summary>
        private int SetRatio(int iRatio)
        {
            this.i_Ratio = iRatio;
            if (this.i_Ratio <= 0)
            {
                this.i_Ratio = 1;
            }
            return (this.i_Ratio);
        }

        /// <summary>
        /// Returns the row's width in pixels, not its end position. An empty row returns 0, which
        /// callers use to skip the text.
        /// </summary>
        internal int DrawBarcode(Graphics g, int iX, int iY0, int iY10, int iY11,
            Color clrBar, Color clrSpace, int iPenW, int nWidth, int nAlignment)
        {
            Pen objPenBar = new System.Drawing.Pen(clrBar, iPenW);
            Pen objPenSpace = new System.Drawing.Pen(clrSpace, iPenW);
            int i = 0;
            int j;
            int icx = this.i_LenBuf;
            byte bBar;
            int k, iRatio, iY1;
            int iXEnd = 0;

            for (j = 0; j < icx; j++)
            {
                iRatio = ((this.ia_Buf[i] & 2) != 0) ? i_Ratio : 1;
                for (k = 0; k < iRatio; k++)
                {
                    iXEnd += iPenW;
                }
                i++;
            }

            // adjust postion
            //---
            i = 0;
            // Example: 10 modules at pen width 2 are 20 pixels; with nWidth 50, centring adds 15
            // and right alignment adds 30. Any other value leaves iX unchanged, and a row wider
            // than nWidth starts left of iX.
            if (nAlignment == 2)
            {
                iX += (nWidth - iXEnd) / 2;
            }
            else if (nAlignment == 1)
            {
                iX = iX + (nWidth - iXEnd);
            }

            // draw barcode
            //---
            for (j = 0; j < icx; j++)
            {
                bBar = (byte)(this.ia_Buf[i] & 1);
                iRatio = ((this.ia_Buf[i] & 2) != 0) ? i_Ratio : 1;
                iY1 = ((this.ia_Buf[i] & 4) != 0) ? iY11 : iY10;

                for (k = 0; k < iRatio; k++)
                {
                    if (bBar != 0)
                    {
                        g.DrawLine(objPenBar, new Point(iX, iY0), new Point(iX, iY1));
                    }
                    else
                    {
                        // When the space colour is Color.Transparent, these lines leave the
                        // background showing.
                        g.DrawLine(objPenSpace, new Point(iX, iY0), new Point(iX, iY1));
                    }
                    iX += iPenW;
                }
                i++;
            }

            objPenSpace.Dispose();
            objPenSpace = null;
            objPenBar.Dispose();
            objPenBar = null;
            return iXEnd;
        }

        public struct IntString
        {
            public char ch;
            public string psz;

            public IntString(char c, string z)
            {
                ch = c;
                psz = z;
            }
        }
    }
}
