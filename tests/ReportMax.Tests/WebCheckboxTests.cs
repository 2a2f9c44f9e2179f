/*
 * Prints a checked checkbox with the caption "Yes" into a white bitmap and finds ink by scanning
 * pixels. The first test needs black pixels right of column 18. The second passes a box 100 px
 * down a 200 px bitmap with Wrap set and checks that every dark pixel falls inside that box,
 * vertically centred beside the bitmap.
 */
extern alias web;
using System;
using System.Drawing;
using web::RalvoBex.ReportMax;
using Xunit;

namespace ReportMax.Tests
{
    // Part 2's checkbox prints its state's bitmap from part 2's own Main resources, then the caption.
    public class WebCheckboxTests
    {
        [Fact]
        public void PrintDrawsTheCaptionBesideTheBitmap()
        {
            ReportMaxCheckbox checkbox = new ReportMaxCheckbox();
            checkbox.Checked = rmCheckboxState.rmCheckboxStateChecked;
            checkbox.Caption = "Yes";
            checkbox.CaptionColor = Color.Black;
            checkbox.Font = new Font("DejaVu Sans", 10);
            using (Bitmap bmp = new Bitmap(200, 30))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                checkbox.Print(null, g, new Rectangle(0, 0, 200, 30), 1, 1, new Region(new Rectangle(0, 0, 200, 30)));

                int nBlack = 0;
                // Starts at column 18, so black pixels must appear right of the first 18 columns
                // for the test to pass.
                for (int x = 18; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                        if (bmp.GetPixel(x, y).ToArgb() == Color.Black.ToArgb()) nBlack++;
                Assert.True(nBlack > 0);
            }
        }

        // A wrapped caption is centred in height beside the bitmap, whatever the control's Top.
        [Fact]
        public void WrappedCaptionPrintsBesideTheBitmap()
        {
            ReportMaxCheckbox checkbox = new ReportMaxCheckbox();
            checkbox.Checked = rmCheckboxState.rmCheckboxStateChecked;
            checkbox.Caption = "Yes";
            checkbox.CaptionColor = Color.Black;
            checkbox.Font = new Font("DejaVu Sans", 10);
            checkbox.Wrap = true;
            using (Bitmap bmp = new Bitmap(200, 200))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                checkbox.Print(null, g, new Rectangle(0, 100, 200, 30), 1, 1, new Region(new Rectangle(0, 0, 200, 200)));

                // The starting values lie outside every asserted range, so a blank bitmap fails
                // the checks below.
                int nLeft = bmp.Width, nTop = bmp.Height, nBottom = -1;
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                        if (bmp.GetPixel(x, y).GetBrightness() < 0.5)
                        {
                            nLeft = Math.Min(nLeft, x); nTop = Math.Min(nTop, y); nBottom = Math.Max(nBottom, y);
                        }
                Assert.InRange(nLeft, 13, 40);
                // The box spans y 100 to 129, so all ink must stay inside it; a caption printed at
                // the control's Top offset again would land lower.
                Assert.InRange(nTop, 101, 129);
                Assert.InRange(nBottom, 101, 129);
                // The midpoint of the ink must be within 5 px of the box's centre, 100 + 30 / 2 =
                // 115.
                Assert.InRange((nTop + nBottom) / 2, 110, 120);
            }
        }
    }
}
