/*
 * Tests load report layouts into ReportMaxViewer, either from data files or from strings built
 * with ViewerFixture helpers, and run them against generated order DataSets. They then inspect the
 * printed pages, the sections on each page and the controls in each section. The local helpers
 * build a textbox element, load and execute a layout in one step, and count section names in the
 * per-page strings from ViewerFixture.PageSections. The cases cover band placement, load and run
 * return codes, page selection, culture-independent parsing, page breaks, controls split across
 * pages, buddy labels, cancelling handlers, event counts, resizing and closing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using RalvoBex.ReportMax;
using Xunit;

namespace ReportMax.Tests
{
    public class ReportMaxViewerTests
    {
        /// <summary>
        /// Left, Width and the fixture font are fixed for every textbox. Top and Height are written
        /// with the invariant culture, so the layout text always carries a decimal point whatever
        /// culture the test thread runs under.
        /// </summary>
        static string Textbox(string strName, string strField, double nTop, double nHeight, string strText = "")
        {
            return "<TEXTBOX Name=\"" + strName + "\" DataField=\"" + strField + "\" Text=\"" + strText + "\" Left=\"0.5\" Top=\"" + nTop.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "\" Width=\"2\" Height=\"" + nHeight.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" " + ViewerFixture.Font + "></TEXTBOX>";
        }

        /// <summary>
        /// The load must succeed at page index 0, but the run's return code is handed back rather
        /// than asserted, so a caller can also check a failing run (for example -1 for a layout
        /// without sections). The caller owns the returned viewer and disposes it.
        /// </summary>
        static ReportMaxViewer Execute(string strLayout, DataSet ds, out int nResult)
        {
            ReportMaxViewer viewer = ViewerFixture.NewViewer(ds);
            Assert.Equal(0, viewer.LoadReportFromMemory(strLayout, 0));
            nResult = viewer.ExecuteReport();
            return viewer;
        }

        /// <summary>
        /// Each page string is split on '|' and only whole names count. For example,
        /// "PageHeader|Detail|Detail" gives 2 for "Detail" and 0 for "Page".
        /// </summary>
        static int Count(List<string> pages, string strSection)
        {
            int n = 0;
            foreach (string p in pages)
                foreach (string s in p.Split('|'))
                    if (s == strSection) n++;
            return n;
        }

        [Fact]
        public void OrdersLayoutRunsIntoPagesWithEachBandWhereItBelongs()
        {
            // Orders(6, 10) gives 6 customer groups and 60 detail rows, as the header and detail
            // counts below confirm.
            using (ReportMaxViewer viewer = ViewerFixture.Run("orders.rmx", ViewerFixture.Orders(6, 10)))
            {
                List<string> pages = ViewerFixture.PageSections(viewer);
                // The report header appears only on the first page, page header and footer appear
                // on every page, and the report footer comes just before the last page footer.
                Assert.Equal(3, pages.Count);
                Assert.StartsWith("ReportHeader|PageHeader|CustomerHeader|Detail|", pages[0]);
                Assert.StartsWith("PageHeader|", pages[1]);
                Assert.EndsWith("|Detail|ReportFooter|PageFooter", pages[2]);
                Assert.Equal(1, Count(pages, "ReportHeader"));
                Assert.Equal(3, Count(pages, "PageHeader"));
                Assert.Equal(3, Count(pages, "PageFooter"));
                Assert.Equal(6, Count(pages, "CustomerHeader"));
                Assert.Equal(60, Count(pages, "Detail"));
                // The texts of page 0 start with the first customer's header, then the first row's
                // product and quantity.
                List<string> texts = ViewerFixture.Texts(viewer.m_aPrintPages[0]);
                Assert.Equal(new[] { "Customer A", "Product 1", "1" }, texts.GetRange(0, 3));
                for (int i = 0; i < 3; i++)
                {
                    List<string> footer = ViewerFixture.Texts(viewer.m_aPrintPages[i]);
                    // The last text on each page is its page footer, and it already holds the
                    // final page total of 3.
                    Assert.Equal("Page " + (i + 1) + " of 3", footer[footer.Count - 1]);
                }
            }
        }

        /// <summary>
        /// A load returns 0 on success, -2 for a file that does not exist, and -1 for a file
        /// holding only a PAGE element with no enclosing report element.
        /// </summary>
        [Theory]
        [InlineData("orders.rmx", 0)]
        [InlineData("missing.rmx", -2)]
        [InlineData("noheader.rmx", -1)]
        public void LoadReportFromFileReturns(string strFile, int nExpected)
        {
            string strPath = ViewerFixture.DataPath(strFile);
            if (strFile == "noheader.rmx")
            {
                strPath = Path.GetTempFileName();
                File.WriteAllText(strPath, "<PAGE Name=\"P\"><IMG></IMG>\n</PAGE>\n");
            }
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(null))
            {
                Assert.Equal(nExpected, viewer.LoadReportFromFile(strPath, 0));
                // A failed load leaves the page with no sections. orders.rmx loads 6.
                Assert.Equal(nExpected == 0 ? 6 : 0, viewer.m_FilePage.m_aSections.Count);
            }
        }

        [Fact]
        public void ReportIndexPicksThePageOfTheLayout()
        {
            // The Replace puts a second PAGE before the closing REPORTMAX tag, so the layout has
            // pages at indexes 0 and 1. Index 2 is past the end and must fail with -1.
            string strTwo = ViewerFixture.Layout(ViewerFixture.Section("First", rmSectionType.rmDetail, 0.3, ""))
                .Replace("</REPORTMAX>\n", "<PAGE Name=\"Second\"><IMG></IMG>\n" + ViewerFixture.Section("OnSecond", rmSectionType.rmDetail, 0.3, "") + "</PAGE>\n</REPORTMAX>\n");
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(null))
            {
                viewer.ReportIndex = 1;

                Assert.Equal(0, viewer.LoadReportFromMemory(strTwo, viewer.ReportIndex));
                Assert.Equal("Second", viewer.m_FilePage.Name);
                Assert.Equal("OnSecond", viewer.m_FilePage.m_aSections[0].Name);
                Assert.Equal(-1, viewer.LoadReportFromMemory(strTwo, 2));
            }
        }

        // Sections apart by more than one character, a layout ending at its last section, a list
        // element among the controls and a decimal-comma culture all load every control in place.
        [Fact]
        public void LayoutLoadsEachSectionAndControlInAnyCulture()
        {
            // The "\r\n\r\n" after the header section makes the gap to the next section longer
            // than one character. The LIST element sits among the header's controls.
            string strPage = ViewerFixture.Layout(
                ViewerFixture.Section("Header", rmSectionType.rmReportHeader, 0.5, "",
                    "<LIST Name=\"lst\" Left=\"0\" Top=\"0\" Width=\"1\" Height=\"0.2\"></LIST>", Textbox("txtA", "", 0.25, 0.2, "a")) + "\r\n\r\n",
                ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.5, "", "<PAGEBREAK Name=\"pb\" Top=\"0.3\"></PAGEBREAK>"));
            // The string is cut right after the last </SECTION>, so the closing PAGE and REPORTMAX
            // tags are missing.
            string strLayout = strPage.Substring(0, strPage.LastIndexOf("</SECTION>") + "</SECTION>".Length);
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE uses a decimal comma, so positions such as "0.25" would misparse if the loader
            // used the current culture. The finally block restores the culture for the other
            // tests.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (ReportMaxViewer viewer = ViewerFixture.NewViewer(null))
                {
                    // SetInfoScript gets the text from "<PAGE " onwards only, skipping the load
                    // methods and the report element.
                    viewer.m_FilePage.SetInfoScript(strLayout.Substring(strLayout.IndexOf("<PAGE ")));
                    Assert.Equal(new[] { "Header", "Detail" }, viewer.m_FilePage.m_aSections.ConvertAll(s => s.Name));
                    Assert.Equal(0.25, ((ReportMaxTextbox)viewer.m_FilePage.FindControl("txtA")).Top, 2);
                    Assert.Equal(0.3, ((ReportMaxPageBreak)viewer.m_FilePage.FindControl("pb")).Top, 2);
                }
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void PageBreakStartsANewPage()
        {
            // KeepTogether is off, and the page break at 0.3 in comes after the product textbox in
            // the 0.5 in detail band.
            string strLayout = ViewerFixture.Layout(ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.5, " KeepTogether=\"0\"",
                Textbox("txtProduct", "Product", 0.05, 0.2), "<PAGEBREAK Name=\"pb\" Top=\"0.3\"></PAGEBREAK>"));
            int nResult;
            using (ReportMaxViewer viewer = Execute(strLayout, ViewerFixture.Orders(1, 3), out nResult))
            {
                Assert.Equal(0, nResult);
                // Each row ends its page; the break after the last row leaves the last page empty.
                Assert.Equal(4, viewer.m_aPrintPages.Count);
                // Each of the first three pages holds exactly one row's product text.
                for (int i = 0; i < 3; i++)
                    Assert.Equal(new[] { "Product " + (i + 1) }, ViewerFixture.Texts(viewer.m_aPrintPages[i]));
                Assert.Empty(ViewerFixture.Texts(viewer.m_aPrintPages[3]));
            }
        }

        [Fact]
        public void ControlTooTallForTheRestOfThePageContinuesOnTheNext()
        {
            // 28 detail rows of 0.3 in fill 8.4 in, leaving less than the 3.2 in report footer
            // needs. The footer must move whole to a second page rather than be sliced.
            string strLayout = ViewerFixture.Layout(
                ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.3, "", Textbox("txtProduct", "Product", 0.05, 0.2)),
                ViewerFixture.Section("ReportFooter", rmSectionType.rmReportFooter, 3.2, "", Textbox("txtTall", "", 0.1, 3, "tall")));
            int nResult;
            using (ReportMaxViewer viewer = Execute(strLayout, ViewerFixture.Orders(1, 28), out nResult))
            {
                Assert.Equal(0, nResult);
                Assert.Equal(2, viewer.m_aPrintPages.Count);
                Assert.DoesNotContain("tall", ViewerFixture.Texts(viewer.m_aPrintPages[0]));
                // The footer is the first section on page 2, its tall textbox starts at 0 and is
                // not marked partial, so it was moved rather than split.
                ReportMaxSection footer = viewer.m_aPrintPages[1].m_aSections[0];
                Assert.Equal("ReportFooter", footer.Name);
                Assert.Equal("tall", ((ReportMaxTextbox)footer.m_aFields[0]).Text);
                Assert.Equal(0, footer.m_aFields[0].m_nTop);
                Assert.False(footer.m_aFields[0].m_bPartial);
            }
        }

        [Theory]
        [InlineData("TEXTBOX"), InlineData("LABEL"), InlineData("SHAPE")]
        public void ControlTallerThanAPageFinishesOnTheNextPageWithItsLastSliceAlone(string strTag)
        {
            // 12in in a report footer, on pages with 10in for the bands: a first slice on a page of
            // its own, then the rest, which fits the next page.
            string strTall = "<" + strTag + " Name=\"tall\" Text=\"\" Left=\"0.5\" Top=\"0.1\" Width=\"1\" Height=\"12\" BackColor=\"0 0 0\" Transparent=\"0\" "
                + ViewerFixture.Font + "></" + strTag + ">";
            string strLayout = ViewerFixture.Layout(
                ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.3, "", Textbox("txtProduct", "Product", 0.05, 0.2)),
                ViewerFixture.Section("ReportFooter", rmSectionType.rmReportFooter, 12.2, "", strTall));
            // With two 0.3 in rows, page 0 takes the details, page 1 the first slice of the 12.2
            // in footer, and page 2 the rest.
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(ViewerFixture.Orders(1, 2)))
            {
                // A control that never finishes adds pages without end: the handler stops the report.
                int nPages = 0;
                // A passing run produces 3 pages and never reaches the limit of 5. The cap only
                // stops a run that keeps adding pages.
                viewer.Report_NewPage_Format += (ReportMaxPage page, ref bool bCancel) => { bCancel = ++nPages > 5; };
                Assert.Equal(0, viewer.LoadReportFromMemory(strLayout, 0));

                Assert.Equal(0, viewer.ExecuteReport());
                Assert.Equal(3, viewer.m_aPrintPages.Count);
                // The first slice is the only field on page 1's first section, and the last slice
                // is the only field on page 2's first section.
                ReportMaxControl first = viewer.m_aPrintPages[1].m_aSections[0].m_aFields[0];
                ReportMaxControl last = viewer.m_aPrintPages[2].m_aSections[0].m_aFields[0];
                Assert.Equal(0, first.m_nPartialBegin);
                Assert.False(first.m_bPartialFinished);
                // The slices meet without a gap or overlap: the last one starts where the first
                // one ended and ends at the control's full height.
                Assert.Equal(first.m_nPartialEnd, last.m_nPartialBegin);
                Assert.Equal(last.m_nHeight, last.m_nPartialEnd);
                Assert.True(last.m_bPartialFinished);

                // The last slice prints its own rows only, not again those of the first slice.
                using (Bitmap bmp = new Bitmap(60, last.m_nHeight + 20))
                {
                    // The rectangle spans the whole control height, offset 10 pixels. The black,
                    // non-transparent background makes printed rows dark.
                    Rectangle rc = new Rectangle(10, 10, 40, last.m_nHeight);
                    using (Graphics g = Graphics.FromImage(bmp))
                    using (Region rgnSection = new Region(new Rectangle(0, 0, bmp.Width, bmp.Height)))
                    {
                        g.Clear(Color.White);
                        last.Print(null, g, rc, 1, 1, rgnSection);
                    }
                    // The middle of the slice's range must be dark, while the middle of the range
                    // already printed by the first slice, above m_nPartialBegin, must stay light.
                    Assert.True(bmp.GetPixel(30, rc.Top + (last.m_nPartialBegin + last.m_nHeight) / 2).GetBrightness() < 0.5, "nothing printed in the slice");
                    Assert.False(bmp.GetPixel(30, rc.Top + last.m_nPartialBegin / 2).GetBrightness() < 0.5, "printed above the slice");
                }
            }
        }

        // An inner group footer that runs onto the next page brings its own buddy along, not the
        // first group footer's.
        [Fact]
        public void GroupFooterContinuedOnTheNextPageKeepsItsBuddy()
        {
            // Customer (Index 1) and product (Index 2) are nested groups. The 7 in product header
            // leaves too little room for the 5.6 in product footer, so its 5 in textbox runs onto
            // the next page, with lblAfter buddied to it.
            string strLayout = ViewerFixture.Layout(
                ViewerFixture.Section("CustomerHeader", rmSectionType.rmGroupHeader, 0.3, " Index=\"1\" DataField=\"Customer\"", Textbox("txtCustomer", "Customer", 0.05, 0.2)),
                ViewerFixture.Section("ProductHeader", rmSectionType.rmGroupHeader, 7, " Index=\"2\" DataField=\"Product\"", Textbox("txtProduct", "Product", 0.05, 0.2)),
                ViewerFixture.Section("Detail", rmSectionType.rmDetail, 0.3, "", Textbox("txtQty", "Qty", 0.05, 0.2)),
                ViewerFixture.Section("CustomerFooter", rmSectionType.rmGroupFooter, 0.3, " Index=\"1\"", Textbox("txtEnd", "", 0.05, 0.2, "end")),
                ViewerFixture.Section("ProductFooter", rmSectionType.rmGroupFooter, 5.6, " Index=\"2\"", Textbox("txtTall", "", 0.1, 5, "tall"),
                    "<LABEL Name=\"lblAfter\" Buddy=\"txtTall\" Text=\"after\" Left=\"0.5\" Top=\"5.2\" Width=\"1\" Height=\"0.2\" " + ViewerFixture.Font + "></LABEL>"));
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(ViewerFixture.Orders(1, 1)))
            {
                int nPages = 0;
                // The same page cap as above, so a footer that never finishes cannot add pages
                // without end.
                viewer.Report_NewPage_Format += (ReportMaxPage page, ref bool bCancel) => { bCancel = ++nPages > 5; };
                Assert.Equal(0, viewer.LoadReportFromMemory(strLayout, 0));
                Assert.Equal(0, viewer.ExecuteReport());
                List<string> labels = new List<string>();
                foreach (ReportMaxPage page in viewer.m_aPrintPages)
                    foreach (ReportMaxSection section in page.m_aSections)
                        foreach (ReportMaxControl c in section.m_aFields)
                            if (c is ReportMaxLabel) labels.Add(section.Name + ":" + ((ReportMaxLabel)c).Text);
                // The label appears exactly once in the whole report, and only in ProductFooter,
                // not in CustomerFooter or twice across the split.
                Assert.Equal(new[] { "ProductFooter:after" }, labels);
            }
        }

        [Fact]
        public void ExecuteReportWithoutSectionsReturnsMinusOne()
        {
            int nResult;
            // Layout() with no sections loads, but the run returns -1 and prints no pages.
            using (ReportMaxViewer viewer = Execute(ViewerFixture.Layout(), ViewerFixture.Orders(1, 1), out nResult))
            {
                Assert.Equal(-1, nResult);
                Assert.Empty(viewer.m_aPrintPages);
            }
        }

        [Theory]
        [InlineData("Start")]
        [InlineData("SetDataSource")]
        [InlineData("Detail")]
        public void CancelFlagOfAHandlerStopsTheReport(string strEvent)
        {
            using (ReportMaxViewer viewer = ViewerFixture.NewViewer(ViewerFixture.Orders(2, 2)))
            {
                // Each case attaches exactly one handler that cancels. Whatever the stage, the run
                // returns -3 and keeps no pages. The load result is not checked here.
                if (strEvent == "Start") viewer.Report_Start += (ReportMaxPage page, ref bool bCancel) => { bCancel = true; };
                if (strEvent == "SetDataSource") viewer.Report_SetDataSource += (ref DataSet ds, ref bool bCancel) => { bCancel = true; };
                if (strEvent == "Detail") viewer.Report_Detail_Format += (ReportMaxSection s, DataRow row, ref bool bCancel) => { bCancel = true; };
                viewer.LoadReportFromFile(ViewerFixture.DataPath("orders.rmx"), 0);

                Assert.Equal(-3, viewer.ExecuteReport());
                Assert.Empty(viewer.m_aPrintPages);
            }
        }

        [Fact]
        public void EventsFireOnceWhereTheyBelong()
        {
            Dictionary<string, int> fired = new Dictionary<string, int>();
            // hit keeps a per-name counter, adding a key on its first call.
            Action<string> hit = s => fired[s] = (fired.ContainsKey(s) ? fired[s] : 0) + 1;
            string strLastDetail = "";
            int nPagesAtEnd = 0;
            using (ReportMaxViewer viewer = ViewerFixture.Run("orders.rmx", ViewerFixture.Orders(6, 10), v =>
            {
                v.Report_Start += (ReportMaxPage p, ref bool c) => hit("Start");
                v.Report_SetDataSource += (ref DataSet d, ref bool c) => hit("SetDataSource");
                v.Report_NewPage_Format += (ReportMaxPage p, ref bool c) => hit("NewPage");
                v.Report_ReportHeader_Format += (ReportMaxPage p, ref bool c) => hit("ReportHeader");
                v.Report_PageHeader_Format += (ReportMaxPage p, ref bool c) => hit("PageHeader");
                v.Report_GroupHeader_Format += (ReportMaxSection s, string g, ref bool c) => hit("GroupHeader:" + g);
                // strLastDetail keeps the product of the most recently formatted row.
                v.Report_Detail_Format += (ReportMaxSection s, DataRow r, ref bool c) => { hit("Detail"); strLastDetail = (string)r["Product"]; };
                v.Report_PageFooter_Format += (ReportMaxPage p, ref bool c) => hit("PageFooter");
                v.Report_ReportFooter_Format += (ReportMaxPage p, ref bool c) => hit("ReportFooter");
                // The end handler gets the list of printed pages, and its Count records how many
                // pages existed when the run ended.
                v.Report_End += a => { hit("End"); nPagesAtEnd = a.Count; };
            }))
            {
                // A detail that does not fit is taken off the page and formatted again on the next one.
                Assert.Equal(3, viewer.m_aPrintPages.Count);
                // Detail fires 62 times for 60 rows, the two extra being rows formatted again
                // after failing to fit. The group header fires once per customer, and the
                // new-page, page-header and page-footer events each fire once per page.
                Assert.Equal(new Dictionary<string, int> {
                    { "Start", 1 }, { "SetDataSource", 1 }, { "NewPage", 3 }, { "ReportHeader", 1 }, { "PageHeader", 3 },
                    { "GroupHeader:CustomerHeader", 6 }, { "Detail", 62 }, { "PageFooter", 3 }, { "ReportFooter", 1 }, { "End", 1 } }, fired);
                // The last row formatted is still row 60, so reformatting does not change which
                // row ends the report.
                Assert.Equal("Product 60", strLastDetail);
                Assert.Equal(3, nPagesAtEnd);
            }
        }

        [Fact]
        public void ResizeReachesItsHandler()
        {
            using (ReportMaxViewer viewer = ViewerFixture.Run("orders.rmx", ViewerFixture.Orders(6, 10)))
            {
                System.Windows.Forms.VScrollBar vScroll = null;
                foreach (System.Windows.Forms.Control c in viewer.Controls)
                {
                    if (c is System.Windows.Forms.VScrollBar) vScroll = (System.Windows.Forms.VScrollBar)c;
                }

                // After a resize to 500 pixels wide, the vertical scroll bar sits 18 pixels in
                // from the right edge.
                viewer.Size = new System.Drawing.Size(500, 400);
                Assert.Equal(500 - 18, vScroll.Left);
            }
        }

        [Fact]
        public void CloseReportDropsLayoutAndPages()
        {
            using (ReportMaxViewer viewer = ViewerFixture.Run("orders.rmx", ViewerFixture.Orders(6, 10)))
            {
                Assert.Equal(3, viewer.m_aPrintPages.Count);

                // CloseReport drops both the printed pages and the loaded sections, so a later run
                // behaves like one with an empty layout and returns -1.
                viewer.CloseReport();

                Assert.Empty(viewer.m_aPrintPages);
                Assert.Empty(viewer.m_FilePage.m_aSections);
                Assert.Equal(-1, viewer.ExecuteReport());
            }
        }
    }
}
