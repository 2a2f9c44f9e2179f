/*
 * The public fields carry the size, colours, font and symbology options, and they must be set
 * before any Draw call; m_font is read whenever m_bHumanReadable is true. Each Draw method turns
 * the text into one on/off cell per module, loads the cells into a fresh BarcodeBase and draws the
 * bars from y down to BarsBottom. DrawText then puts the text in the space left below, using the
 * width that DrawBarcode returned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ZXing;
using ZXing.OneD;
using ZXing.PDF417;
using ZXing.PDF417.Internal;

namespace RalvoBex.ReportMax
{
    // Draws a ReportMaxBarcode's text: Code 39 and Code 93 through the project's own encoders, the
    // other symbologies from ZXing.Net's bar patterns, all through BarcodeBase.DrawBarcode.
    // A text the symbology can't encode draws no bars (ZXing throws, the callers catch).
    internal class BarcodeGenerator
    {
        // Cast from rmCaptionHorizontalAlignment: keeps its order.
        public enum barAlignment { barAlignLeft, barAlignCenter, barAlignRight }

        public Font m_font;
        public bool m_bHumanReadable;
        public barAlignment m_nAlignment;
        public int m_nHeight;
        public int m_nWidth;
        public bool m_bTransparent;
        public Color m_crBackColor;
        public Color m_crForeColor;
        public short m_nPDF417ColCount;
        public short m_nPDF417RowCount;
        public short m_nPDF417ErrorLevel;
        public short m_nBarWidth;

        /// <summary>
        /// UPC-A is drawn as an EAN-13 with a leading 0, while the text shown under it stays as
        /// given.
        /// </summary>
        public void DrawUPCA(Graphics g, string text, int x, int y)            { DrawModules(g, text, x, y, new EAN13Writer().encode("0" + text)); }
        public void DrawUPCE(Graphics g, string text, int x, int y)            { DrawModules(g, text, x, y, new UPCEWriter().encode(text)); }
        public void DrawCode128(Graphics g, string text, int x, int y)         { DrawModules(g, text, x, y, new Code128Writer().encode(text)); }
        public void DrawInterleaved2of5(Graphics g, string text, int x, int y) { DrawModules(g, text, x, y, new ITFWriter().encode(text)); }
        public void DrawEAN13(Graphics g, string text, int x, int y)           { DrawModules(g, text, x, y, new EAN13Writer().encode(text)); }
        public void DrawCodabar(Graphics g, string text, int x, int y)         { DrawModules(g, text, x, y, new CodaBarWriter().encode(text)); }

        public void DrawCode39(Graphics g, string text, int x, int y)
        {
            Barcode39 bc = new Barcode39();
            // When the encode fails, neither bars nor text are drawn.
            if (bc.Encode39(text))
                DrawText(g, text, x, y, bc.Draw39(g, x, y, BarsBottom(y), m_crForeColor, SpaceColor(), PenWidth(), m_nWidth, Alignment()));
        }

        public void DrawCode93(Graphics g, string text, int x, int y)
        {
            Barcode93 bc = new Barcode93();
            if (bc.Encode93(text))
                DrawText(g, text, x, y, bc.Draw93(g, x, y, BarsBottom(y), m_crForeColor, SpaceColor(), PenWidth(), m_nWidth, Alignment()));
        }

        // PDF417 in the given columns, rows and error level; each row is 4 pixel rows of the matrix.
        public void DrawPDF417(Graphics g, string text, int x, int y)
        {
            Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
            hints[EncodeHintType.MARGIN] = 0;
            hints[EncodeHintType.ERROR_CORRECTION] = (int)m_nPDF417ErrorLevel;
            // With minimum and maximum equal, the writer keeps exactly the requested number of
            // columns and rows.
            hints[EncodeHintType.PDF417_DIMENSIONS] = new Dimensions(m_nPDF417ColCount, m_nPDF417ColCount, m_nPDF417RowCount, m_nPDF417RowCount);
            // The writer turns the matrix when the asked shape (taller than wide or not) differs from the
            // matrix's (17 modules a column plus 69 wide, 4 pixel rows a row high): ask for the matrix's own.
            int nTall = 17 * m_nPDF417ColCount + 69 < 4 * m_nPDF417RowCount ? 1 : 0;
            ZXing.Common.BitMatrix matrix = new PDF417Writer().encode(text, BarcodeFormat.PDF_417, 0, nTall, hints);

            // The integer division can leave a gap above the text, and the floor of 1 pixel keeps
            // every row visible. Example: 60 pixels for 40 matrix rows gives 1.
            int nRowHeight = Math.Max(1, (BarsBottom(y) - y) / matrix.Height);
            int nDrawWidth = 0;
            for (int r = 0; r < matrix.Height; r++)
            {
                // Each matrix row is drawn as its own barcode row nRowHeight high, with the same
                // alignment, so rows of equal width line up.
                BarcodeBase row = new BarcodeBase();
                for (int c = 0; c < matrix.Width; c++)
                    row.ia_Buf[c] = (byte)(matrix[c, r] ? 1 : 0);
                row.i_LenBuf = matrix.Width;
                int nTop = y + r * nRowHeight;
                nDrawWidth = row.DrawBarcode(g, x, nTop, nTop + nRowHeight, nTop + nRowHeight, m_crForeColor, SpaceColor(), PenWidth(), m_nWidth, Alignment());
            }
            // All rows share the matrix width, so the last row's width places the text.
            DrawText(g, text, x, y, nDrawWidth);
        }

        // The caller hands in the font, bar width and bounds already scaled for the printer.
        public void PrintUPCA(Graphics g, string text, int x, int y, double nScaleX, double nScaleY)            { DrawUPCA(g, text, x, y); }
        public void PrintUPCE(Graphics g, string text, int x, int y, double nScaleX, double nScaleY)            { DrawUPCE(g, text, x, y); }
        public void PrintCode39(Graphics g, string text, int x, int y, double nScaleX, double nScaleY)          { DrawCode39(g, text, x, y); }
        public void PrintCode93(Graphics g, string text, int x, int y, double nScaleX, double nScaleY)          { DrawCode93(g, text, x, y); }
        public void PrintCode128(Graphics g, string text, int x, int y, double nScaleX, double nScaleY)         { DrawCode128(g, text, x, y); }
        public void PrintInterleaved2of5(Graphics g, string text, int x, int y, double nScaleX, double nScaleY) { DrawInterleaved2of5(g, text, x, y); }
        public void PrintPDF417(Graphics g, string text, int x, int y, double nScaleX, double nScaleY)          { DrawPDF417(g, text, x, y); }
        public void PrintEAN13(Graphics g, string text, int x, int y, double nScaleX, double nScaleY)           { DrawEAN13(g, text, x, y); }
        public void PrintCodabar(Graphics g, string text, int x, int y, double nScaleX, double nScaleY)         { DrawCodabar(g, text, x, y); }

        /// <summary>
        /// More than 4096 modules would write past the buffer and throw IndexOutOfRangeException.
        /// </summary>
        private void DrawModules(Graphics g, string text, int x, int y, bool[] modules)
        {
            BarcodeBase bc = new BarcodeBase();
            for (int i = 0; i < modules.Length; i++)
                bc.ia_Buf[i] = (byte)(modules[i] ? 1 : 0);
            bc.i_LenBuf = modules.Length;
            // Both bottoms are the same, so every bar is drawn at full height.
            DrawText(g, text, x, y, bc.DrawBarcode(g, x, y, BarsBottom(y), BarsBottom(y), m_crForeColor, SpaceColor(), PenWidth(), m_nWidth, Alignment()));
        }

        // The text goes under the bars, in the barcode's alignment.
        private void DrawText(Graphics g, string text, int x, int y, int nDrawWidth)
        {
            // A zero width means no bars were drawn, so no text is drawn either.
            if (!m_bHumanReadable || nDrawWidth == 0)
                return;
            StringFormat format = new StringFormat();
            // The cast relies on StringAlignment's Near, Center and Far having the values 0, 1 and
            // 2.
            format.Alignment = (StringAlignment)m_nAlignment;
            Brush brush = new SolidBrush(m_crForeColor);
            // The text box runs from the bars' bottom to y + m_nHeight, which makes it
            // m_font.Height tall.
            g.DrawString(text, m_font, brush, new RectangleF(x, BarsBottom(y), m_nWidth, y + m_nHeight - BarsBottom(y)), format);
            brush.Dispose();
            format.Dispose();
        }

        private int BarsBottom(int y)
        {
            // Example: y 10, height 50 and a font 12 pixels high give 48 with text and 60 without.
            return y + m_nHeight - (m_bHumanReadable ? m_font.Height : 0);
        }

        private Color SpaceColor()
        {
            return m_bTransparent ? Color.Transparent : m_crBackColor;
        }

        private int PenWidth()
        {
            // A bar width of 0 or less becomes 1, so the modules never pile up at one x position.
            return Math.Max(1, (int)m_nBarWidth);
        }

        // BarcodeBase.DrawBarcode centres at 2 and right-aligns at 1.
        private int Alignment()
        {
            return m_nAlignment == barAlignment.barAlignCenter ? 2 : m_nAlignment == barAlignment.barAlignRight ? 1 : 0;
        }
    }
}
