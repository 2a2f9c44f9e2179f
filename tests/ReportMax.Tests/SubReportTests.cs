/*
 * Runs sub_orders.rmx through the viewer with a handler that builds each order's lines. It then
 * checks the print pages: the sections printed, each subreport's own printed page with its texts
 * and heights, the footer totals, the order of subreport events, the PDF export, and how a
 * subreport taller than a page is cut into slices. The constructor makes the data folder the
 * process's current folder so the nested layout name resolves, and Dispose switches back. xUnit
 * builds and disposes one instance per test, and the assembly-wide switch-off of parallel tests
 * keeps that shared folder steady during each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using RalvoBex.ReportMax;
using Xunit;

namespace ReportMax.Tests
{
    /// <summary>
    /// sub_orders.rmx: one Detail band per order holding the subreport subLines, whose layout is
    /// sub_lines.rmx (rmNamed, by file name, read from the current folder).
    /// </summary>
    public class SubReportTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the folder that was
        /// current before the switch, for Dispose to restore.
        /// </summary>
        private readonly string m_strSaveFolder = Directory.GetCurrentDirectory();

        public SubReportTests()
        {
            // The subreport's layout is read by file name from the current folder, so without this
            // switch the nested load would not find sub_lines.rmx.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(ViewerFixture.DataPath("sub_lines.rmx")));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(m_strSaveFolder);
        }

        /// <summary>
        /// One table, Orders, with an int OrderNo column numbered 1 to nOrders; Orders(2) gives
        /// rows 1 and 2.
        /// </summary>
        private static DataSet Orders(int nOrders)
        {
            DataSet orders = new DataSet();
            orders.Tables.Add("Orders").Columns.Add("OrderNo", typeof(int));
            for (int i = 1; i <= nOrders; i++) orders.Tables[0].Rows.Add(i);
            return orders;
        }

        /// <summary>The SubReport_SetDataSource handler: nLines lines of the outer row's order.</summary>
        private static ReportMaxViewer.SubReportSetDataSourceHandler Lines(int nLines)
        {
            // Each call replaces ds with a fresh set. Kind uses integer division: the first
            // nLines/2 rows are Parts and the rest Labour, so Lines(3) gives one Parts and two
            // Labour rows. Qty is the line number, and Product joins the outer row's OrderNo to
            // it, as in "Product 2-1".
            return (string strReport, DataRow row, ref DataSet ds) =>
            {
                ds = new DataSet();
                DataTable lines = ds.Tables.Add("Lines");
                lines.Columns.Add("Kind", typeof(string));
                lines.Columns.Add("Product", typeof(string));
                lines.Columns.Add("Qty", typeof(int));
                for (int i = 1; i <= nLines; i++)
                    lines.Rows.Add(i <= nLines / 2 ? "Parts" : "Labour", "Product " + row["OrderNo"] + "-" + i, i);
            };
        }

        private static ReportMaxViewer Run(int nOrders, int nLines, Action<ReportMaxViewer> setup = null)
        {
            return ViewerFixture.Run("sub_orders.rmx", Orders(nOrders), viewer =>
            {
                // Subscribed before the caller's setup, so this handler runs first and a later
                // SetDataSource handler sees ds already filled.
                viewer.SubReport_SetDataSource += Lines(nLines);
                if (setup != null) setup(viewer);
            });
        }

        private static List<ReportMaxSubReport> SubReports(ReportMaxViewer viewer)
        {
            List<ReportMaxSubReport> a = new List<ReportMaxSubReport>();
            // Goes through pages, sections and fields in print order; a subreport cut across pages
            // yields one control per page it appears on, which the slicing test relies on.
            foreach (ReportMaxPage page in viewer.m_aPrintPages)
                foreach (ReportMaxSection section in page.m_aSections)
                    foreach (ReportMaxControl control in section.m_aFields)
                        if (control is ReportMaxSubReport) a.Add((ReportMaxSubReport)control);
            return a;
        }

        [Fact]
        public void EachOrderBandHoldsItsOwnLinesAndGrowsWithThem()
        {
            using (ReportMaxViewer viewer = Run(2, 2))
            {
                // A single page: the orders' lines live inside each Detail band's subreport and
                // add no sections to the outer page.
                Assert.Equal(new[] { "ReportHeader|Detail|Detail|ReportFooter" }, ViewerFixture.PageSections(viewer));
                List<ReportMaxSubReport> subs = SubReports(viewer);
                Assert.Equal(2, subs.Count);
                for (int n = 1; n <= 2; n++)
                {
                    ReportMaxSubReport sub = subs[n - 1];
                    // Group footers get the last row of their own group.
                    Assert.Equal(new[] { "Parts", "Product " + n + "-1", "1", "Parts", "1 over 1", "Labour", "Product " + n + "-2", "2", "Labour", "2 over 1", "qty 3 over 2" },
                        ViewerFixture.Texts(sub.m_PrintPage));
                    Assert.Equal("LinesHeader|KindHeader|LineDetail|KindFooter|KindHeader|LineDetail|KindFooter|LinesFooter",
                        string.Join("|", sub.m_PrintPage.m_aSections.ConvertAll(s => s.Name)));
                    // Eight sections of 0.3 inch; the 0.6 inch band grows to hold them below the order number.
                    Assert.Equal(8 * 29, sub.m_nHeight);
                    // Section n is order n's Detail because section 0 is the ReportHeader; the
                    // grown band ends exactly at the subreport's bottom.
                    Assert.Equal(sub.m_nTop + sub.m_nHeight, viewer.m_aPrintPages[0].m_aSections[n].m_nHeight);
                }
                // The lines' rows are not counted in the outer report's totals.
                Assert.Contains("2 orders", ViewerFixture.Texts(viewer.m_aPrintPages[0]));
            }
        }

        [Fact]
        public void LinesAreInThePdfExport()
        {
            // The empty temp file is overwritten by the export; the viewer is disposed before the
            // file is read back.
            string strFile = Path.GetTempFileName();
            using (ReportMaxViewer viewer = Run(2, 2))
            {
                viewer.HandleExportPDF(strFile);
            }
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(strFile);
            // PDF text strings appear as parenthesised literals in the page content, hence the
            // search for "(" + text + ")" below.
            string strContent = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(1));
            Assert.Equal(1, reader.NumberOfPages);
            // Closed before File.Delete so the reader no longer holds the file.
            reader.Close();
            File.Delete(strFile);
            foreach (string strText in new[] { "Product 1-1", "Product 1-2", "Product 2-1", "Product 2-2", "Labour" })
                Assert.Contains("(" + strText + ")", strContent);
        }

        [Fact]
        public void FootersSumAndCountTheLinesOfEachOuterRow()
        {
            // Order n has n + 1 lines of n, 2n, ...: the first half Parts, the rest Labour.
            ReportMaxViewer.SubReportSetDataSourceHandler lines = (string strReport, DataRow row, ref DataSet ds) =>
            {
                // Lines builds n + 1 rows, then Qty is scaled by OrderNo. Order 2: three rows, 3/2
                // = 1 Parts row with qty 2, Labour rows with qty 4 and 6, giving "2 over 1", "10
                // over 2" and "qty 12 over 3", each a sum over a count.
                Lines((int)row["OrderNo"] + 1)(strReport, row, ref ds);
                foreach (DataRow line in ds.Tables[0].Rows) line["Qty"] = (int)line["Qty"] * (int)row["OrderNo"];
            };
            using (ReportMaxViewer viewer = ViewerFixture.Run("sub_orders.rmx", Orders(3), v => v.SubReport_SetDataSource += lines))
            {
                // Keeps only the footer texts, those containing "over", joined per subreport in
                // print order.
                List<string> footers = SubReports(viewer).ConvertAll(sub => string.Join(", ", ViewerFixture.Texts(sub.m_PrintPage).FindAll(t => t.Contains("over"))));
                // Order 3 has four rows: Parts 3 and 6 give 9 over 2, Labour 9 and 12 give 21 over
                // 2, total 30 over 4. Each total restarts with its outer row.
                Assert.Equal(new[] { "1 over 1, 2 over 1, qty 3 over 2", "2 over 1, 10 over 2, qty 12 over 3", "9 over 2, 21 over 2, qty 30 over 4" }, footers);
            }
        }

        [Fact]
        public void EventsAreRaisedForEachOuterRowInOrder()
        {
            List<string> events = new List<string>();
            // Creating the control runs the report, so every event is recorded before the viewer
            // is disposed here.
            Run(2, 2, viewer =>
            {
                viewer.SubReport_Load += s => events.Add("Load " + s);
                viewer.SubReport_Start += (s, page) => events.Add("Start " + s + " " + page.m_aSections.Count);
                viewer.SubReport_SetDataSource += (string s, DataRow row, ref DataSet ds) => events.Add("SetDataSource " + s + " " + row["OrderNo"]);
                viewer.SubReport_ReportHeader_Format += (s, page) => events.Add("ReportHeader " + s);
                viewer.SubReport_GroupHeader_Format += (s, section, row, g) => events.Add("GroupHeader " + g + " " + row["Product"]);
                viewer.SubReport_Detail_Format += (s, section, row) => events.Add("Detail " + row["Product"]);
                viewer.SubReport_GroupFooter_Format += (s, section, row, g) => events.Add("GroupFooter " + row["Product"]);
                viewer.SubReport_ReportFooter_Format += (s, page) => events.Add("ReportFooter " + s);
                viewer.SubReport_End += (s, page) => events.Add("End " + s + " " + page.m_aSections.Count);
            }).Dispose();

            // Load comes once; the rest repeats per order. Start sees the layout's five distinct
            // sections and End the eight printed ones, and Start names the layout file while the
            // other events name the control.
            List<string> expected = new List<string> { "Load subLines" };
            for (int n = 1; n <= 2; n++)
                expected.AddRange(new[] { "Start sub_lines.rmx 5", "SetDataSource subLines " + n, "ReportHeader subLines",
                    "GroupHeader KindHeader Product " + n + "-1", "Detail Product " + n + "-1", "GroupFooter Product " + n + "-1",
                    "GroupHeader KindHeader Product " + n + "-2", "Detail Product " + n + "-2", "GroupFooter Product " + n + "-2",
                    "ReportFooter subLines", "End subLines 8" });
            Assert.Equal(expected, events);
        }

        [Theory]
        [InlineData(rmSectionType.rmReportHeader)]
        [InlineData(rmSectionType.rmDetail)]
        [InlineData(rmSectionType.rmGroupFooter)]
        [InlineData(rmSectionType.rmReportFooter)]
        public void LinesTallerThanAPageGoOnAcrossPagesCutBetweenRows(rmSectionType nBand)
        {
            // The subreport sits 0.3 inch down a 0.6 inch AutoExpand band, below a group header on
            // OrderNo; only the band's type changes between cases.
            string strSubReport = "<SUBREPORT Name=\"subLines\" ReportFile=\"sub_lines.rmx\" Left=\"0.5\" Top=\"0.3\" Width=\"5\" Height=\"0.3\"></SUBREPORT>";
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(Orders(1)))
            {
                viewer.SubReport_SetDataSource += Lines(80);
                Assert.Equal(0, viewer.LoadReportFromMemory(ViewerFixture.Layout(
                    ViewerFixture.Section("Order", rmSectionType.rmGroupHeader, 0.3, " Index=\"1\" DataField=\"OrderNo\""),
                    ViewerFixture.Section("Band", nBand, 0.6, " Index=\"1\" AutoExpand=\"1\"", strSubReport)), 0));
                Assert.Equal(0, viewer.ExecuteReport());

                List<ReportMaxSubReport> slices = SubReports(viewer);
                Assert.True(slices.Count > 1);
                Assert.True(viewer.m_aPrintPages.Count >= slices.Count);
                ReportMaxPage lines = slices[0].m_PrintPage;
                // Lines(80) gives 40 Parts and 40 Labour details, two kind headers, two kind
                // footers, the lines' header and footer: 86 sections of 29 each.
                Assert.Equal(86 * 29, slices[0].m_nHeight);
                int nBegin = 0;
                for (int i = 0; i < slices.Count; i++)
                {
                    Assert.Equal(nBegin, slices[i].m_nPartialBegin);
                    Assert.Equal(i == slices.Count - 1, slices[i].m_bPartialFinished);
                    // nBegin now holds slice i's end, where the cut falls; the loop below adds up
                    // section heights so each field's top is measured from the subreport's top.
                    nBegin = slices[i].m_nPartialEnd;
                    // No line's textbox is split by the cut.
                    int nSectionTop = 0;
                    foreach (ReportMaxSection section in lines.m_aSections)
                    {
                        foreach (ReportMaxControl control in section.m_aFields)
                            Assert.False(nSectionTop + control.m_nTop < nBegin && nBegin < nSectionTop + control.m_nTop + control.m_nHeight);
                        nSectionTop += section.m_nHeight;
                    }
                }
                // The last slice ends at the full height, so the slices cover the lines without
                // gap or overlap.
                Assert.Equal(86 * 29, nBegin);
            }
        }

        [Fact]
        public void LoadFromFileOfAMissingLayoutReturnsMinusTwo()
        {
            Assert.Equal(-2, new ReportMaxSubReport().LoadFromFile("sub_missing.rmx", 0));
        }
    }
}
