/*
 * Tests drive the viewer as a user would, reaching private toolbar fields and the protected key
 * and wheel handlers through reflection, then read back the private current-page index, the zoom
 * and the pixels the viewer paints. Most cases start from orders.rmx run into three pages on a 900
 * by 1200 viewer. Further cases check textbox value formatting, cloned image controls and pages
 * keeping their own bitmaps, margins and positions read back in fractions of a unit, and a barcode
 * painted without a font.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RalvoBex.ReportMax;
using Xunit;

namespace ReportMax.Tests
{
    /// <summary>Part 1 on screen: the toolbar, keys and go-to box pick the page, zoom, and the painted page.</summary>
    public class ScreenTests
    {
        /// <summary>
        /// A misspelt name makes GetField return null, so the GetValue call throws instead of
        /// returning a value.
        /// </summary>
        static object Field(ReportMaxViewer viewer, string strName)
        {
            return typeof(ReportMaxViewer).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
        }

        /// <summary>
        /// The index is zero-based: the go-to box shows "1" when this is 0.
        /// </summary>
        static int CurrentPage(ReportMaxViewer viewer)
        {
            return (int)Field(viewer, "m_nCurrentPage");
        }

        static void Click(ReportMaxViewer viewer, string strButton)
        {
            ((ToolStripButton)Field(viewer, strButton)).PerformClick();
        }

        /// <summary>Raises KeyDown on the viewer or on one of its toolbar items, as a key press does.</summary>
        static void Key(object target, Keys keys)
        {
            // The method is looked up on the target's runtime type, so the same helper serves both
            // the viewer and a ToolStripTextBox.
            target.GetType().GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(KeyEventArgs) }, null)
                .Invoke(target, new object[] { new KeyEventArgs(keys) });
        }

        static void Wheel(ReportMaxViewer viewer, int nDelta)
        {
            // Following the test below, a negative delta turns towards later pages and a positive
            // one towards earlier pages.
            typeof(ReportMaxViewer).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(viewer, new object[] { new MouseEventArgs(MouseButtons.None, 0, 0, 0, nDelta) });
        }

        static ReportMaxViewer Orders()
        {
            ReportMaxViewer viewer = ViewerFixture.Run("orders.rmx", ViewerFixture.Orders(6, 10));
            // At this size a whole page fits the viewer, which the page-key and wheel steps below
            // rely on.
            viewer.Size = new Size(900, 1200);
            if (viewer.m_aPrintPages.Count != 3) viewer.Dispose();   // the assertion below fails: not left to the finalizer
            Assert.Equal(3, viewer.m_aPrintPages.Count);
            return viewer;
        }

        [Fact]
        public void ButtonsGoToBoxKeysAndWheelSelectThePage()
        {
            using (ReportMaxViewer viewer = Orders())
            {
                ToolStripTextBox txtGotoPage = (ToolStripTextBox)Field(viewer, "txtGotoPage");

                // Starting on page 0, clicking down past the last page stays on index 2.
                Click(viewer, "cmdPageDown");
                Assert.Equal(1, CurrentPage(viewer));
                Click(viewer, "cmdPageDown");
                Click(viewer, "cmdPageDown");
                Assert.Equal(2, CurrentPage(viewer));
                Click(viewer, "cmdPageUp");
                Assert.Equal(1, CurrentPage(viewer));

                // a page past the end goes to the last; text that is not a number stays put
                txtGotoPage.Text = "9";
                // "9" is past the end, so the viewer goes to the last page and rewrites the box to
                // "3".
                Click(viewer, "cmdGotoPage");
                Assert.Equal(2, CurrentPage(viewer));
                Assert.Equal("3", txtGotoPage.Text);
                txtGotoPage.Text = "1";
                Key(txtGotoPage, Keys.Return);
                Assert.Equal(0, CurrentPage(viewer));
                // Text that is not a number leaves the page unchanged and resets the box to the
                // current page number.
                txtGotoPage.Text = "two";
                Key(txtGotoPage, Keys.Return);
                Assert.Equal(0, CurrentPage(viewer));
                Assert.Equal("1", txtGotoPage.Text);

                // Ctrl+End jumps to the last page and Ctrl+Home to the first.
                Key(viewer, Keys.End | Keys.Control);
                Assert.Equal(2, CurrentPage(viewer));
                Key(viewer, Keys.Home | Keys.Control);
                Assert.Equal(0, CurrentPage(viewer));
                // the page fits the viewer: one key scrolls to its foot, the next turns the page
                Key(viewer, Keys.PageDown);
                Key(viewer, Keys.PageDown);
                Assert.Equal(1, CurrentPage(viewer));
                Key(viewer, Keys.PageUp);
                Assert.Equal(0, CurrentPage(viewer));
                Assert.Equal("1", txtGotoPage.Text);
                // PageUp left page 1 at its foot: the wheel turns down from a foot, up from a top
                Wheel(viewer, -120);
                Assert.Equal(1, CurrentPage(viewer));
                Wheel(viewer, 120);
                Assert.Equal(0, CurrentPage(viewer));
            }
        }

        [Fact]
        public void ZoomStaysWithinHalfAndDouble()
        {
            using (ReportMaxViewer viewer = Orders())
            {
                // Fifteen zoom-ins stop at 2.0.
                for (int i = 0; i < 15; i++) Click(viewer, "cmdZoomIn");
                Assert.Equal(2.0f, viewer.m_nZoomPercentage);
                // scrolled to the foot of the last page at 2.0, the page still scrolls at 0.5
                Key(viewer, Keys.End | Keys.Control);
                // Twenty Subtract key presses stop at 0.5.
                for (int i = 0; i < 20; i++) Key(viewer, Keys.Subtract);
                Assert.Equal(0.5f, viewer.m_nZoomPercentage);
                Key(viewer, Keys.Up);
                // One step up from 0.5 gives 0.6. Float steps are compared to 4 places, and
                // Refresh resets the zoom to 1.0.
                Click(viewer, "cmdZoomIn");
                Assert.Equal(0.6f, viewer.m_nZoomPercentage, 4);
                Click(viewer, "cmdRefresh");
                Assert.Equal(1.0f, viewer.m_nZoomPercentage);
            }
        }

        [Fact]
        public void ReportRunAfterClosingOneOnItsLastPageShowsItsFirstPage()
        {
            using (ReportMaxViewer viewer = Orders())
            {
                Key(viewer, Keys.End | Keys.Control);
                viewer.CloseReport();
                Assert.Equal(0, viewer.LoadReportFromFile(ViewerFixture.DataPath("screen_page.rmx"), 0));
                Assert.Equal(0, viewer.ExecuteReport());

                Bitmap bmp = new Bitmap(900, 600);
                viewer.DrawToBitmap(bmp, new Rectangle(0, 0, 900, 600));
                // At zoom 1, the red rectangle's top is 40 + (0.5 + 0.25) × 96 = 112 pixels. The
                // pixel at (120, 122) is 4 pixels right of its left edge at 20 + 96 = 116 and 10
                // pixels below its top, so it shows the new report's page 1, not the old last
                // page.
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(20 + 100, 40 + 72 + 10).ToArgb());
                Assert.Equal("1", ((ToolStripTextBox)Field(viewer, "txtGotoPage")).Text);
                Assert.Equal(" of 1", ((ToolStripLabel)Field(viewer, "lblOf")).Text);
            }
        }

        // screen_page.rmx: top margin 0.5 in, a report header 1 in high holding a red rectangle at
        // (1, 0.25) and a blue textbox at (3, 0.25), each 0.5 in high; 96 pixels an inch. The page
        // is drawn 20 pixels right and 40 down from the viewer's corner, scaled by the zoom.
        [Theory]
        [InlineData(1.0f)]
        [InlineData(1.5f)]
        public void PaintedPageHoldsTheShapeAndTextboxWhereTheLayoutPutsThem(float nZoom)
        {
            using (ReportMaxViewer viewer = ViewerFixture.Run("screen_page.rmx", ViewerFixture.Orders(1, 3)))
            {
                viewer.Size = new Size(1000, 800);
                viewer.m_nZoomPercentage = nZoom;
                Bitmap bmp = new Bitmap(1000, 800);
                viewer.DrawToBitmap(bmp, new Rectangle(0, 0, 1000, 800));

                // At converts layout inches inside the header to viewer pixels, adding the 0.5 in
                // top margin to y. At zoom 1.5, At(1.05, 0.3) reads x = 20 + (int)151.2 = 171 and
                // y = 40 + (int)115.2 = 155.
                Func<double, double, Color> At = (x, y) => bmp.GetPixel(20 + (int)(nZoom * x * 96), 40 + (int)(nZoom * (0.5 + y) * 96));
                // Points just inside opposite corners of each control, plus points just right of
                // the rectangle and just above the textbox, bound both shapes.
                Assert.Equal(Color.Red.ToArgb(), At(1.05, 0.3).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), At(1.95, 0.7).ToArgb());
                Assert.Equal(Color.White.ToArgb(), At(2.05, 0.5).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), At(3.02, 0.3).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), At(4.95, 0.7).ToArgb());
                Assert.Equal(Color.White.ToArgb(), At(3.5, 0.2).ToArgb());
                // the detail rows' text is drawn (black) under the header
                bool bText = false;
                // The scan covers one inch by about 0.3 in starting at the header's foot, where
                // the first detail rows lie. Any pixel whose red channel is below 128 counts as
                // drawn text.
                for (int x = 0; x < 96 && !bText; x++)
                    for (int y = 0; y < 29 && !bText; y++)
                        bText = At(1 + x / 96.0, 1 + y / 96.0).R < 128;
                Assert.True(bText);
            }
        }

        // One detail textbox bound to column V, or holding a function, formatted by its keys.
        [Theory]
        [InlineData("FormatType=\"0\" Format=\"3\"", "1234.5", "System.Double", "1,235")]
        [InlineData("FormatType=\"0\" Format=\"1\" CustomFormat=\"0.00\"", "0.5", "System.Double", "0.50")]
        [InlineData("FormatType=\"1\" Format=\"2\"", "1234.5", "System.Double", "$1234.5")]
        [InlineData("FormatType=\"1\" Format=\"1\" CustomFormat=\"$1,000.00\"", "1234.5", "System.Double", "$1,234.50")]
        [InlineData("FormatType=\"1\" Format=\"1\" CustomFormat=\"($#,##0.00)\"", "1234.5", "System.Double", "$1,234.50")]
        [InlineData("Text=\"[%SUM%]|[%AVERAGE%]\"", "1", "System.Int32", "0|0")]
        [InlineData("FormatType=\"2\" Format=\"4\"", "2026-03-05 14:07:09", "System.DateTime", "2026-03-05")]
        [InlineData("FormatType=\"3\" Format=\"3\"", "2026-03-05 14:07:09", "System.DateTime", "14:07:09")]
        [InlineData("FormatType=\"4\" Format=\"3\"", "2026-03-05 14:07:09", "System.DateTime", "05/03/26 14:07:09")]
        [InlineData("Text=\"[%PAGE_NUMBER%]/[%PAGE_TOTAL%]\"", "1", "System.Int32", "1/1")]
        [InlineData("Text=\"[%NOW%]\" FormatType=\"2\" Format=\"4\"", "1", "System.Int32", "{0:yyyy-MM-dd}")]
        public void TextboxShowsItsValueInItsFormat(string strKeys, string strValue, string strType, string strExpected)
        {
            DataTable table = new DataTable("T");
            table.Columns.Add("V", Type.GetType(strType));
            // Values are parsed with the invariant culture, so "1234.5" and the date strings
            // convert the same on any machine.
            table.Rows.Add(Convert.ChangeType(strValue, Type.GetType(strType), CultureInfo.InvariantCulture));
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            // Cases whose keys start with Text= have no DataField, so the textbox shows its text
            // and functions instead of column V.
            string strDataField = strKeys.StartsWith("Text=") ? "" : "DataField=\"V\" ";
            string strLayout = ViewerFixture.Layout(ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.3, "",
                "<TEXTBOX Name=\"txtV\" " + strDataField + strKeys + " Left=\"1\" Top=\"0\" Width=\"2\" Height=\"0.25\" " + ViewerFixture.Font + "></TEXTBOX>"));

            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(ds))
            {
                Assert.Equal(0, viewer.LoadReportFromMemory(strLayout, 0));
                Assert.Equal(0, viewer.ExecuteReport());

                // Only the [%NOW%] case carries a format placeholder, filled with today's date.
                // The other expected strings have no braces and pass through string.Format
                // unchanged.
                Assert.Equal(string.Format(strExpected, DateTime.Now), ViewerFixture.Texts(viewer.m_aPrintPages[0])[0]);
            }
        }

        static Bitmap Solid(Color color)
        {
            // The caller owns the returned 20 by 20 bitmap.
            Bitmap bmp = new Bitmap(20, 20);
            using (Graphics g = Graphics.FromImage(bmp)) g.Clear(color);
            return bmp;
        }

        // A cloned image control or page has a bitmap of its own: a new image on one of them
        // (SetData, the Image setter) leaves the other drawing its old one.
        [Fact]
        public void ClonedImageAndPageKeepTheirBitmapWhenTheOtherGetsANewOne()
        {
            ReportMaxImage image = new ReportMaxImage();
            image.DataField = "Pic";
            image.Image = Solid(Color.Red);
            ReportMaxControl copy = new ReportMaxImage();
            // The copy is cloned while the original still holds red. SetData then gives only the
            // copy a blue PNG through the Pic column.
            image.Clone(ref copy, false);
            DataTable table = new DataTable("T");
            table.Columns.Add("Pic", typeof(byte[]));
            using (MemoryStream ms = new MemoryStream())
            {
                Solid(Color.Blue).Save(ms, ImageFormat.Png);
                table.Rows.Add(ms.ToArray());
            }
            copy.SetData(null, table.Rows[0]);

            ReportMaxPage page = new ReportMaxPage();
            page.Image = Solid(Color.Red);
            ReportMaxPage pageCopy = new ReportMaxPage();
            // The page copy is taken before the original's image is replaced with blue.
            page.Clone(pageCopy, false);
            page.Image = Solid(Color.Blue);

            using (Bitmap bmp = new Bitmap(120, 60))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Region rgn = new Region(new Rectangle(0, 0, 120, 60)))
            {
                g.Clear(Color.White);
                image.Paint(g, new Rectangle(0, 0, 60, 60), 1, rgn);
                copy.Paint(g, new Rectangle(60, 0, 60, 60), 1, rgn);
                // The clip is cleared before drawing the page copy's 20 by 20 image at the
                // top-left, where pixel (5, 5) must still be red.
                g.ResetClip();
                g.DrawImage(pageCopy.Image, 0, 0);
                // The original image paints the left half red and the copy paints the right half
                // blue.
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(30, 30).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(90, 30).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(5, 5).ToArgb());
            }
        }

        // Margins and control positions read back in fractions of the page's unit, not rounded
        // to whole inches or millimetres.
        [Fact]
        public void MarginsAndPositionsReadBackInFractionsOfTheirUnit()
        {
            string strLayout = ViewerFixture.Layout(ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.3, "",
                "<SHAPE Name=\"shp\" Left=\"1.3\" Top=\"0\" Width=\"2\" Height=\"0.25\"></SHAPE>"));
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(ViewerFixture.Orders(1, 1)))
            {
                Assert.Equal(0, viewer.LoadReportFromMemory(strLayout, 0));
                ReportMaxPage page = viewer.m_FilePage;
                // The ranges allow small conversion error but would reject a value rounded to a
                // whole unit.
                Assert.InRange(page.TopMargin, 0.49, 0.51);
                Assert.InRange(((ReportMaxShape)page.FindControl("shp")).Left, 1.29, 1.31);
                // After switching to centimetres, 1.25 must read back as 1.25 rather than a
                // rounded value.
                page.UnitType = rmUnitType.rmUnitTypeCentimeter;
                page.LeftMargin = 1.25;
                Assert.InRange(page.LeftMargin, 1.24, 1.26);
            }
        }

        // A barcode given no Font draws with the default font instead of throwing.
        [Fact]
        public void BarcodeWithoutAFontPaintsItsBars()
        {
            ReportMaxBarcode barcode = new ReportMaxBarcode();
            barcode.BarcodeType = rmBarcodeType.rmBarcodeTypeCode93;
            barcode.Text = "NOFONT";
            using (Bitmap bmp = new Bitmap(600, 200))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Region rgn = new Region(new Rectangle(0, 0, 600, 200)))
            {
                g.Clear(Color.White);
                barcode.Paint(g, new Rectangle(0, 0, 600, 200), 1, rgn);
                // ZXing decoding the text back from the bitmap shows the Code 93 bars were drawn
                // readably without a font being set.
                Assert.Equal("NOFONT", new ZXing.BarcodeReader().Decode(bmp).Text);
            }
        }
    }
}
