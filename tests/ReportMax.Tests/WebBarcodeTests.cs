/*
 * Prints a Code 93 barcode into a white bitmap and reads it back with ZXing, once with a font and
 * once without. The first test also checks that the bars sit centred across the 600 px width.
 */
extern alias web;
using System.Drawing;
using web::RalvoBex.ReportMax;
using Xunit;
using ZXing;

namespace ReportMax.Tests
{
    // Part 2 builds the same BarcodeGenerator over its own BarcodeBase.
    public class WebBarcodeTests
    {
        [Fact]
        public void PrintDrawsTheBarcodeCentred()
        {
            ReportMaxBarcode barcode = new ReportMaxBarcode();
            barcode.BarcodeType = rmBarcodeType.rmBarcodeTypeCode93;
            barcode.Text = "WEB 93";
            barcode.Font = new Font("DejaVu Sans", 10);
            using (Bitmap bmp = new Bitmap(600, 200))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                barcode.Print(null, g, new Rectangle(0, 0, 600, 200), 1, 1, new Region(new Rectangle(0, 0, 600, 200)));

                Assert.Equal("WEB 93", new BarcodeReader().Decode(bmp).Text);
                // Scans row 50 for the first and last black pixels; nFirst is the left margin and
                // width - 1 - nLast the right.
                int nFirst = -1, nLast = -1;
                for (int x = 0; x < bmp.Width; x++)
                    if (bmp.GetPixel(x, 50).ToArgb() == Color.Black.ToArgb()) { if (nFirst < 0) nFirst = x; nLast = x; }
                // The two margins may differ by at most 4 px; e.g. nFirst 100 with nLast 497 gives
                // 100 - 102 = -2.
                Assert.InRange(nFirst - (bmp.Width - 1 - nLast), -4, 4);
            }
        }

        [Fact]
        public void PrintWithoutAFontDrawsTheBarcode()
        {
            ReportMaxBarcode barcode = new ReportMaxBarcode();
            barcode.BarcodeType = rmBarcodeType.rmBarcodeTypeCode93;
            barcode.Text = "NOFONT";
            using (Bitmap bmp = new Bitmap(600, 200))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                barcode.Print(null, g, new Rectangle(0, 0, 600, 200), 1, 1, new Region(new Rectangle(0, 0, 600, 200)));
                Assert.Equal("NOFONT", new BarcodeReader().Decode(bmp).Text);
            }
        }
    }
}
