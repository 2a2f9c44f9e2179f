/*
 * Checks barcode controls placed in a one-row report header. Each supported type must decode from
 * the viewer's on-screen paint and from the image in the exported PDF. Bad text must leave the
 * page exactly as it is without the barcode, and the Alignment attribute must move the bars left,
 * centre and right. Barcode builds the control's XML, Run executes a report around it, Screen and
 * Pdf turn the executed viewer into images, and Decode hands those images to ZXing. BarsEnd finds
 * where the bars stop on a bitmap so the alignments can be compared.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using iTextSharp.text.pdf;
using RalvoBex.ReportMax;
using Xunit;
using ZXing;

namespace ReportMax.Tests
{
    public class BarcodeTests
    {
        // A report header with the given controls and, after them, a label.
        private static ReportMaxViewer Run(params string[] aControls)
        {
            // The label is always appended last, so every report has the same label at Top 2, even
            // when no controls are passed. The failure test relies on this when it compares a bad
            // barcode's page with Run() holding only the label.
            string[] aAll = new string[aControls.Length + 1];
            aControls.CopyTo(aAll, 0);
            aAll[aControls.Length] = "<LABEL Name=\"lbl\" Text=\"Below the barcode\" Left=\"0.5\" Top=\"2\" Width=\"4\" Height=\"0.3\" " + ViewerFixture.Font + "></LABEL>";
            ReportMaxViewer viewer = ViewerFixture.NewViewer(ViewerFixture.Orders(1, 1));
            // The layout is loaded first and then executed, and callers paint or export only after
            // ExecuteReport has run.
            viewer.LoadReportFromMemory(ViewerFixture.Layout(ViewerFixture.Section("ReportHeader", rmSectionType.rmReportHeader, 2.5, "", aAll)), 0);
            viewer.ExecuteReport();
            return viewer;
        }

        private static string Barcode(rmBarcodeType nType, string strText)
        {
            // Type is written as the enum's integer value, and Text is pasted into the XML as it
            // is. The PDF417 attributes are set for every type, and the too-long PDF417 case
            // depends on these 4 columns, 8 rows and level 2.
            return "<BARCODE Name=\"bc\" Type=\"" + (int)nType + "\" Text=\"" + strText + "\" Left=\"0.5\" Top=\"0.2\" Width=\"5\" Height=\"1.6\""
                + " Alignment=\"1\" BarWidth=\"2\" ShowText=\"1\" PDF417ColCount=\"4\" PDF417RowCount=\"8\" PDF417ErrorLevel=\"2\" " + ViewerFixture.Font + "></BARCODE>";
        }

        // The viewer's own paint, into a bitmap.
        private static Bitmap Screen(ReportMaxViewer viewer)
        {
            // The control is sized to match the bitmap, so DrawToBitmap copies a region the same
            // size as the viewer. The caller disposes the bitmap.
            viewer.Size = new Size(900, 1200);
            Bitmap bmp = new Bitmap(900, 1200);
            viewer.DrawToBitmap(bmp, new Rectangle(0, 0, 900, 1200));
            return bmp;
        }

        // Exports the PDF; returns the page's image (the barcode's bitmap) and the page's content.
        private static LuminanceSource Pdf(ReportMaxViewer viewer, out string strContent)
        {
            // A temporary file takes the export and is deleted only after the reader has been
            // closed.
            string strFile = Path.GetTempFileName();
            viewer.HandleExportPDF(strFile);
            PdfReader reader = new PdfReader(strFile);
            // The raw content stream of page 1 is returned as ASCII so that tests can compare
            // operators between two exports.
            strContent = System.Text.Encoding.ASCII.GetString(reader.GetPageContent(1));
            LuminanceSource source = null;
            // A page with no XObject resources gives an empty loop and a null source. If several
            // images are present, the last one found wins.
            PdfDictionary xobjects = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            foreach (PdfName name in xobjects == null ? new PdfName[0] : xobjects.Keys)
            {
                // Every XObject is cast to PrStream, and only entries whose Subtype is /Image
                // become a source.
                PrStream stream = (PrStream)PdfReader.GetPdfObject(xobjects.Get(name));
                // The decoded stream bytes are read as 3 bytes per pixel RGB, so an 8 x 8 image
                // must supply 192 bytes.
                if (PdfName.Image.Equals(stream.GetAsName(PdfName.Subtype)))
                    source = new RGBLuminanceSource(PdfReader.GetStreamBytes(stream), stream.GetAsNumber(PdfName.Width).IntValue,
                        stream.GetAsNumber(PdfName.Height).IntValue, RGBLuminanceSource.BitmapFormat.RGB24);
            }
            reader.Close();
            File.Delete(strFile);
            return source;
        }

        private static string Decode(LuminanceSource source)
        {
            // TryHarder asks ZXing for a slower, more thorough search. A failed decode gives a
            // null Result, which is passed on as null text.
            Result result = new BarcodeReader { Options = { TryHarder = true } }.Decode(source);
            return result == null ? null : result.Text;
        }

        // The last black column of the row with the most black runs: where the bars end.
        private static int BarsEnd(Bitmap bmp)
        {
            // nMost is the highest run count seen and nEnd is the last black x of that row.
            // Because the comparison is strict, a tie keeps the earlier row, and an all-white
            // bitmap returns 0.
            int nEnd = 0, nMost = 0;
            for (int y = 0; y < bmp.Height; y++)
            {
                int nRuns = 0, nLast = 0;
                bool bPrev = false;
                for (int x = 0; x < bmp.Width; x++)
                {
                    // Only exact opaque black counts, so anti-aliased grey pixels are treated as
                    // white.
                    bool bBlack = bmp.GetPixel(x, y).ToArgb() == Color.Black.ToArgb();
                    // A run starts at a black pixel whose left neighbour is not black. For
                    // example, the row white, black, black, white, black has 2 runs and nLast 4.
                    if (bBlack && !bPrev) nRuns++;
                    if (bBlack) nLast = x;
                    bPrev = bBlack;
                }
                if (nRuns > nMost) { nMost = nRuns; nEnd = nLast; }
            }
            return nEnd;
        }

        /// <summary>
        /// Codabar's start and stop letters A and B are not in the decoded text, so the expected
        /// value is 40156. Every other type must decode to its input unchanged.
        /// </summary>
        [Theory]
        [InlineData(rmBarcodeType.rmBarcodeTypeUPCA, "036000291452", "036000291452")]
        [InlineData(rmBarcodeType.rmBarcodeTypeUPCE, "01234565", "01234565")]
        [InlineData(rmBarcodeType.rmBarcodeTypeCode39, "CODE39-42", "CODE39-42")]
        [InlineData(rmBarcodeType.rmBarcodeTypeCode93, "Code93 x", "Code93 x")]
        [InlineData(rmBarcodeType.rmBarcodeTypeCode128, "Code128-abc", "Code128-abc")]
        [InlineData(rmBarcodeType.rmBarcodeTypeInterleaved2of5, "12345678", "12345678")]
        [InlineData(rmBarcodeType.rmBarcodeTypePDF417, "PDF417 in a report", "PDF417 in a report")]
        [InlineData(rmBarcodeType.rmBarcodeTypeEAN13, "4006381333931", "4006381333931")]
        [InlineData(rmBarcodeType.rmBarcodeTypeCodabar, "A40156B", "40156")]
        public void BarcodeDecodesOnScreenAndInPdf(rmBarcodeType nType, string strText, string strDecoded)
        {
            string strContent;
            using (ReportMaxViewer viewer = Run(Barcode(nType, strText)))
            using (Bitmap bmp = Screen(viewer))
            {
                // The same viewer is decoded twice: once from its screen bitmap and once from the
                // image its PDF export embeds.
                Assert.Equal(strDecoded, Decode(new BitmapLuminanceSource(bmp)));
                Assert.Equal(strDecoded, Decode(Pdf(viewer, out strContent)));
            }
        }

        // Letters for UPC-A (ZXing throws), a character Code 39 lacks (its encoder fails), too much
        // text for the PDF417 rows given: no bars, and the page is the one drawn without the barcode.
        [Theory]
        [InlineData(rmBarcodeType.rmBarcodeTypeUPCA, "ABC")]
        [InlineData(rmBarcodeType.rmBarcodeTypeCode39, "CODE~39")]
        [InlineData(rmBarcodeType.rmBarcodeTypePDF417, "A text far too long for four columns of eight rows of PDF417 codewords at level two")]
        public void WrongTextDrawsNoBarsAndLeavesTheRestOfThePage(rmBarcodeType nType, string strText)
        {
            string strContent, strContentWithout;
            // viewerWithout runs the same layout with no barcode, leaving only the label for
            // comparison.
            using (ReportMaxViewer viewer = Run(Barcode(nType, strText)))
            using (ReportMaxViewer viewerWithout = Run())
            using (Bitmap bmp = Screen(viewer))
            using (Bitmap bmpWithout = Screen(viewerWithout))
            {
                // Every pixel of the two screen paints must match. A failed barcode may therefore
                // draw nothing at all and must not move the label.
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                        Assert.Equal(bmpWithout.GetPixel(x, y), bmp.GetPixel(x, y));
                // No image in the bad barcode's PDF may decode to any text.
                Assert.Null(Decode(Pdf(viewer, out strContent)));
                Pdf(viewerWithout, out strContentWithout);
                // Removing each "q ... Do Q" line, which is an image drawn inside its own saved
                // graphics state, must leave exactly the content of the export without the
                // barcode. Any other operator the barcode adds fails the comparison.
                Assert.Equal(strContentWithout, Regex.Replace(strContent, "q [^\\n]* Do Q\\n", ""));
            }
        }

        // Alignment, cast from rmCaptionHorizontalAlignment, puts the bars left, centred, right.
        [Fact]
        public void AlignmentPlacesTheBars()
        {
            // a[n] holds the right end of the bars for Alignment n, where n runs from 0 to 2.
            int[] a = new int[3];
            for (int n = 0; n < 3; n++)
                using (ReportMaxViewer viewer = Run(Barcode(rmBarcodeType.rmBarcodeTypeCode39, "ALIGN").Replace("Alignment=\"1\"", "Alignment=\"" + n + "\"")))
                using (Bitmap bmp = Screen(viewer))
                    a[n] = BarsEnd(bmp);

            // The ends must rise from left to centre to right in equal steps. For example, 280
            // pixels of free space gives steps of 140 and 140, and rounding the centred offset
            // allows a difference of one.
            Assert.True(a[0] < a[1] && a[1] < a[2]);
            Assert.InRange((a[1] - a[0]) - (a[2] - a[1]), -1, 1);
        }
    }
}
