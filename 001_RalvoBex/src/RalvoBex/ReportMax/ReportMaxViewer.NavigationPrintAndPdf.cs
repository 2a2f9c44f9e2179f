/*
 * Drives page navigation, scrolling, zoom, printing and PDF export for the report viewer control.
 * The navigation handlers keep m_nCurrentPage, the two scroll offsets and txtGotoPage in step.
 * They treat half of each scroll bar's Maximum as the furthest offset, and when a vertical scroll
 * runs past either end they move to the neighbouring page. Zoom changes go through
 * UpdateScrollRanges, which keeps the offsets in range before repainting. Printing reads the print
 * dialog's page range and advances a shared page cursor once per PrintPage event. PDF export walks
 * every page, draws its background and border, then lays out sections top-down with page footers
 * anchored to the bottom and sends each control to an exporter for its type.
 */
namespace RalvoBex.ReportMax
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Forms;
    using System.Drawing;
    using Point = System.Drawing.Point;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms.DataVisualization.Charting;
    using System.Drawing.Printing;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;

    public partial class ReportMaxViewer : System.Windows.Forms.UserControl
    {
        // Event Handlers
        #region Event Handlers

        private void vScrollBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            // ScrollEventArgs can report a value below zero, so it is clamped to keep the stored
            // offset non-negative; writing it back keeps the bar's thumb matched to the offset
            // that painting uses.
            m_nVerticalScroll = System.Math.Max(0, e.NewValue);
            vScrollBar.Value = m_nVerticalScroll;
            this.Refresh();
        }

        private void hScrollBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            // Same clamping as the vertical handler, applied to the horizontal offset.
            m_nHorizontalScroll = System.Math.Max(0, e.NewValue);
            hScrollBar.Value = m_nHorizontalScroll;
            this.Refresh();
        }

        /// <summary>
        /// Recomputes both scroll ranges from the zoomed page size, then pulls both offsets back
        /// inside the new limits; each zoom change calls it before Refresh.
        /// </summary>
        private void UpdateScrollRanges()
        {
            // Get the printer width and length in inches
            int nOutputX = 0, nOutputY = 0;
            Common.GetPageSizeDims(m_FilePage, ref nOutputX, ref nOutputY); // includes margins

            Point scrollDims = new Point(nOutputX, nOutputY);

            // Scale to the current zoom, truncating to whole units; for example an 850 by 1100
            // page at 1.5 becomes 1275 by 1650.
            scrollDims.X = (int)(scrollDims.X * m_nZoomPercentage);
            scrollDims.Y = (int)(scrollDims.Y * m_nZoomPercentage);

            // The drawn page is anchored at the client's top-left corner, so only its size matters
            // to the range setters.
            Rectangle imageDrawRect =
                new Rectangle(this.ClientRectangle.Left, this.ClientRectangle.Top, scrollDims.X, scrollDims.Y);
            SetVerticalScrollRange(this.ClientRectangle, imageDrawRect);
            SetHorizontalScrollRange(this.ClientRectangle, imageDrawRect);
            // The navigation code treats Maximum / 2 as the furthest position, so offsets past it
            // are pulled back; otherwise zooming out would leave the view beyond the page.
            m_nVerticalScroll = System.Math.Min(m_nVerticalScroll, vScrollBar.Maximum / 2);
            m_nHorizontalScroll = System.Math.Min(m_nHorizontalScroll, hScrollBar.Maximum / 2);
        }

        private void cmdSave_Click(object sender, System.EventArgs e)
        {
            DisplayReport(true);
        }
        
        private void cmdPrint_Click(object sender, System.EventArgs e)
        {
            HandlePrint(true);
        }

        private void cmdPageUp_Click(object sender, System.EventArgs e)
        {
            // Stops at the first page; the vertical offset is left as it is when stepping pages
            // with the buttons.
            if (m_nCurrentPage > 0)
            {
                m_nCurrentPage--;
                txtGotoPage.Text = (m_nCurrentPage + 1).ToString();
                Refresh();
            }
        }
        private void cmdPageDown_Click(object sender, System.EventArgs e)
        {
            // Stops at the last page; with an empty page list Count - 1 is -1, so nothing moves.
            if (m_nCurrentPage < m_aPrintPages.Count - 1)
            {
                m_nCurrentPage++;
                txtGotoPage.Text = (m_nCurrentPage + 1).ToString();
                Refresh();
            }
        }

        private void cmdZoomIn_Click(object sender, System.EventArgs e)
        {
            // Zoom grows in steps of 0.1 and is capped at 2.0, so ten presses from 1.0 reach the
            // cap.
            m_nZoomPercentage += 0.1f;
            if (m_nZoomPercentage > 2.0f)
                m_nZoomPercentage = 2.0f;

            UpdateScrollRanges();
            Refresh();
        }

        private void cmdZoomOut_Click(object sender, System.EventArgs e)
        {
            // Zoom shrinks in steps of 0.1 down to a floor of 0.5, so five presses from 1.0 reach
            // it.
            m_nZoomPercentage -= 0.1f;
            if (m_nZoomPercentage < 0.5f)
                m_nZoomPercentage = 0.5f;

            UpdateScrollRanges();
            Refresh();
        }

        private void cmdRefresh_Click(object sender, System.EventArgs e)
        {
            // Resets the zoom to 100 percent and recomputes the scroll limits; the page and
            // offsets are kept apart from the clamping in UpdateScrollRanges.
            m_nZoomPercentage = 1.0f;

            UpdateScrollRanges();
            Refresh();
        }

        private void txtGotoPage_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Enter commits the typed page number, and marking the key handled stops it from being
            // processed further by the text box.
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;

                int nNewPage;
                // Non-numeric text falls back to the current page, and the number is then clamped
                // to 1..Count; for example 0 shows 1, and 99 in a 12-page report shows 12.
                if (!int.TryParse(txtGotoPage.Text, out nNewPage))
                    nNewPage = m_nCurrentPage + 1;
                if (nNewPage < 1)
                    nNewPage = 1;
                else if (nNewPage > m_aPrintPages.Count)
                    nNewPage = m_aPrintPages.Count;

                txtGotoPage.Text = nNewPage.ToString();
                // Convert the one-based entry back to the zero-based page index used everywhere
                // else.
                m_nCurrentPage = nNewPage - 1;
                Refresh();
            }
            // Left, Right, and Home and End without Ctrl stay in the text box for caret movement.
            // Every other key, including Ctrl+Home and Ctrl+End, is also passed to the shared key
            // handling.
            if (e.KeyCode != System.Windows.Forms.Keys.Left &&
                e.KeyCode != System.Windows.Forms.Keys.Right &&
               ((e.KeyCode != System.Windows.Forms.Keys.Home) || e.Control == true) &&
               ((e.KeyCode != System.Windows.Forms.Keys.End) || e.Control == true))
            {
                HandleKeyDown(ref e);
            }
        }

        private void vScrollBar_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Key presses while a scroll bar has focus get the same navigation as the rest of the
            // viewer.
            HandleKeyDown(ref e);
        }

        private void hScrollBar_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            HandleKeyDown(ref e);
        }

        /// <summary>
        /// A negative Delta is a downward wheel turn. At the bottom limit the wheel moves to the
        /// top of the next page, and at the top limit to the bottom of the previous page. In
        /// between it scrolls by the wheel delta.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                // Equality with Maximum / 2 marks the bottom of the current page, and the clamping
                // below makes that value reachable.
                if (m_nVerticalScroll == vScrollBar.Maximum / 2)
                {
                    if (m_nCurrentPage < m_aPrintPages.Count - 1)
                    {
                        m_nCurrentPage++;
                        txtGotoPage.Text = (m_nCurrentPage + 1).ToString();
                        m_nVerticalScroll = 0;
                        vScrollBar.Value = 0;
                        Refresh();
                    }
                }
                else
                {
                    // Subtracting a negative delta moves down: a delta of -120 adds 120 to the
                    // offset, which is then clamped to 0..Maximum / 2.
                    m_nVerticalScroll -= e.Delta;

                    if (m_nVerticalScroll < 0)
                        m_nVerticalScroll = 0;
                    else if (m_nVerticalScroll > vScrollBar.Maximum / 2)
                        m_nVerticalScroll = vScrollBar.Maximum / 2;
                    vScrollBar.Value = m_nVerticalScroll;
                    Refresh();
                }
            }
            else
            {
                if (m_nVerticalScroll == 0)
                {
                    if (m_nCurrentPage > 0)
                    {
                        m_nCurrentPage--;
                        txtGotoPage.Text = (m_nCurrentPage + 1).ToString();
                        // Entering the previous page from above lands at its bottom, so the scroll
                        // continues without a jump.
                        m_nVerticalScroll = vScrollBar.Maximum / 2;
                        vScrollBar.Value = vScrollBar.Maximum / 2;
                        Refresh();
                    }
                }
                else
                {
                    // A positive delta reduces the offset; for example 120 taken from an offset of
                    // 50 gives -70, which is clamped to 0.
                    m_nVerticalScroll -= e.Delta;

                    if (m_nVerticalScroll < 0)
                        m_nVerticalScroll = 0;
                    else if (m_nVerticalScroll > vScrollBar.Maximum / 2)
                        m_nVerticalScroll = vScrollBar.Maximum / 2;
                    vScrollBar.Value = m_nVerticalScroll;
                    Refresh();
                }
            }
        }

        #endregion

        // implementation
        #region Implementation

        private void HandleKeyDown(ref System.Windows.Forms.KeyEventArgs e)
        {
          // Shared keyboard navigation for the page box and both scroll bars. Vertical keys scroll
          // within the page until they reach an end, then step to the neighbouring page and jump
          // to its opposite end. Horizontal keys never change the page.
          switch(e.KeyCode)
	      {			
		    case Keys.PageDown: // next screen
				// PageDown moves by LargeChange; once at the bottom limit it moves to the top of
				// the next page, if there is one.
				if (m_nVerticalScroll < vScrollBar.Maximum / 2)
				{
					m_nVerticalScroll += vScrollBar.LargeChange;
					m_nVerticalScroll = System.Math.Min(m_nVerticalScroll, vScrollBar.Maximum / 2);
					vScrollBar.Value = m_nVerticalScroll;
					Refresh();
				}
				else
				{
					if (m_nCurrentPage < m_aPrintPages.Count - 1)
					{
						m_nCurrentPage++;
						m_nVerticalScroll = 0;
						vScrollBar.Value = 0;
						txtGotoPage.Text = (m_nCurrentPage + 1).ToString();
						Refresh();
					}
				}
				// The key is marked handled even when nothing moved, so it is consumed at the
				// first or last page too.
				e.Handled = true;
				break;

			case Keys.PageUp:  // previous screen  
				if (m_nVerticalScroll > 0)
				{
					// Clamping to zero makes a partial last step land exactly on the top, so the
					// next PageUp crosses to the previous page.
					m_nVerticalScroll -= vScrollBar.LargeChange;
					m_nVerticalScroll = System.Math.Max(m_nVerticalScroll, 0);
					vScrollBar.Value = m_nVerticalScroll;
					Refresh();

				}
				else
				{
					if (m_nCurrentPage > 0)
					{
						m_nCurrentPage--;
						m_nVerticalScroll = vScrollBar.Maximum / 2;
						vScrollBar.Value = vScrollBar.Maximum / 2;
						txtGotoPage.Text = (m_nCurrentPage + 1).ToString();
						Refresh();
					}
				}
				e.Handled = true;
				break;

			// Arrow keys move by SmallChange but otherwise follow the same page-crossing rules as
			// PageUp and PageDown.
			case Keys.Up: // up a line
				if (m_nVerticalScroll > 0)
				{
					m_nVerticalScroll -= vScrollBar.SmallChange;
					m_nVerticalScroll = System.Math.Max(m_nVerticalScroll,0);
					vScrollBar.Value = m_nVerticalScroll;
					Refresh();
				}
				else
				{
					if (m_nCurrentPage > 0)
					{
						m_nCurrentPage--;
						m_nVerticalScroll = vScrollBar.Maximum / 2;
						vScrollBar.Value = vScrollBar.Maximum / 2;
						txtGotoPage.Text = (m_nCurrentPage + 1).ToString();
						Refresh();
					}
				}
				e.Handled = true;
				break;

			case Keys.Down: // down a line
				if (m_nVerticalScroll < vScrollBar.Maximum / 2)
				{
					m_nVerticalScroll += vScrollBar.SmallChange;
					m_nVerticalScroll = System.Math.Min(m_nVerticalScroll, vScrollBar.Maximum / 2);
					vScrollBar.Value = m_nVerticalScroll;
					Refresh();
				}
				else
				{
					if (m_nCurrentPage < m_aPrintPages.Count - 1)
					{
						m_nCurrentPage++;
						m_nVerticalScroll = 0;
						vScrollBar.Value = 0;
						txtGotoPage.Text = (m_nCurrentPage + 1).ToString();
						Refresh();
					}
				}
				e.Handled = true;
				break;

			// Horizontal scrolling stops at 0 and at Maximum / 2 and never changes pages.
			case Keys.Right: // scroll right
				if (m_nHorizontalScroll < hScrollBar.Maximum / 2)
				{
					m_nHorizontalScroll += hScrollBar.SmallChange;
					m_nHorizontalScroll = System.Math.Min(m_nHorizontalScroll, hScrollBar.Maximum / 2);
					hScrollBar.Value = m_nHorizontalScroll;
					Refresh();
				}
				e.Handled = true;
				break;
			
			case Keys.Left: // scroll left
				if (m_nHorizontalScroll > 0)
				{
					m_nHorizontalScroll -= hScrollBar.SmallChange;
					m_nHorizontalScroll = System.Math.Max(m_nHorizontalScroll,0);
					hScrollBar.Value = m_nHorizontalScroll;
					Refresh();
				}
				e.Handled = true;
				break;

			// Home and End act only with Ctrl held; without it they are left unhandled.
			case Keys.Home: // first  page
				if (e.Control == true)
				{
					if (m_nCurrentPage > 0)
					{
						m_nCurrentPage = 0;
						txtGotoPage.Text = (m_nCurrentPage + 1).ToString();
						m_nVerticalScroll = 0;
						vScrollBar.Value = 0;
						Refresh();
					}
					e.Handled = true;
				}
				break;

			case Keys.End:  // last page
				if (e.Control == true)
				{
					if (m_nCurrentPage < m_aPrintPages.Count - 1)
					{
						m_nCurrentPage = m_aPrintPages.Count - 1;
						txtGotoPage.Text = (m_nCurrentPage + 1).ToString();
						// Ctrl+End shows the last page scrolled to its bottom, while Ctrl+Home
						// shows the first page at its top.
						m_nVerticalScroll = vScrollBar.Maximum / 2;
						vScrollBar.Value = vScrollBar.Maximum / 2;
						Refresh();
					}
					e.Handled = true;
				}
				break;

			// Keypad plus and minus zoom like the buttons but leave Handled false.
			case Keys.Add:
				m_nZoomPercentage += 0.1f;
				if (m_nZoomPercentage > 2.0f)
					m_nZoomPercentage = 2.0f;

				UpdateScrollRanges();
				Refresh();
				break;

			case Keys.Subtract:
				m_nZoomPercentage -= 0.1f;
				if (m_nZoomPercentage < 0.5f)
					m_nZoomPercentage = 0.5f;

				UpdateScrollRanges();
				Refresh();
				break;

		    // Ctrl+G moves focus to the page box and selects its text, so a new number can be
		    // typed straight away.
		    case Keys.G:
			    if (e.Control == true)
			    {
				    txtGotoPage.Focus();
				    txtGotoPage.SelectAll();
			    }
			    break;
			}
        }

        /// <summary>
        /// Empties the viewer. Each collection, including the static Common.m_aFontResources, is
        /// cleared and replaced by a new empty list, so later code can still read Count. The file
        /// page is replaced by a fresh ReportMaxPage and the view returns to page 1.
        /// </summary>
        public void CloseReport()
        {
            m_aSortedControls.Clear();
            m_aSortedControls = null;
            m_aSortedControls = new List<ReportMaxControl>();

            m_aBackupSortedControls.Clear();
            m_aBackupSortedControls = null;
            m_aBackupSortedControls = new List<ReportMaxControl>();

            m_aPartialControls.Clear();
            m_aPartialControls = null;
            m_aPartialControls = new List<ReportMaxControl>();

            m_aPrintPages.Clear();
            m_aPrintPages = null;
            m_aPrintPages = new List<ReportMaxPage>();

            Common.m_aFontResources.Clear();
            Common.m_aFontResources = null;
            Common.m_aFontResources = new List<Font>();

            m_FilePage = null;
            m_FilePage = new ReportMaxPage();
            m_nCurrentPage = 0;
            txtGotoPage.Text = "1";

        }

        /// <summary>
        /// Offers the full range 1..Count in the dialog and prints only when the user confirms. The
        /// docPrint_ handlers below read the FromPage and ToPage values left in
        /// dlgPrint.PrinterSettings.
        /// </summary>
        public void HandlePrint(bool bUseDefaultPrinter)
        {
            dlgPrint.PrinterSettings.Copies = 1;
            dlgPrint.PrinterSettings.FromPage = 1;
            dlgPrint.PrinterSettings.MaximumPage = m_aPrintPages.Count;
            dlgPrint.PrinterSettings.MinimumPage = 1;
            dlgPrint.PrinterSettings.ToPage = m_aPrintPages.Count;
            DialogResult result = dlgPrint.ShowDialog();

            if (result == DialogResult.OK)
            {
                // The print job is named after the loaded report's file page.
                docPrint.DocumentName = m_FilePage.DocumentName;
                dlgPrint.Document.Print();
            }
        }

        /// <summary>
        /// Same parse, clamp and zero-based conversion as pressing Enter in txtGotoPage.
        /// </summary>
        private void cmdGotoPage_Click(object sender, System.EventArgs e)
	    {
		    int nNewPage;
		    if (!int.TryParse(txtGotoPage.Text, out nNewPage))
			    nNewPage = m_nCurrentPage + 1;
		    if (nNewPage < 1)
			    nNewPage = 1;
		    else if (nNewPage > m_aPrintPages.Count)
			    nNewPage = m_aPrintPages.Count;

		    txtGotoPage.Text = nNewPage.ToString();
		    m_nCurrentPage = nNewPage - 1;
		    Refresh();
	    }

        // events for printing a page
        private void docPrint_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            // FromPage is one-based while the cursor is a zero-based index into m_aPrintPages, so
            // printing from page 3 starts at index 2.
            m_nCurrentPrintPage = dlgPrint.PrinterSettings.FromPage - 1;
        }

        // docPrint_PrintPage
        // Purpose: Prints the current page to the printer
        private void docPrint_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // get print info about the currently printing page
            ReportMaxPage printPage = m_aPrintPages[m_nCurrentPrintPage];

            int nPrintWidth = 0;
            int nPrintHeight = 0;
            // Report page size in layout units, margins included.
            Common.GetPageSizeDims(printPage, ref nPrintWidth, ref nPrintHeight);

            // calculate the printer scaling
            // Determine the actual height and width of the printer page (in pixels)
            IntPtr hdc = e.Graphics.GetHdc();
            int logicalPageWidth = GetDeviceCaps(hdc, 8);   // HORZRES
            int logicalPageHeight = GetDeviceCaps(hdc, VERTRES); // Vertical height in pixels
            // GetHdc locks the Graphics, so the handle has to be released before anything draws on
            // it again.
            e.Graphics.ReleaseHdc();

            // Ratio of printable device pixels to report units; for example 4800 pixels over 850
            // units gives about 5.65.
            double nScaleX = logicalPageWidth / (double)nPrintWidth;
            double nScaleY = logicalPageHeight / (double)nPrintHeight;

            // print the page
            PrintPage(printPage, e.Graphics, nScaleX, nScaleY);

            // Advance the shared cursor; printing continues while it is below ToPage. With
            // FromPage 2 and ToPage 4, indexes 1, 2 and 3 print, after which the cursor equals 4
            // and the job ends.
            m_nCurrentPrintPage++;
            // tell the caller if we have more pages
            if (m_nCurrentPrintPage < dlgPrint.PrinterSettings.ToPage)
                e.HasMorePages = true;
            else
                e.HasMorePages = false;
        }

        // PrintPage
        // Purpose: Prints the entire page
        private void PrintPage(ReportMaxPage Page, Graphics g, double nScaleX, double nScaleY)
        {
            // Page size in report units; its height later anchors the page footer.
            int nPrintWidth = 0;
            int nPrintHeight = 0;
            Common.GetPageSizeDims(Page, ref nPrintWidth, ref nPrintHeight);

            IntPtr hdc = g.GetHdc();
            int nLogicalPageWidth = GetDeviceCaps(hdc, 8);   // HORZRES
            int nLogicalPageHeight = GetDeviceCaps(hdc, VERTRES); // Vertical height in pixels
            g.ReleaseHdc();

            Point scrollDims = new Point(nPrintWidth, nPrintHeight);
            Rectangle rect = new Rectangle(0, 0, nPrintWidth, nPrintHeight);

            int nScrollWidthPixels = scrollDims.X;
            int nScrollHeightPixels = scrollDims.Y;

            nPrintWidth = nLogicalPageWidth;
            nPrintHeight = nLogicalPageHeight;

            scrollDims.X = nPrintWidth;
            scrollDims.Y = nPrintHeight;

            // Both scale factors are set to 1 here, so controls are placed at their stored report
            // coordinates.
            nScaleX = 1;
            nScaleY = 1;

            ReportMaxSection Section;
            ReportMaxControl Control;
            // nPos is the top of the next stacked section and starts below the top margin; page
            // footers do not advance it.
            int nPos = Page.m_nTopMargin;
            Point[] aPoints = new Point[3];
            Region reDataArea = null;
            for (int i = 0; i < Page.m_aSections.Count; i++)
            {
                Section = Page.m_aSections[i];
                // calculate the data area

                if (Section.m_nType != rmSectionType.rmPageFooter)
                {
                    // An ordinary section takes a band starting at nPos and as tall as the
                    // section. For example, with a top margin of 50, a 100-high header clips y
                    // 50..150 and the next section starts at 150.
                    Rectangle clipRect = new Rectangle(Page.m_nLeftMargin, nPos,
                                                (int)(Page.m_nWidth * nScaleX) - Page.m_nLeftMargin,
                                                (int)(Section.m_nHeight * nScaleY));
                    reDataArea = new Region(clipRect);
                }
                else
                {
                    // Page footers are pinned to the bottom at page height minus footer height
                    // minus bottom margin; an 80-high footer on an 1100-high page with a margin of
                    // 50 starts at y 970.
                    Rectangle clipRect = new Rectangle(Page.m_nLeftMargin, nScrollHeightPixels - (int)(Section.m_nHeight * nScaleY) - Page.m_nBottomMargin,
                                                (int)(Page.m_nWidth * nScaleX) - Page.m_nLeftMargin,
                                                (int)(Section.m_nHeight * nScaleY));
                    reDataArea = new Region(clipRect);
                }

                g.SetClip(reDataArea, CombineMode.Replace);

                // print all the corresponding controls
                for (int j = 0; j < Section.m_aFields.Count; j++)
                {
                    Control = Section.m_aFields[j];

                    // The section clip is set again before every control, so each control starts
                    // from the section's clip whatever the previous one left set.
                    g.SetClip(reDataArea, CombineMode.Replace);

                    // aPoints holds the top-left corner, the size and the bottom-right corner; the
                    // bounds take their size from the corner difference. Control positions are
                    // relative to their section.
                    aPoints[0].X = (int)(Control.m_nLeft * nScaleX);
                    aPoints[0].Y = (int)(Control.m_nTop * nScaleY);
                    aPoints[1].X = (int)(Control.m_nWidth * nScaleX);
                    aPoints[1].Y = (int)(Control.m_nHeight * nScaleY);
                    aPoints[2].X = (int)((Control.m_nLeft + Control.m_nWidth) * nScaleX);
                    aPoints[2].Y = (int)((Control.m_nTop + Control.m_nHeight) * nScaleY);

                    Rectangle rcBounds;
                    if (Section.m_nType != rmSectionType.rmPageFooter)
                        rcBounds = new Rectangle(aPoints[0].X, nPos + aPoints[0].Y, aPoints[2].X - aPoints[0].X, aPoints[2].Y - aPoints[0].Y);
                    else
                        rcBounds = new Rectangle(aPoints[0].X, nScrollHeightPixels - (int)(Section.m_nHeight * nScaleY) + aPoints[0].Y - Page.m_nBottomMargin, aPoints[2].X - aPoints[0].X, aPoints[2].Y - aPoints[0].Y);

                    // Each control draws itself and is also given the section region.
                    Control.Print(this, g, rcBounds, nScaleX, nScaleY, reDataArea);
                }

                if (Section.m_nType != rmSectionType.rmPageFooter)
                    nPos += (int)(Section.m_nHeight * nScaleY);

                // The clip is cleared and the region disposed on every pass; the next section
                // builds its own region.
                g.ResetClip();

                reDataArea.Dispose();
            }
        }



        /// <summary>
        /// Starts a new PDF page before each report page; the return value is always 0.
        /// </summary>
        private int ExportPagesToPDF(Graphics g, iTextSharp.text.Document pdf, iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.pdf.PdfContentByte cb)
        {
            ReportMaxPage page;
            for (int j = 0; j < m_aPrintPages.Count; j++)
            {
                page = m_aPrintPages[j];
                pdf.NewPage();
                ExportPageToPDF(g, page, pdf, writer, cb);
            }

            return 0;
        }

        private void ExportPageBackgroundToPDF(Graphics g, ReportMaxPage page, iTextSharp.text.Document pdf, iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.pdf.PdfContentByte cb)
        {
            // Scaling is fixed at 1, so the clip and image rectangles stay in report units.
            int nScaling = 1;

            int nPageWidth = 0;
            int nPageHeight = 0;
            Common.GetPageSizeDims(page, ref nPageWidth, ref nPageHeight);

            Point scrollDims = new Point(nPageWidth, nPageHeight);
            Rectangle rcDrawPage = new Rectangle(0, 0, scrollDims.X, scrollDims.Y);	// destination to draw page

            int nScrollWidthPixels = scrollDims.X;
            int nScrollHeightPixels = scrollDims.Y;

            scrollDims.X = scrollDims.X * nScaling;
            scrollDims.Y = scrollDims.Y * nScaling;

            // draw the border of the page
            Rectangle limitRect = new Rectangle(0, 0, nPageWidth, nPageHeight);

            // detemine clip boundary
            System.Int32 nBorderLeftMargin = 0;
            System.Int32 nBorderTopMargin = 0;
            System.Int32 nBorderRightMargin = 0;
            System.Int32 nBorderBottomMargin = 0;

            Rectangle clipRect = new Rectangle(0, 0, 0, 0);
            // Border margins default to zero; when a page is given they come from its border
            // settings and shrink the inner rectangle on all four sides.
            if (page != null)
            {
                scrollDims.X = page.m_nBorderLeftMargin;
                scrollDims.Y = page.m_nBorderTopMargin;
                nBorderLeftMargin = scrollDims.X;
                nBorderTopMargin = scrollDims.Y;

                scrollDims.X = page.m_nBorderRightMargin;
                scrollDims.Y = page.m_nBorderBottomMargin;
                nBorderRightMargin = scrollDims.X;
                nBorderBottomMargin = scrollDims.Y;

                // For example, on an 850 by 1100 page with border margins of 20 all round, the
                // inner rectangle starts at 20,20 and is 810 by 1060.
                clipRect = new Rectangle(limitRect.Left + nBorderLeftMargin * nScaling, limitRect.Top + nBorderTopMargin * nScaling,
                                            limitRect.Width - (nBorderLeftMargin + nBorderRightMargin) * nScaling, limitRect.Height - (nBorderTopMargin + nBorderBottomMargin) * nScaling);

                rcDrawPage = new Rectangle(nBorderLeftMargin, nBorderTopMargin, nPageWidth - nBorderRightMargin - nBorderLeftMargin, nPageHeight - nBorderBottomMargin - nBorderTopMargin);
            }

            // draw image of active file page if any
            if (page.Image != null)
			{
                Rectangle rcImageRect;
                Bitmap image = page.Image;

                // State is saved around the image so that graphics state set while drawing it does
                // not carry into later drawing on the content byte.
                cb.SaveState(); // save graphics state

                // Stretched images fill either the inside of the border or the whole page,
                // depending on m_bInsideFrame.
                if (page.m_nImageStyle == rmImageStyle.rmImageStyleStretched)
                {
                    if (page.m_bInsideFrame)
                        rcImageRect = new Rectangle(nBorderLeftMargin, nBorderTopMargin, nPageWidth - nBorderRightMargin - nBorderLeftMargin, nPageHeight - nBorderBottomMargin - nBorderTopMargin);
                    else
                        rcImageRect = new Rectangle(0, 0, nPageWidth, nPageHeight);

                    Common.ExportDrawImage(pdf, writer, cb, page.Image, rcImageRect, false, Color.White, page.TranslucentImage, page.ImageTranslucencyLevel);
                }

                else if (page.m_nImageStyle == rmImageStyle.rmImageStyleCentered)
                {
                    // Centered images keep their pixel size. A 250-wide image on an 850-wide page
                    // starts at x 300, and an image larger than the page gets a negative offset.
                    rcImageRect = new Rectangle((nPageWidth - image.Width) / 2, (nPageHeight - image.Height) / 2, image.Width, image.Height);
                    Common.ExportDrawImage(pdf, writer, cb, image, rcImageRect, false, Color.White, page.TranslucentImage, page.ImageTranslucencyLevel);
                }
                else
                {
                    // Any other style places the image at its natural size at the page's m_nLeft
                    // and m_nTop.
                    Point ptPosition = new Point(page.m_nLeft, page.m_nTop);
                    rcImageRect = new Rectangle(ptPosition.X, ptPosition.Y, image.Width, image.Height);

                    Common.ExportDrawImage(pdf, writer, cb, image, rcImageRect, false, Color.White, page.TranslucentImage, page.ImageTranslucencyLevel);
                }

                cb.RestoreState();
            }
			// draw the border
			Rectangle controlRect = new Rectangle(limitRect.Left + page.m_nBorderLeftMargin, limitRect.Top + page.m_nBorderTopMargin,
                                                    nPageWidth - limitRect.Left - page.m_nBorderLeftMargin - page.m_nBorderRightMargin,
                                                    nPageHeight - limitRect.Top - page.m_nBorderTopMargin - page.m_nBorderBottomMargin);
            // The frame uses the same border-margin inset as the inner rectangle and is drawn only
            // when m_nFrameStyle is not none, in the page's border width and colour.
            if (page.m_nFrameStyle != rmBorderStyle.rmBorderStyleNone)
                Common.ExportDrawShape(pdf, writer, cb, rmShapeType.rmShapeTypeRectangle, controlRect, page.m_nBorderWidth, page.m_crBorderColor, Color.White, true, 0, page.m_nFrameStyle);
        }

        /// <summary>
        /// Draws the page background first so controls are written over it, then lays out sections
        /// much as printing does.
        /// </summary>
        private int ExportPageToPDF(Graphics g, ReportMaxPage page, iTextSharp.text.Document pdf, iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.pdf.PdfContentByte cb)
        {
			ExportPageBackgroundToPDF(g, page, pdf, writer, cb);

            // PDF page sizes are in points, 72 per inch, so dividing gives the page height in
            // inches.
            double cropboxHeight = pdf.PageSize.Height;

            float f = (float)(cropboxHeight / (float)72.0);
            PointF[] pt = new PointF[] { new PointF(f, 0) };

            // compute ceiling coordinate system (convert from Page to Device to support MapMode)
            GraphicsUnit oldPageUnit = g.PageUnit;
            // Switching PageUnit to inches for a moment lets TransformPoints turn that height into
            // device units of g. The old unit is restored straight away, so later drawing on g is
            // unaffected.
            g.PageUnit = GraphicsUnit.Inch;
            g.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, pt);
            g.PageUnit = oldPageUnit;

            // f now holds the page height in device units, truncated, and is used to pin the page
            // footer to the bottom.
            f = (int)(pt[0].X);
            // draw all the sections of the page
            int nPos = page.m_nTopMargin;
            // dPos builds up section heights as a double and is rounded half-up into nPos at the
            // end of each pass, so nPos becomes the top of the next section.
            double dPos = nPos;

            int nBottomMargin = page.m_nBottomMargin;
            int nLeftMargin = page.m_nLeftMargin;

            ReportMaxSection Section;
            ReportMaxControl Control;

            Point[] aPoints = new Point[3];

            Region reDataArea = null;
            for (int i = 0; i < page.m_aSections.Count; i++)
            {
                Section = page.m_aSections[i];
                // calculate the data area

                if (Section.m_nType != rmSectionType.rmPageFooter)
                {
                    // Only non-footer sections add to the running position.
                    dPos += Section.m_nHeight;
                }

                if (Section.m_nType != rmSectionType.rmPageFooter)
                {
                    Rectangle clipRect = new Rectangle(nLeftMargin, nPos,
                                                page.m_nWidth - nLeftMargin,
                                                (int)(dPos + 0.5));
                    reDataArea = new Region(clipRect);
                }
                else
                {
                    // The footer band sits at f minus its height minus the bottom margin, matching
                    // how printing anchors footers.
                    Rectangle clipRect = new Rectangle(nLeftMargin, (int)f - Section.m_nHeight - nBottomMargin,
                                                page.m_nWidth - nLeftMargin,
                                                Section.m_nHeight);
                    reDataArea = new Region(clipRect);
                }
                g.SetClip(reDataArea, CombineMode.Replace);

                // print all the corresponding controls
                for (int j = 0; j < Section.m_aFields.Count; j++)
                {
                    g.SetClip(reDataArea, CombineMode.Replace);
                    Control = Section.m_aFields[j];

                    aPoints[0].X = Control.m_nLeft;
                    aPoints[0].Y = Control.m_nTop;
                    aPoints[1].X = Control.m_nWidth;
                    aPoints[1].Y = Control.m_nHeight;
                    aPoints[2].X = (Control.m_nLeft + Control.m_nWidth);
                    aPoints[2].Y = (Control.m_nTop + Control.m_nHeight);

                    Rectangle rcBounds;
                    if (Section.m_nType != rmSectionType.rmPageFooter)
                        rcBounds = new Rectangle(aPoints[0].X, nPos + aPoints[0].Y, aPoints[2].X - aPoints[0].X, aPoints[2].Y - aPoints[0].Y);
                    else
                        rcBounds = new Rectangle(aPoints[0].X, (int)f - Section.m_nHeight + aPoints[0].Y - nBottomMargin, aPoints[2].X - aPoints[0].X, aPoints[2].Y - aPoints[0].Y);

                    // Control bounds are offset by the section top, or by the footer top, before
                    // the control is sent to the exporter for its type.
                    ExportToPDF(g, Control, page, rcBounds, pdf, writer, cb);
                }

                nPos = (int)(dPos + 0.5);

                g.ResetClip();

                // The region is disposed and cleared on every pass; each section builds a new one.
                reDataArea.Dispose();
                reDataArea = null;
            }
            return 0;
        }

        /// <summary>
        /// Casts the control to the class matching m_nType and forwards it; a type with no case
        /// writes nothing. Always returns 0.
        /// </summary>
        private int ExportToPDF(Graphics g, ReportMaxControl Control, ReportMaxPage page, Rectangle rcBounds, iTextSharp.text.Document pdf, iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.pdf.PdfContentByte cb)
        {
            switch (Control.m_nType)
            {
                case rmReportFieldType.rmFieldCheckbox: // checkbox, value is bool
                    ReportMaxCheckbox checkBox = (ReportMaxCheckbox)Control;
                    ExportCheckboxToPDF(g, checkBox, page, rcBounds, pdf, writer, cb);
                    break;

                case rmReportFieldType.rmFieldImage:
                    ReportMaxImage image = (ReportMaxImage)Control;
                    ExportImageToPDF(g, image, page, rcBounds, pdf, writer, cb);
                    break;

                case rmReportFieldType.rmFieldChart:
                    ReportMaxChart chart = (ReportMaxChart)Control;
                    ExportChartToPDF(g, chart, page, rcBounds, pdf, writer, cb);
                    break;

                case rmReportFieldType.rmFieldLabel:
                    ReportMaxLabel label = (ReportMaxLabel)Control;
                    ExportLabelToPDF(g, label, page, rcBounds, pdf, writer, cb);
                    break;

                case rmReportFieldType.rmFieldLine:
                    ReportMaxLine line = (ReportMaxLine)Control;
                    ExportLineToPDF(g, line, page, rcBounds, pdf, writer, cb);
                    break;

                case rmReportFieldType.rmFieldShape:
                    ReportMaxShape shape = (ReportMaxShape)Control;
                    ExportShapeToPDF(g, shape, page, rcBounds, pdf, writer, cb);
                    break;

                case rmReportFieldType.rmFieldTable:
                    ReportMaxTable Table = (ReportMaxTable)Control;
                    ExportTableToPDF(g, Table, page, rcBounds, pdf, writer, cb);
                    break;

                case rmReportFieldType.rmFieldSubReport:
                    ReportMaxSubReport SubReport = (ReportMaxSubReport)Control;
                    ExportSubReportToPDF(g, SubReport, page, rcBounds, pdf, writer, cb);
                    break;

                case rmReportFieldType.rmFieldText:
                    ReportMaxTextbox textbox = (ReportMaxTextbox)Control;
                    ExportTextboxToPDF(g, textbox, page, rcBounds, pdf, writer, cb);
                    break;

                case rmReportFieldType.rmFieldBarcode:
                    ReportMaxBarcode barcode = (ReportMaxBarcode)Control;
                    ExportBarcodeToPDF(g, barcode, page, rcBounds, pdf, writer, cb);
                    break;
            }
            return 0;
        }

        private int ExportCheckboxToPDF(Graphics g, ReportMaxCheckbox Check, ReportMaxPage page, Rectangle rcBounds, iTextSharp.text.Document pdf, iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.pdf.PdfContentByte cb)
        {
            // Invisible checkboxes write nothing, not even their border.
            if (Check.m_bVisible == false)
                return 0;

            // The whole bounds get a rectangular border in the checkbox's own border width, colour
            // and style.
            Common.ExportDrawShape(pdf, writer, cb, rmShapeType.rmShapeTypeRectangle, rcBounds, Check.BorderWidth, Check.BorderColor, Color.White, true, 0, Check.BorderStyle);

            Bitmap checkBitmap = null;
            // Each of the three check states maps to its own bitmap.
            switch (Check.m_nChecked)
            {
                case rmCheckboxState.rmCheckboxStateChecked:
                    checkBitmap = Main.IDB_CHECK;
                    break;

                case rmCheckboxState.rmCheckboxStateUnchecked:
                    checkBitmap = Main.IDB_UNCHECK;
                    break;

                case rmCheckboxState.rmCheckboxStateUndetermined:
                    checkBitmap = Main.IDB_ICHECK;
                    break;
            }

            Rectangle rcText;
            Rectangle rcBitmap;
            // Right-to-left puts the bitmap at the right edge, otherwise at the left, centred
            // vertically in both cases; for example a 13-high bitmap in 21-high bounds sits 4
            // units down.
            if (Check.m_bRightToLeft == true)
            {
                rcBitmap = new Rectangle(rcBounds.Left + rcBounds.Width - checkBitmap.Width,
                            rcBounds.Top + (rcBounds.Height - checkBitmap.Height) / 2, checkBitmap.Width, checkBitmap.Height);
            }
            else
            {
                rcBitmap = new Rectangle(rcBounds.Left,
                            rcBounds.Top + (rcBounds.Height - checkBitmap.Height) / 2, checkBitmap.Width, checkBitmap.Height);
            }

            Common.ExportDrawImage(pdf, writer, cb, checkBitmap, rcBitmap, false, Color.Red, false, 0);

            // draw the caption
            if (Check.RightToLeft == true)
            {
                // The caption takes the rest of the width after a 5-unit gap. With 200-wide bounds
                // and a 13-wide bitmap it is 182 wide, and it starts at left + 18 when not
                // right-to-left.
                rcText = new Rectangle(rcBounds.Left, rcBounds.Top, rcBounds.Width - checkBitmap.Width - 5, rcBounds.Height);
            }
            else
            {
                rcText = new Rectangle(rcBounds.Left + checkBitmap.Width + 5, rcBounds.Top, rcBounds.Width - checkBitmap.Width - 5, rcBounds.Height);
            }

            checkBitmap.Dispose();
            checkBitmap = null;

            // A separate Font is built only for measuring and is disposed right after.
            Font font = new Font(Check.Font.FontFamily, Check.Font.Size, Check.Font.Style);

            Rectangle rect = new Rectangle(rcText.Left, rcText.Top, rcText.Width, rcText.Height);
            SizeF layoutSize = new SizeF(rect.Width, rect.Height);
            SizeF stringSize = g.MeasureString(Check.Caption, font, layoutSize);
            font.Dispose();
            int nHeight = (int)stringSize.Height;
            // Stores the measured caption width on the checkbox as a side effect of export.
            Check.m_nTextWidth = (int)stringSize.Width;
            if (Check.Wrap == true || Check.Multiline == true)
            {
                // The caption rectangle is the measured height centred in the text area.
                // Right-to-left captions align right and the others align left, both centred
                // vertically.
                rect = new Rectangle(rcText.Left, rcText.Top + (rcText.Height - nHeight) / 2, rcText.Width, nHeight);
                if (Check.RightToLeft == true)
                {
                    Common.ExportDrawText(pdf, writer, cb, Check.Caption, Check.Font, rect, Check.CaptionColor, Check.m_bRightToLeft,
                                                        rmCaptionHorizontalAlignment.rmHAlignRight, rmCaptionVerticalAlignment.rmVAlignCenter);
                }
                else
                {
                    Common.ExportDrawText(pdf, writer, cb, Check.Caption, Check.Font, rect, Check.CaptionColor, Check.m_bRightToLeft,
                                                        rmCaptionHorizontalAlignment.rmHAlignLeft, rmCaptionVerticalAlignment.rmVAlignCenter);
                }
            }
            else
            {
                rect = new Rectangle(rcText.Left, rcText.Top + (rcText.Height - nHeight) / 2, rcText.Width, nHeight);
                if (Check.RightToLeft == true)
                {
                    Common.ExportDrawText(pdf, writer, cb, Check.Caption, Check.Font, rect, Check.CaptionColor, Check.m_bRightToLeft,
                                                        rmCaptionHorizontalAlignment.rmHAlignRight, rmCaptionVerticalAlignment.rmVAlignCenter);
                }
                else
                {
                    Common.ExportDrawText(pdf, writer, cb, Check.Caption, Check.Font, rect, Check.CaptionColor, Check.m_bRightToLeft,
                                                        rmCaptionHorizontalAlignment.rmHAlignLeft, rmCaptionVerticalAlignment.rmVAlignCenter);
                }
            }

            return 0;
        }

        #endregion
    }
}
