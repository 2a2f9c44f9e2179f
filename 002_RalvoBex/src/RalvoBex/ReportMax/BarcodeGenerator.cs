// TEMPORARY placeholder, replaced on merge
using System;
using System.Drawing;

namespace RalvoBex.ReportMax
{
    internal class BarcodeGenerator
    {
        public enum barAlignment { Left, Center, Right }

        public Font m_font;
        public bool m_bHumanReadable;
        public barAlignment m_nAlignment;
        public int m_nHeight;
        public int m_nWidth;
        public bool m_bTransparent;
        public Color m_crBackColor;
        public Color m_crForeColor;
        public Int16 m_nPDF417ColCount;
        public Int16 m_nPDF417RowCount;
        public Int16 m_nPDF417ErrorLevel;
        public Int16 m_nBarWidth;

        public void PrintUPCA(Graphics g, string text, int x, int y, double nScaleX, double nScaleY) { }
        public void PrintUPCE(Graphics g, string text, int x, int y, double nScaleX, double nScaleY) { }
        public void PrintCode39(Graphics g, string text, int x, int y, double nScaleX, double nScaleY) { }
        public void PrintCode93(Graphics g, string text, int x, int y, double nScaleX, double nScaleY) { }
        public void PrintCode128(Graphics g, string text, int x, int y, double nScaleX, double nScaleY) { }
        public void PrintInterleaved2of5(Graphics g, string text, int x, int y, double nScaleX, double nScaleY) { }
        public void PrintPDF417(Graphics g, string text, int x, int y, double nScaleX, double nScaleY) { }
        public void PrintEAN13(Graphics g, string text, int x, int y, double nScaleX, double nScaleY) { }
        public void PrintCodabar(Graphics g, string text, int x, int y, double nScaleX, double nScaleY) { }
    }
}
