using System;
using System.Drawing;

namespace RalvoBex.ReportMax
{
    /// <summary>
    /// Page sizes in PDF points (1/72 inch) for Common.PageSizeIndexToEnum.
    /// </summary>
    internal static class PageSize
    {
        public static iTextSharp.text.RectangleReadOnly InInches(double nWidth, double nHeight)
        {
            return new iTextSharp.text.RectangleReadOnly((float)(nWidth * 72.0), (float)(nHeight * 72.0));
        }

        public static iTextSharp.text.RectangleReadOnly InCentimeters(double nWidth, double nHeight)
        {
            return InInches(nWidth / 2.54, nHeight / 2.54);
        }

        // Screen pixels, as the page's m_nWidth and m_nHeight hold them, at the screen's resolution.
        public static iTextSharp.text.RectangleReadOnly InPixels(SizeF size)
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return InInches(size.Width / g.DpiX, size.Height / g.DpiY);
            }
        }
    }
}
