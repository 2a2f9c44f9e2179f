/*
 * Drives real printing through the viewer's print dialog and checks what comes out, and also calls
 * a control's Print and Paint directly. Printed is the shared helper: it arms a timer that answers
 * the print dialog, runs the given action, and waits for a new PDF in the printer's folder to stop
 * growing. It then converts that PDF with Ghostscript into one text or PNG file per page. The
 * content tests compare those text files with each print page's texts, while the clipping tests
 * draw black controls taller than their band and sample pixels just inside and outside its edge.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RalvoBex.ReportMax;
using Xunit;

namespace ReportMax.Tests
{
    /// <summary>
    /// Printing through the viewer's print dialog to the CUPS PDF printer that .ci/run sets up:
    /// each printed job lands as a PDF in ~/PDF, read back with Ghostscript.
    /// </summary>
    public class ReportMaxViewerPrintTests
    {
        [Fact]
        public void PrintButtonPrintsEveryPageWithItsData()
        {
            using (ReportMaxViewer viewer = ViewerFixture.Run("orders.rmx", ViewerFixture.Orders(6, 10)))
            {
                // The Print button is found by its tooltip across all toolbars, and First throws
                // if none matches.
                ToolStripItem print = viewer.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripItem>()).First(i => i.ToolTipText == "Print");

                // The txtwrite device turns each printed page into a text file, so expected
                // strings can be searched page by page.
                List<string> pages = Printed(() => print.PerformClick(), null, "txtwrite", "txt").Select(File.ReadAllText).ToList();

                Assert.Equal(3, pages.Count);
                // Every text of print page i must appear on printed page i, so missing data or
                // pages out of order fail.
                for (int i = 0; i < 3; i++)
                    foreach (string s in ViewerFixture.Texts(viewer.m_aPrintPages[i]))
                        Assert.Contains(s, pages[i]);
            }
        }

        [Fact]
        public void PageRangeTwoToThreePrintsTwoPages()
        {
            List<string> pages;
            using (ReportMaxViewer viewer = ViewerFixture.Run("orders.rmx", ViewerFixture.Orders(6, 10)))
            {
                // The range 2-3 is entered in the dialog, and only pages 2 and 3 of 3 must come
                // out, in that order.
                pages = Printed(() => viewer.DisplayReport(rmOutputType.rmOutputTypePrinter), "2-3", "txtwrite", "txt").Select(File.ReadAllText).ToList();
            }

            Assert.Equal(2, pages.Count);
            Assert.Contains("Page 2 of 3", pages[0]);
            Assert.Contains("Page 3 of 3", pages[1]);
            Assert.Contains("Product 60", pages[1]);
        }

        [Fact]
        public void EveryControlPrintsClippedToItsBand()
        {
            // Black controls three times as tall as their 0.5" band, one column each, over a blank
            // footer band; printed at 100 dpi a pixel is one print unit.
            string[] aNames = { "TEXTBOX", "LABEL", "SHAPE", "IMAGE", "TABLE", "BARCODE", "CHECKBOX" };
            List<string> controls = new List<string>();
            // Control i sits at Left 0.2 + i inches and is 0.8 wide, so the seven columns never
            // overlap. At 1.5 inches tall, each control is three times the 0.5-inch band.
            for (int i = 0; i < aNames.Length; i++)
                controls.Add(BlackControl(aNames[i], 0.2 + i, 0.8, 1.5));
            // Run takes a layout file, so the layout is written to the temporary folder first.
            string strFile = Path.Combine(Path.GetTempPath(), "rm-print-clip.rmx");
            File.WriteAllText(strFile, ViewerFixture.Layout(
                ViewerFixture.Section("Band", rmSectionType.rmDetail, 0.5, "", controls.ToArray()),
                ViewerFixture.Section("Blank", rmSectionType.rmReportFooter, 2, "")));
            List<string> leaks = new List<string>();
            using (ReportMaxViewer viewer = ViewerFixture.Run(strFile, ViewerFixture.Orders(1, 1)))
            {
                // The pnggray device at 100 dpi gives one pixel per print unit, so layout
                // positions index the bitmap directly. Single requires the report to fit on one
                // page.
                string strPng = Printed(() => viewer.HandlePrint(true), null, "pnggray -r100", "png").Single();

                ReportMaxPage page = viewer.m_aPrintPages[0];
                // The band bottom in print units is the page's top margin plus the band's height,
                // so a 0.5-inch band adds 50.
                int nBandBottom = page.m_nTopMargin + page.m_aSections[0].m_nHeight;
                using (Bitmap bmp = new Bitmap(strPng))
                    foreach (ReportMaxControl c in page.m_aSections[0].m_aFields)
                    {
                        // Five units above the band bottom must be dark at the control's centre
                        // column or one unit in from its left edge. The left-edge sample covers a
                        // checkbox, whose black is its border alone.
                        Assert.True(Dark(bmp, c.m_nLeft + c.m_nWidth / 2, nBandBottom - 5) || Dark(bmp, c.m_nLeft + 1, nBandBottom - 5), c.Name + " printed nothing in its band");
                        // Dark pixels five units below the band bottom, in the blank footer, mean
                        // the control printed past its band. Names are collected so that one
                        // failure lists every leaking control.
                        if (Dark(bmp, c.m_nLeft + c.m_nWidth / 2, nBandBottom + 5) || Dark(bmp, c.m_nLeft + 1, nBandBottom + 5))
                            leaks.Add(c.Name);
                    }
            }
            Assert.Empty(leaks);
        }

        [Theory]
        [InlineData("TEXTBOX"), InlineData("LABEL"), InlineData("SHAPE"), InlineData("IMAGE"), InlineData("TABLE"), InlineData("BARCODE"), InlineData("CHECKBOX")]
        public void ASplitControlPrintsItsSliceAlone(string strTag)
        {
            // A black control 100 high, split so that rows 30 to 70 of it belong to this page.
            ReportMaxSection section = new ReportMaxSection();
            // A fresh page is attached to the section before the control tag is parsed into it.
            section.m_Page = new ReportMaxPage();
            section.SetInfoScript(ViewerFixture.Section("S", rmSectionType.rmDetail, 2, "", BlackControl(strTag, 0.1, 0.5, 1)));
            ReportMaxControl c = section.m_aFields[0];
            // Begin 30 and end 70 mark the slice of the 100-high control that falls on this page,
            // and the unfinished flag says more remains to print.
            c.m_bPartial = true;
            c.m_nPartialBegin = 30;
            c.m_nPartialEnd = 70;
            c.m_bPartialFinished = false;
            // rc is the whole control, 100 high from y 20, so its slice lies from y 50 to 90. The
            // checks at y 70, 40 and 100 therefore fall inside, above and below it.
            Rectangle rc = new Rectangle(20, 20, 48, 100);

            using (Bitmap bmp = new Bitmap(100, 150))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                using (Region rgnSection = new Region(new Rectangle(0, 0, 100, 150)))
                {
                    g.Clear(Color.White);
                    // The region passed in bounds the whole bitmap, so only the control's own
                    // slicing can keep black out of rows 40 and 100.
                    c.Print(null, g, rc, 1, 1, rgnSection);
                }
                Func<int, bool> row = y => Dark(bmp, rc.Left + rc.Width / 2, y) || Dark(bmp, rc.Left + 1, y);
                Assert.True(row(rc.Top + 50), "nothing printed in the slice");
                Assert.False(row(rc.Top + 20), "printed above the slice");
                Assert.False(row(rc.Top + 80), "printed below the slice");
            }
        }

        [Fact]
        public void HiddenShapeIsNeitherPrintedNorPainted()
        {
            // The shape is black and opaque, so if it were drawn it would darken the middle of its
            // rectangle: (25, 25) when printed and (65, 65) when painted.
            ReportMaxShape shape = new ReportMaxShape();
            shape.BackColor = Color.Black;
            shape.Transparent = false;
            shape.Visible = false;
            using (Bitmap bmp = new Bitmap(100, 100))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Region rgnSection = new Region(new Rectangle(0, 0, 100, 100)))
            {
                g.Clear(Color.White);
                shape.Print(null, g, new Rectangle(10, 10, 30, 30), 1, 1, rgnSection);
                shape.Paint(g, new Rectangle(50, 50, 30, 30), 1, rgnSection);
                Assert.False(Dark(bmp, 25, 25), "printed");
                Assert.False(Dark(bmp, 65, 65), "painted");
            }
        }

        /// <summary>A control tag filled and bordered in black (a checkbox has the border alone).</summary>
        static string BlackControl(string strTag, double nLeft, double nWidth, double nHeight)
        {
            // Invariant culture keeps a decimal point in the attributes, for example 0.2 rather
            // than 0,2 under a comma locale.
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            return "<" + strTag + " Name=\"" + strTag + "\" Text=\"\" Left=\"" + nLeft.ToString(inv) + "\" Top=\"0\" Width=\"" + nWidth.ToString(inv) + "\" Height=\"" + nHeight.ToString(inv) + "\""
                + " BackColor=\"0 0 0\" Transparent=\"0\" BorderStyle=\"1\" BorderWidth=\"3\" BorderColor=\"0 0 0\" Wrap=\"1\" " + ViewerFixture.Font + ">"
                + (strTag == "IMAGE" ? "<IMG></IMG>" : "") + "</" + strTag + ">";
        }

        static bool Dark(Bitmap bmp, int x, int y)
        {
            // Brightness below 0.5 counts as dark: black is 0 and white is 1, while grey
            // anti-aliased edge pixels may fall either way.
            return bmp.GetPixel(x, y).GetBrightness() < 0.5;
        }

        /// <summary>
        /// Runs print while a timer accepts the print dialog (with a page range "from-to" if
        /// given), waits for the PDF printer's new file and turns it into one file a page with
        /// the Ghostscript device given.
        /// </summary>
        static List<string> Printed(Action print, string strRange, string strDevice, string strExt)
        {
            // Files already in the printer's folder are recorded, so the new job can be told apart
            // from earlier ones.
            string strDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            HashSet<string> before = new HashSet<string>(Directory.Exists(strDir) ? Directory.GetFiles(strDir) : new string[0]);

            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                // The handler waits for a visible form titled Print, then stops the timer so the
                // dialog is answered only once.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Print" && f.Visible);
                if (dialog == null)
                    return;
                timer.Stop();
                if (strRange != null)
                {
                    // With a range, Pages is selected and the Print range group's text boxes,
                    // ordered left to right, get from and to; for example, "2-3" gives 2 and 3.
                    Find<RadioButton>(dialog, "Pa&ges").Checked = true;
                    TextBox[] range = Find<GroupBox>(dialog, "Print range").Controls.OfType<TextBox>().OrderBy(t => t.Left).ToArray();
                    range[0].Text = strRange.Split('-')[0];
                    range[1].Text = strRange.Split('-')[1];
                }
                Find<Button>(dialog, "OK").PerformClick();
            };
            // The timer starts before print runs, because print opens the modal dialog that the
            // timer answers.
            timer.Start();
            print();
            timer.Dispose();

            string strPdf = null;
            // The loop polls every 100 ms, for up to 600 tries (about a minute), for a PDF that
            // was not in the earlier listing.
            for (int i = 0; i < 600 && strPdf == null; i++, Thread.Sleep(100))
                if (Directory.Exists(strDir))
                    strPdf = Directory.GetFiles(strDir, "*.pdf").FirstOrDefault(f => !before.Contains(f));
            Assert.True(strPdf != null, "the printer made no PDF in " + strDir);
            // n starts at -1, so at least one 500 ms wait happens. The loop ends once two sizes
            // read 500 ms apart agree, so Ghostscript does not get a file that is still being
            // written.
            for (long n = -1; n != new FileInfo(strPdf).Length; Thread.Sleep(500))
                n = new FileInfo(strPdf).Length;

            string strOut = Path.Combine(Path.GetTempPath(), "rm-print-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strOut);
            // Ghostscript writes p001, p002 and so on into a fresh temporary folder, one file per
            // page, so sorting the names gives page order.
            Process gs = Process.Start(new ProcessStartInfo("gs", "-q -dNOPAUSE -dBATCH -dSAFER -sDEVICE=" + strDevice
                + " -sOutputFile=\"" + Path.Combine(strOut, "p%03d." + strExt) + "\" \"" + strPdf + "\"") { UseShellExecute = false });
            gs.WaitForExit();
            return Directory.GetFiles(strOut).OrderBy(f => f).ToList();
        }

        static T Find<T>(Control parent, string strText) where T : Control
        {
            // A depth-first search returns the first control of type T whose Text matches exactly,
            // so the ampersand in Pa&ges has to be given as shown.
            foreach (Control c in parent.Controls)
            {
                if (c is T && c.Text == strText)
                    return (T)c;
                T found = Find<T>(c, strText);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
