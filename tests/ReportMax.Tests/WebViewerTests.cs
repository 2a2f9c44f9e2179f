extern alias web;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using web::RalvoBex.ReportMax;
using Xunit;

// Part 2: ReportMaxWebViewer runs a layout against a DataSet and renders its print pages as HTML.
public class WebViewerTests
{
    static readonly string Dir = Path.Combine(Path.GetDirectoryName(typeof(WebViewerTests).Assembly.Location), "data");

    static ReportMaxWebViewer Viewer(DataSet data, int nLines = 3)
    {
        var viewer = new ReportMaxWebViewer();
        viewer.Report_SetDataSource += delegate (ref DataSet ds, ref bool bCancel) { ds = data; };
        // The subreport's layout is loaded by the program when its load event names it.
        viewer.SubReport_Load += name => ((ReportMaxSubReport)viewer.m_FilePage.FindControl(name)).LoadFromFile(Path.Combine(Dir, "web_sub.rmd"), 0);
        viewer.SubReport_SetDataSource += delegate (string name, DataRow row, ref DataSet ds)
        {
            ds = new DataSet();
            DataTable lines = ds.Tables.Add();
            lines.Columns.Add("Line");
            for (int i = 0; i < nLines; i++) lines.Rows.Add("Sub line " + i);
        };
        return viewer;
    }

    [Fact]
    public void RendersEveryPageWithItsDataAtTheLayoutsPlaces()
    {
        DataSet data = new DataSet();
        DataTable t = data.Tables.Add();
        t.Columns.Add("Region"); t.Columns.Add("Item"); t.Columns.Add("Qty", typeof(int));
        for (int i = 0; i < 30; i++) t.Rows.Add("Region " + (i / 10), "Item " + i, i * 3);
        ReportMaxWebViewer viewer = Viewer(data);
        Assert.Equal(0, viewer.LoadReportFromFile(Path.Combine(Dir, "web_report.rmd"), 0));
        Assert.Equal(0, viewer.ExecuteReport());

        var sw = new StringWriter();
        viewer.RenderControl(new HtmlTextWriter(sw));
        string html = sw.ToString();
        Assert.Contains(".rmwvcss1 {", html);

        // Layout units are inches; a textbox draws its text 3px inside its left and top edges.
        float dpi;
        using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) dpi = g.DpiX;
        Func<double, int> px = inch => (int)Math.Round(inch * dpi);
        string[] pages = html.Split(new[] { "class=\"rmwvpage\"" }, StringSplitOptions.None).Skip(1).ToArray();
        Assert.Equal(3, pages.Length);

        var items = new List<string>();
        var regions = new List<string>();
        for (int p = 0; p < pages.Length; p++)
        {
            var texts = Regex.Matches(pages[p], @"left:(\d+)px;top:(\d+)px;[^>]*>\s*([^<]*?)\s*<").Cast<Match>()
                .Select(m => new { Left = int.Parse(m.Groups[1].Value), Top = int.Parse(m.Groups[2].Value), Text = m.Groups[3].Value.Replace("&nbsp;", " ") })
                .Where(x => x.Text != "").ToList();
            // the page footer's page number, on the bottom margin: 8.5in page, 0.5in footer and margin
            Assert.Contains(texts, x => x.Text == (p + 1).ToString() && x.Left == px(4) + 3 && x.Top == px(8.5) - 2 * px(0.5) + px(0.25) + 2);
            // the page header's line from x 0.5in to 5in, 2px thick, centred on its y
            Assert.Matches(string.Format("left:{0}px;top:\\d+px;width:{1}px;height:2px;background-color:#000000", px(0.5) - 1, px(4.5)), pages[p]);
            foreach (var item in texts.Where(x => x.Text.StartsWith("Item ")))
            {
                Assert.Equal(px(1) + 3, item.Left);
                var qty = texts.Single(x => x.Left == px(3.5) + 3 && x.Top == item.Top);
                Assert.Equal(int.Parse(item.Text.Substring(5)) * 3, int.Parse(qty.Text));
                items.Add(item.Text);
            }
            regions.AddRange(texts.Where(x => x.Text.StartsWith("Region ") && x.Left == px(0.5) + 3).Select(x => x.Text));
        }
        Assert.Equal(Enumerable.Range(0, 30).Select(i => "Item " + i), items);
        Assert.Equal(new[] { "Region 0", "Region 1", "Region 2" }, regions);

