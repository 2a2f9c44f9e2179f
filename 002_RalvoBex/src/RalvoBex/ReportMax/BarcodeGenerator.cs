// TEMPORARY placeholder, replaced on merge
using System;
using System.Drawing;

namespace RalvoBex.ReportMax
{
    public class BarcodeGenerator
    {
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
        public void DrawUPCA(Graphics g, string strText, int x, int y) {}
        public void PrintUPCA(Graphics g, string strText, int x, int y, double nScaleX, double nScaleY) {}
        public void DrawUPCE(Graphics g, string strText, int x, int y) {}
        public void PrintUPCE(Graphics g, string strText, int x, int y, double nScaleX, double nScaleY) {}
        public void DrawCode39(Graphics g, string strText, int x, int y) {}
        public void PrintCode39(Graphics g, string strText, int x, int y, double nScaleX, double nScaleY) {}
        public void DrawCode93(Graphics g, string strText, int x, int y) {}
        public void PrintCode93(Graphics g, string strText, int x, int y, double nScaleX, double nScaleY) {}
        public void DrawCode128(Graphics g, string strText, int x, int y) {}
        public void PrintCode128(Graphics g, string strText, int x, int y, double nScaleX, double nScaleY) {}
        public void DrawInterleaved2of5(Graphics g, string strText, int x, int y) {}
        public void PrintInterleaved2of5(Graphics g, string strText, int x, int y, double nScaleX, double nScaleY) {}
        public void DrawPDF417(Graphics g, string strText, int x, int y) {}
        public void PrintPDF417(Graphics g, string strText, int x, int y, double nScaleX, double nScaleY) {}
        public void DrawEAN13(Graphics g, string strText, int x, int y) {}
        public void PrintEAN13(Graphics g, string strText, int x, int y, double nScaleX, double nScaleY) {}
        public void DrawCodabar(Graphics g, string strText, int x, int y) {}
        public void PrintCodabar(Graphics g, string strText, int x, int y, double nScaleX, double nScaleY) {}
    }
}
