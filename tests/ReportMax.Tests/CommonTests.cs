using System;
using System.Drawing;
using System.IO;
using System.Text;
using RalvoBex.ReportMax;
using Xunit;

namespace ReportMax.Tests
{
    public class CommonTests
    {
        // Index 18 is Letter, 7 is A4, 0 is 11 x 17 inches; an unknown index falls back to A4.
        [Theory]
        [InlineData(18, 0, 612f, 792f)]
        [InlineData(18, 1, 792f, 612f)]
        [InlineData(7, 0, 595.3f, 841.9f)]
        [InlineData(7, 1, 841.9f, 595.3f)]
        [InlineData(0, 1, 1224f, 792f)]
        [InlineData(99, 0, 595.3f, 841.9f)]
        public void PageSizeIndexToEnumGivesThePageInPoints(int nIndex, int nOrientation, float fWidth, float fHeight)
        {
            var rc = Common.PageSizeIndexToEnum(new ReportMaxPage(), nIndex, (rmPrintOrientation)nOrientation);

            Assert.Equal(fWidth, rc.Width, 0);
            Assert.Equal(fHeight, rc.Height, 0);
        }
    
        // A PDF page of these calls: the frame is stroked, the image placed with its lower-left corner
        // at the bottom of its rectangle (PDF y runs upward), a solid border after a dashed one solid.
        [Fact]
        public void ExportDrawFrameStrokesAndExportDrawImageSitsInItsRectangle()
        {
            MemoryStream ms = new MemoryStream();
            iTextSharp.text.Document pdf = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
            iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(pdf, ms);
            pdf.Open();
            Common.ExportDrawFrame(pdf, writer, writer.DirectContent, rmShapeType.rmShapeTypeRectangle, new Rectangle(10, 10, 50, 50), 1, Color.Black, true, 0, rmBorderStyle.rmBorderStyleSolid);
            Common.ExportDrawImage(pdf, writer, writer.DirectContent, new Bitmap(10, 10), new Rectangle(0, 100, 200, 50));
            Common.ExportDrawShape(pdf, writer, writer.DirectContent, rmShapeType.rmShapeTypeRectangle, new Rectangle(10, 10, 50, 50), 1, Color.Black, Color.White, true, 0, rmBorderStyle.rmBorderStyleDash);
            Common.ExportDrawShape(pdf, writer, writer.DirectContent, rmShapeType.rmShapeTypeRectangle, new Rectangle(10, 10, 50, 50), 1, Color.Black, Color.White, true, 0, rmBorderStyle.rmBorderStyleSolid);
            float fHeight = pdf.PageSize.Height;
            pdf.Close();

            string strContent = Encoding.ASCII.GetString(new iTextSharp.text.pdf.PdfReader(ms.ToArray()).GetPageContent(1));
            Assert.Matches(@"\bre\s+S\b", strContent);
            // A solid border after a dashed one is drawn solid.
            Assert.Contains("[5 5] 5 d", strContent);
            Assert.True(strContent.LastIndexOf("[] 0 d") > strContent.LastIndexOf("[5 5] 5 d"));
            float fY;
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                fY = fHeight - Common.PixelToPoint(g, 100) - Common.PixelToPoint(g, 50);
            Assert.Matches(@"\b0 0 \S+ 0 " + fY.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + @" cm\b", strContent);
        }

        // The transparent colour masks its pixels however it was named (Color.White is a known colour).
        [Fact]
        public void MakeImageTransparentMasksAKnownColour()
        {
            Bitmap bmp = new Bitmap(2, 1);
            bmp.SetPixel(0, 0, Color.FromArgb(255, 255, 255));
            bmp.SetPixel(1, 0, Color.Red);
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(ms.ToArray());
            Common.MakeImageTransparent(bmp, img, Color.White);
            Assert.Equal(new byte[] { 0, 255 }, img.ImageMask.RawData);
        }

        // A stretched image is drawn to its rectangle, its transparent colour left out.
        [Fact]
        public void DrawImageExStretchesAndMasksTheTransparentColour()
        {
            Bitmap bmp = new Bitmap(10, 10);
            using (Graphics g = Graphics.FromImage(bmp)) { g.Clear(Color.Red); g.FillRectangle(Brushes.White, 0, 0, 5, 10); }
            using (Bitmap canvas = new Bitmap(100, 100))
            using (Graphics g = Graphics.FromImage(canvas))
            {
                g.Clear(Color.Lime);
                Rectangle rc = new Rectangle(20, 20, 40, 40);
                Common.DrawImageEx(g, bmp, rc, rc, Color.White, false, 0, 100, true);
                Assert.Equal(Color.Lime.ToArgb(), canvas.GetPixel(25, 40).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), canvas.GetPixel(55, 40).ToArgb());
                Assert.Equal(Color.Lime.ToArgb(), canvas.GetPixel(62, 62).ToArgb());
            }
        }
    }
}