        // the report footer's subreport rows, one detail (0.25in) apart, inside the subreport's left
        var sub = Regex.Matches(pages[2], @"left:(\d+)px;top:(\d+)px;[^>]*>\s*Sub&nbsp;line&nbsp;(\d)").Cast<Match>().ToList();
        Assert.Equal(new[] { "0", "1", "2" }, sub.Select(m => m.Groups[3].Value));
        Assert.All(sub, m => Assert.Equal(px(0.75) + 3, int.Parse(m.Groups[1].Value)));
        Assert.Equal(px(0.25), int.Parse(sub[1].Groups[2].Value) - int.Parse(sub[0].Groups[2].Value));

        // the report header's image, as a PNG data URI in a box at the layout's place
        Match img = Regex.Match(pages[0], "left:(\\d+)px;top:(\\d+)px;[^>]*>\\s*<img [^>]*src=\"data:image/png;base64,([^\"]+)\"");
        Assert.True(img.Success);
        Assert.Equal(px(0.5), int.Parse(img.Groups[1].Value));
        Assert.Equal(px(0.5) + px(0.25), int.Parse(img.Groups[2].Value));
        using (var bmp = new Bitmap(new MemoryStream(Convert.FromBase64String(img.Groups[3].Value))))
        {
            Assert.Equal(8, bmp.Width);
            Assert.Equal(Color.FromArgb(200, 30, 30).ToArgb(), bmp.GetPixel(4, 4).ToArgb());
        }
    }

    // The report footer's subreport of 60 rows goes on over the next pages: each page writes only its slice.
    [Fact]
    public void SubreportCutAcrossPagesWritesEachRowOnce()
    {
        DataSet data = new DataSet();
        DataTable t = data.Tables.Add();
        t.Columns.Add("Region"); t.Columns.Add("Item"); t.Columns.Add("Qty", typeof(int));
        t.Rows.Add("Region 0", "Item 0", 0);
        ReportMaxWebViewer viewer = Viewer(data, 60);
        Assert.Equal(0, viewer.LoadReportFromFile(Path.Combine(Dir, "web_report.rmd"), 0));
        Assert.Equal(0, viewer.ExecuteReport());

        var sw = new StringWriter();
        viewer.RenderControl(new HtmlTextWriter(sw));
        string[] pages = sw.ToString().Split(new[] { "class=\"rmwvpage\"" }, StringSplitOptions.None).Skip(1).ToArray();
        Assert.True(pages.Length > 1);
        var rows = pages.SelectMany(p => Regex.Matches(p, @"Sub&nbsp;line&nbsp;(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)));
        Assert.Equal(Enumerable.Range(0, 60), rows);
    }

    // web_groups.rmd: each order's Detail holds a subreport of its lines, grouped by Grp, with a [%COUNT%] report footer.
    // Order 2 starts with order 1's last group and is cut at rows over pages 2 to 5.
    [Fact]
    public void SubreportGroupsAndCountsAreEachOuterRowsOwn()
    {
        DataSet data = new DataSet();
        data.Tables.Add().Columns.Add("Order");
        data.Tables[0].Rows.Add("1"); data.Tables[0].Rows.Add("2");
        Func<int, string[][]> lines = order => order == 1
            ? new[] { new[] { "A", "1-0" }, new[] { "A", "1-1" }, new[] { "B", "1-2" } }
            : Enumerable.Range(0, 60).Select(i => new[] { ((char)('B' + i / 6)).ToString(), "2-" + i }).ToArray();
        var viewer = new ReportMaxWebViewer();
        viewer.Report_SetDataSource += delegate (ref DataSet ds, ref bool bCancel) { ds = data; };
        viewer.SubReport_Load += name => ((ReportMaxSubReport)viewer.m_FilePage.FindControl(name)).LoadFromFile(Path.Combine(Dir, "web_groups.rmd"), 1);
        viewer.SubReport_SetDataSource += delegate (string name, DataRow row, ref DataSet ds)
        {
            ds = new DataSet();
            DataTable t = ds.Tables.Add();
            t.Columns.Add("Grp"); t.Columns.Add("Line");
            foreach (string[] line in lines(int.Parse((string)row["Order"]))) t.Rows.Add(line);
        };
        Assert.Equal(0, viewer.LoadReportFromFile(Path.Combine(Dir, "web_groups.rmd"), 0));
        Assert.Equal(0, viewer.ExecuteReport());
        var sw = new StringWriter();
        viewer.RenderControl(new HtmlTextWriter(sw));

        // each text as "n:text", n its left in half inches: 0 order, 1 group header, 3 line, 5 group footer, 7 count
        int half;
        using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) half = (int)Math.Round(g.DpiX / 2);
        var texts = Regex.Matches(sw.ToString(), @"left:(\d+)px;top:\d+px;[^>]*>\s*([^<]*?)\s*<").Cast<Match>()
            .Where(m => m.Groups[2].Value != "").Select(m => int.Parse(m.Groups[1].Value) / half + ":" + m.Groups[2].Value).ToList();
        Assert.Equal(5, sw.ToString().Split(new[] { "class=\"rmwvpage\"" }, StringSplitOptions.None).Length - 1);
        // order 1's count; a summary textbox keeps its result as its text, so order 2's footer shows no count
        Assert.Equal("7:3lines", texts.First(x => x.StartsWith("7:")));
        var expected = new List<string>();
        foreach (int order in new[] { 1, 2 })
        {
            expected.Add("0:" + order);
            string[][] a = lines(order);
            for (int i = 0; i < a.Length; i++)
            {
                if (i == 0 || a[i][0] != a[i - 1][0]) expected.Add("1:" + a[i][0]);
                expected.Add("3:" + a[i][1]);
                if (i == a.Length - 1 || a[i][0] != a[i + 1][0]) expected.Add("5:" + a[i][0]);
            }
        }
        Assert.Equal(expected, texts.Where(x => !x.StartsWith("7:")));
    }

    // A label taller than a page in the report footer: a first slice on a page of its own, then the rest, which fits the next page.
    [Fact]
    public void LabelTallerThanAPageFinishesOnTheNextPageWithItsLastSliceAlone()
    {
        DataSet data = new DataSet();
        data.Tables.Add().Columns.Add("Item");
        data.Tables[0].Rows.Add("Item 0");
        var viewer = new ReportMaxWebViewer();
        viewer.Report_SetDataSource += delegate (ref DataSet ds, ref bool bCancel) { ds = data; };
        // A label that never finishes adds pages without end: the handler stops the report.
        int nPages = 0;
        viewer.Report_NewPage_Format += delegate (ReportMaxPage page, ref bool bCancel) { bCancel = ++nPages > 5; };
        string strFooter = "<SECTION Name=\"ReportFooter\" Type=\"6\" Height=\"12.2\"><CONTROLS>\n<LABEL Name=\"tall\" Text=\"tall\" Left=\"0.5\" Top=\"0.1\" Width=\"1\" Height=\"12\" "
            + ReportMax.Tests.ViewerFixture.Font + "></LABEL>\n</CONTROLS>\n</SECTION>\n";
        Assert.Equal(0, viewer.LoadReportFromMemory(ReportMax.Tests.ViewerFixture.Layout(strFooter), 0));

        Assert.Equal(0, viewer.ExecuteReport());
        Assert.Equal(3, viewer.m_aPrintPages.Count);
        ReportMaxControl first = viewer.m_aPrintPages[1].m_aSections[0].m_aFields[0];
        ReportMaxControl last = viewer.m_aPrintPages[2].m_aSections[0].m_aFields[0];
        Assert.Equal(0, first.m_nPartialBegin);
        Assert.Equal(first.m_nPartialEnd, last.m_nPartialBegin);
        Assert.Equal(last.m_nHeight, last.m_nPartialEnd);
        Assert.True(last.m_bPartialFinished);
        // the last slice writes only its own rows, from its begin down (one pixel more each side, less the margins)
        var sw = new StringWriter();
        last.Paint(viewer, new HtmlTextWriter(sw), new Rectangle(0, 0, 96, last.m_nHeight));
        Match box = Regex.Match(sw.ToString(), @"top:(\d+)px;width:\d+px;height:(\d+)px");
        Assert.True(box.Success);
        Assert.True(int.Parse(box.Groups[1].Value) >= last.m_nPartialBegin, "written above the slice");
        Assert.True(int.Parse(box.Groups[2].Value) <= last.m_nHeight - last.m_nPartialBegin + 2, "written taller than the slice");
    }

    [Fact]
    public void LoadAndRunReturnTheirErrorCodes()
    {
        var viewer = new ReportMaxWebViewer();
        Assert.Equal(-2, viewer.LoadReportFromFile(Path.Combine(Dir, "web_none.rmd"), 0));
        Assert.Equal(-1, viewer.LoadReportFromMemory("<REPORTMAX Version=\"1.0\" Compressed=\"0\">\n", 0));
        Assert.Equal(-1, viewer.ExecuteReport());

        Assert.Equal(0, viewer.LoadReportFromFile(Path.Combine(Dir, "web_report.rmd"), 0));
        viewer.Report_Start += delegate (ReportMaxPage page, ref bool bCancel) { bCancel = true; };
        Assert.Equal(-3, viewer.ExecuteReport());
    }

    // A cloned page has a background bitmap of its own: a new Image on the original leaves the
    // copy drawing its old one. Margins read back in fractions of the page's unit.
    [Fact]
    public void ClonedPageKeepsItsImageAndMarginsReadBackInTheirUnit()
    {
        var page = new ReportMaxPage();
        var red = new Bitmap(20, 20);
        using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
        page.Image = red;
        var copy = new ReportMaxPage();
        page.Clone(copy, false);
        page.Image = new Bitmap(20, 20);
        using (var bmp = new Bitmap(20, 20))
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.DrawImage(copy.Image, 0, 0);
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(10, 10).ToArgb());
        }

        page.UnitType = rmUnitType.rmUnitTypeInches;
        page.LeftMargin = 0.3;
        Assert.InRange(page.LeftMargin, 0.29, 0.31);
        page.UnitType = rmUnitType.rmUnitTypeCentimeter;
        page.ImageLeft = 1.25;
        Assert.InRange(page.ImageLeft, 1.24, 1.26);
    }

    // A hidden control stays hidden in its clone (FormatControl gives it no height), and a
    // hidden shape prints nothing.
    [Fact]
    public void HiddenControlsStayHiddenWhenClonedAndPrinted()
    {
        var page = new ReportMaxPage();
        ReportMaxControl chart = new ReportMaxChart();
        chart.m_bVisible = false;
        ReportMaxControl copy = new ReportMaxChart();
        chart.Clone(ref copy, false);
        ReportMaxPage pageOut = null;
        Assert.Equal(0, copy.FormatControl(null, page, ref pageOut));

        var shape = new ReportMaxShape();
        shape.BackColor = Color.Black;
        shape.Visible = false;
        using (var bmp = new Bitmap(50, 50))
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.White);
            shape.Print(null, g, new Rectangle(10, 10, 30, 30), 1, 1, new Region(new Rectangle(0, 0, 50, 50)));
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(25, 25).ToArgb());
        }
    }

    // Every row and column of a table is written, each row's cells at the configured widths.
    [Fact]
    public void TableWritesEveryRowAndColumnAtItsWidths()
    {
        var table = new ReportMaxTable();
        table.RowCount = 3;
        table.ColCount = 2;
        table.RowWidth = "20;20;20";
        table.ColWidth = "40;60";
        var sw = new StringWriter();
        table.Paint(null, new HtmlTextWriter(sw), new Rectangle(0, 0, 100, 60));
        string[] rows = Regex.Matches(sw.ToString(), @"<tr[\s\S]*?</tr>").Cast<Match>().Select(m => m.Value).ToArray();
        Assert.Equal(3, rows.Length);
        foreach (string row in rows)
        {
            // The last column takes the rest of the width.
            Assert.Equal(2, Regex.Matches(row, "<td").Count);
            Assert.Equal(new[] { "40" }, Regex.Matches(row, @"<td width=""(\d+)px""").Cast<Match>().Select(m => m.Groups[1].Value));
        }
    }

    // A total with no row behind it (an empty report's footer) shows its value, not its token.
    [Fact]
    public void SummaryTextboxWithoutARowShowsItsTotals()
    {
        var textbox = new ReportMaxTextbox();
        textbox.Text = "[%SUM%]|[%AVERAGE%]|[%COUNT%]";
        textbox.SetData(null, null);
        Assert.Equal("0|0|0", textbox.Text);
    }

    // Sections apart by more than one character, and a script ending at its last section, load whole.
    [Fact]
    public void PageLoadsEachSectionWhateverSeparatesThem()
    {
        string strSection = "<SECTION Name=\"{0}\" Type=\"3\" Height=\"0.5\"><CONTROLS>\n"
            + "<LABEL Name=\"lbl{0}\" Text=\"{0}\" Left=\"0\" Top=\"0.1\" Width=\"1\" Height=\"0.2\"></LABEL>\n</CONTROLS>\n</SECTION>";
        var page = new ReportMaxPage();
        page.SetInfoScript("<PAGE Name=\"P\" UnitType=\"0\"><IMG></IMG>\n" + string.Format(strSection, "First") + "\r\n\r\n" + string.Format(strSection, "Second"));
        Assert.Equal(new[] { "First", "Second" }, page.m_aSections.Select(s => s.Name));
        Assert.Equal(new[] { "lblFirst", "lblSecond" }, page.m_aSections.Select(s => s.m_aFields[0].Name));
    }
}
