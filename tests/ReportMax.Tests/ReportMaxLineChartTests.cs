using System;
using System.Drawing;
using RalvoBex.ReportMax;
using Xunit;

namespace ReportMax.Tests
{
    public class ReportMaxLineChartTests
    {
        static bool Is(Bitmap bmp, int x, int y, Color cr)
        {
            return bmp.GetPixel(x, y).ToArgb() == cr.ToArgb();
        }

        static Rectangle Find(Bitmap bmp, Color cr)
        {
            int x0 = int.MaxValue, y0 = int.MaxValue, x1 = -1, y1 = -1;
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    if (Is(bmp, x, y, cr))
                    {
                        x0 = Math.Min(x0, x); y0 = Math.Min(y0, y); x1 = Math.Max(x1, x); y1 = Math.Max(y1, y);
                    }
            return x1 < 0 ? Rectangle.Empty : Rectangle.FromLTRB(x0, y0, x1 + 1, y1 + 1);
        }

        [Fact]
        public void LineAndChartAreDrawnWhereTheLayoutPutsThem()
        {
            string strLayout = ViewerFixture.Layout(
                ViewerFixture.Section("Head", rmSectionType.rmReportHeader, 2, "",
                    "<CHART Name=\"ch\" Left=\"1\" Top=\"0.25\" Width=\"2\" Height=\"1\"></CHART>",
                    "<LINE Name=\"ln\" X1=\"0.5\" Y1=\"1.5\" X2=\"4\" Y2=\"1.5\" LineWidth=\"4\" LineColor=\"0 0 255\"></LINE>"),
                ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.3, ""));
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(ViewerFixture.Orders(1, 1)))
            {
                Assert.Equal(0, viewer.LoadReportFromMemory(strLayout, 0));
                ReportMaxChart chart = (ReportMaxChart)viewer.m_FilePage.m_aSections[0].m_aFields[0];
                ReportMaxLine line = (ReportMaxLine)viewer.m_FilePage.m_aSections[0].m_aFields[1];
                // Mono's Chart draws only its background: the print pages' copies share this one.
                chart.GetChart().BackColor = Color.Red;
                Assert.Equal(0, viewer.ExecuteReport());

                viewer.Size = new Size(900, 700);
                Bitmap bmp = new Bitmap(900, 700);
                viewer.DrawToBitmap(bmp, new Rectangle(0, 0, 900, 700));

                // Inches at 96 dpi: the chart 2 x 1 at (1, 0.25), the line from x 0.5 to 4 at y 1.5.
                Assert.Equal(new Rectangle(96, 24, 192, 96), new Rectangle(chart.m_nLeft, chart.m_nTop, chart.m_nWidth, chart.m_nHeight));
                Assert.Equal(new Rectangle(48, 144, 336, 0), new Rectangle(line.m_nLeft, line.m_nTop, line.m_nWidth, line.m_nHeight));
                Rectangle rcChart = Find(bmp, Color.Red);
                Assert.Equal(new Size(192, 96), rcChart.Size);
                // The line lies where the layout puts it against the chart; its round caps reach half
                // its width of 4 past each end.
                Point ptOrigin = new Point(rcChart.Left - 96, rcChart.Top - 24);
                Assert.Equal(new Rectangle(ptOrigin.X + 48 - 2, ptOrigin.Y + 144 - 2, 336 + 4, 4), Find(bmp, Color.Blue));
            }
        }

        // A line 150 wide and 10 thick along y 30: nGaps counts the breaks along y 26, near its
        // edge (Mono puts the end caps on every dash, so the middle of a dashed line is closed);
        // square caps cover the corner (174, 26), round caps don't.
        [Theory]
        [InlineData(rmLineStyle.rmLineStyleSolid, rmLineEndCapStyle.rmLineEndCapStyleRound, 0, false)]
        [InlineData(rmLineStyle.rmLineStyleSolid, rmLineEndCapStyle.rmLineEndCapStyleSquare, 0, true)]
        [InlineData(rmLineStyle.rmLineStyleDash, rmLineEndCapStyle.rmLineEndCapStyleRound, 3, false)]
        [InlineData(rmLineStyle.rmLineStyleDot, rmLineEndCapStyle.rmLineEndCapStyleRound, 7, false)]
        public void LineStyleAndEndCapPickThePen(rmLineStyle nStyle, rmLineEndCapStyle nCap, int nGaps, bool bSquare)
        {
            ReportMaxLine line = new ReportMaxLine();
            line.LineWidth = 10; line.LineStyle = nStyle; line.LineEndCapStyle = nCap; line.LineColor = Color.Blue;
            Bitmap bmp = new Bitmap(200, 60);
            Graphics g = Graphics.FromImage(bmp);
            g.Clear(Color.White);
            line.Paint(g, new Rectangle(20, 30, 150, 0), 1f, new Region(new Rectangle(0, 0, 200, 60)));
            g.Dispose();

            int nFound = 0;
            for (int x = 21; x < 170; x++)
                if (!Is(bmp, x, 26, Color.Blue) && Is(bmp, x - 1, 26, Color.Blue)) nFound++;
            Assert.Equal(nGaps, nFound);
            Assert.Equal(bSquare, Is(bmp, 174, 26, Color.Blue));
        }
    }
}
